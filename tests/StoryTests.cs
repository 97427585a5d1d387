/*
 * Checks the story dialog through scripted input: when it opens, how the commander portraits slide
 * in and the text types out, how taps and Escape advance lines, and which dialog IDs get recorded.
 * The first test follows the intro dialog, then passes a hand-built dialog straight to
 * GameUI.ShowDialog. The second test plays levels to see which events trigger a dialog, and checks
 * that the recorded ID list holds no duplicates even when a dialog shows more than once.
 */
using TorvaTec.UI;
using Xunit;

namespace TorvaTec.Tests
{
	public class StoryTests : Screens
	{
		[Fact]
		public void J16_DialogOpensOnceCommandersSlideTextTypesTapOrBackAdvances()
		{
			PlayIntro();
			DialogPanel dialog = GameUI.Instance.DialogPanel.GetComponent<DialogPanel>();
			Assert.True(dialog.gameObject.activeSelf);
			Assert.Contains(1, Data.DialogsTriggered);
			// The current panel stays hidden (alpha 0) while the dialog covers it and returns to 1
			// once the dialog ends.
			Assert.Equal(0f, GameUI.Instance.CurrentPanel.alpha);

			Run("wait 0.6");
			Assert.True(dialog.Commanders[0].activeSelf);
			float start = dialog.Commanders[0].transform.localPosition.x;
			Run("wait 1.5");
			Assert.True(dialog.Commanders[0].transform.localPosition.x > start);
			// While the text is still typing, the visible character count must lie between 1 and
			// one less than the full text length.
			Assert.InRange(dialog.TextFieldLeft.maxVisibleCharacters, 1, dialog.TextFieldLeft.text.Length - 1);
			Run("wait 3");
			Assert.Equal(dialog.TextFieldLeft.text.Length, dialog.TextFieldLeft.maxVisibleCharacters);

			Run("tap 10 10", "wait 2");
			Assert.True(dialog.Commanders[1].activeSelf);
			Assert.StartsWith("And I am K-R51", dialog.TextFieldRight.text);
			// Escape advances a line the same way a tap does.
			Run("wait 4", "key Escape", "wait 2");
			Assert.StartsWith("Pick a planet", dialog.TextFieldLeft.text);
			EndDialog();
			Assert.False(dialog.gameObject.activeSelf);
			Assert.Equal(1f, GameUI.Instance.CurrentPanel.alpha);

			// Leaving planet selection and coming back must not reopen the dialog already shown.
			Run("click GameUI/PlanetSelectionPanel/BottomNavigation/Button0", "wait 1", "click GameUI/MainMenuPanel/BottomNavigation/Start", "wait 1");
			Assert.Equal(Game.STATE_PLANET_SELECTION, State);
			Assert.False(dialog.gameObject.activeSelf);

			// a first line with both commanders sliding in is told once, then the next line
			var both = new TorvaTec.Story.DialogData(9);
			both.AddDialogLine(new[] { "9", "0", "1", "L", "We both arrive." });
			both.AddDialogLine(new[] { "9", "0", "1", "R", "And I answer." });
			GameUI.Instance.ShowDialog(both);
			Run("wait 3");
			Assert.Equal("We both arrive.", dialog.TextFieldLeft.text);
			Run("tap 10 10", "wait 3");
			Assert.Equal("And I answer.", dialog.TextFieldRight.text);
		}

		[Fact]
		public void DialogTriggersOnceByStateAndPlanetOrRepeated()
		{
			ToMainMenu();
			WinTutorial();
			Assert.Contains(2, Data.DialogsTriggered);
			Run("tap " + PLANETS + "0", "wait 1", "click " + MAP_NAV + "0", "wait 1");
			Assert.Equal(Game.STATE_PLAYING, State);
			Assert.False(GameUI.Instance.DialogPanel.gameObject.activeSelf);
			// Key W wins the level, so the succeeded panel's Next button is available.
			Run("key W", "wait 1", "click GameUI/LevelSuceededPanel/BottomNavigation/Next", "wait 3");

			OpenGearSelection();
			for (int i = 0; i < 2; i++)
			{
				// Each pass fails a level with key L, and the dialog opens on both failures, yet
				// its ID is recorded once, leaving exactly 1, 2, 4 in that order.
				Run("click " + MAP_NAV + "0", "wait 1", "click " + MAP + "GearRequester/Continue", "wait 1");
				Assert.Equal(Game.STATE_PLAYING, State);
				Assert.False(GameUI.Instance.DialogPanel.gameObject.activeSelf);
				Run("key L", "wait 1");
				Assert.True(GameUI.Instance.DialogPanel.gameObject.activeSelf);
				EndDialog();
				Run("click GameUI/LevelFailedPanel/BottomNavigation/GearSelection", "wait 2");
			}
			Assert.Equal(new[] { 1, 2, 4 }, Data.DialogsTriggered);
		}
	}
}
