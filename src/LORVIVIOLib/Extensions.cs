using UnityEngine;

namespace LORVIVIOLib
{
	public static class Extensions
	{
		public static RectTransform rectTransform(this Component _component)
		{
			return _component.transform as RectTransform;
		}

		// the world point under _screenPosition on the plane through the world origin that faces the camera
		public static Vector3 ScreenToWorldPoint3D(this Camera _camera, Vector3 _screenPosition)
		{
			float depth = Vector3.Dot(-_camera.transform.position, _camera.transform.forward);
			return _camera.ScreenToWorldPoint(new Vector3(_screenPosition.x, _screenPosition.y, depth));
		}
	}
}
