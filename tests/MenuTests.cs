/*
 * Checks the first screens: the intro on a fresh save, the main menu's buttons and the settings
 * panel. Start begins a first run and ToMainMenu a later one; Restart quits and starts again on
 * the same save folder, so the asserts after it check what was saved.
 */
using DarkTonic.MasterAudio;
using LostPolygon.SwiftShadows;
using TorvaTec.Story;
using TorvaTec.UI;
using UnityEngine;
using Xunit;

namespace TorvaTec.Tests
{
	public class MenuTests : Screens
	{
		[Fact]
		public void J1_StartGoesToIntroThenMainMenuWithProgress()
		{
			// A fresh save folder starts in the intro.
			Start();
			Run("wait 1");
			Assert.Equal(Game.STATE_INTRO, State);

			PlayIntro();
			EndDialog();
			Assert.Contains(1, Data.DialogsTriggered);
			// After the restart the intro is skipped, because IntroWatched and the triggered
			// dialog 1 were saved.
			Restart();

			Assert.Equal(Game.STATE_MAIN_MENU, State);
			Assert.True(Active("GameUI/MainMenuPanel"));
			Assert.True(Data.IntroWatched);
			Assert.Contains(1, Data.DialogsTriggered);
		}

		[Fact]
		public void J2_IntroTellsStoryThenOpensPlanetMap()
		{
			Start();
			Run("wait 1");
			string[] pages = StoryManager.Instance.IntroData;
			TMPro.TextMeshProUGUI text = GameUI.Instance.IntroPanel.GetComponent<IntroPanel>().StoryText;
			// Each page types itself out: after 0.1 s only part of it is visible, after 5 s all of
			// it, and the state stays in the intro until Next is clicked; Next on the last page
			// opens the planet map. The InRange check needs every page to be at least two
			// characters long.
			for (int page = 0; page < pages.Length; page++)
			{
				Assert.Equal(pages[page], text.text);
				Run("wait 0.1");
				Assert.InRange(text.maxVisibleCharacters, 1, pages[page].Length - 1);
				Run("wait 5");
				Assert.Equal(pages[page].Length, text.maxVisibleCharacters);
				Assert.Equal(Game.STATE_INTRO, State);
				Run("click GameUI/IntroPanel/Next", "wait 0.1");
			}

			Assert.Equal(Game.STATE_PLANET_SELECTION, State);
			Assert.True(Data.IntroWatched);
			Run("wait 1");
			Assert.False(Active("GameUI/IntroPanel"));
		}

		[Fact]
		public void J3_MainMenuButtons()
		{
			ToMainMenu();
			Run("click GameUI/MainMenuPanel/BottomNavigation/Start", "wait 1");
			Assert.Equal(Game.STATE_PLANET_SELECTION, State);
			EndDialog();
			Run("click GameUI/PlanetSelectionPanel/BottomNavigation/Button0", "wait 1");
			Assert.Equal(Game.STATE_MAIN_MENU, State);

			Run("click GameUI/MainMenuPanel/BottomNavigation/Settings", "wait 1");
			Assert.Equal(Game.STATE_SETTINGS, State);
			Run("click GameUI/SettingsPanel/BottomNavigation/Back", "wait 1");

			Run("click GameUI/MainMenuPanel/BottomNavigation/Editor", "wait 1");
			Assert.Equal(Game.STATE_LEVEL_EDIT, State);
			Assert.True(Active("GameUI/LevelEditPanel"));
			Run("click GameUI/LevelEditPanel/OnBackToMainMenu", "wait 1");
			Assert.Equal(Game.STATE_MAIN_MENU, State);

			// Quit asks the host to quit at once, with no yes/no requester left showing.
			Run("click GameUI/MainMenuPanel/BottomNavigation/Quit");
			Assert.False(Active("GameUI/MainMenuPanel/YesNoRequester"));
			Assert.True(Host.QuitRequested);
		}

		[Fact]
		public void J4_Settings()
		{
			ToMainMenu();
			Run("click GameUI/MainMenuPanel/BottomNavigation/Settings", "wait 1");
			SettingsPanel settings = GameUI.Instance.SettingsPanel.GetComponent<SettingsPanel>();
			// Start builds a debug scene by default, so the debug panel with the cheats is shown.
			Assert.True(settings.DebugPanel.activeInHierarchy);
			Run("click GameUI/SettingsPanel/DebugPanel/CheatStars", "click GameUI/SettingsPanel/DebugPanel/CheatCurrency", "click GameUI/SettingsPanel/DebugPanel/CheatGear");
			Assert.Equal(10, (int)Data.NumStarsEarned);
			Assert.Equal("10", settings.StarsLabel.text);
			Assert.Equal("50", settings.CurrencyLabel.text);
			Assert.Equal("Gear Draws: 1", settings.GearLabel.text);
			// ResetSaveGame zeroes the coins and gear draws, and the labels follow at once.
			Run("click GameUI/SettingsPanel/DebugPanel/ResetSaveGame");
			Assert.Equal(0, (int)Data.SoftCurrency);
			Assert.Equal("0", settings.CurrencyLabel.text);
			Assert.Equal("Gear Draws: 0", settings.GearLabel.text);

			Run("set GameUI/SettingsPanel/MusicVolumeSlider 0.3", "set GameUI/SettingsPanel/SfxVolumeSlider 0.6");
			// Slider values become MasterAudio volumes, checked to three decimals, and the labels
			// show them as percentages: 0.3 reads 30%.
			Assert.Equal(0.3f, MasterAudio.PlaylistMasterVolume, 3);
			Assert.Equal(0.6f, MasterAudio.MasterVolumeLevel, 3);
			Assert.Equal("Music Volume:30%", settings.MusicVolumeSliderLabel.text);
			Assert.Equal("SFX Volume:60%", settings.SfxVolumeSliderLabel.text);
			// While the panel is open antiAliasing reads 2; after Back it reads 0 and the shadow
			// camera events are disabled.
			Run("set GameUI/SettingsPanel/LeftHandedToggle true", "set GameUI/SettingsPanel/BestQualityToggle false");
			Assert.True(Data.LeftHanded);
			Assert.Equal(2, QualitySettings.antiAliasing);
			Run("click GameUI/SettingsPanel/BottomNavigation/Back", "wait 1");
			Assert.Equal(Game.STATE_MAIN_MENU, State);
			Assert.Equal(0, QualitySettings.antiAliasing);
			Assert.False(Camera.main.GetComponent<ShadowsCameraEvents>().enabled);

			// After the restart the volumes and both toggles keep their values, so they were
			// saved.
			Restart();
			Assert.Equal(0.3f, MasterAudio.PlaylistMasterVolume, 3);
			Assert.Equal(0.6f, MasterAudio.MasterVolumeLevel, 3);
			Assert.True(Data.LeftHanded);
			Assert.False(Data.BestQuality);
		}
	}
}
