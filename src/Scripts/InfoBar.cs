/*
 * Shows a card's name, description, icon and commander portrait as a bar pinned over a world
 * position, tinted in the player's color. Show fades it in and restarts a countdown of ActiveTime
 * seconds. Update runs the countdown, then fades the bar out and deactivates it. ToggleInfoBar
 * kills the previous fade first, so fade-in and fade-out never overlap.
 */
#region Using Statements

using LORVIVIOLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

#endregion

namespace TorvaTec
{
    public class InfoBar : MonoBehaviour
    {
        #region Member Variables

        public Image InfoBarIcon;
        public Image Commander;
        public TextMeshProUGUI InfoBarHeaderText;
        public TextMeshProUGUI InfobarDescriptionText;
        public float ActiveTime;

        private float m_deactivateTimer;
        private Tweener m_fadeTweener;
        private bool m_fadingOut;

        #endregion Member Variables

        #region Public Methods

        public void Show(Vector3 _position, CardData _cardData, int _playerId)
        {
            if (_cardData == null)
            {
                return;
            }

            gameObject.SetActive(true);
            // Starts from transparent, so the fade-in always begins at zero even if a fade-out was
            // half done.
            GetComponent<CanvasGroup>().alpha = 0f;

            InfoBarHeaderText.text = _cardData.Name;
            InfoBarHeaderText.color = GraphicManager.Instance.PlayerColors[_playerId];

            InfobarDescriptionText.text = _cardData.Description;
            InfobarDescriptionText.color = GraphicManager.Instance.PlayerColors[_playerId];

            InfoBarIcon.sprite = SpriteManager.Instance.GetSprite(_cardData.IconName + "_icon");

            // Viewport coordinates run from 0 to 1, so using the same point for both anchors pins
            // the bar to where the position appears on screen.
            Vector2 viewPortPos = Camera.main.WorldToViewportPoint(_position);
            transform.rectTransform().anchorMin = viewPortPos;
            transform.rectTransform().anchorMax = viewPortPos;

            // _playerId starts at 1; player 2 loads "Commander_01_Small".
            Commander.sprite = SpriteManager.Instance.GetSprite("Commander_0" + (_playerId - 1) + "_Small");

            m_deactivateTimer = ActiveTime;

            ToggleInfoBar(true);
        }

        #endregion
        
        #region Private Methods

        void ToggleInfoBar(bool _fadeIn)
        {
            if(m_fadeTweener != null)
            {
                m_fadeTweener.Kill();
            }

            // Update checks this flag so it starts the fade-out only once rather than every frame
            // after the timer runs out.
            m_fadingOut = !_fadeIn;

            if (_fadeIn)
            {
                m_fadeTweener = GetComponent<CanvasGroup>().DOFade(1.0f, 0.5f);                
            }
            else
            {
                m_fadeTweener = GetComponent<CanvasGroup>().DOFade(0f, 0.5f).OnComplete(() =>
                {
                    gameObject.SetActive(false);
                });
            }
        }

        private void Update()
        {
            m_deactivateTimer -= Time.deltaTime;

            if(m_deactivateTimer <= 0f && !m_fadingOut)
            {
                ToggleInfoBar(false);
                // Clamped to zero so the countdown stays at zero until the next Show sets it
                // again.
                m_deactivateTimer = 0f;
            }
        }

        #endregion Private Methods
    }
}
