/*
 * Makes the object pop in: Wobble finishes any running transform tween, then animates from the
 * given scale, 1.25 by default, back to the current scale with an OutBack ease. WobbleInstantly
 * runs this on each enable.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

using DG.Tweening;

namespace TorvaTec.UI
{
    public class IconWobble : MonoBehaviour
    {
        public bool WobbleInstantly = false;
        [SerializeField]
        private float m_wobbleDuration;
        private void OnEnable()
        {
            if (WobbleInstantly)
            {
                Wobble();
            }
        }

        public void Wobble(float _wobbleAmount = 1.25f)
        {
            transform.DOKill(true);
            transform.DOScale(_wobbleAmount, m_wobbleDuration).From().SetEase(Ease.OutBack);
        }
    }
}
