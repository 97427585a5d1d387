// Stand-in for DOTween's DG.Tweening: the enums the callers set (ease curves, loop, rotate and path modes).
namespace DG.Tweening
{
	public delegate void TweenCallback();

	public enum Ease
	{
		Linear,
		OutQuad,
		InQuad,
		InCubic,
		OutCubic,
		InOutCubic,
		OutSine,
		InCirc,
		OutCirc,
		OutBack,
		OutBounce
	}

	public enum LoopType
	{
		Restart,
		Yoyo
	}

	public enum RotateMode
	{
		Fast,
		FastBeyond360,
		LocalAxisAdd
	}

	public enum PathType
	{
		CatmullRom
	}

	public enum PathMode
	{
		Full3D
	}
}
