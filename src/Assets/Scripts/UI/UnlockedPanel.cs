/*
 * Shows a galaxy or gear unlock popup that fades in after a delay, shakes, stays visible and fades
 * out, then runs an optional callback. The planet info panel is dimmed while the popup is up.
 */
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
using TorvaTec.UI;
using DG.Tweening;
using System;

namespace TorvaTec
{
    public class UnlockedPanel : MonoBehaviour
    {
        public GameObject UnlockedGalaxy;
        public GameObject UnlockedGear;
        public Image GalaxyImage;
        public Image GearImage;

        private Sequence m_unlockedSequence;

        public void Init( bool _galaxy, float _delay, Sprite _icon, Action _callback = null )
        {
            // Kill(true) completes a sequence that is still running before it is replaced.
            if ( m_unlockedSequence != null )
            {
                m_unlockedSequence.Kill( true );
            }

            UnlockedGalaxy.SetActive( _galaxy );
            UnlockedGear.SetActive( !_galaxy );

            if ( _galaxy )
            {
                GalaxyImage.sprite = _icon;
            }
            else
            {
                GearImage.sprite = _icon;
            }

            gameObject.SetActive( true );
            GetComponent<CanvasGroup>().alpha = 0.0f;

            // Timeline with _delay 1: fade in from 1 to 1.25 s, shake from 1.5 to 2.5 s, fade out
            // from 5 to 5.25 s, after which UnlockComplete runs.
            m_unlockedSequence = DOTween.Sequence();
            m_unlockedSequence.PrependInterval( _delay );
            m_unlockedSequence.Append( GetComponent<CanvasGroup>().DOFade( 1.0f, 0.25f ) );
            m_unlockedSequence.Insert( _delay + 0.5f, transform.DOShakePosition( 1.0f, 25, 25, 90.0f ) );
            m_unlockedSequence.Insert( _delay + 4.0f, GetComponent<CanvasGroup>().DOFade( 0.0f, 0.25f ) );
            m_unlockedSequence.OnComplete( () => { UnlockComplete( _callback ); } );

            // The unlock jingle plays only when the first msx_win variation is silent, and it is
            // delayed to start with the shake.
            if ( !MasterAudio.GetAllVariationsOfGroup( "msx_win", true )[ 0 ].Variation.IsPlaying )
            {
                MasterAudio.PlaySoundAndForget( _galaxy ? "msx_unlock_galaxy" : "msx_unlock_gear", 1.0f, null, _delay + 0.5f );
            }

            PlanetInfo panel = GameUI.Instance.PlanetSelectionPanel.GetComponent<PlanetSelectionPanel>().PlanetInfo;
            if ( panel.gameObject.activeSelf )
            {
                panel.GetComponent<CanvasGroup>().DOFade( 0.0f, 0.25f );
            }
        }

        private void UnlockComplete( Action _callback )
        {
            // Restores the planet info panel dimmed by Init, then hides this popup before running
            // the callback.
            PlanetInfo panel = GameUI.Instance.PlanetSelectionPanel.GetComponent<PlanetSelectionPanel>().PlanetInfo;
            if ( panel.gameObject.activeSelf )
            {
                panel.GetComponent<CanvasGroup>().DOFade( 1.0f, 0.25f );
            }

            gameObject.SetActive( false );

            if ( _callback != null )
            {
                _callback();
            }
        }

        public void OnDisable()
        {
            // Completes the sequence and drops it so it does not outlive the disabled popup.
            if ( m_unlockedSequence != null )
            {
                m_unlockedSequence.Kill( true );
                m_unlockedSequence = null;
            }
        }
    }
}
