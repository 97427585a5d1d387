// Stand-in for DOTween's DG.Tweening.Plugins.Options: a path tween's Catmull-Rom path, timed by length.
using System;
using UnityEngine;

namespace DG.Tweening.Plugins.Options
{
	public class PathOptions
	{
		private readonly Vector3[] m_waypoints;
		private Vector3[] m_points;
		private float[] m_lengths;

		internal PathOptions(Vector3[] _waypoints)
		{
			m_waypoints = _waypoints;
		}

		// The path runs from _start through the waypoints; m_lengths holds the distance to each point.
		private void Build(Vector3 _start)
		{
			if (m_points != null) { return; }
			m_points = new Vector3[m_waypoints.Length + 1];
			m_points[0] = _start;
			Array.Copy(m_waypoints, 0, m_points, 1, m_waypoints.Length);
			m_lengths = new float[m_points.Length];
			// Lengths here are straight lines between points, not lengths along the curve as in
			// DOTween, so speed varies within a curved segment.
			for (int i = 1; i < m_points.Length; i++) { m_lengths[i] = m_lengths[i - 1] + Vector3.Distance(m_points[i - 1], m_points[i]); }
		}

		internal Vector3 Evaluate(Vector3 _start, float _t)
		{
			Build(_start);
			int last = m_points.Length - 1;
			if (last == 0 || m_lengths[last] <= 0) { return m_points[last]; }
			float d = Mathf.Clamp01(_t) * m_lengths[last];
			int i = 0;
			while (i < last - 1 && m_lengths[i + 1] < d) { i++; }
			float segment = m_lengths[i + 1] - m_lengths[i];
			float u = segment > 0 ? (d - m_lengths[i]) / segment : 1;
			Vector3 p0 = m_points[Math.Max(i - 1, 0)], p1 = m_points[i], p2 = m_points[i + 1], p3 = m_points[Math.Min(i + 2, last)];
			return 0.5f * (2f * p1 + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (u * u) + (3f * p1 - p0 - 3f * p2 + p3) * (u * u * u));
		}

		internal float WaypointPercentage(Vector3 _start, int _index)
		{
			Build(_start);
			int last = m_points.Length - 1;
			return m_lengths[last] > 0 ? m_lengths[Math.Min(Math.Max(_index, 0), last)] / m_lengths[last] : 0;
		}
	}
}
