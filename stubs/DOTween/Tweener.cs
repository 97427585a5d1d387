// Stand-in for DOTween's DG.Tweening: a tween of one value (see TweenerCore).
namespace DG.Tweening
{
	public abstract class Tweener : Tween
	{
		internal abstract void SetFrom();
	}
}
