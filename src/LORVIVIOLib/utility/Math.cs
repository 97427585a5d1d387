/*
 * Distance helpers for floats and vectors, plus a segment crossing test that uses a fixed
 * tolerance.
 */
using UnityEngine;

namespace LORVIVIOLib.utility
{
	public static class Math
	{
		public const float TOLERANCE = 0.001f;

		public static float Distance(float _x1, float _y1, float _x2, float _y2)
		{
			float dx = _x2 - _x1;
			float dy = _y2 - _y1;
			return Mathf.Sqrt(dx * dx + dy * dy);
		}

		public static float DistanceManhatten(float _x1, float _y1, float _x2, float _y2)
		{
			return Mathf.Abs(_x2 - _x1) + Mathf.Abs(_y2 - _y1);
		}

		public static float DistanceManhatten(Vector3 _a, Vector3 _b)
		{
			return Mathf.Abs(_b.x - _a.x) + Mathf.Abs(_b.y - _a.y) + Mathf.Abs(_b.z - _a.z);
		}

		// true when the segments _start1-_end1 and _start2-_end2 cross; parallel segments never do
		public static bool LineIntersect(Vector2 _start1, Vector2 _end1, Vector2 _start2, Vector2 _end2)
		{
			Vector2 d1 = _end1 - _start1;
			Vector2 d2 = _end2 - _start2;
			float denominator = d1.x * d2.y - d1.y * d2.x;

			// Segments whose cross product is near zero count as not crossing, even when they
			// overlap. This covers parallel, collinear and zero-length segments.
			if (Mathf.Abs(denominator) < TOLERANCE)
			{
				return false;
			}

			Vector2 offset = _start2 - _start1;
			float t = (offset.x * d2.y - offset.y * d2.x) / denominator;
			float u = (offset.x * d1.y - offset.y * d1.x) / denominator;

			// t and u are the positions along each segment, so touching at an endpoint counts as
			// crossing. For example, (0,0)-(2,2) and (0,2)-(2,0) give t = u = 0.5.
			return t >= 0.0f && t <= 1.0f && u >= 0.0f && u <= 1.0f;
		}
	}
}
