// Stand-in for DOTween's DG.Tweening: the tween engine, ticking its tweens at the end of every host frame.
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
	public static class DOTween
	{
		private static readonly List<Tween> s_tweens = new List<Tween>();
		internal static System.Random s_random = new System.Random(0);

		static DOTween()
		{
			Host.FrameEnded += Update;
			Host.Resetting += Reset;
		}

		#region Engine

		// The engine hooks itself to the host on first use (static constructor); Init only makes that happen now.
		public static void Init()
		{
		}

		public static void SetTweensCapacity(int _tweenersCapacity, int _sequencesCapacity)
		{
			s_tweens.Capacity = Mathf.Max(s_tweens.Count, _tweenersCapacity + _sequencesCapacity);
		}

		internal static void Add(Tween _tween)
		{
			s_tweens.Add(_tween);
		}

		// A tween created during a frame starts moving with the next frame.
		private static void Update()
		{
			int frame = Time.frameCount;
			foreach (Tween tween in s_tweens.ToArray())
			{
				if (tween.m_active && tween.m_sequence == null && tween.m_createdFrame != frame)
				{
					try
					{
						tween.Tick(tween.m_ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime);
					}
					catch (System.Exception _e)
					{
						// safe mode: a tween whose target or callback fails is killed with a warning
						Debug.LogWarning("DOTween safe mode: tween killed: " + _e.Message);
						tween.KillNow();
					}
				}
			}
			s_tweens.RemoveAll(_t => !_t.m_active || _t.m_sequence != null);
		}

		private static void Reset()
		{
			foreach (Tween tween in s_tweens.ToArray()) { tween.KillNow(); }
			s_tweens.Clear();
			s_random = new System.Random(0);
		}

		// Top-level tweens alive now, matched by id or target (null: all).
		internal static List<Tween> Find(object _idOrTarget)
		{
			return s_tweens.FindAll(_t => _t.m_active && _t.m_sequence == null
				&& (_idOrTarget == null || Equals(_t.m_id, _idOrTarget) || ReferenceEquals(_t.m_target, _idOrTarget)));
		}

		#endregion

		#region Control by id

		public static void Pause(object _id)
		{
			foreach (Tween tween in Find(_id)) { tween.m_playing = false; }
		}

		public static void Play(object _id)
		{
			foreach (Tween tween in Find(_id)) { tween.m_playing = true; }
		}

		public static void Kill(object _idOrTarget, bool _complete = false)
		{
			foreach (Tween tween in Find(_idOrTarget)) { tween.Kill(_complete); }
		}

		#endregion

		#region Creation

		public static TweenerCore<float> To(DOGetter<float> _getter, DOSetter<float> _setter, float _endValue, float _duration)
		{
			return new TweenerCore<float>(_getter, _setter, _endValue, _duration, Lerp, null);
		}

		public static TweenerCore<Vector3> To(DOGetter<Vector3> _getter, DOSetter<Vector3> _setter, Vector3 _endValue, float _duration)
		{
			return new TweenerCore<Vector3>(_getter, _setter, _endValue, _duration, Lerp, null);
		}

		public static Sequence Sequence()
		{
			return new Sequence();
		}

		internal static float Lerp(float _a, float _b, float _t)
		{
			return _a + (_b - _a) * _t;
		}

		internal static Vector3 Lerp(Vector3 _a, Vector3 _b, float _t)
		{
			return _a + (_b - _a) * _t;
		}

		#endregion
	}
}
