/*
 * Gives the pause screen's navigation a resume button and a give-up button. Resume returns to the
 * previous FSM state, but only while the playfield is still playing. Give up destroys the
 * playfield and goes to the level editor when the previous state was a test level, and otherwise
 * to planet selection.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

namespace TorvaTec.UI
{
	public class PausePanel : MonoBehaviour
	{
		#region Private Member

		private readonly System.Action[] m_buttonMethodsToInit = new System.Action[] { Button_Resume, Button_Giveup };

		#endregion

		private void Start()
		{
			BottomNavigation navigation = GetComponentInChildren<BottomNavigation>();
			navigation.InitButtons(m_buttonMethodsToInit);
			navigation.ShowButtons();
		}

		#region Button Callbacks

		public static void Button_Resume()
		{
			if (Game.Instance.Playfield.GameStatus != Playfield.GAMESTATUS_PLAYING)
			{
				return;
			}

			MasterAudio.PlaySoundAndForget("ui_button");
			Game.Instance.GameFsm.SetState(Game.Instance.GameFsm.GetLastState());
		}

		public static void Button_Giveup()
		{
			Game game = Game.Instance;
			bool testLevel = game.GameFsm.GetLastState() == Game.STATE_TEST_LEVEL;

			game.Playfield.Destroy();

			MasterAudio.PlaySoundAndForget("ui_button_back");
			game.GameFsm.SetState(testLevel ? Game.STATE_LEVEL_EDIT : Game.STATE_PLANET_SELECTION);
		}

		#endregion
	}
}
