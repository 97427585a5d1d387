// Stand-in for DOTween's DG.Tweening.Core: a tweener moving a value through a getter and setter.
using System;
using DG.Tweening.Plugins.Options;

namespace DG.Tweening.Core
{
	/// <summary>
	/// One type parameter here; the real class has three (two value types and plug options) and
	/// moves values through a plugin, not a lerp function.
	/// </summary>
	public class TweenerCore<T> : Tweener
	{
		private readonly DOGetter<T> m_getter;
		private readonly DOSetter<T> m_setter;
		private readonly Func<T, T, float, T> m_lerp;
		internal T m_start;
		internal T m_end;
		internal bool m_from;
		internal PathOptions m_path;

		// _lerp(start, end, easedRatio) gives the value to set.
		internal TweenerCore(DOGetter<T> _getter, DOSetter<T> _setter, T _end, float _duration, Func<T, T, float, T> _lerp, object _target)
		{
			m_getter = _getter;
			m_setter = _setter;
			m_end = _end;
			m_duration = _duration;
			m_lerp = _lerp;
			m_target = _target;
		}

		internal override void Startup()
		{
			if (!m_from) { m_start = m_getter(); }
		}

		internal override void SetFrom()
		{
			T current = m_getter();
			m_start = m_end;
			m_end = current;
			m_from = true;
			m_setter(m_start);
		}

		internal override void Render(float _time, bool _callbacks)
		{
			float ratio = m_duration > 0 ? _time / m_duration : 1;
			m_setter(m_lerp(m_start, m_end, EaseManager.Evaluate(m_ease, ratio, m_overshoot)));
		}
	}
}
