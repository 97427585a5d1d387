// Stand-in for DOTween's DG.Tweening: the base of every tween, its settings and its timing (delay, loops, callbacks).
using UnityEngine;

namespace DG.Tweening
{
	public abstract class Tween
	{
		#region Fields
		// Time sums of many frames drift: a tween this close to its end is at its end.
		private const float EPSILON = 1e-5f;

		internal object m_id;
		internal object m_target;
		internal float m_duration;
		internal float m_delay;
		internal int m_loops = 1;
		internal LoopType m_loopType;
		internal Ease m_ease = Ease.OutQuad;
		internal float m_overshoot = 1.70158f;
		internal bool m_ignoreTimeScale;
		internal TweenCallback m_onComplete;
		internal TweenCallback m_onUpdate;
		internal Sequence m_sequence;

		internal bool m_active = true;
		internal bool m_playing = true;
		internal bool m_started;
		internal bool m_completed;
		internal float m_elapsed;
		internal float m_delayElapsed;
		internal readonly int m_createdFrame;
		#endregion

		protected Tween()
		{
			m_createdFrame = Time.frameCount;
			DOTween.Add(this);
		}

		internal float FullDuration { get { return m_loops < 0 ? float.PositiveInfinity : m_duration * m_loops; } }

		internal abstract void Startup();

		internal abstract void Render(float _time, bool _callbacks);

		#region Timing

		internal void Tick(float _deltaTime)
		{
			if (!m_playing || m_completed) { return; }
			if (m_delayElapsed < m_delay)
			{
				m_delayElapsed += _deltaTime;
				if (m_delayElapsed < m_delay - EPSILON) { return; }
				_deltaTime = Mathf.Max(0, m_delayElapsed - m_delay);
			}
			Goto(m_elapsed + _deltaTime, true, false);
		}

		// Renders the tween at _time (from its start, loops included). _callbacks: fire the callbacks of nested
		// tweens (a top-level tween always fires its own OnComplete).
		internal void Goto(float _time, bool _callbacks, bool _complete)
		{
			Object target = m_target as Object;
			if (!ReferenceEquals(target, null) && target == null)
			{
				KillNow();
				return;
			}
			if (!m_started)
			{
				m_started = true;
				Startup();
			}
			m_elapsed = _time;
			_complete |= m_loops >= 0 && _time >= FullDuration - EPSILON;
			int loop = 0;
			float local = 0;
			if (_complete)
			{
				loop = Mathf.Max(m_loops, 1) - 1;
				local = m_duration;
			}
			else if (m_duration > 0)
			{
				loop = (int)(_time / m_duration);
				local = _time - loop * m_duration;
			}
			if (m_loopType == LoopType.Yoyo && loop % 2 == 1) { local = m_duration - local; }
			Render(local, _callbacks);
			if (m_onUpdate != null) { m_onUpdate(); }
			if (!_complete || m_completed || !m_active) { return; }
			m_completed = true;
			if (m_sequence == null) { m_active = false; }
			if (m_onComplete != null && (_callbacks || m_sequence == null)) { m_onComplete(); }
		}

		internal void Complete()
		{
			if (!m_active || m_completed) { return; }
			Goto(m_loops < 0 ? m_duration : FullDuration, false, true);
		}

		internal void Kill(bool _complete)
		{
			if (!m_active || m_sequence != null) { return; }
			if (_complete) { Complete(); }
			KillNow();
		}

		internal virtual void KillNow()
		{
			m_active = false;
		}

		#endregion
	}
}
