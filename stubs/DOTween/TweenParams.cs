// Stand-in for DOTween's DG.Tweening: settings kept apart and given to tweens with SetAs.
namespace DG.Tweening
{
	public class TweenParams
	{
		internal int m_loops = 1;
		internal LoopType m_loopType;

		public TweenParams SetLoops(int _loops, LoopType _loopType)
		{
			m_loops = _loops;
			m_loopType = _loopType;
			return this;
		}
	}
}
