// Stand-in for Unity's UnityEngine engine: sphere, box and mesh colliders (a box or mesh collider is the unit cube of its object).
using System;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled = true;

		private Vector3 Axis(int _i, out float _half)
		{
			Vector3 s = transform.lossyScale;
			_half = Math.Abs(s[_i]) * 0.5f;
			return transform.rotation * (_i == 0 ? Vector3.right : _i == 1 ? Vector3.up : Vector3.forward);
		}

		public virtual Bounds bounds
		{
			get
			{
				var b = new Bounds(transform.position, Vector3.zero);
				Vector3 e = Vector3.zero;
				for (int i = 0; i < 3; i++)
				{
					float h;
					Vector3 a = Axis(i, out h);
					e += new Vector3(Math.Abs(a.x), Math.Abs(a.y), Math.Abs(a.z)) * h;
				}
				b.extents = e;
				return b;
			}
		}

		internal virtual bool Intersect(Ray _ray, out float _distance)
		{
			Vector3 p = transform.position - _ray.origin;
			float tMin = 0, tMax = float.MaxValue;
			bool inside = true;
			_distance = 0;
			for (int i = 0; i < 3; i++)
			{
				float h;
				Vector3 a = Axis(i, out h);
				float e = Vector3.Dot(a, p), f = Vector3.Dot(a, _ray.direction);
				inside &= Math.Abs(e) < h;
				if (Math.Abs(f) > 1e-8f)
				{
					float t1 = (e + h) / f, t2 = (e - h) / f;
					tMin = Math.Max(tMin, Math.Min(t1, t2));
					tMax = Math.Min(tMax, Math.Max(t1, t2));
					if (tMin > tMax) { return false; }
				}
				else if (Math.Abs(e) > h) { return false; }
			}
			_distance = tMin;
			return !inside;
		}

		internal virtual float DistanceTo(Vector3 _point)
		{
			Vector3 c = transform.position;
			Vector3 q = c;
			for (int i = 0; i < 3; i++)
			{
				float h;
				Vector3 a = Axis(i, out h);
				q += a * Mathf.Clamp(Vector3.Dot(a, _point - c), -h, h);
			}
			return Vector3.Distance(_point, q);
		}
	}

	/// <summary>
	/// Has no size or center, unlike Unity's BoxCollider, so it is always the unit cube of its
	/// transform; MeshCollider likewise has no mesh.
	/// </summary>
	public sealed class BoxCollider : Collider
	{
	}

	public sealed class MeshCollider : Collider
	{
	}

	public sealed class SphereCollider : Collider
	{
		/// <summary>
		/// There is no center field as in Unity, so the sphere always sits on its transform's
		/// position.
		/// </summary>
		public float radius = 0.5f;

		private Vector3 WorldCenter { get { return transform.position; } }

		private float WorldRadius
		{
			get { Vector3 s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); }
		}

		public override Bounds bounds { get { return new Bounds(WorldCenter, Vector3.one * WorldRadius * 2f); } }

		internal override bool Intersect(Ray _ray, out float _distance)
		{
			Vector3 oc = _ray.origin - WorldCenter;
			float r = WorldRadius;
			float b = Vector3.Dot(oc, _ray.direction);
			float c = oc.sqrMagnitude - r * r;
			float disc = b * b - c;
			_distance = 0;
			if (c <= 0 || disc < 0) { return false; }
			_distance = -b - (float)Math.Sqrt(disc);
			return _distance >= 0;
		}

		internal override float DistanceTo(Vector3 _point) { return Math.Max(0, Vector3.Distance(_point, WorldCenter) - WorldRadius); }
	}
}
