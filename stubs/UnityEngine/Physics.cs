// Stand-in for Unity's UnityEngine engine: Ray, RaycastHit and Physics queries against the scene's enabled colliders.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Ray
	{
		private Vector3 m_Origin;
		private Vector3 m_Direction;

		public Ray(Vector3 _origin, Vector3 _direction) { m_Origin = _origin; m_Direction = _direction.normalized; }

		public Vector3 origin { get { return m_Origin; } set { m_Origin = value; } }
		public Vector3 direction { get { return m_Direction; } set { m_Direction = value.normalized; } }

		public Vector3 GetPoint(float _distance) { return m_Origin + m_Direction * _distance; }
	}

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
		public Vector3 point { get; internal set; }
		public float distance { get; internal set; }
		/// <summary>
		/// Always the collider's Transform here; Unity's RaycastHit.transform gives the attached
		/// Rigidbody's Transform when there is one.
		/// </summary>
		public Transform transform { get { return collider == null ? null : collider.transform; } }
	}

	public static class Physics
	{
		public static bool Raycast(Ray _ray, out RaycastHit _hit, float _maxDistance = Mathf.Infinity)
		{
			return Raycast(_ray.origin, _ray.direction, out _hit, _maxDistance);
		}

		public static bool Raycast(Vector3 _origin, Vector3 _direction, float _maxDistance = Mathf.Infinity)
		{
			RaycastHit hit;
			return Raycast(_origin, _direction, out hit, _maxDistance);
		}

		public static bool Raycast(Vector3 _origin, Vector3 _direction, out RaycastHit _hit, float _maxDistance = Mathf.Infinity)
		{
			_hit = new RaycastHit();
			bool found = false;
			foreach (RaycastHit h in RaycastAll(_origin, _direction, _maxDistance))
			{
				if (!found || h.distance < _hit.distance) { _hit = h; found = true; }
			}
			return found;
		}

		/// <summary>
		/// No layer mask or trigger option: every enabled collider on a live object is tested;
		/// Unity's queries also take layerMask and QueryTriggerInteraction.
		/// </summary>
		public static RaycastHit[] RaycastAll(Vector3 _origin, Vector3 _direction, float _maxDistance = Mathf.Infinity)
		{
			var ray = new Ray(_origin, _direction);
			var hits = new List<RaycastHit>();
			foreach (Collider c in Colliders())
			{
				float d;
				if (c.Intersect(ray, out d) && d <= _maxDistance)
				{
					hits.Add(new RaycastHit { collider = c, distance = d, point = ray.GetPoint(d) });
				}
			}
			return hits.ToArray();
		}

		public static bool CheckSphere(Vector3 _position, float _radius)
		{
			foreach (Collider c in Colliders())
			{
				if (c.DistanceTo(_position) <= _radius) { return true; }
			}
			return false;
		}

		private static IEnumerable<Collider> Colliders()
		{
			foreach (GameObject go in GameObject.s_All.ToArray())
			{
				if (!go.IsLive) { continue; }
				foreach (Component c in go.m_Components)
				{
					Collider col = c as Collider;
					if (col != null && col.enabled && !col.m_Destroyed) { yield return col; }
				}
			}
		}
	}
}
