// Stand-in for DOTween's DG.Tweening: the chained settings of a tween.
using UnityEngine;

namespace DG.Tweening
{
	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T _t, Ease _ease) where T : Tween
		{
			_t.m_ease = _ease;
			return _t;
		}

		public static T SetEase<T>(this T _t, Ease _ease, float _overshoot) where T : Tween
		{
			_t.m_ease = _ease;
			_t.m_overshoot = _overshoot;
			return _t;
		}

		public static T SetDelay<T>(this T _t, float _delay) where T : Tween
		{
			_t.m_delay = Mathf.Max(0, _delay);
			return _t;
		}

		public static T SetLoops<T>(this T _t, int _loops) where T : Tween
		{
			_t.m_loops = _loops;
			return _t;
		}

		public static T SetLoops<T>(this T _t, int _loops, LoopType _loopType) where T : Tween
		{
			_t.m_loops = _loops;
			_t.m_loopType = _loopType;
			return _t;
		}

		public static T SetAs<T>(this T _t, TweenParams _params) where T : Tween
		{
			return _t.SetLoops(_params.m_loops, _params.m_loopType);
		}

		public static T SetId<T>(this T _t, object _id) where T : Tween
		{
			_t.m_id = _id;
			return _t;
		}

		// Tweens are never reused here: a killed tween stays dead, so the setting changes nothing.
		public static T SetRecyclable<T>(this T _t, bool _recyclable) where T : Tween
		{
			return _t;
		}

		public static T OnComplete<T>(this T _t, TweenCallback _action) where T : Tween
		{
			_t.m_onComplete = _action;
			return _t;
		}

		public static T OnUpdate<T>(this T _t, TweenCallback _action) where T : Tween
		{
			_t.m_onUpdate = _action;
			return _t;
		}

		// The target jumps to the given value now and tweens back to the value it had.
		public static T From<T>(this T _t) where T : Tweener
		{
			_t.SetFrom();
			return _t;
		}
	}
}
