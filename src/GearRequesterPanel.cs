/*
 * Shows a prompt with header text and a string callback. Show stores the callback, shows either
 * the back button or the get-more-gear button and fades in. OnButton plays a sound, passes the
 * button's string to the callback, then fades the panel out and deactivates it. While
 * m_fadeOutTween is set, further presses are ignored; Show clears it.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorvaTec.UI
{
    public class GearRequesterPanel : MonoBehaviour
    {
        public const int CONTINUE_BUTTON = 0;
        public const int BACK_BUTTON     = 1;
        public const int GETMOREGEAR_BUTTON = 2;

        public TextMeshProUGUI HeaderText;

        public GameObject BackButton;
        public GameObject GetMoreGear;

        private System.Action<string> m_action;

        private Tween m_fadeOutTween;

        public void Show( string               _text
                        , System.Action<string> _action
                        , bool _noGearLeft)
        {
            m_action       = _action;
            HeaderText.text = _text;

            gameObject.SetActive(true);

            // Killing without completion stops a pending fade-out and its deactivation when the
            // panel is shown again mid-fade.
            if ( m_fadeOutTween != null ) m_fadeOutTween.Kill(false);
            m_fadeOutTween = null;

            GetMoreGear.SetActive(_noGearLeft);
            BackButton.SetActive(!_noGearLeft);

            GetComponent<CanvasGroup>().DOFade(1.0f , 0.25f);
        }

        private void Hide( )
        {
            m_fadeOutTween = GetComponent<CanvasGroup>().DOFade(0.0f , 0.25f).OnComplete(() =>
                                                                                         {
                                                                                             gameObject.SetActive(false);
                                                                                         });
        }

        public      void OnButton( string _result )
        {
            // Only the first press after Show reaches the callback; later presses return here
            // until the panel is shown again.
            if ( m_fadeOutTween != null ) return;
            MasterAudio.PlaySoundAndForget("ui_button");
            m_action.Invoke(_result);
            Hide();
        }
    }
}
