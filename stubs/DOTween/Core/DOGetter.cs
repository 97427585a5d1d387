// Stand-in for DOTween's DG.Tweening.Core: the getter and setter delegates of DOTween.To.
namespace DG.Tweening.Core
{
	public delegate T DOGetter<out T>();

	public delegate void DOSetter<in T>(T _value);
}
