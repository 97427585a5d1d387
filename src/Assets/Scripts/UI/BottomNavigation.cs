/*
 * Binds a list of actions to the first buttons of a fixed row and shows or hides those buttons
 * together with their visuals. InitButtons must run before ShowButtons, which shows as many
 * buttons as actions were given. ButtonVisuals needs at least as many entries as ActiveButtons.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TorvaTec.UI
{
	public class BottomNavigation : MonoBehaviour
	{
		#region Public Member

		public Button[] ActiveButtons;
		public Image[] ButtonVisuals;

		#endregion

		#region Private Member

		private int m_numButtons;

		#endregion

		#region Public Methods

		public void InitButtons(Action[] _actions)
		{
			m_numButtons = _actions.Length;

			for (int a = 0; a < ActiveButtons.Length; a++)
			{
				ActiveButtons[a].onClick.RemoveAllListeners();

				// Buttons beyond the action count are left without a listener, and actions beyond
				// the button count are ignored.
				if (a < m_numButtons)
				{
					ActiveButtons[a].onClick.AddListener(_actions[a].Invoke);
				}
			}
		}

		public void ShowButtons()
		{
			SetButtonsActive(m_numButtons);
		}

		public void HideButtons()
		{
			SetButtonsActive(0);
		}

		#endregion

		#region Private Methods

		private void SetButtonsActive(int _count)
		{
			for (int a = 0; a < ActiveButtons.Length; a++)
			{
				ActiveButtons[a].gameObject.SetActive(a < _count);
				ButtonVisuals[a].gameObject.SetActive(a < _count);
			}
		}

		#endregion
	}
}
