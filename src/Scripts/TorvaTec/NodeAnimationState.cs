/*
 * Four states of a node's animation: landing, starting, harvesting and off.
 */
namespace TorvaTec
{
	public enum NodeAnimationState
	{
		LANDING,
		STARTING,
		HARVESTING,
		OFF
	}
}
