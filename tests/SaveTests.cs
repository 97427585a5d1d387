/*
 * Checks the ways progress is stored and restored: a web upload and download, PlayerPrefs, the
 * save file on disk, and a full reset when a protected value has been tampered with. Restart, a
 * second Start or the ResetSaveGame cheat drops the progress held in memory first, so each assert
 * reads what was actually stored.
 */
using System.IO;
using CodeStage.AntiCheat.ObscuredTypes;
using Xunit;

namespace TorvaTec.Tests
{
	public class SaveTests : Screens
	{
		[Fact]
		public void J18_ProgressSavedAndRestored_WebRoundTrip()
		{
			PlayIntro();
			EndDialog();
			Run("click GameUI/PlanetSelectionPanel/BottomNavigation/Button0", "wait 1");
			Cheat("CheatStars", "CheatCurrency", "CheatGear");
			Run("click GameUI/MainMenuPanel/BottomNavigation/Settings", "set GameUI/SettingsPanel/LeftHandedToggle true", "click GameUI/SettingsPanel/BottomNavigation/Back");
			Restart();
			Assert.Equal(10, (int)Data.NumStarsEarned);
			Assert.Equal(50, (int)Data.SoftCurrency);
			Assert.Equal(1, (int)Data.GachaDraws[GachaManager.DRAW_GACHA_BUY]);
			Assert.Contains(1, Data.DialogsTriggered);
			Assert.True(Data.LeftHanded);

			SaveGameManager saves = SaveGameManager.Instance;
			// Web saves go to a folder inside the test's own save folder.
			ES2Web.ServerPath = Path.Combine(m_saveFolder, "web");
			var writer = ES2Writer.Create("web", new ES2Settings(ES2Settings.SaveLocation.Memory));
			Data.Save(writer);
			GachaManager.Instance.SaveDrawPools(writer);
			// SaveToWeb runs as a coroutine; the 0.1 s wait lets it finish before the reset wipes
			// the progress it wrote.
			saves.StartCoroutine(saves.SaveToWeb(writer));
			Run("wait 0.1", "click GameUI/MainMenuPanel/BottomNavigation/Settings", "click GameUI/SettingsPanel/DebugPanel/ResetSaveGame");
			Assert.Equal(0, (int)Data.SoftCurrency);
			saves.StartCoroutine(saves.LoadFromWeb());
			Run("wait 0.1");
			Assert.Equal(50, (int)Data.SoftCurrency);
			Assert.Equal(10, (int)Data.NumStarsEarned);
			Assert.True(Data.IntroWatched);

			// PlayerPrefs keep the progress apart from the save file
			saves.SaveToPlayerPrefs();
			// Saving to PlayerPrefs writes no defaultFile.txt into the save folder.
			Assert.False(File.Exists(Path.Combine(m_saveFolder, "defaultFile.txt")));
			Run("click GameUI/SettingsPanel/DebugPanel/ResetSaveGame");
			Assert.Equal(0, (int)Data.SoftCurrency);
			saves.LoadFromPlayerPrefs();
			Assert.Equal(50, (int)Data.SoftCurrency);
			Assert.Equal(10, (int)Data.NumStarsEarned);
		}

		[Fact]
		public void J20_TamperedValueResetsSaveAndRestartsAtInit()
		{
			ToMainMenu();
			Cheat("CheatCurrency");
			// The value is tampered with on a copy, and the copy is then assigned back into the
			// saved data.
			ObscuredInt coins = Data.SoftCurrency;
			coins.Tamper(100000);
			Data.SoftCurrency = coins;

			// Opening the settings after the tampering lands in the intro with the coins at zero
			// and the intro unwatched.
			Run("click GameUI/MainMenuPanel/BottomNavigation/Settings", "wait 1");
			Assert.Equal(Game.STATE_INTRO, State);
			Assert.Equal(0, (int)Data.SoftCurrency);
			Assert.False(Data.IntroWatched);
			// The reset was saved as well, so a restart still opens in the intro.
			Restart();
			Assert.Equal(Game.STATE_INTRO, State);
		}

		[Fact]
		public void SaveGameRoundTrip()
		{
			Start();
			Run("wait 0.1");
			PersistentPlayerData data = Data;
			// Each field gets its own value, so two fields swapped on saving or loading would fail
			// the asserts.
			data.SoftCurrency = 7;
			data.PointsForPaidMode = 8;
			data.NumStarsEarned = 9;
			data.NumStarsInPlanetSelection = 4;
			data.GearCatergoriesUnlocked = 2;
			data.LastSelectedSystem = 5;
			data.DeveloperTransmisson = true;
			data.BestQuality = false;
			data.TempSfxVolume = 0.25f;
			data.AddGear(3, 2);
			data.AddGachaDraws(2, 4);
			data.SetDifficultyForPlanet(6, 1);
			data.AddGearsRewarded(11);
			data.AddPlayedLevel(2);
			data.AddDialogTriggered(3);
			SaveGameManager.Instance.Save();
			Assert.True(File.Exists(Path.Combine(m_saveFolder, "sg_nc.dat")));

			// A second Start builds a new data object, so every value asserted below was read back
			// from sg_nc.dat.
			Start();
			Run("wait 0.1");
			Assert.NotSame(data, Data);
			Assert.Equal(new[] { 7, 8, 9, 4, 2, 5 }, new int[] { Data.SoftCurrency, Data.PointsForPaidMode, Data.NumStarsEarned, Data.NumStarsInPlanetSelection,
				Data.GearCatergoriesUnlocked, Data.LastSelectedSystem });
			Assert.True(Data.DeveloperTransmisson);
			Assert.False(Data.BestQuality);
			Assert.Equal(0.25f, Data.TempSfxVolume);
			Assert.Equal(2, (int)Data.Gears[3]);
			Assert.Equal(4, (int)Data.GachaDraws[2]);
			Assert.Equal(1, (int)Data.LevelDifficulty[6]);
			Assert.Equal(new[] { 11 }, Data.GearsRewarded);
			Assert.Equal(new[] { 2 }, Data.LevelsPlayed);
			Assert.Equal(new[] { 3 }, Data.DialogsTriggered);
		}
	}
}
