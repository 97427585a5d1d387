// Stand-in for DOTween's DG.Tweening.Core: the ease curves.
using UnityEngine;

namespace DG.Tweening.Core
{
	internal static class EaseManager
	{
		public static float Evaluate(Ease _ease, float _t, float _overshoot)
		{
			if (_t <= 0) { return 0; }
			if (_t >= 1) { return 1; }
			float u = _t - 1;
			switch (_ease)
			{
				case Ease.OutQuad: return _t * (2 - _t);
				case Ease.InQuad: return _t * _t;
				case Ease.InCubic: return _t * _t * _t;
				case Ease.OutCubic: return u * u * u + 1;
				case Ease.InOutCubic: return _t < 0.5f ? 4 * _t * _t * _t : 4 * u * u * u + 1;
				case Ease.OutSine: return Mathf.Sin(_t * Mathf.PI * 0.5f);
				case Ease.InCirc: return 1 - Mathf.Sqrt(1 - _t * _t);
				case Ease.OutCirc: return Mathf.Sqrt(1 - u * u);
				case Ease.OutBack: return u * u * ((_overshoot + 1) * u + _overshoot) + 1;
				case Ease.OutBounce: return Bounce(_t);
				// In this stub, an ease not listed here runs linearly; DOTween itself computes
				// each of its eases, such as InOutQuad, InSine and OutElastic.
				default: return _t;
			}
		}

		private static float Bounce(float _t)
		{
			const float K = 7.5625f;
			if (_t < 1 / 2.75f) { return K * _t * _t; }
			if (_t < 2 / 2.75f) { _t -= 1.5f / 2.75f; return K * _t * _t + 0.75f; }
			if (_t < 2.5f / 2.75f) { _t -= 2.25f / 2.75f; return K * _t * _t + 0.9375f; }
			_t -= 2.625f / 2.75f;
			return K * _t * _t + 0.984375f;
		}
	}
}
