/*
 * Drives a set of CanvasGroup panels from state-machine callbacks. Each public state method takes
 * an event code and passes it to PanelFade, which fades its panel in on ON_ENTER and out on
 * ON_LEAVE, then forwards the same event to a UITransitions component if one is present. Awake
 * deactivates every panel, so a panel only appears once its state method receives ON_ENTER.
 * CurrentPanel and m_panelTween record the last panel entered and the latest fade tween. HideUI
 * uses them to snap that panel's alpha, and ShowDialog and DialogDone call HideUI around an open
 * dialog.
 */
using DG.Tweening;
using TorvaTec.Story;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


// ReSharper disable once CheckNamespace
namespace TorvaTec.UI
{
    public class GameUI : MonoBehaviour
    {
        #region members
        /// <summary>
        /// Backing field for Instance, filled lazily on first access.
        /// </summary>
        private static GameUI m_instance;
        public Camera UICamera;

        // Panels
        public CanvasGroup SplashPanel;
        public CanvasGroup PlanetSelectionPanel;
        public CanvasGroup PlayingPanel;
        public CanvasGroup LevelSuceededPanel;
        public CanvasGroup LevelEditPanel;
        public CanvasGroup LevelFailedPanel;
        public CanvasGroup MainMenuPanel;
        public CanvasGroup SettingsPanel;
        public CanvasGroup PausePanel;
        public CanvasGroup ShopPanel;
        public CanvasGroup ShopPaidPanel;
        public CanvasGroup DialogPanel;
        public CanvasGroup IntroPanel;
        public CanvasGroup DeveloperTransmissionPanel;

        // Transitions
        public float PanelFadeInTime = 0.5f;
        public float PanelFadeOutTime = 0.25f;
        public Ease PanelFadeEaseIn;
        public Ease PanelFadeEaseOut;
        public float TakeOverWidgetSmoothTime;
        public float DragOffset;

        /// <summary>
        /// Set only on ON_ENTER in PanelFade, so it stays null until some panel has been entered.
        /// </summary>
        public CanvasGroup CurrentPanel;

        private UITransitions m_uiTransitions;

        /// <summary>
        /// Holds whichever fade, in or out, PanelFade started last; earlier tweens keep running but
        /// are no longer reachable here.
        /// </summary>
        private Tweener m_panelTween;
        #endregion members

        #region properties
        /// <summary>
        /// Returns the cached GameUI or searches the scene for one. Unity's overloaded null check
        /// makes a destroyed cached instance count as null, which triggers a fresh search.
        /// </summary>
        public static GameUI Instance => m_instance != null ? m_instance : (m_instance = FindObjectOfType<GameUI>());
        #endregion properties

        #region Unity Callbacks

        public void Awake( )
        {
            // DOTween must be initialised before any fade below or in the state methods creates a
            // tween.
            DOTween.Init();

            /// Splash Panel
            SplashPanel.gameObject.SetActive(false);

            /// Normal Game Panels
            MainMenuPanel.gameObject.SetActive(false);
            PlanetSelectionPanel.gameObject.SetActive(false);
            PlayingPanel.gameObject.SetActive(false);
            LevelSuceededPanel.gameObject.SetActive(false);
            LevelFailedPanel.gameObject.SetActive(false);
            SettingsPanel.gameObject.SetActive(false);
            LevelEditPanel.gameObject.SetActive(false);
            PausePanel.gameObject.SetActive(false);
            ShopPanel.gameObject.SetActive(false);
            ShopPaidPanel.gameObject.SetActive(false);
            DialogPanel.gameObject.SetActive(false);
            IntroPanel.gameObject.SetActive(false);
            DeveloperTransmissionPanel.gameObject.SetActive(false);

            // May be null; PanelFade then skips the extra transition step.
            m_uiTransitions = gameObject.GetComponent<UITransitions>();
        }

        /// <summary>
        /// On ON_ENTER the panel is activated before its planet system fades in. Every other event
        /// code starts the planet system's fade-out, even codes that PanelFade itself ignores.
        /// </summary>
        public void PlanetMap( int _event )
        {
            var comp = PlanetSelectionPanel.GetComponent<PlanetSelectionPanel>();
            if ( _event == LORVIVIOLib.FSM.FSM.ON_ENTER )
            {
                PlanetSelectionPanel.gameObject.SetActive(true);
                comp.FadeInPlanetSystem();
            }
            else
            {
                comp.FadeOutPlanetSystem();
            }

            PanelFade( _event , PlanetSelectionPanel );
        }
        public void Playing( int _event )
        {
            PanelFade( _event , PlayingPanel );
        }
        public void LevelSucceeded( int _event )
        {
            PanelFade( _event , LevelSuceededPanel );
        }

        public void LevelFailed( int _event )
        {
            PanelFade( _event , LevelFailedPanel );
        }

        public void MainMenu( int _event )
        {
            PanelFade( _event , MainMenuPanel );
        }

        public void Settings( int _event )
        {
            PanelFade( _event , SettingsPanel );
        }

        public void Pause( int _event )
        {
            PanelFade( _event , PausePanel );
        }

        public void Shop( int _event )
        {
            PanelFade( _event , ShopPanel );
        }

        public void ShopPaid( int _event )
        {
            PanelFade( _event , ShopPaidPanel );
        }

        public void DeveloperTransmission( int _event )
        {
            PanelFade( _event , DeveloperTransmissionPanel );
        }

        public void LevelEdit( int _event )
        {
            PanelFade( _event , LevelEditPanel );
        }

        public void Intro( int _event )
        {
            PanelFade( _event , IntroPanel );
        }

        /// <summary>
        /// Returns at once when no panel has been entered yet. Kill(true) forces the latest fade to
        /// its end value, running its OnComplete, so it cannot overwrite the alpha set here
        /// afterwards.
        /// </summary>
        public void HideUI(bool _hide)
        {
            if(CurrentPanel == null) return;

            if(m_panelTween != null) m_panelTween.Kill(true);
            m_panelTween = null;
            CurrentPanel.alpha = _hide ? 0 : 1;
        }


        /// <summary>
        /// Order matters: the current panel is hidden first, then the dialog is given DialogDone as
        /// its finish callback and activated. The dialog id is recorded in the player's persistent
        /// data and saved immediately, before the dialog can finish. Tweens with the ids
        /// "connection" and "virus" stay paused until DialogDone runs.
        /// </summary>
        public void ShowDialog( DialogData _dialogData )
        {
            HideUI(true);

            DialogPanel.GetComponent<DialogPanel>().Init(_dialogData, DialogDone);
            DialogPanel.gameObject.SetActive(true);

            // Add Dialog to Persistent Data
            Game.Instance.Player.PersistentData.AddDialogTriggered(_dialogData.Id);
            SaveGameManager.Instance.Save();

            DOTween.Pause("connection");
            DOTween.Pause("virus");
        }

        /// <summary>
        /// Reverses ShowDialog: it resumes the paused tween ids, deactivates the dialog and
        /// restores the current panel to full alpha.
        /// </summary>
        private void DialogDone( )
        {
            DOTween.Play("connection");
            DOTween.Play("virus");

            DialogPanel.gameObject.SetActive(false);
            HideUI(false);
        }

        #endregion Unity Callbacks

        #region callbacks
        /// <summary>
        /// Fades with the inspector defaults, then applies any extra UITransitions effect for the
        /// same event and panel.
        /// </summary>
        private void PanelFade( int _event , CanvasGroup _canvasGroup )
        {
            PanelFade( _event , _canvasGroup , PanelFadeInTime , PanelFadeOutTime , PanelFadeEaseIn, PanelFadeEaseOut );

            if ( m_uiTransitions == null ) return;
            m_uiTransitions.TransitionUI( _event , _canvasGroup );
        }

        /// <summary>
        /// ON_ENTER makes the panel current, active and interactable, and fades it from 0 to 1.
        /// ON_LEAVE blocks input at once, fades from 1 to 0 and deactivates the panel only when the
        /// fade completes. Any other event code does nothing.
        /// </summary>
        private void PanelFade( int _event , CanvasGroup _canvasGroup , float _fadeInTime , float _fadeOutTime, Ease _fadeInEase, Ease _fadeOutEase )
        {
            if ( _event == LORVIVIOLib.FSM.FSM.ON_ENTER )
            {
                CurrentPanel = _canvasGroup;
                _canvasGroup.gameObject.SetActive(true);
                _canvasGroup.interactable = true;
                // The fade-in always starts from fully transparent, whatever alpha the panel had
                // before.
                _canvasGroup.alpha = 0.0f;

                m_panelTween = DOTween.To(() => _canvasGroup.alpha,_x => _canvasGroup.alpha = _x,1.0f,_fadeInTime).SetEase(_fadeInEase);
            }
            else if ( _event == LORVIVIOLib.FSM.FSM.ON_LEAVE )
            {
                _canvasGroup.interactable = false;
                _canvasGroup.alpha        = 1.0f;
                
                m_panelTween = DOTween.To(() => _canvasGroup.alpha,_x => _canvasGroup.alpha = _x,0.0f,_fadeOutTime).SetEase(_fadeOutEase).OnComplete(
                                                                                                                        () =>
                                                                                                                        {
                                                                                                                            _canvasGroup.gameObject.SetActive( false );
                                                                                                                        } );
            }
        }
        #endregion callbacks
    }
}
