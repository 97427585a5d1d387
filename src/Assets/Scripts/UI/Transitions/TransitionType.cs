/*
 * Two values that tell a transition going in from one going out.
 */
namespace TorvaTec.UI
{
	public enum TransitionType
	{
		TRANSITION_IN,
		TRANSITION_OUT
	}
}
