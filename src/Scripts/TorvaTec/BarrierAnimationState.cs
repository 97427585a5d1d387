/*
 * ACTIVE scales the wall up, NOT_ACTIVE scales it to zero.
 */
namespace TorvaTec
{
	public enum BarrierAnimationState
	{
		ACTIVE,
		NOT_ACTIVE
	}
}
