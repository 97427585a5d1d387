using TorvaTec.UI;

namespace TorvaTec.Tests
{
	// The screens a player reaches on the way to a job, played through the example's commands.
	public abstract class Screens : Play
	{
		/// <summary>
		/// Planet objects are addressed by this path plus an index, so PLANETS + "0" taps the first
		/// planet.
		/// </summary>
		protected const string PLANETS = "CameraRoot/PlanetSystem/SystemRoot/PlanetsRoot/Planets";
		/// <summary>
		/// Ends in a slash so that child names can be appended directly.
		/// </summary>
		protected const string MAP = "GameUI/PlanetSelectionPanel/";
		protected const string MAP_NAV = MAP + "BottomNavigation/Button";

		/// <summary>
		/// The state is read fresh on every access, so loops can poll it while commands run.
		/// </summary>
		protected static int State
		{
			get { return Game.Instance.GameFsm.GetState(); }
		}

		protected static PersistentPlayerData Data
		{
			get { return Game.Instance.Player.PersistentData; }
		}

		protected static bool Active(string _path)
		{
			return TorvaTec.Example.Commands.Find(_path).activeInHierarchy;
		}

		// a first run: the intro's pages clicked through until the planet map opens
		protected void PlayIntro()
		{
			Start();
			Run("wait 1");
			// The loop stops once the intro state is left, and is capped at 20 clicks so a stuck
			// intro cannot loop forever.
			for (int i = 0; i < 20 && State == Game.STATE_INTRO; i++)
			{
				Run("click GameUI/IntroPanel/Next", "wait 0.2");
			}
		}

		// taps until the open dialog is done
		protected void EndDialog()
		{
			// This is capped at 30 taps, and checks only the panel's own active flag.
			for (int i = 0; i < 30 && GameUI.Instance.DialogPanel.gameObject.activeSelf; i++)
			{
				Run("tap 10 10", "wait 0.5");
			}
		}

		// the game quits (saving) and starts again on the same save folder
		protected void Restart()
		{
			Run("quit");
			Start();
			Run("wait 1");
		}

		// a later run at the main menu
		protected void ToMainMenu()
		{
			// The intro has to be played first, so that the restart loads a save and lands on the
			// main menu.
			PlayIntro();
			Restart();
		}

		// from the main menu: the tutorial planet played and won (a star and coins), back on the planet map
		protected void WinTutorial()
		{
			Run("click GameUI/MainMenuPanel/BottomNavigation/Start", "wait 1", "tap " + PLANETS + "0", "wait 1", "click " + MAP_NAV + "0", "wait 1");
			EndDialog();
			Run("key W", "wait 1", "click GameUI/LevelSuceededPanel/BottomNavigation/Next", "wait 3");
		}

		// on the planet map: Ares's gear selection (the first one unlocks the first gear category)
		protected void OpenGearSelection()
		{
			Run("tap " + PLANETS + "1", "wait 1", "click " + MAP_NAV + "0", "wait 7");
		}

		// in Ares's gear selection: played without gear and lost, back to the gear selection
		protected void LoseAres()
		{
			Run("click " + MAP_NAV + "0", "wait 1", "click " + MAP + "GearRequester/Continue", "wait 1", "key L", "wait 1");
			EndDialog();
			Run("click GameUI/LevelFailedPanel/BottomNavigation/GearSelection", "wait 2");
		}

		// a later run with the tutorial won, the first gear category unlocked and Ares lost, then the cheats, at the shop
		protected void ToShop(params string[] _cheats)
		{
			ToMainMenu();
			WinTutorial();
			OpenGearSelection();
			LoseAres();
			// Two presses of the second navigation button take the player back to the main menu,
			// where Cheat starts.
			Run("click " + MAP_NAV + "1", "wait 1", "click " + MAP_NAV + "1", "wait 1");
			// The cheats are applied before Start, so they are in effect when the shop opens.
			Cheat(_cheats);
			Run("click GameUI/MainMenuPanel/BottomNavigation/Start", "wait 3");
			EndDialog();
			Run("click " + MAP + "ShopBar", "wait 1");
		}

		// the store pays (the test's switch) the commanders' and twice the lieutenants' package: the retron bar fills
		protected void PayToTransmission()
		{
			UnityEngine.Purchasing.UnityPurchasing.TestStorePays = true;
			// Package 2 is bought once and package 1 twice, each purchase followed by its reward
			// OK.
			foreach (int package in new[] { 2, 1, 1 })
			{
				Run("click GameUI/ShopPanel/BuyButtons" + package, "wait 5");
				OkReward("GameUI/ShopPanel/");
			}
			Run("wait 4");
		}

		// the OK of the shop's gear reward panel that shows
		protected void OkReward(string _shop)
		{
			// If the big reward panel is not active, the small one is assumed.
			Run("click " + _shop + (Active(_shop + "ShopGearRewardBig") ? "ShopGearRewardBig" : "ShopGearRewardSmall") + "/OkButton", "wait 1.5");
		}

		// the debug build's settings cheats, from the main menu and back
		protected void Cheat(params string[] _buttons)
		{
			Run("click GameUI/MainMenuPanel/BottomNavigation/Settings", "wait 0.5");
			foreach (string button in _buttons)
			{
				// With no buttons given, this only opens the settings and goes back.
				Run("click GameUI/SettingsPanel/DebugPanel/" + button);
			}
			Run("click GameUI/SettingsPanel/BottomNavigation/Back", "wait 0.5");
		}
	}
}
