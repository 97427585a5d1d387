/*
 * Plays the enter and leave animations of menu panels when the state machine reports a panel
 * event. TransitionUI picks a handler by the CanvasGroup's object name. Each handler fetches the
 * ElementMoveTransition components of its panel's header, lists and bottom navigation. It slides
 * them in on FSM.ON_ENTER, or plays a shared transition sound and slides them out on FSM.ON_LEAVE;
 * other event values do nothing. The bottom navigation is found by tag under the given panel,
 * while the other elements come from the inspector fields.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using DG.Tweening;
using LORVIVIOLib.FSM;

namespace TorvaTec.UI
{
    public class UITransitions : MonoBehaviour 
    {
	    public GameObject MainMenuPanelHeader;
	    public GameObject PlanetSelectionScrollList;
	    public GameObject LevelSucceedHeader;
	    public GameObject CurrencyCounter;
	    public GameObject SettingsHeader;
	    public GameObject SettingsPanel;
	    public GameObject LevelFailedHeader;
	    public GameObject ShopPanel;
        public GameObject ShopBar;
	    public Camera UICamera;
	    public GameObject UIRoot;

	    /// <summary>
	    /// Entry point for panel events; the handlers compare _event with FSM.ON_ENTER and
	    /// FSM.ON_LEAVE. Object names must match the cases exactly, and a panel with any other name
	    /// gets no animation.
	    /// </summary>
	    public void TransitionUI( int _event, CanvasGroup _canvasGroup )
	    {
            // Logs the name of every panel passed in, including names that match no case.
            Debug.Log( _canvasGroup.name );

		    switch( _canvasGroup.name )
		    {
			    case "MainMenuPanel":
				    TransitionMainMenu( _event, _canvasGroup );
				    break;

			    case "PlanetSelectionPanel":
				    TransitionPlanetSelection( _event, _canvasGroup );
				    break;

			    case "LevelSuceededPanel":
				    TransitionLevelSucceed( _event, _canvasGroup );
				    break;

                case "SettingsPanel":
                    TransitionSettingsMenu( _event, _canvasGroup );
                    break;

                case "LevelFailedPanel":
                    TransitionLevelFailed( _event, _canvasGroup );
                    break;

			    case "ShopPanel":
				    TransitionShop( _event, _canvasGroup );
				    break;
		    }
	    }

        /// <summary>
        /// Walks the panel's whole hierarchy, the panel itself included, and returns the first
        /// Transform tagged bottomNavigation, or null. The main menu, level result and settings
        /// handlers call GetComponent on the result directly, so their panels need such a
        /// descendant carrying an ElementMoveTransition.
        /// </summary>
        private Transform FindBottomNavigation( CanvasGroup _canvasGroup )
        {
            Transform[] list = _canvasGroup.transform.GetComponentsInChildren<Transform>();

            foreach ( Transform child in list )
            {
                if ( child.tag == "bottomNavigation" )
                {
                    return child;
                }
            }

            return null;
        }

	    private void TransitionMainMenu( int _event, CanvasGroup _canvasGroup )
	    {
            ElementMoveTransition mainMenuHeader = MainMenuPanelHeader.GetComponent<ElementMoveTransition>();
            ElementMoveTransition bottomNavigation = FindBottomNavigation( _canvasGroup ).GetComponent<ElementMoveTransition>();

		    if( mainMenuHeader == null )
		    {
			    return;
		    }

		    // Enter slides the header in from the top and the navigation in from the bottom, both
		    // with 2.0 as the third argument; leave moves only the header out.
		    if( _event == FSM.ON_ENTER )
		    {
                mainMenuHeader.Transition( TransitionType.TRANSITION_IN, TransitionDirection.TOP, 2.0f );
                bottomNavigation.Transition( TransitionType.TRANSITION_IN, TransitionDirection.BOTTOM, 2.0f );
		    }
		    else if( _event == FSM.ON_LEAVE )
		    {
                MasterAudio.PlaySoundAndForget( "ui_transition_subtle" );
                mainMenuHeader.Transition( TransitionType.TRANSITION_OUT, TransitionDirection.TOP );
		    }
	    }

	    private void TransitionPlanetSelection( int _event, CanvasGroup _canvasGroup )
	    {
            ElementMoveTransition currencyCounter = CurrencyCounter.GetComponent<ElementMoveTransition>();
            ElementMoveTransition shopBar = ShopBar.GetComponent<ElementMoveTransition>();
            ElementMoveTransition planetSelectionScrollList = PlanetSelectionScrollList.GetComponent<ElementMoveTransition>();

            // Nothing is animated unless both the currency counter and the scroll list carry an
            // ElementMoveTransition.
            if ( currencyCounter == null || planetSelectionScrollList == null )
            {
                return;
            }

		    // On enter the three elements arrive from different sides at once; on leave the
		    // counter and list exit upward and the shop bar exits to the left.
		    if( _event == FSM.ON_ENTER )
		    {
                currencyCounter.Transition( TransitionType.TRANSITION_IN, TransitionDirection.RIGHT, 1.5f );
                planetSelectionScrollList.Transition( TransitionType.TRANSITION_IN, TransitionDirection.TOP, 1.5f );
                shopBar.Transition( TransitionType.TRANSITION_IN, TransitionDirection.LEFT, 1.5f );
		    }
		    else if( _event == FSM.ON_LEAVE )
		    {
                MasterAudio.PlaySoundAndForget( "ui_transition_subtle" );
                currencyCounter.Transition( TransitionType.TRANSITION_OUT, TransitionDirection.TOP );
                planetSelectionScrollList.Transition( TransitionType.TRANSITION_OUT, TransitionDirection.TOP );
                shopBar.Transition( TransitionType.TRANSITION_OUT, TransitionDirection.LEFT );
		    }
	    }

	    private void TransitionLevelSucceed( int _event, CanvasGroup _canvasGroup )
	    {
            ElementMoveTransition levelSucceedHeader = LevelSucceedHeader.GetComponent<ElementMoveTransition>();
            ElementMoveTransition bottomNavigation = FindBottomNavigation( _canvasGroup ).GetComponent<ElementMoveTransition>();
            // The same offset is passed to the navigation transition on enter and on leave, so
            // both directions receive one value.
            Vector3 navigationOffset = new Vector3( -9.0f, -156.0f, 0.0f );

		    if( _event == FSM.ON_ENTER )
		    {
                levelSucceedHeader.Transition( TransitionType.TRANSITION_IN, TransitionDirection.TOP, 0.5f, Ease.InCirc );
                bottomNavigation.Transition( TransitionType.TRANSITION_IN, TransitionDirection.RIGHT, 0.75f, Ease.InCirc, 0.0f, navigationOffset );

                // DOTween shake of the whole UI root: 1 second long, strength 25, vibrato 25,
                // randomness 90, starting 0.5 seconds after the panel is entered.
                UIRoot.transform.DOShakePosition( 1.0f, 25, 25, 90.0f ).SetDelay( 0.5f );
		    }
		    else if( _event == FSM.ON_LEAVE )
		    {
                MasterAudio.PlaySoundAndForget( "ui_transition_subtle" );
                levelSucceedHeader.Transition( TransitionType.TRANSITION_OUT, TransitionDirection.TOP, 1.0f, Ease.OutCubic );
                bottomNavigation.Transition( TransitionType.TRANSITION_OUT, TransitionDirection.BOTTOM, 0.75f, Ease.InCirc, 0.0f, navigationOffset );
		    }
	    }

        private void TransitionLevelFailed( int _event, CanvasGroup _canvasGroup )
        {
            ElementMoveTransition levelFailedHeader = LevelFailedHeader.GetComponent<ElementMoveTransition>();
            ElementMoveTransition bottomNavigation = FindBottomNavigation( _canvasGroup ).GetComponent<ElementMoveTransition>();
            // Differs from the level succeeded offset only in its values; the failed panel enters
            // and leaves along the same directions.
            Vector3 navigationOffset = new Vector3( 0.0f, -90.0f, 0.0f );

            if ( _event == FSM.ON_ENTER )
            {
                levelFailedHeader.Transition( TransitionType.TRANSITION_IN, TransitionDirection.TOP, 0.75f, Ease.InCirc );
                bottomNavigation.Transition( TransitionType.TRANSITION_IN, TransitionDirection.RIGHT, 0.75f, Ease.InCirc, 0.0f, navigationOffset );
            }
            else if ( _event == FSM.ON_LEAVE )
            {
                MasterAudio.PlaySoundAndForget( "ui_transition_subtle" );
                levelFailedHeader.Transition( TransitionType.TRANSITION_OUT, TransitionDirection.TOP, 0.5f, Ease.InCirc );
                bottomNavigation.Transition( TransitionType.TRANSITION_OUT, TransitionDirection.BOTTOM, 0.75f, Ease.InCirc, 0.0f, navigationOffset );
            }
        }

        private void TransitionSettingsMenu( int _event, CanvasGroup _canvasGroup )
        {
            ElementMoveTransition settingsHeader = SettingsHeader.GetComponent<ElementMoveTransition>();
            ElementMoveTransition settingsPanel = SettingsPanel.GetComponent<ElementMoveTransition>();
            ElementMoveTransition bottomNavigation = FindBottomNavigation( _canvasGroup ).GetComponent<ElementMoveTransition>();

            // The header comes from the top, while the settings panel and navigation slide in from
            // the right; on leave the navigation exits downward.
            if ( _event == FSM.ON_ENTER )
            {
                settingsHeader.Transition( TransitionType.TRANSITION_IN, TransitionDirection.TOP, 0.5f, Ease.InCirc );
                settingsPanel.Transition( TransitionType.TRANSITION_IN, TransitionDirection.RIGHT, 0.5f, Ease.InCirc );
                bottomNavigation.Transition( TransitionType.TRANSITION_IN, TransitionDirection.RIGHT, 0.75f, Ease.InCirc );
            }
            else if ( _event == FSM.ON_LEAVE )
            {
                MasterAudio.PlaySoundAndForget( "ui_transition_subtle" );
                // The header leaves with only type and direction given, unlike the other two
                // elements, which pass duration and ease.
                settingsHeader.Transition( TransitionType.TRANSITION_OUT, TransitionDirection.TOP );
                settingsPanel.Transition( TransitionType.TRANSITION_OUT, TransitionDirection.RIGHT, 0.5f, Ease.InCirc );
                bottomNavigation.Transition( TransitionType.TRANSITION_OUT, TransitionDirection.BOTTOM, 0.5f, Ease.InCirc );
            }
        }

	    private void TransitionShop( int _event, CanvasGroup _canvasGroup )
	    {
            ElementMoveTransition shopPanel = ShopPanel.GetComponent<ElementMoveTransition>();

		    // The shop panel drops in from the top with an out-circ ease and leaves upward with an
		    // in-circ ease.
		    if( _event == FSM.ON_ENTER )
		    {
                shopPanel.Transition( TransitionType.TRANSITION_IN, TransitionDirection.TOP, 0.5f, Ease.OutCirc );
		    }
		    else if( _event == FSM.ON_LEAVE )
		    {
                MasterAudio.PlaySoundAndForget( "ui_transition_subtle" );
                shopPanel.Transition( TransitionType.TRANSITION_OUT, TransitionDirection.TOP, 0.5f, Ease.InCirc );
		    }
	    }
    }
}
