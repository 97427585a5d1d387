/*
 * Names the two sides a bar can fill toward.
 */
namespace TorvaTec.UI
{
	public enum BarFillDirection
	{
		Left,
		Right
	}
}
