/*
 * Main menu that binds its bottom navigation buttons to start, settings, quit and editor actions;
 * all but quit play a click sound and switch the game state. A yes/no requester is loaded from
 * Resources on first enable, kept in a static field shared by every instance, and used by QuitGame
 * to confirm before quitting.
 */
#region Using declarations

using UnityEngine;

using TMPro;
using DarkTonic.MasterAudio;
using LORVIVIOLib;
using LORVIVIOLib.utility;

#endregion

namespace TorvaTec.UI
{
	/// <summary>
	/// Main Menu panel.
	/// </summary>
	public class MainMenuPanel : MonoBehaviour
	{
		private readonly System.Action[] m_buttonMethodsToInit = new System.Action[] { Button_Start, Button_Settings2, Button_Quit, Button_Editor2 }; //order is important -> must match the enum of the prefab!
		private static YesNoRequesterPanel m_yesNoRequester;

		#region ProtectedFields

		#endregion

		#region PrivateFields

		#endregion

		#region UnityMethods

		private void OnEnable()
		{
			// Created only once; later enables reuse the static instance, which starts hidden and
			// sits 330 units below its anchor.
			if (m_yesNoRequester == null)
			{
				m_yesNoRequester = Utils.InstantiateFromResource<YesNoRequesterPanel>("UIPrefabs/UIStatePanels/SubPanels/YesNoRequesterPanel", transform, "YesNoRequester");
				m_yesNoRequester.gameObject.SetActive(false);
				Utils.ResetItemTransform(m_yesNoRequester.transform);
				m_yesNoRequester.rectTransform().anchoredPosition = new Vector3(0, -330, 0);
			}
		}

		private void Start()
		{
			var buttons = GetComponentInChildren<BottomNavigation>();
			buttons.InitButtons(m_buttonMethodsToInit);
			buttons.ShowButtons();
		}

		private void Update()
		{
		}
		#endregion

		#region Methods
		#region PublicMethods

		public static void Button_Quit()
		{
			Application.Quit();
		}

		public static void QuitGame()
		{
			// Requires an earlier OnEnable to have created the requester; Button_Quit runs only
			// when the player answers yes.
			m_yesNoRequester.Show("Do you really want to leave the game?", Button_Quit);
		}

		#endregion

		#region ProtectedMethods

		#endregion

		#region PrivateMethods

		#region UIButtons

		private static void Button_Start()
		{
			MasterAudio.PlaySoundAndForget("ui_button");
			Game.Instance.GameFsm.SetState(Game.STATE_PLANET_SELECTION);
		}

		private static void Button_Editor2()
		{
			MasterAudio.PlaySoundAndForget("ui_button");
			Game.Instance.GameFsm.SetState(Game.STATE_LEVEL_EDIT);
		}

		private static void Button_Settings2()
		{
			MasterAudio.PlaySoundAndForget("ui_button");
			Game.Instance.GameFsm.SetState(Game.STATE_SETTINGS);
		}

		#endregion

		#endregion
		#endregion
	}
}
