/*
 * The four sides, left, right, top and bottom, that name a transition's direction.
 */
namespace TorvaTec.UI
{
	public enum TransitionDirection
	{
		LEFT,
		RIGHT,
		TOP,
		BOTTOM
	}
}
