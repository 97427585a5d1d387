/*
 * Slides a RectTransform in from, or out to, a point just beyond one screen edge with a DOTween
 * move. Awake stores the anchored position as home. Each Transition call first resets the panel to
 * that home or to an override, then computes the off-screen point and tweens toward it or from it.
 */
using DG.Tweening;
using UnityEngine;

namespace TorvaTec.UI
{
    public class ElementMoveTransition : MonoBehaviour
    {
        private Vector3 m_originalPosition;
        private RectTransform m_panelRectTransform;
        private Vector3 m_transitionPosition;

        private void Awake()
        {
            m_panelRectTransform = gameObject.GetComponent<RectTransform>();
            m_originalPosition = m_panelRectTransform.anchoredPosition;
        }

        public void Transition(TransitionType _transitionType = TransitionType.TRANSITION_IN, TransitionDirection _transitionDirection = TransitionDirection.TOP, float _duration = 1.0f, Ease _ease = Ease.OutCubic, float _delay = 0.0f, Vector3 _overwritePosition = default(Vector3))
        {
            // A zero vector means no override, so an override of exactly zero cannot be requested.
            m_panelRectTransform.anchoredPosition = _overwritePosition == Vector3.zero ? m_originalPosition : _overwritePosition;

            switch (_transitionDirection)
            {
                case TransitionDirection.LEFT:
                    // The offset is the screen size plus the panel size on the moving axis, with
                    // the other axes kept; for RIGHT with a 1080-pixel-wide screen and a 400-wide
                    // panel, x becomes 1480.
                    m_transitionPosition = new Vector3((Screen.width + m_panelRectTransform.sizeDelta.x) * -1, m_panelRectTransform.localPosition.y, m_panelRectTransform.localPosition.z);
                    break;

                case TransitionDirection.RIGHT:
                    m_transitionPosition = new Vector3(Screen.width + m_panelRectTransform.sizeDelta.x, m_panelRectTransform.localPosition.y, m_panelRectTransform.localPosition.z);
                    break;

                case TransitionDirection.TOP:
                    m_transitionPosition = new Vector3(m_panelRectTransform.localPosition.x, Screen.height + m_panelRectTransform.sizeDelta.y, m_panelRectTransform.localPosition.z);
                    break;

                case TransitionDirection.BOTTOM:
                    m_transitionPosition = new Vector3(m_panelRectTransform.localPosition.x, (Screen.height + m_panelRectTransform.sizeDelta.y) * -1, m_panelRectTransform.localPosition.z);
                    break;
            }

            switch (_transitionType)
            {
                case TransitionType.TRANSITION_IN:
                    // From() makes the panel start off-screen and move to the position set above;
                    // TRANSITION_OUT instead moves from there to off-screen.
                    m_panelRectTransform.DOAnchorPos3D(m_transitionPosition, _duration)
                        .From()
                        .SetEase(_ease)
                        .SetId("TransitionTween")
                        .SetDelay(_delay);
                    break;

                case TransitionType.TRANSITION_OUT:
                    m_panelRectTransform.DOAnchorPos3D(m_transitionPosition, _duration)
                        .SetEase(_ease)
                        .SetId("TransitionTween")
                        .SetDelay(_delay);
                    break;
            }
        }

        /// <summary>
        /// Completes running tweens rather than stopping them, so a disabled panel keeps its final
        /// position.
        /// </summary>
        private void OnDisable()
        {
            m_panelRectTransform.DOKill(true);
        }
    }
}
