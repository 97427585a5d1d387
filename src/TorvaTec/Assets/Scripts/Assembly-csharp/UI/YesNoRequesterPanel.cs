/*
 * Shows a yes/no prompt by storing two callbacks and fading a CanvasGroup in; a button press plays
 * a click sound, runs the matching callback, then fades the panel out and deactivates it.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace TorvaTec.UI
{
	public class YesNoRequesterPanel : MonoBehaviour
	{
		public TMPro.TextMeshProUGUI HeaderText;
		private System.Action m_yesAction;
		private System.Action m_noAction;

		private Tween m_fadeOutTween;

		public void Show(string _text, System.Action _yesAction, System.Action _noAction = null)
		{
			m_yesAction = _yesAction;
			m_noAction = _noAction;
			HeaderText.text = _text;
			gameObject.SetActive(true);

			// Killing a pending fade-out stops its completion handler from deactivating the panel
			// after it has been reshown.
			if (m_fadeOutTween != null)
			{
				m_fadeOutTween.Kill();
			}

			m_fadeOutTween = null;
			GetComponent<CanvasGroup>()
			    .DOFade(1.0f, 0.25f);
		}

		private void Hide()
		{
		  m_fadeOutTween = GetComponent<CanvasGroup>()
				.DOFade(0.0f, 0.25f)
				.OnComplete(() =>
				            {
				              gameObject.SetActive(false);
							});
		}

		public void OnButton(string _result)
		{
			MasterAudio.PlaySoundAndForget("ui_button");
			
			// Any result other than "YES" runs the no callback.
			if(_result == "YES")
			{
				if(m_yesAction != null)
					m_yesAction();
			}
			else
			{
				if(m_noAction != null)
					m_noAction();
			}
			
			Hide();
		}

	}
}
