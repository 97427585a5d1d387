/*
 * Dynamic barriers use TEMPORAL, all others STATIC.
 */
namespace TorvaTec
{
	public enum BarrierType
	{
		STATIC,
		TEMPORAL
	}
}
