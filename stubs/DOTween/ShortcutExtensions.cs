// Stand-in for DOTween's DG.Tweening: the shortcut tweens on engine objects, and DOKill by target.
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public static class ShortcutExtensions
	{
		#region Fade and fill

		public static TweenerCore<float> DOFade(this CanvasGroup _target, float _endValue, float _duration)
		{
			return Make(() => _target.alpha, _v => _target.alpha = _v, _endValue, _duration, _target);
		}

		public static TweenerCore<float> DOFade(this Image _target, float _endValue, float _duration)
		{
			return Make(() => _target.color.a, _v =>
			{
				Color c = _target.color;
				c.a = _v;
				_target.color = c;
			}, _endValue, _duration, _target);
		}

		public static TweenerCore<float> DOFillAmount(this Image _target, float _endValue, float _duration)
		{
			return Make(() => _target.fillAmount, _v => _target.fillAmount = _v, _endValue, _duration, _target);
		}

		#endregion

		#region Move

		/// <summary>
		/// _snapping is ignored in this stub; DOTween rounds the tweened values to whole numbers
		/// when it is true.
		/// </summary>
		public static TweenerCore<Vector3> DOMove(this Transform _target, Vector3 _endValue, float _duration, bool _snapping = false)
		{
			return Make(() => _target.position, _v => _target.position = _v, _endValue, _duration, _target);
		}

		public static TweenerCore<float> DOMoveY(this Transform _target, float _endValue, float _duration, bool _snapping = false)
		{
			// As in DOMove, _snapping is ignored here.
			return Make(() => _target.position.y, _v =>
			{
				Vector3 p = _target.position;
				p.y = _v;
				_target.position = p;
			}, _endValue, _duration, _target);
		}

		public static TweenerCore<Vector3> DOLocalMove(this Transform _target, Vector3 _endValue, float _duration)
		{
			return Make(() => _target.localPosition, _v => _target.localPosition = _v, _endValue, _duration, _target);
		}

		public static TweenerCore<Vector3> DOAnchorPos3D(this RectTransform _target, Vector3 _endValue, float _duration)
		{
			return Make(() => _target.anchoredPosition3D, _v => _target.anchoredPosition3D = _v, _endValue, _duration, _target);
		}

		// Moves along a Catmull-Rom path from the current local position through the waypoints.
		public static TweenerCore<Vector3> DOLocalPath(this Transform _target, Vector3[] _path, float _duration, PathType _pathType, PathMode _pathMode, int _resolution)
		{
			// _pathType, _pathMode and _resolution are ignored: this stub always follows a
			// Catmull-Rom curve, while DOTween builds the path from the given type and resolution.
			PathOptions path = new PathOptions(_path);
			TweenerCore<Vector3> tween = new TweenerCore<Vector3>(() => _target.localPosition, _v => _target.localPosition = _v,
				Vector3.zero, _duration, (_s, _e, _x) => path.Evaluate(_s, _x), _target);
			tween.m_path = path;
			return tween;
		}

		#endregion

		#region Scale

		public static TweenerCore<Vector3> DOScale(this Transform _target, Vector3 _endValue, float _duration)
		{
			return Make(() => _target.localScale, _v => _target.localScale = _v, _endValue, _duration, _target);
		}

		public static TweenerCore<Vector3> DOScale(this Transform _target, float _endValue, float _duration)
		{
			return _target.DOScale(Vector3.one * _endValue, _duration);
		}

		public static TweenerCore<float> DOScaleX(this Transform _target, float _endValue, float _duration)
		{
			return Make(() => _target.localScale.x, _v =>
			{
				Vector3 s = _target.localScale;
				s.x = _v;
				_target.localScale = s;
			}, _endValue, _duration, _target);
		}

		public static TweenerCore<float> DOScaleZ(this Transform _target, float _endValue, float _duration)
		{
			return Make(() => _target.localScale.z, _v =>
			{
				Vector3 s = _target.localScale;
				s.z = _v;
				_target.localScale = s;
			}, _endValue, _duration, _target);
		}

		// Adds _by to the scale over time, so that other tweens of the scale still apply.
		public static TweenerCore<Vector3> DOBlendableScaleBy(this Transform _target, Vector3 _by, float _duration)
		{
			return Blend(_by, _duration, _d => _target.localScale += _d, _target);
		}

		#endregion

		#region Rotate

		public static TweenerCore<Vector3> DORotate(this Transform _target, Vector3 _endValue, float _duration, RotateMode _mode = RotateMode.Fast)
		{
			if (_mode == RotateMode.LocalAxisAdd) { return Blend(_endValue, _duration, _d => _target.localRotation = _target.localRotation * Quaternion.Euler(_d), _target); }
			return new TweenerCore<Vector3>(() => _target.eulerAngles, _v => _target.eulerAngles = _v, _endValue, _duration, AngleLerp(_mode), _target);
		}

		public static TweenerCore<Vector3> DOLocalRotate(this Transform _target, Vector3 _endValue, float _duration, RotateMode _mode = RotateMode.Fast)
		{
			if (_mode == RotateMode.LocalAxisAdd) { return Blend(_endValue, _duration, _d => _target.localRotation = _target.localRotation * Quaternion.Euler(_d), _target); }
			return new TweenerCore<Vector3>(() => _target.localEulerAngles, _v => _target.localEulerAngles = _v, _endValue, _duration, AngleLerp(_mode), _target);
		}

		// Fast: each angle the short way round; FastBeyond360: the angles as given (full turns kept).
		private static Func<Vector3, Vector3, float, Vector3> AngleLerp(RotateMode _mode)
		{
			if (_mode == RotateMode.FastBeyond360) { return DOTween.Lerp; }
			return (_s, _e, _x) => _s + new Vector3(DeltaAngle(_s.x, _e.x), DeltaAngle(_s.y, _e.y), DeltaAngle(_s.z, _e.z)) * _x;
		}

		private static float DeltaAngle(float _from, float _to)
		{
			float d = (_to - _from) % 360f;
			return d > 180f ? d - 360f : d < -180f ? d + 360f : d;
		}

		#endregion

		#region Punch and shake

		public static TweenerCore<Vector3> DOPunchScale(this Transform _target, Vector3 _punch, float _duration, int _vibrato = 10, float _elasticity = 1f)
		{
			return Punch(() => _target.localScale, _v => _target.localScale = _v, _punch, _duration, _vibrato, _elasticity, _target);
		}

		public static TweenerCore<Vector3> DOPunchRotation(this Transform _target, Vector3 _punch, float _duration, int _vibrato = 10, float _elasticity = 1f)
		{
			return Punch(() => _target.localEulerAngles, _v => _target.localEulerAngles = _v, _punch, _duration, _vibrato, _elasticity, _target);
		}

		// Swings from the start value towards _punch and back, _vibrato half swings fading out; the backward
		// swings are scaled by _elasticity.
		private static TweenerCore<Vector3> Punch(DOGetter<Vector3> _getter, DOSetter<Vector3> _setter, Vector3 _punch, float _duration, int _vibrato, float _elasticity, Transform _target)
		{
			TweenerCore<Vector3> tween = new TweenerCore<Vector3>(_getter, _setter, _punch, _duration, (_s, _p, _x) =>
			{
				float wave = Mathf.Sin(_x * _vibrato * Mathf.PI) * (1 - _x);
				return _s + _p * (wave < 0 ? wave * _elasticity : wave);
			}, _target);
			tween.m_ease = Ease.Linear;
			return tween;
		}

		// Shakes the local position in its plane: about _vibrato jolts a second, each turned away from the last
		// by 180 degrees give or take _randomness, fading out to the start position.
		public static TweenerCore<Vector3> DOShakePosition(this Transform _target, float _duration, float _strength = 1f, int _vibrato = 10, float _randomness = 90f, bool _snapping = false)
		{
			// _snapping is ignored here as well.
			int jolts = Mathf.Max(1, Mathf.RoundToInt(_vibrato * _duration));
			int jolt = -1;
			float angle = (float)DOTween.s_random.NextDouble() * 360f;
			TweenerCore<Vector3> tween = new TweenerCore<Vector3>(() => _target.localPosition, _v => _target.localPosition = _v, Vector3.zero, _duration, (_s, _e, _x) =>
			{
				if (_x >= 1) { return _s; }
				int current = (int)(_x * jolts);
				if (current != jolt)
				{
					jolt = current;
					angle += 180f + ((float)DOTween.s_random.NextDouble() * 2f - 1f) * _randomness;
				}
				float a = angle * Mathf.Deg2Rad;
				return _s + new Vector3(Mathf.Cos(a), Mathf.Sin(a), 0) * (_strength * (1 - _x));
			}, _target);
			tween.m_ease = Ease.Linear;
			return tween;
		}

		#endregion

		#region Kill

		public static void DOKill(this Component _target, bool _complete = false)
		{
			foreach (Tween tween in DOTween.Find(_target))
			{
				if (ReferenceEquals(tween.m_target, _target)) { tween.Kill(_complete); }
			}
		}

		#endregion

		#region Helpers

		private static TweenerCore<float> Make(DOGetter<float> _getter, DOSetter<float> _setter, float _endValue, float _duration, object _target)
		{
			return new TweenerCore<float>(_getter, _setter, _endValue, _duration, DOTween.Lerp, _target);
		}

		private static TweenerCore<Vector3> Make(DOGetter<Vector3> _getter, DOSetter<Vector3> _setter, Vector3 _endValue, float _duration, object _target)
		{
			return new TweenerCore<Vector3>(_getter, _setter, _endValue, _duration, DOTween.Lerp, _target);
		}

		// A tween of an amount added in steps (_apply gets each step's difference).
		private static TweenerCore<Vector3> Blend(Vector3 _by, float _duration, Action<Vector3> _apply, Transform _target)
		{
			Vector3 applied = Vector3.zero;
			return new TweenerCore<Vector3>(() => Vector3.zero, _v =>
			{
				_apply(_v - applied);
				applied = _v;
			}, _by, _duration, DOTween.Lerp, _target);
		}

		#endregion
	}
}
