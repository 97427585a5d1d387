/*
 * Presses Escape on each screen of one scripted session and asserts where it leads: a quit
 * requester on the main menu, back to the main menu from settings and planet selection, pause and
 * then planet selection from a level, planet selection from the win, lose and shop screens, and
 * gear selection mode closed on the map. Each block starts from the state the block before it
 * left.
 */
using TorvaTec.UI;
using Xunit;

namespace TorvaTec.Tests
{
	public class BackKeyTests : Screens
	{
		[Fact]
		public void J19_EscapeOnEachScreen()
		{
			ToMainMenu();
			Run("key Escape", "wait 0.5");
			Assert.True(Active("GameUI/MainMenuPanel/YesNoRequester"));
			Run("click GameUI/MainMenuPanel/YesNoRequester/No", "click GameUI/MainMenuPanel/BottomNavigation/Settings", "wait 0.5", "key Escape", "wait 0.5");
			Assert.Equal(Game.STATE_MAIN_MENU, State);
			Run("click GameUI/MainMenuPanel/BottomNavigation/Start", "wait 1", "key Escape", "wait 0.5");
			Assert.Equal(Game.STATE_MAIN_MENU, State);

			Run("click GameUI/MainMenuPanel/BottomNavigation/Start", "wait 1", "tap " + PLANETS + "0", "wait 1", "click " + MAP_NAV + "0", "wait 1");
			EndDialog();
			Run("key Escape", "wait 0.5");
			Assert.Equal(Game.STATE_PAUSED, State);
			Run("key Escape", "wait 1");
			Assert.Equal(Game.STATE_PLANET_SELECTION, State);
			// The second Escape leaves the level altogether, so the playfield must no longer be
			// initialized.
			Assert.False(Game.Instance.Playfield.Initialized);
			Run("tap 540 1850", "tap " + PLANETS + "0", "wait 1", "click " + MAP_NAV + "0", "wait 1", "key W", "wait 1");
			Assert.Equal(Game.STATE_LEVEL_SUCCEEDED, State);
			Run("key Escape", "wait 3");
			Assert.Equal(Game.STATE_PLANET_SELECTION, State);

			PlanetSelectionPanel map = GameUI.Instance.PlanetSelectionPanel.GetComponent<PlanetSelectionPanel>();
			Run("tap 540 1850");
			OpenGearSelection();
			Assert.True(map.GearSelectionMode);
			Run("key Escape", "wait 1");
			Assert.False(map.GearSelectionMode);
			Run("click " + MAP_NAV + "0", "wait 1", "click " + MAP_NAV + "0", "wait 1", "click " + MAP + "GearRequester/Continue", "wait 1", "key L", "wait 1");
			EndDialog();
			Assert.Equal(Game.STATE_LEVEL_FAILED, State);
			Run("key Escape", "wait 2");
			Assert.Equal(Game.STATE_PLANET_SELECTION, State);
			// A level lost after being started from gear selection returns to the map with that
			// mode switched back on.
			Assert.True(map.GearSelectionMode);

			Run("click " + MAP + "GearSelection/Shop", "wait 1");
			Assert.Equal(Game.STATE_SHOP, State);
			PayToTransmission();
			Run("key Escape", "wait 1");
			// After paying, Escape in the shop first moves to the paid state with the transmission
			// flag set, and only the second Escape leaves the shop.
			Assert.True(Data.DeveloperTransmisson);
			Assert.Equal(Game.STATE_SHOP_PAID, State);
			Run("key Escape", "wait 1");
			Assert.Equal(Game.STATE_PLANET_SELECTION, State);
		}
	}
}
