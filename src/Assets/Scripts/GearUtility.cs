/*
 * Exposes the gacha manager's rarity count under GearUtility.
 */
namespace TorvaTec
{
	public static class GearUtility
	{
		public const int NUM_RARITIES = GachaManager.NUM_RARITIES;
	}
}
