/*
 * Holds the shop's product id for the commanders gear item and the paths of its big and small
 * reward prefabs.
 */
namespace TorvaTec
{
	public static class Constants
	{
		public const string SHOP_PRODUCT_ID_COMMANDERS_GEAR = "net.zalrenia.neowars_consumable_1";
		public const string SHOP_REWARD_PREFAB_PATH_BIG = "UIPrefabs/UIStatePanels/SubPanels/ShopGearRewardBig";
		public const string SHOP_REWARD_PREFAB_PATH_SMALL = "UIPrefabs/UIStatePanels/SubPanels/ShopGearRewardSmall";
	}
}
