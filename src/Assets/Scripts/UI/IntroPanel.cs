/*
 * Plays an intro as pages of text typed out one character every CHARACTER_TIME seconds. The next
 * button first completes a page that is still being typed, then moves on; after the last page it
 * calls the done callback and saves. Typing and the button both wait while the dialog panel is
 * open.
 */
using System;
using UnityEngine;
using TMPro;
using DarkTonic.MasterAudio;

namespace TorvaTec.UI
{
	public class IntroPanel : MonoBehaviour
	{
		private const float CHARACTER_TIME = 0.03f;

		public TextMeshProUGUI StoryText;

		#region Private Member

		private string[] m_pages;
		private int m_currentPage;
		private float m_characterTimer;
		private Action m_doneCallback;

		#endregion

		public void Init(string[] _intro, Action _doneCallback)
		{
			m_pages = _intro;
			m_doneCallback = _doneCallback;
			m_currentPage = 0;

			ShowPage();
		}

		public void OnNextButton()
		{
			if (m_pages == null || GameUI.Instance.DialogPanel.gameObject.activeSelf)
			{
				return;
			}

			if (StoryText.maxVisibleCharacters < StoryText.text.Length)
			{
				StoryText.maxVisibleCharacters = StoryText.text.Length;
				return;
			}

			MasterAudio.PlaySoundAndForget("ui_button");
			m_currentPage++;

			if (m_currentPage < m_pages.Length)
			{
				ShowPage();
				return;
			}

			// Clearing the pages before the callback stops Update and ignores further presses, so
			// the callback runs only once.
			m_pages = null;
			m_doneCallback();
			SaveGameManager.Instance.Save();
		}

		private void ShowPage()
		{
			StoryText.text = m_pages[m_currentPage];
			StoryText.maxVisibleCharacters = 0;
			m_characterTimer = 0f;
		}

		private void Update()
		{
			if (m_pages == null || GameUI.Instance.DialogPanel.gameObject.activeSelf)
			{
				return;
			}

			m_characterTimer += Time.deltaTime;

			// The loop catches up after a long frame: a frame of 0.1 s reveals three characters
			// and keeps 0.01 s for the next frame.
			while (m_characterTimer >= CHARACTER_TIME && StoryText.maxVisibleCharacters < StoryText.text.Length)
			{
				StoryText.maxVisibleCharacters++;
				m_characterTimer -= CHARACTER_TIME;
			}
		}
	}
}
