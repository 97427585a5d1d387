/*
 * Plays the planet map from a later run at the main menu and checks what it shows: galaxy and
 * system locks with their tooltips, the stars and coins labels, the choice of a planet, and the
 * gear selection in front of a level. Each test clicks and taps UI paths built from the PLANETS,
 * MAP and MAP_NAV constants of Screens and from GALAXIES here, then reads the results through the
 * Map property. The steps depend on their order: the waits let screen changes finish before the
 * asserts, and EndDialog taps away any dialog before the next click.
 */
using System.Globalization;
using System.Linq;
using TorvaTec.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace TorvaTec.Tests
{
	public class MapTests : Screens
	{
		/// <summary>
		/// Tests append an index in brackets and a button path, as in GALAXIES + "[1]/Buttons0", to
		/// reach one galaxy's system button and its lock.
		/// </summary>
		private const string GALAXIES = MAP + "GalaxySelection/GalaxyScrollRect/List/GalaxyItem(Clone)";

		/// <summary>
		/// Fetched with GetComponent on every read, so each assert sees the panel as the preceding
		/// Run steps left it.
		/// </summary>
		private static PlanetSelectionPanel Map
		{
			get { return GameUI.Instance.PlanetSelectionPanel.GetComponent<PlanetSelectionPanel>(); }
		}

		[Fact]
		public void J5_PlanetMapGalaxiesSystemsLocksAndShopBar()
		{
			ToMainMenu();
			// on a device with a comma as decimal separator the sizes read as written
			CultureInfo culture = CultureInfo.CurrentCulture;
			// Only the click that opens the map runs under de-DE; the saved culture is put back
			// right after, so the asserts run on the culture the test started with.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			Run("click GameUI/MainMenuPanel/BottomNavigation/Start", "wait 1");
			CultureInfo.CurrentCulture = culture;
			Assert.Equal(1.2f, Map.PlanetSystem.PlanetDatabase[2].Size);
			// With no stars the label reads 0 of 40 and the shop bar is fully transparent; after
			// the cheats the same checks read 10/40, 50 coins and alpha 1.
			Assert.Equal("0/40", Map.StarsLabel.text);
			Assert.Equal(0f, Map.ShopBar.alpha);
			Assert.True(Active(GALAXIES + "[0]/Buttons1/Lock1"));
			// A locked system answers a click with a tooltip naming the stars it needs: 4 here, 12
			// and 24 for the systems clicked later.
			Run("click " + GALAXIES + "[0]/Buttons1", "wait 0.5");
			Assert.Equal("Collect <sprite=0> 4 to unlock that system!", Map.ToolTip.Text.text);
			Assert.True(Active(PLANETS + "1/Lock"));
			// Button0 of the map's navigation leads back to the main menu, where the cheats are
			// reached.
			Run("click " + MAP_NAV + "0", "wait 1");

			Cheat("CheatStars", "CheatCurrency");
			Run("click GameUI/MainMenuPanel/BottomNavigation/Start", "wait 0.5");
			Assert.True(Active(PLANETS + "1/Lock"));
			Assert.True(Active(GALAXIES + "[0]/Buttons1/Lock1"));
			Assert.True(Active(GALAXIES + "[1]/Buttons0/Lock0"));
			// Right after the map reopens it still shows the old locks; after this wait and the
			// dialog, galaxy 1's first system is open, its second is still locked, galaxy 0's
			// second system is open, and the map stands on galaxy 1.
			Run("wait 12");
			EndDialog();
			Assert.True(Active(GALAXIES + "[1]/Buttons1/Lock1"));
			Assert.False(Active(GALAXIES + "[1]/Buttons0/Lock0"));
			Assert.False(Active(GALAXIES + "[0]/Buttons1/Lock1"));
			Assert.Equal(1, Map.ActiveGalaxy);
			Assert.Equal("10/40", Map.StarsLabel.text);
			Assert.Equal("50", Map.CurrencyLabel.text);
			Assert.Equal(1f, Map.ShopBar.alpha);
			Run("click " + GALAXIES + "[1]/Buttons1", "wait 0.5");
			Assert.Equal("Collect <sprite=0> 12 to unlock that system!", Map.ToolTip.Text.text);
			Run("click " + GALAXIES + "[1]/Buttons0", "wait 2");
			Assert.Equal(5, Map.PlanetSystem.SystemData.Id);

			// A swipe right from system 5 crosses back into galaxy 0 and lands on system 4.
			Run("swipe right", "wait 2");
			Assert.Equal(4, Map.PlanetSystem.SystemData.Id);
			Assert.Equal(0, Map.ActiveGalaxy);
			Assert.Equal("Draco Major", Map.PlanetSystem.Planets[0].NameLabel.text);
			Assert.False(Active(PLANETS + "0/Lock"));
			Assert.True(Active(PLANETS + "0/New"));
			Assert.Equal(3, Map.PlanetSystem.Planets[0].Stars.Count(_s => _s.gameObject.activeSelf));
			Run("click " + MAP + "GalaxySelection/SystemArrowRight", "wait 2");
			Assert.Equal(1, Map.ActiveGalaxy);
			// Two right-arrow clicks from galaxy 0 reach galaxy 2, where the arrow is no longer
			// interactable.
			Run("click " + MAP + "GalaxySelection/SystemArrowRight", "wait 2", "click " + GALAXIES + "[2]/Buttons3", "wait 0.5");
			Assert.Equal(2, Map.ActiveGalaxy);
			Assert.False(Map.SystemArrowRight.GetComponent<Button>().interactable);
			Assert.Equal("Collect <sprite=0> 24 to unlock that system!", Map.ToolTip.Text.text);

			Run("click " + MAP + "ShopBar", "wait 1");
			Assert.Equal(Game.STATE_SHOP, State);
		}

		[Fact]
		public void J6_PlanetChoice()
		{
			ToMainMenu();
			Run("click GameUI/MainMenuPanel/BottomNavigation/Start", "wait 1", "tap " + PLANETS + "1", "wait 0.3");
			// A locked planet answers a tap by scaling its lock away from one, and opens neither
			// the info panel nor a planet visual.
			Assert.NotEqual(Vector3.one, Map.PlanetSystem.Planets[1].Lock.transform.localScale);
			Assert.False(Active(MAP + "PlanetInfo"));
			Assert.Null(Map.PlanetVisual);

			Run("tap " + PLANETS + "0", "wait 1");
			Assert.True(Active(MAP + "PlanetInfo"));
			Assert.Equal("Sol Terra", Map.PlanetInfo.NameLabel.text);
			// Tapping the planet at index 0 sets Game.Instance.Planet to 1.
			Assert.Equal(1, Game.Instance.Planet);
			Assert.True(Active(MAP_NAV + "1"));

			// A tap at screen point 540,1850, away from the planets, closes the info panel and
			// hides navigation button 1 again.
			Run("tap 540 1850", "wait 1");
			Assert.False(Active(MAP + "PlanetInfo"));
			Assert.False(Active(MAP_NAV + "1"));

			Run("tap " + PLANETS + "0", "wait 1", "click " + MAP_NAV + "1", "wait 1");
			Assert.Equal(Game.STATE_MAIN_MENU, State);
		}

		[Fact]
		public void J7_GearChoice()
		{
			ToMainMenu();
			Run("click GameUI/MainMenuPanel/BottomNavigation/Start", "wait 1", "tap " + PLANETS + "0", "wait 1", "click " + MAP_NAV + "0", "wait 1");
			Assert.Equal(Game.STATE_PLAYING, State);
			EndDialog();
			// Key W wins the level and, further down, key L loses it; Next on the success panel
			// returns to the map.
			Run("key W", "wait 1", "click GameUI/LevelSuceededPanel/BottomNavigation/Next", "wait 3");

			// Opening the gear selection here unlocks category 0, so exactly one category and one
			// gear counter show 1x.
			OpenGearSelection();
			GearSelectionPanel gear = Map.GearSelection;
			Assert.True(Map.GearSelectionMode);
			Assert.Equal(1, (int)Data.GearCatergoriesUnlocked);
			Assert.Equal("1x", gear.GearCategoryCounter[0].text);
			Assert.Equal("1x", gear.GearRarityCounter[0].text);
			Assert.True(gear.CategoryLocks[1].activeSelf);
			Run("click " + MAP + "GearSelection/GearCategories1", "wait 0.5");
			Assert.Equal("Defense Kit<sprite=0> 4 to unlock!", Map.ToolTip.Text.text);
			// Clicking the locked category shows only its tooltip and leaves category 0's toggle
			// off.
			Assert.False(gear.GearCategories[0].GetComponent<Toggle>().isOn);
			Run("click " + MAP + "GearSelection/GearCategories0", "longtap " + MAP + "GearSelection/GearRarities0");
			Assert.True(Map.GearCardToolTip.gameObject.activeSelf);
			Assert.Equal(GachaManager.Instance.GearPool[1].Name, Map.GearCardToolTip.HeaderName.text);

			// Starting with no gear selected opens the gear requester with a back button; after a
			// loss the same requester offers GetMoreGear, which leads to the shop.
			Run("click " + MAP_NAV + "0", "wait 1");
			Assert.True(Map.GearRequesterPanel.BackButton.activeSelf);
			Run("click " + MAP + "GearRequester/BackButton", "wait 1");
			Assert.False(Active(MAP + "GearRequester"));
			Run("set " + MAP + "GearSelection/GearRarities0 true", "click " + MAP_NAV + "0", "wait 1");
			Assert.Equal(Game.STATE_PLAYING, State);
			Assert.Equal(1, Game.Instance.Player.CurrentGear.Id);
			Assert.All(Game.Instance.Player.ActiveCards, _c => Assert.Contains(_c, GachaManager.Instance.GearPool[1].Gear));
			// Playing with gear 1 uses it up, so the saved gears no longer hold it.
			Assert.False(Data.Gears.ContainsKey(1));

			Run("key L", "wait 1");
			EndDialog();
			Run("click GameUI/LevelFailedPanel/BottomNavigation/GearSelection", "wait 2");
			Assert.True(Map.GearSelectionMode);
			Run("click " + MAP_NAV + "0", "wait 1");
			Assert.True(Map.GearRequesterPanel.GetMoreGear.activeSelf);
			Run("click " + MAP + "GearRequester/GetMoreGear", "wait 1");
			Assert.Equal(Game.STATE_SHOP, State);

			Run("click GameUI/ShopPanel/ShowAd", "wait 3");
			// the won gear's cards, shown again while they fade out, stay
			const string WON = "set GameUI/ShopPanel/ShopGearRewardSmall/Gear/gear_0 ";
			Run(WON + "true", "wait 0.5", "tap 10 10", WON + "false", WON + "true", "wait 0.5");
			Assert.True(Map.GearCardToolTip.gameObject.activeSelf);
			OkReward("GameUI/ShopPanel/");
			// Single also asserts that the ad rewarded exactly one gear.
			int rewarded = Data.GearsRewarded.Single();
			Data.AddGear(1);
			// Back on the map, the rewarded list is emptied and the rewarded gear is counted once
			// in Gears.
			Run("click GameUI/ShopPanel/BottomNavigation/Back", "wait 3");
			Assert.True(Map.GearSelectionMode);
			Assert.Empty(Data.GearsRewarded);
			Assert.Equal(1, (int)Data.Gears[rewarded]);

			const string RARITY = "click " + MAP + "GearSelection/GearRarities";
			// Clicking rarities 0, 1, 0 leaves 0 on and 1 off with gear 1 selected; a further
			// click on 0 turns every rarity off and clears the selection.
			Run(RARITY + "0", RARITY + "1", RARITY + "0");
			Assert.False(gear.GearRarities[1].GetComponent<Toggle>().isOn);
			Assert.Equal(1, gear.SelectedGearData.Id);
			Run(RARITY + "0");
			Assert.Null(gear.SelectedGearData);
			Assert.DoesNotContain(gear.GearRarities, _r => _r.GetComponent<Toggle>().isOn);
			Run(RARITY + "1", "click " + MAP_NAV + "0", "wait 1");
			Assert.Equal(rewarded, Game.Instance.Player.CurrentGear.Id);
		}
	}
}
