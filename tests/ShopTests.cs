/*
 * Drives the shop screens end to end with scripted clicks and waits inherited from Screens. After
 * each step it checks coin balances, gear rewards, paid-mode points and button states. Each test
 * reaches the shop through cheat commands. Two of them pay into the developer transmission, whose
 * Ok button leads to the paid shop. The paid-shop test clears the reward list between purchases so
 * each count covers only the latest one, while the first test lets the count build up to 1, 2, 3.
 */
using System.Linq;
using TorvaTec.UI;
using UnityEngine.Purchasing;
using Xunit;

namespace TorvaTec.Tests
{
	public class ShopTests : Screens
	{
		/// <summary>
		/// Hierarchy path prefixes; element names are appended to them to build click targets and
		/// Active checks.
		/// </summary>
		private const string SHOP = "GameUI/ShopPanel/";
		private const string PAID = "GameUI/ShopPaidPanel/";

		[Fact]
		public void J13_ShopDrawsCoinsAdStorePackagesAndRetronBar()
		{
			ToShop("CheatStars", "CheatCurrency", "CheatCurrency", "CheatGear");
			ShopPanel shop = GameUI.Instance.ShopPanel.GetComponent<ShopPanel>();
			Assert.Equal(Game.STATE_SHOP, State);
			Assert.True(Active(SHOP + "ShopGearRewardSmall"));
			// No gacha draws remain queued while the arrival gear reward is showing.
			Assert.Empty(Data.GachaDraws);
			Run("wait 2");
			OkReward(SHOP);
			Assert.Single(Data.GearsRewarded);

			Assert.Equal("130", shop.SoftCurrency.text);
			// BuyButtons0 costs 100 coins (130 before, 30 after), and the button stays disabled
			// afterwards.
			Run("click " + SHOP + "BuyButtons0", "wait 2");
			Assert.Equal(30, (int)Data.SoftCurrency);
			Assert.False(shop.BuyButtons[0].interactable);
			OkReward(SHOP);
			Assert.Equal(2, Data.GearsRewarded.Count);

			// Watching an ad adds one gear reward and leaves paid-mode points at 3.
			Run("click " + SHOP + "ShowAd", "wait 2");
			Assert.Equal(3, (int)Data.PointsForPaidMode);
			OkReward(SHOP);
			Assert.Equal(3, Data.GearsRewarded.Count);

			// Each real-money package shows the waiting panel while the purchase runs and hides it
			// after a second; neither package changes points or gear.
			foreach (string package in new[] { "BuyButtons1", "BuyButtons2" })
			{
				Run("click " + SHOP + package);
				Assert.True(shop.WaitingPanel.activeSelf);
				Run("wait 1");
				Assert.False(shop.WaitingPanel.activeSelf);
				Assert.False(InAppPurchasesManager.Instance.PurchaseInProgress);
			}
			Assert.Equal(3, (int)Data.PointsForPaidMode);
			Assert.Equal(3, Data.GearsRewarded.Count);
			Run("wait 3");
			// With points still at 3, the first Retron bar fill is compared to 3/375 to four
			// decimal places.
			Assert.Equal(3f / 375f, shop.RetronProgressBars[0].fillAmount, 4);

			PayToTransmission();
			// Paying adds 1500 points to the 3 earned so far and switches to the transmission
			// state.
			Assert.Equal(1503, (int)Data.PointsForPaidMode);
			Assert.Equal(Game.STATE_DEVELOPER_TRANSMISSION, State);
		}

		[Fact]
		public void J15_DeveloperTransmissionOkOpensPaidShop()
		{
			ToShop("CheatStars");
			PayToTransmission();
			Assert.True(Active("GameUI/DeveloperTransmissionPanel"));
			Run("click GameUI/DeveloperTransmissionPanel/Ok", "wait 1");
			Assert.True(Data.DeveloperTransmisson);
			Assert.Equal(Game.STATE_SHOP_PAID, State);
			// The flag is asserted again after Restart to check that it carries over.
			Restart();
			Assert.True(Data.DeveloperTransmisson);
		}

		[Fact]
		public void J14_PaidShopGearForCoinsWithGuaranteedRarities()
		{
			// The stars cheat followed by 28 currency cheats gives the 1430 coins checked once the
			// paid shop opens.
			ToShop(Enumerable.Repeat("CheatCurrency", 28).Prepend("CheatStars").ToArray());
			PayToTransmission();
			Run("click GameUI/DeveloperTransmissionPanel/Ok", "wait 1");
			ShopPanelPaid shop = GameUI.Instance.ShopPaidPanel.GetComponent<ShopPanelPaid>();
			Assert.Equal(1430, (int)Data.SoftCurrency);
			// Clearing here makes the next checks count only the following purchase.
			Data.ClearGearsRewarded();

			// BuyButtons1 costs 300 (1430 to 1130) and must yield at least one gear of rarity 2 or
			// higher.
			Run("click " + PAID + "BuyButtons1", "wait 4");
			Assert.Equal(1130, (int)Data.SoftCurrency);
			Assert.Contains(Data.GearsRewarded, _id => GachaManager.Instance.GearPool[_id].Rarity >= 2);
			OkReward(PAID);
			Data.ClearGearsRewarded();
			// draws still pending open with the package; the guarantee replaces as much gear as it adds
			Data.GearCatergoriesUnlocked = 3;
			GachaManager.Instance.GearCategoryUnlocked();
			Data.AddGachaDraws(GachaManager.DRAW_GACHA_BUY, 9);
			// BuyButtons2 costs 1000 (1130 to 130); the 21 rewards include the nine draws queued
			// just before, and at least two must have rarity 3 or higher.
			Run("click " + PAID + "BuyButtons2", "wait 5");
			Assert.Equal(130, (int)Data.SoftCurrency);
			Assert.True(Data.GearsRewarded.Count(_id => GachaManager.Instance.GearPool[_id].Rarity >= 3) >= 2);
			Assert.Equal(21, Data.GearsRewarded.Count);
			// Both higher packages are disabled after being bought.
			Assert.False(shop.BuyButtons[1].interactable);
			Assert.False(shop.BuyButtons[2].interactable);
			OkReward(PAID);
			Data.ClearGearsRewarded();
			// BuyButtons0 costs 100 (130 to 30) and yields a single gear.
			Run("click " + PAID + "BuyButtons0", "wait 2");
			Assert.Equal(30, (int)Data.SoftCurrency);
			Assert.Single(Data.GearsRewarded);
			Assert.False(shop.BuyButtons[0].interactable);
			OkReward(PAID);

			Run("click " + PAID + "BottomNavigation/Back", "wait 1");
			Assert.Equal(Game.STATE_PLANET_SELECTION, State);
		}
	}
}
