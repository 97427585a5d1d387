// Stand-in for DOTween's DG.Tweening: control of a tween (safe on null or killed tweens).
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
	public static class TweenExtensions
	{
		public static void Kill(this Tween _t, bool _complete = false)
		{
			if (_t != null) { _t.Kill(_complete); }
		}

		public static T Play<T>(this T _t) where T : Tween
		{
			if (_t != null) { _t.m_playing = true; }
			return _t;
		}

		public static T Pause<T>(this T _t) where T : Tween
		{
			if (_t != null) { _t.m_playing = false; }
			return _t;
		}

		public static bool IsPlaying(this Tween _t)
		{
			return _t != null && _t.m_active && _t.m_playing && !_t.m_completed;
		}

		// Waypoint 0 is the path's start.
		public static void GotoWaypoint(this Tween _t, int _waypointIndex, bool _andPlay)
		{
			TweenerCore<Vector3> path = _t as TweenerCore<Vector3>;
			if (path == null || path.m_path == null || !path.m_active) { return; }
			if (!path.m_started)
			{
				path.m_started = true;
				path.Startup();
			}
			path.m_delayElapsed = path.m_delay;
			path.Goto(path.m_path.WaypointPercentage(path.m_start, _waypointIndex) * path.m_duration, true, false);
			path.m_playing = _andPlay;
		}
	}
}
