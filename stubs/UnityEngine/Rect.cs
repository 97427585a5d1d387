// Stand-in for Unity's UnityEngine engine: 2D rectangle and 3D axis aligned bounds.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Negative sizes swap edges here; Unity's Rect.min and max keep x and x + width.
	/// </summary>
	public struct Rect
	{
		public float x;
		public float y;
		public float width;
		public float height;

		public Rect(float _x, float _y, float _width, float _height) { x = _x; y = _y; width = _width; height = _height; }

		public Vector2 min { get { return new Vector2(Math.Min(x, x + width), Math.Min(y, y + height)); } }
		public Vector2 max { get { return new Vector2(Math.Max(x, x + width), Math.Max(y, y + height)); } }
		public Vector2 center { get { return new Vector2(x + width / 2, y + height / 2); } }

		public override string ToString() { return string.Format("(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height); }
	}

	public struct Bounds
	{
		public Vector3 center;
		public Vector3 extents;

		public Bounds(Vector3 _center, Vector3 _size) { center = _center; extents = _size * 0.5f; }

		public Vector3 min { get { return center - extents; } }
		public Vector3 max { get { return center + extents; } }

		public void Encapsulate(Vector3 _p)
		{
			Vector3 a = Vector3.Min(min, _p), b = Vector3.Max(max, _p);
			extents = (b - a) * 0.5f;
			center = a + extents;
		}

		public void Encapsulate(Bounds _b) { Encapsulate(_b.min); Encapsulate(_b.max); }

		public override string ToString() { return string.Format("Center: {0}, Extents: {1}", center, extents); }
	}
}
