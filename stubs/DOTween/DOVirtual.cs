// Stand-in for DOTween's DG.Tweening: virtual tweens (a delayed call).
using DG.Tweening.Core;

namespace DG.Tweening
{
	public static class DOVirtual
	{
		public static Tween DelayedCall(float _delay, TweenCallback _callback, bool _ignoreTimeScale = true)
		{
			float unused = 0;
			TweenerCore<float> tween = new TweenerCore<float>(() => unused, _v => unused = _v, 1, _delay, DOTween.Lerp, null);
			tween.m_ease = Ease.Linear;
			tween.m_ignoreTimeScale = _ignoreTimeScale;
			tween.m_onComplete = _callback;
			return tween;
		}
	}
}
