// Stand-in for Unity's UnityEngine engine: perspective Camera projecting between world and screen.
namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		/// <summary>
		/// The near plane is fixed at Unity's default of 0.3 and cannot be set, so ScreenPointToRay
		/// always starts its ray there.
		/// </summary>
		private const float NEAR_CLIP_PLANE = 0.3f;

		public static Camera main
		{
			get
			{
				foreach (GameObject go in GameObject.s_All)
				{
					if (go.tag != "MainCamera" || !go.IsLive) { continue; }
					Camera c = go.GetComponent<Camera>();
					if (c != null && c.enabled) { return c; }
				}
				return null;
			}
		}

		public float aspect { get { return (float)Screen.width / Screen.height; } }

		private float TanHalf { get { return Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }

		public Vector3 WorldToViewportPoint(Vector3 _p)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (_p - transform.position);
			float h = local.z * TanHalf;
			float w = h * aspect;
			return new Vector3(0.5f + 0.5f * local.x / w, 0.5f + 0.5f * local.y / h, local.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 _p)
		{
			Vector3 v = WorldToViewportPoint(_p);
			return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
		}

		private Vector3 ViewportToWorldPoint(Vector3 _p)
		{
			float h = _p.z * TanHalf;
			Vector3 local = new Vector3((_p.x - 0.5f) * 2f * h * aspect, (_p.y - 0.5f) * 2f * h, _p.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 ScreenToWorldPoint(Vector3 _p)
		{
			return ViewportToWorldPoint(new Vector3(_p.x / Screen.width, _p.y / Screen.height, _p.z));
		}

		public Ray ScreenPointToRay(Vector3 _p)
		{
			Vector3 near = ScreenToWorldPoint(new Vector3(_p.x, _p.y, NEAR_CLIP_PLANE));
			Vector3 far = ScreenToWorldPoint(new Vector3(_p.x, _p.y, NEAR_CLIP_PLANE + 1f));
			return new Ray(near, far - near);
		}
	}
}
