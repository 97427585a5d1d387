/*
 * Controls one city on the playfield: who owns it, how it accepts dropped cards, and the
 * animations as it changes between neutral, player-owned, upgraded and conquered. A state machine
 * built in Awake and stepped in Update does most of the work. Public calls such as Upgrade, Boost
 * and SetNewOwner mostly set fields (m_newUpgradeCard, NewOwner), and the FSM's transitions react
 * to those fields on later updates. Tweens and landing callbacks move the pending visual
 * (m_newCityObject) into the displayed one (m_cityObject), and several transitions wait for that
 * handover. Init must run before Update does anything, and Destroy stops the machine and clears
 * Data so late callbacks return early.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DG.Tweening;
using LORVIVIOLib.FSM;
using DarkTonic.MasterAudio;
using TorvaTec.UI;

namespace TorvaTec {
    public class City : Node {

        /// <summary>
        /// Hides the base member with a CityAiData-typed property; Awake gives it a fresh instance.
        /// </summary>
        public new CityAiData AiData  { get; set; }  
        
        /// <summary>
        /// Recomputed at the start of every Update from the connection handler, before the FSM
        /// steps, so transitions read this frame's value.
        /// </summary>
        public bool UnderAttack { get; set; }
        /// <summary>
        /// Current owner. It is replaced by NewOwner only on entering STATE_NEUTRAL or
        /// STATE_PLAYER_OWNED, so during explosions and landings it still names the previous owner.
        /// </summary>
        public PlayerData Owner { get; private set; }
        /// <summary>
        /// Pending owner set by SetNewOwner; null when no change is pending. Transitions read it to
        /// choose between conquest to neutral and takeover by a player.
        /// </summary>
        public PlayerData NewOwner { get; private set; }

        public NodeContainer Container;
        public CityVisuals CityVisuals;
        public ExplosionEffect ExplosionEffect;
        public GameObject BaseRoot;
        public float ScaleSmoothDuration;

        /// <summary>
        /// Transform currently shown as the city. It is null between RemoveComplete and the next
        /// spawn.
        /// </summary>
        private Transform m_cityObject;
        /// <summary>
        /// Transform still being spawned or animated. While it is non-null, TransitionHasAppeared
        /// and TransitionIsUpgradeDone stay false, and Boost refuses cards.
        /// </summary>
        private Transform m_newCityObject;
        /// <summary>
        /// Pending upgrade card. A non-null value triggers STATE_PLAYER_BASE_BEING_UPGRADED from
        /// the owned states; leaving that state clears it.
        /// </summary>
        private CardData m_newUpgradeCard;
        
        private NodeAnimationController m_animationController;

        private GameObject m_baseObject;
        private Vector3 m_landingPosition;
        /// <summary>
        /// Delay passed to the landing animation. SetNewOwner zeroes it for player takeovers so the
        /// replacement base lands at once.
        /// </summary>
        private float m_landingDelay;

        private FSM m_fsm;

        /// <summary>
        /// Cards to apply once the base has landed, indexed by CARD_UPGRADE, CARD_BOOSTER and
        /// CARD_DEBUFF. SpawnAppearanceComplete applies each non-null slot once and then clears it.
        /// </summary>
        public CardData[] CardsAfterLanding = new CardData[3];

        /// <summary>
        /// State ids registered with m_fsm in InitStateMachine.
        /// </summary>
        public const int STATE_INIT = 0;
        public const int STATE_APPEAR_NEUTRAL = 1;
        public const int STATE_APPEAR_PLAYER_OWNED = 2;
        public const int STATE_NEUTRAL = 3;
        public const int STATE_NEUTRAL_BEING_BUILT = 4;
        public const int STATE_PLAYER_OWNED = 5;
        public const int STATE_PLAYER_BASE_BEING_UPGRADED = 6;
        public const int STATE_PLAYER_GETTING_NEUTRAL = 7;
        public const int STATE_PLAYER_OWNED_UNDER_ATTACK = 8;
        public const int STATE_BEING_TAKEN_OVER = 9;
        public const int STATE_INACTIVE = 10;

        public const int CARD_UPGRADE = 0;
        public const int CARD_BOOSTER = 1;
        public const int CARD_DEBUFF = 2;

        /// <summary>
        /// Kept so that Destroy can kill any running tween before the city's data is dropped.
        /// </summary>
        private Tweener m_spawnPlayerCityTween;
        private Tweener m_spawnUpgradeTween;
        private Tweener m_spawnNeutralNodeTween;
        private Tweener m_removeTween;

        #region Public Methods

        /// <summary>
        /// The FSM is built once per component. Init can then reset it to STATE_INIT as often as
        /// needed without rebuilding the graph.
        /// </summary>
        void Awake() {

            AiData = new CityAiData();

            InitStateMachine();

        }

        /// <summary>
        /// The upgrade currently on the city's data. Upgrade rejects a card equal to it.
        /// </summary>
        public CardData BaseUpgrade {
            get { return Data.CardUpgrade; }
        }

        public int GetState() {
            return m_fsm.GetState();
        }

        /// <summary>
        /// Resets the city for a new appearance. The data object is created first because the
        /// container, connection handler and state entry handlers read it. Setting STATE_INIT runs
        /// StateInit's enter step, and the FSM's transitions then pick the neutral or player-owned
        /// appearance from Owner.
        /// </summary>
        public void Init(PlayerData _owner, float _virusCount, Vector3 _position, float _landingDelay, bool _produce = true) {

            InitDataObject(false);

            Owner = _owner;
            NewOwner = null;

            Container.Init(this, _virusCount, _produce);

            ConnectionHandler.Init(this);

            
            m_newUpgradeCard = null;

            
            m_landingPosition = _position;
            m_landingDelay = _landingDelay;
            transform.position = _position;

            m_fsm.SetState(STATE_INIT);

            CityVisuals.ToggleUpgradeEffect(false);

            // Earlier tweens leave the neutral object scaled to zero (SpawnNew shrinks it,
            // SpawnNeutral starts it at zero), so it is restored here.
            CityVisuals.NeutralStateObject.transform.localScale = Vector3.one;

        }

        /// <summary>
        /// Tear-down order matters. Switching to STATE_INACTIVE first leaves the FSM in a state
        /// with no transitions. Clearing Data makes Update and the tween callbacks that check Data
        /// return early. The pooled base is despawned and every tween is killed, so no OnComplete
        /// fires afterwards.
        /// </summary>
        public override void Destroy() {

            m_fsm.SetState(City.STATE_INACTIVE);

            if (m_animationController != null)
                m_animationController.ForceIdle();

            m_animationController = null;


            // Data is a component whose whole GameObject is removed with Unity's Object.Destroy.
            if (Data)
                Destroy(Data.gameObject);

            Data = null;

            if (m_baseObject)
                ObjectManager.Instance.NodePool.Despawn(m_baseObject.transform);

            KillTween(ref m_spawnPlayerCityTween);
            KillTween(ref m_spawnNeutralNodeTween);
            KillTween(ref m_spawnUpgradeTween);
            KillTween(ref m_removeTween);

            m_baseObject = null;

            ConnectionHandler.Destroy();

            base.Destroy();

            Container.Destroy();
            m_cityObject = null;
            m_newCityObject = null;

		}

        /// <summary>
        /// Called when manually dragged & dropped onto the city
        /// </summary>
        /// <param name="_playCardHandlerObject"></param>
        public void OnDroppedTrigger(GameObject _playCardHandlerObject) {
            
            // MessageDelivered stops the same drag from being handled twice if the drop trigger
            // fires again.
            DragHandler dragHandler = _playCardHandlerObject.GetComponent<DragHandler>();

            if (dragHandler.MessageDelivered)
                return;

            PlayCardHandler playCardHandler = _playCardHandlerObject.GetComponent<PlayCardHandler>();

            if (playCardHandler == null)
                return;

            CardData cardData = playCardHandler.CardData;
            
            if (cardData == null) {
                throw new System.ApplicationException("card data not found in game object");
            }

            // Neutral cities ignore dropped cards without resetting the drag.
            if (Owner.IsNeutral())
                return;


            // In level-edit mode the target and permission checks are skipped, and any card goes
            // straight to Upgrade or Boost.
            if ( Game.Instance.GameFsm.GetState() != Game.STATE_LEVEL_EDIT)  {

                bool isTargetValid = true;
            
                // PLAYFIELD and BARRIER cards never target a city. PLAYER_NODE cards need the
                // local player to own it, and ENEMY_NODE cards need someone else to own it. Any
                // other target is accepted.
                switch (cardData.Target) {
                    case CardData.TargetEnum.PLAYFIELD:
                    case CardData.TargetEnum.BARRIER:
                        isTargetValid = false;
                        break;
                    case CardData.TargetEnum.PLAYER_NODE:
                        if(Owner.Id != Game.Instance.Player.Data.Id) {
                            isTargetValid = false;
                        }
                        break;
                    case CardData.TargetEnum.ENEMY_NODE:
                        if(Owner.Id == Game.Instance.Player.Data.Id) {
                            isTargetValid = false;
                        }
                        break;
                    default:
                        break;
                }
                
                // Fails if the player may not use cards now or the target is wrong. The card snaps
                // back and nothing is applied.
                if (!(Game.Instance.Player.Data.IsAllowedToUseCard () && isTargetValid)) {
                    dragHandler.ResetPosition(true);
                    return;
                }
                    
                
            }




            // UPGRADE cards replace the base; every other card type is treated as a booster or
            // debuff.
            bool validCard = false;

            if (cardData.Type == CardData.TypeEnum.UPGRADE) {

                if (Upgrade(cardData, Game.Instance.Player.Data.Id))
                    validCard = true;

            } else {

                if (Boost(cardData, Game.Instance.Player.Data.Id))
                    validCard = true;

            }

            // Only an accepted card is marked delivered and removed from the player's hand; a
            // rejected one returns to its start position.
            if (validCard) {
                dragHandler.MessageDelivered = true;
                Game.Instance.Player.ConsumeCard(playCardHandler);
            } else {
                dragHandler.ResetPosition(true);
            }
            
        }
        /// <summary>
        /// Perform an upgrade of the city base
        /// </summary>
        /// <param name="_cardData"></param>
        public bool Upgrade(CardData _cardData, int _playerId) {

            // Only records the card. The base swap happens when the FSM, in an owned state, sees
            // m_newUpgradeCard and enters STATE_PLAYER_BASE_BEING_UPGRADED.
            if (IsUpgrading())
                return false;

            // Playing the upgrade the city already has is refused.
            if (_cardData == BaseUpgrade)
                return false;

            m_newUpgradeCard = _cardData;



            return true;

        }

        /// <summary>
        /// Apply a booster or debuff card to the city.
        /// </summary>
        /// <param name="_cardData"></param>
        /// <param name="_playerId"></param>
        /// <returns></returns>
        public bool Boost(CardData _cardData, int _playerId) {
            
            // Refused outside the three states IsBoostingAllowed accepts, while a spawn or upgrade
            // animation is in flight, or during an upgrade.
            if (!IsBoostingAllowed())
                return false;

            if (m_newCityObject != null)
                return false;

            if (IsUpgrading())
                return false;

            // RANDOM cards are not recorded on Data because the recursive call below records the
            // concrete card it draws.
            if (_cardData.Effect != CardData.EffectEnum.RANDOM)
                Data.ApplyCard(_cardData);

            // While the active booster is REMOVE_DEBUFFS, any negative card returns false.
            if (_cardData.Alignment == CardData.AlignmentEnum.NEGATIVE && Data.CardBooster != null) {
                if (Data.CardBooster.Effect == CardData.EffectEnum.REMOVE_DEBUFFS) {
                    return false;
                }
            }
                

            // These flags pick a one-time visual after the switch. Ownership changes set neither
            // flag, so they show no buff or debuff effect.
            bool addedFriendlyEffect = false;
            bool addedhostileEffect = false;

            switch (_cardData.Effect) {

                case CardData.EffectEnum.VIRUS_KILL:
                    Container.ApplyKillBooster(_cardData.Modifiers);
                    addedhostileEffect = true;
                    break;

                case CardData.EffectEnum.VIRUS_FILL:
                    Container.ApplyFillBooster(_cardData.Modifiers);
                    addedFriendlyEffect = true;
                    break;

                case CardData.EffectEnum.BLOCK_SUPPORT_CONNECTION:
                    ConnectionHandler.CutAllFriendlyConnections(Owner);
                    addedhostileEffect = true;
                    break;

                case CardData.EffectEnum.BLOCK_ENEMY_CONNECTION:
                    ConnectionHandler.CutAllEnemyConnections(Owner);
                    addedFriendlyEffect = true;
                    break;

                case CardData.EffectEnum.CUT_CONNECTION:
                    ConnectionHandler.CutAllConnections();
                    addedhostileEffect = true;
                    break;

                case CardData.EffectEnum.NEUTRALIZE_NODE:
                    SetNewOwner(Game.Instance.Playfield.NeutralPlayer);
                    break;

                case CardData.EffectEnum.CHANGE_NODE_OWNER:
                    // The VIRUS_FILL modifier is used as the takeover factor for Container.Reset.
                    // If it is missing, 0 is used and an error is logged.
                    if( _cardData.Modifiers.ContainsKey(CardData.ModifierEnum.VIRUS_FILL) ) {
                        SetNewOwner(_playerId,_cardData.Modifiers[CardData.ModifierEnum.VIRUS_FILL]);
                    } else {
                        SetNewOwner(_playerId, 0f);
                        Debug.LogError("modifier for change_node_owner is not there, please check carddata.txt");
                    }
                    break;

                case CardData.EffectEnum.REMOVE_BOOSTER:
                    Data.InvalidateBoosterDuration();
                    addedhostileEffect = true;
                    break;

                case CardData.EffectEnum.REMOVE_DEBUFFS:
                    Data.InvalidateDebuffDuration();
                    addedFriendlyEffect = true;
                    break;

                // Draws a random card for the same target and returns that card's result. The
                // drawn card goes through every check above again.
                case CardData.EffectEnum.RANDOM:
                    return Boost(GachaManager.Instance.GetRandomCard(_cardData.Target), _playerId);
            }

            if (addedFriendlyEffect) {
                CityVisuals.OneTimeBuffEffect();
            } else if (addedhostileEffect) {
                CityVisuals.OneTimeDebuffEffect();
            }
            

            // Effects not listed in the switch still return true and show no one-time visual.
            return true;

        }



        /// <summary>
        /// Capture the city after it has been acquired by another player
        /// </summary>
        /// <param name="_owner"></param>
        public void SetNewOwner(PlayerData _owner, float _takeOverFactor = 0.5f) {

            // Only queues the change. The FSM moves PLAYER_OWNED to PLAYER_GETTING_NEUTRAL for a
            // neutral owner, or to BEING_TAKEN_OVER otherwise. STATE_PLAYER_OWNED_UNDER_ATTACK has
            // only the neutral path, so a player takeover there waits until the attack ends. From
            // NEUTRAL_BEING_BUILT a player owner leads to APPEAR_PLAYER_OWNED.
            NewOwner = _owner;

            // All links are cut before the handover. StateNeutral throws if any connection is
            // still active.
            ConnectionHandler.CutAllConnections();

            // If new owner is not neutral, cut all connections of the new owner to opposing teams
            if (!_owner.IsNeutral()) {
                ConnectionHandler.CutAllForeignConnectionsExceptOfOwner(NewOwner);
                m_landingDelay = 0;
            }

            
            // Refills the container for the new owner. The factor defaults to 0.5 and comes from
            // the card modifier on CHANGE_NODE_OWNER.
            Container.Reset(NewOwner, _takeOverFactor);
            
        }


        public void SetNewOwner(int _playerId, float _takeOverFactor = 0.5f) {

            // Resolves a player id through the playfield's list and throws for an unknown id.
            Dictionary<int, PlayerData> playerList = Game.Instance.Playfield.PlayerList;

            if (!playerList.ContainsKey(_playerId))
                throw new System.ApplicationException("player with player id " + _playerId + " does not exist!");

            SetNewOwner(Game.Instance.Playfield.PlayerList[_playerId], _takeOverFactor);
            
        }

        public void SetToNeutralOwner() {
            SetNewOwner(Game.Instance.Playfield.NeutralPlayer);
        }

        public void Update() {

            // Does nothing before Init has created Data or after Destroy has cleared it.
            if (Data == null)
                return;

            UnderAttack = ConnectionHandler.CheckUnderAttack();

            m_fsm.Update();

        }

        public bool IsUpgrading() {
            return GetState() == STATE_PLAYER_BASE_BEING_UPGRADED;
        }

        /// <summary>
        /// True for STATE_NEUTRAL (the break falls through to the final return), STATE_PLAYER_OWNED
        /// and STATE_PLAYER_OWNED_UNDER_ATTACK. All other states, including NEUTRAL_BEING_BUILT and
        /// every animation state, return false.
        /// </summary>
        public bool IsBoostingAllowed() {
            switch (m_fsm.GetState()) {
                case STATE_NEUTRAL:
                    break;
                case STATE_PLAYER_OWNED:
                    return true;
                case STATE_PLAYER_OWNED_UNDER_ATTACK:
                    return true;
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Gets a value indicating whether the city is currently able to support other cities
        /// </summary>
        /// <returns><c>true</c> if connection allowed; otherwise, <c>false</c>.</returns>
        public bool ConnectionAllowed() {
            return (GetState() == STATE_PLAYER_OWNED || GetState() == STATE_PLAYER_OWNED_UNDER_ATTACK);
        }

        #endregion

        #region State Machine

        /// <summary>
        /// The graph: INIT leads to APPEAR_NEUTRAL or APPEAR_PLAYER_OWNED by Owner. Each appear
        /// state settles once its visual has landed. NEUTRAL goes to NEUTRAL_BEING_BUILT under
        /// attack, which leads to APPEAR_PLAYER_OWNED on a player NewOwner or back to
        /// APPEAR_NEUTRAL when the attack stops. The owned states switch with UnderAttack and can
        /// upgrade or be conquered. GETTING_NEUTRAL and BEING_TAKEN_OVER wait for the neutral
        /// object to be shown. INACTIVE has no exits.
        /// </summary>
        private void InitStateMachine() {

            m_fsm = new FSM("City",false);

            // STATE_INIT
            m_fsm.AddState(STATE_INIT,StateInit,"Init",true);
            m_fsm.AddTransition(STATE_INIT, TransitionIsInitalizedAsNeutral, STATE_APPEAR_NEUTRAL);
            m_fsm.AddTransition (STATE_INIT, TransitionIsInitalizedAsPlayerOwned, STATE_APPEAR_PLAYER_OWNED);

            // STATE_APPEAR_NEUTRAL
            m_fsm.AddState (STATE_APPEAR_NEUTRAL, StateAppearNeutral, "Appear Neutral",true);
            m_fsm.AddTransition (STATE_APPEAR_NEUTRAL, TransitionHasAppeared, STATE_NEUTRAL);

            // STATE_APPEAR_PLAYER_OWNED
            m_fsm.AddState (STATE_APPEAR_PLAYER_OWNED, StateAppearPlayerOwned, "Appear Player Owned",true);
            m_fsm.AddTransition (STATE_APPEAR_PLAYER_OWNED, TransitionHasAppeared, STATE_PLAYER_OWNED);

            // STATE_NEUTRAL
            m_fsm.AddState (STATE_NEUTRAL, StateNeutral, "Neutral",true);
            m_fsm.AddTransition (STATE_NEUTRAL, TransitionIsBeingConquered, STATE_NEUTRAL_BEING_BUILT);

            // STATE_NEUTRAL_BEING_BUILT
            m_fsm.AddState (STATE_NEUTRAL_BEING_BUILT, StateNeutralBeingConquered, "Neutral Being Conquered",true);
            m_fsm.AddTransition (STATE_NEUTRAL_BEING_BUILT, TransitionIsBuilt, STATE_APPEAR_PLAYER_OWNED);
            m_fsm.AddTransition (STATE_NEUTRAL_BEING_BUILT, TransitionIsNotBeingBuilt, STATE_APPEAR_NEUTRAL);


            // STATE_PLAYER_OWNED
            m_fsm.AddState (STATE_PLAYER_OWNED, StatePlayerOwned, "Player Owned",true);
            m_fsm.AddTransition (STATE_PLAYER_OWNED, TransitionIsBaseUpgraded, STATE_PLAYER_BASE_BEING_UPGRADED);
            m_fsm.AddTransition (STATE_PLAYER_OWNED, TransitionIsUnderAttack, STATE_PLAYER_OWNED_UNDER_ATTACK);
            m_fsm.AddTransition (STATE_PLAYER_OWNED, TransitionIsConquered, STATE_PLAYER_GETTING_NEUTRAL);
            m_fsm.AddTransition (STATE_PLAYER_OWNED, TransitionIsBeingTakenOver, STATE_BEING_TAKEN_OVER);


            // STATE_PLAYER_OWNED_UNDER_ATTACK
            m_fsm.AddState (STATE_PLAYER_OWNED_UNDER_ATTACK, StatePlayerOwnedUnderAttack, "Player Owned Under Attack",true);
            m_fsm.AddTransition (STATE_PLAYER_OWNED_UNDER_ATTACK, TransitionIsBaseUpgraded, STATE_PLAYER_BASE_BEING_UPGRADED);
            m_fsm.AddTransition (STATE_PLAYER_OWNED_UNDER_ATTACK, TransitionIsConquered, STATE_PLAYER_GETTING_NEUTRAL);
            m_fsm.AddTransition (STATE_PLAYER_OWNED_UNDER_ATTACK, TransitionIsSafe, STATE_PLAYER_OWNED);


            m_fsm.AddState (STATE_BEING_TAKEN_OVER, StateBeingTakenOver, "Base Being Taken Over",true);
            m_fsm.AddTransition (STATE_BEING_TAKEN_OVER, TransitionIsTakenOver, STATE_APPEAR_PLAYER_OWNED);
            

            // STATE_PLAYER_BASE_BEING_UPGRADED
            m_fsm.AddState (STATE_PLAYER_BASE_BEING_UPGRADED, StatePlayerBaseBeingUpgraded, "Player Being Upgraded",true);
            m_fsm.AddTransition (STATE_PLAYER_BASE_BEING_UPGRADED, TransitionIsUpgradeDone, STATE_PLAYER_OWNED);
            m_fsm.AddTransition (STATE_PLAYER_BASE_BEING_UPGRADED, TransitionIsConquered, STATE_PLAYER_GETTING_NEUTRAL);

            // STATE_PLAYER_GETTING_NEUTRAL
            m_fsm.AddState (STATE_PLAYER_GETTING_NEUTRAL, StatePlayerGettingNeutral, "Player Getting Neutral",true);
            m_fsm.AddTransition (STATE_PLAYER_GETTING_NEUTRAL, TransitionIsNeutral, STATE_NEUTRAL);

            // STATE_INACTIVE
            m_fsm.AddState (STATE_INACTIVE, StateInactive, "State Inactive",true);

        }

        #region States

        /// <summary>
        /// Takes the field by ref so the caller's field is cleared along with the tween.
        /// </summary>
        private void KillTween(ref Tweener _tweener) {
            if( _tweener != null)
                _tweener.Kill();
            _tweener = null;
        }

        /// <summary>
        /// Only the enter step does work: UI and effect components are set up before any appearance
        /// state uses them.
        /// </summary>
        private void StateInit(int _event) {

            if (_event == FSM.ON_ENTER) {
                InitUi();
                CityVisuals.Init();
                ExplosionEffect.Init();
            }

        }

        /// <summary>
        /// Neutral appearance is immediate: no delay and zero duration.
        /// </summary>
        private void StateAppearNeutral(int _event) {

            if (_event == FSM.ON_ENTER) {
                Ready = false;
                SpawnNeutral(0, 0);
            }

        }

        /// <summary>
        /// Lands the player base after m_landingDelay, which SetNewOwner zeroes for takeovers.
        /// </summary>
        private void StateAppearPlayerOwned(int _event) {

            if (_event == FSM.ON_ENTER) {
                Ready = false;
                SpawnNew(m_landingDelay);
            }

        }

        private void StateNeutral(int _event) {

            if (_event == FSM.ON_ENTER) {

                NodeUI.FadePieChart(true);

                // A neutral city must hold no connections. SetNewOwner cuts them before a conquest
                // can reach this state.
                if (ConnectionHandler.ActiveConnections > 0)
                    throw new System.ApplicationException("no connections allowed as a neutral node!");

                // Commits a pending neutral owner after the conquest animation.
                if (NewOwner) {
                    Owner = NewOwner;
                    NewOwner = null;
                }

                NodeUI.Label.text = string.Empty;

            } else if (_event == FSM.ON_LEAVE) { 
                NodeUI.FadePieChart(false);
            }
            
        }

        private void StateNeutralBeingConquered(int _event) {

            if (_event == FSM.ON_ENTER) {

                NodeUI.FadePieChart(true);

                CityVisuals.ToggleIncomingEffect(true);

            } else if (_event == FSM.ON_UPDATE) {

                // The pie chart shows the takeover candidates scaled against half the city's
                // Space.
                NodeUI.SetPieChart(Container.TakeOverCandidates, (Data.Space * 0.5f));
                // The neutral fill drains as takeover progresses. An indicator of 0.3 gives a fill
                // of 0.7, and values of 1 or more give 0.
                CityVisuals.SetNeutralFill(1 - Mathf.Clamp01(Container.TakeOverIndicator), null);

                NodeUI.UpdateCityInfoLabel();

            } else if (_event == FSM.ON_LEAVE) {

                NodeUI.FadePieChart(false);
                CityVisuals.ToggleIncomingEffect(false);

            }

        }

        private void StatePlayerOwned(int _event) {

            // Commits a takeover or build. Until here, visuals and the container used NewOwner in
            // place of Owner.
            if (_event == FSM.ON_ENTER && NewOwner) {
                Owner = NewOwner;
                NewOwner = null;
            }

            if (_event == FSM.ON_UPDATE) {
                NodeUI.UpdateCityInfoLabel();
            }

        }

        private void StatePlayerOwnedUnderAttack(int _event) {

            if (_event == FSM.ON_ENTER) {

                // A shield appears only when Defense is above 1. With Defense 1 it stays off on
                // every update.
                if (Data.Defense > 1) {
                    CityVisuals.SetShieldEffectColor(GraphicManager.Instance.PlayerColors[Owner.Id]);
                }

            } else if (_event == FSM.ON_UPDATE) {

                NodeUI.UpdateCityInfoLabel();

                if (Data.Defense > 1) {

                    // Shows the shield only while the connection handler reports the defense as
                    // active.
                    CityVisuals.ToggleShieldEffect(ConnectionHandler.DefenseActive());

                } else
                    CityVisuals.ToggleShieldEffect(false);

            } else if (_event == FSM.ON_LEAVE) {

                CityVisuals.ToggleShieldEffect(false);

            }
        }


		private void StatePlayerBaseBeingUpgraded(int _event) {

            if (_event == FSM.ON_ENTER) {

                // Starts the swap animation; SpawnUpgradeComplete applies the card to Data once it
                // ends.
                SpawnUpgrade(m_newUpgradeCard);
				SetPlayerColor (Owner);

                CityVisuals.SetUpgradeEffectColor(GraphicManager.Instance.PlayerColors[Owner.Id]);
                CityVisuals.ToggleUpgradeEffect(true);

            } else if (_event == FSM.ON_UPDATE) {

                NodeUI.UpdateCityInfoLabel();

            } else if (_event == FSM.ON_LEAVE) {

                SetPlayerColor(Owner);

                // Cleared on every exit, including conquest, so TransitionIsBaseUpgraded does not
                // fire again.
                m_newUpgradeCard = null;

                CityVisuals.ToggleUpgradeEffect(false);

            }

        }

        /// <summary>
        /// Shrinks the current base and grows the neutral object after NeutralSpawnDelay. The state
        /// exits once ResetCityObject shows the neutral object.
        /// </summary>
        private void StatePlayerGettingNeutral(int _event) {

            if (_event == FSM.ON_ENTER) {

                ExplosionEffect.Explode(GraphicManager.Instance.ExplosionDuration,GraphicManager.Instance.ExplosionDelay);

                Remove(GraphicManager.Instance.CityRemoveTime);
                SpawnNeutral(GraphicManager.Instance.NeutralSpawnDelay,GraphicManager.Instance.NeutralSpawnDuration);

                SupportFriendlyCities();

            }
        }

        /// <summary>
        /// Same teardown as losing to neutral. Because NewOwner is a player, the exit leads to
        /// APPEAR_PLAYER_OWNED and a new landing.
        /// </summary>
        private void StateBeingTakenOver(int _event) {

            if (_event == FSM.ON_ENTER) {

                ExplosionEffect.Explode(GraphicManager.Instance.ExplosionDuration,GraphicManager.Instance.ExplosionDelay);

                Remove(GraphicManager.Instance.CityRemoveTime);
                SpawnNeutral(GraphicManager.Instance.NeutralSpawnDelay,GraphicManager.Instance.NeutralSpawnDuration);

                SupportFriendlyCities();

            }
        }

        /// <summary>
        /// Runs before the owner changes, so Owner is still the losing side and its cities receive
        /// the lightnings.
        /// </summary>
        private void SupportFriendlyCities() {
            List<City> friendlyCities = CityUtils.FindNearestWeakestList(this, Game.Instance.Playfield.CityList, true, Owner.Id, false);

            // At most one lightning per available effect slot. With 0 cities the count is 0, the
            // loop never runs, and the quotient below is unused.
            int lightningsToSpawn = Math.Min(friendlyCities.Count, ExplosionEffect.ExplosionLightnings.Length);
            // Example: Space 40, Attack 1, Defense 2 and 3 lightnings give 40 × 0.5 × 1 × 2 / 3 ≈
            // 13.33 virus to each city.
            float transferedVirus = (Data.Space * 0.5f) * Data.Attack * Data.Defense / lightningsToSpawn;
            bool playedSound = false;

            for(int i=0; i<lightningsToSpawn; i++) {
                City friendlyCity = friendlyCities[i];
                ExplosionEffect.ActivateLightning(i, this, friendlyCity);
                friendlyCity.Container.AddVirus(transferedVirus);
                playedSound = true;
            }

            // The sound plays once, and only if at least one lightning was spawned.
            if(playedSound) {
                MasterAudio.PlaySoundAndForget("lightning");
            }
        }

        private void StateInactive(int _event) {
        }

    #endregion

        #region Transitions

        private bool TransitionIsInitalizedAsNeutral() {
            return Owner.IsNeutral();
        }

        private bool TransitionIsInitalizedAsPlayerOwned() {
            return !Owner.IsNeutral();
        }

        private bool TransitionHasAppeared() {
            // Both checks matter: the landing or neutral tween must have moved its object into
            // m_cityObject and cleared m_newCityObject.
            return m_cityObject != null && m_newCityObject == null;
        }

        private bool TransitionIsBeingConquered() {
            return UnderAttack;
        }
        
        private bool TransitionIsBaseUpgraded() {
            return m_newUpgradeCard != null;
        }

        private bool TransitionIsUpgradeDone() {
            // SpawnUpgradeComplete clears m_newCityObject when the punch tween ends.
            return m_newCityObject == null;
        }

        private bool TransitionIsConquered() {
            return NewOwner != null && NewOwner.IsNeutral();
        }

        private bool TransitionIsNotBeingBuilt() {
            return !UnderAttack;
        }

        private bool TransitionIsBuilt() {
            return NewOwner != null && !NewOwner.IsNeutral();
        }

        private bool TransitionIsNeutral() {
            // True once ResetCityObject has made the grown neutral object the displayed one.
            return m_cityObject == CityVisuals.NeutralStateObject.transform;
        }

        private bool TransitionIsUnderAttack() {
            return UnderAttack;
        }

        private bool TransitionIsSafe() {
            return !UnderAttack;
        }

        private bool TransitionIsBeingTakenOver() {
            return NewOwner != null && !NewOwner.IsNeutral();
        }

        private bool TransitionIsTakenOver() {
            return m_cityObject == CityVisuals.NeutralStateObject.transform;
        }

        #endregion

        #region Visuals

        // Spawn new player city
        private void SpawnNew(float _delay) {

            // The neutral object stays visible under the landing base until the tween below
            // shrinks it.
            CityVisuals.ToggleNeutralStateVisuals(true);

            m_baseObject = ObjectManager.Instance.NodePool.Spawn("Base").gameObject;
            m_animationController = m_baseObject.GetComponentInChildren<NodeAnimationController>();

			// Colors by the pending owner during a takeover, because Owner is only replaced in
			// StatePlayerOwned.
			SetPlayerColor( (NewOwner) ? NewOwner : Owner );

            // Marks a spawn in flight. TransitionHasAppeared stays false until
            // SpawnAppearanceComplete moves this transform into m_cityObject.
            m_newCityObject = m_animationController.transform;

            m_animationController.InitLanding(m_landingPosition, _delay, SpawnAppearanceComplete);

            // Shrinking is timed to end 0.25 s before the landing does. With LandingDuration 1.5,
            // delay 0 and CityRemoveTime 0.5, it starts at 0.75 s and ends at 1.25 s.
            m_spawnPlayerCityTween = CityVisuals.NeutralStateObject.transform
                .DOScale(0, GraphicManager.Instance.CityRemoveTime)
                .SetEase(Ease.InCirc)
                .SetDelay(m_animationController.LandingDuration + _delay - GraphicManager.Instance.CityRemoveTime - 0.25f);
        }

        /// <summary>
        /// Requires an existing base and animation controller, so it runs only from the owned
        /// states.
        /// </summary>
        private void SpawnUpgrade(CardData _cardData) {

            NodeUI.SetInfoLabelVisibility(false);

            m_animationController.MakeUpgradeVisible(_cardData, Owner.Id);

            m_cityObject = m_animationController.transform;

            m_spawnUpgradeTween = m_cityObject
                .DOPunchRotation(Vector3.one,GraphicManager.Instance.ToggleUpgradeDuration,10,1)
                .SetEase(Ease.OutCubic)
                .OnComplete(SpawnUpgradeComplete);

            // A non-null m_newCityObject keeps TransitionIsUpgradeDone false until
            // SpawnUpgradeComplete runs.
            m_newCityObject = m_baseObject.transform;

        }

        // Spawn new neutral city
        private void SpawnNeutral(float _delay,float _duration) {

            NodeUI.SetInfoLabelVisibility(false);

            CityVisuals.ToggleNeutralStateVisuals(true);

            // The neutral object starts at zero scale and grows by one on each axis, ending at
            // full size.
            m_newCityObject = CityVisuals.NeutralStateObject.transform;
            m_newCityObject.localScale = Vector3.zero;

            // New City Object is already defined
            m_spawnNeutralNodeTween = m_newCityObject
                .DOBlendableScaleBy(new Vector3 (1, 1, 1), _duration)
                .SetEase(Ease.OutCubic)
                .SetDelay(_delay)
                .OnComplete(ResetCityObject);

            // The references are dropped here. As a result, SpawnAppearanceComplete returns early
            // if a landing callback arrives after this.
            m_baseObject = null;
            m_animationController = null;


            // Called at once, not when the grow tween ends.
            Game.Instance.Playfield.SetNodeReady(this);

        }

        // Callback to complete spawn
        private void SpawnAppearanceComplete() {

            // Landing callbacks can arrive after Destroy or after the city has turned neutral;
            // both cases are ignored.
            if (Data == null)
                return;

            if (m_baseObject == null)
                return;

            NodeUI.SetInfoLabelVisibility(true);

            // Moves the landed base under BaseRoot and resets its local transform so it sits
            // exactly at the city.
            m_baseObject.transform.parent = BaseRoot.transform;

            m_baseObject.transform.localPosition = Vector3.zero;
            m_baseObject.transform.localScale = Vector3.one;
            m_baseObject.transform.localRotation = Quaternion.identity;

			CityVisuals.ToggleNeutralStateVisuals(false);

            // NewOwner is used while a takeover is still being committed.
            Container.SpawnNew( (NewOwner) ? NewOwner : Owner );

            m_spawnNeutralNodeTween = null;
            m_cityObject = m_newCityObject;
            m_newCityObject = null;

            // Each slot is applied at most once and then cleared. Slot CARD_UPGRADE changes the
            // base; the booster and debuff slots are applied as cards.
            for (int i = 0; i < CardsAfterLanding.Length; i++) {
                if (CardsAfterLanding[i] == null)
                    continue;

                switch (i) {
                    case CARD_UPGRADE:
                        Data.ApplyUpgrade(CardsAfterLanding[i]);
                        break;

                    case CARD_BOOSTER:
                    case CARD_DEBUFF:
                        Data.ApplyCard(CardsAfterLanding[i]);
                        break;
                }

                CardsAfterLanding[i] = null;
            }

			// In case an upgrade got into the landing cards list
			m_animationController.MakeUpgradeVisible(Data.CardUpgrade, Owner.Id);

            // The city reports ready only after the landing and any queued cards are done.
            Game.Instance.Playfield.SetNodeReady(this);

        }

        // Callback to complete spawn
        private void SpawnUpgradeComplete() {
            
            if (Data == null)
                return;

            m_spawnUpgradeTween = null;

            NodeUI.SetInfoLabelVisibility(true);

            // The upgrade reaches the data only after the animation, and the swap of objects then
            // satisfies TransitionIsUpgradeDone.
            Data.ApplyUpgrade(m_newUpgradeCard);
            SetPlayerColor(Owner);

            m_spawnNeutralNodeTween = null;
            m_cityObject = m_newCityObject;
            m_newCityObject = null;

        }

        /// <summary>
        /// Runs when the neutral object finishes growing. It clears the booster and debuff timers,
        /// so a city turned neutral keeps none of them.
        /// </summary>
        private void ResetCityObject() {

            if (Data == null)
                return;

            m_spawnNeutralNodeTween = null;

            Data.InvalidateBoosterDuration();
            Data.InvalidateDebuffDuration();

            // This swap is what TransitionIsNeutral, TransitionIsTakenOver and
            // TransitionHasAppeared wait for.
            m_cityObject = m_newCityObject;
            m_newCityObject = null;
        }

        private void Remove(float _removeTime) {

            // Without a displayed object there is nothing to shrink, but the container is still
            // cleared below.
            if (m_cityObject != null) {
                m_removeTween = m_cityObject
                    .DOScale(0.0f, _removeTime)
                    .SetEase(Ease.InCirc)
                    .OnComplete(RemoveComplete);
            }
    
            Container.Remove();
        }

        private void RemoveComplete() {

            // The neutral object is hidden rather than pooled; any other object goes back to the
            // node pool. Destroy kills this tween, so it does not run after Data is cleared.
            if (m_cityObject == CityVisuals.NeutralStateObject.transform) {
                CityVisuals.ToggleNeutralStateVisuals(false);
            } else if (m_cityObject != null) {
                ObjectManager.Instance.NodePool.Despawn(m_cityObject);
            }

            // Removing the base also removes its upgrade from the data.
            Data.ApplyUpgrade(null);

            m_cityObject = null;
            
        }

        /// <summary>
        /// Brightens the player color for the label, clamping each channel to 1. For example, red
        /// 0.8 with an increase of 0.3 gives 1.0. It needs a live m_animationController, which
        /// SpawnNeutral clears.
        /// </summary>
        private void SetPlayerColor(PlayerData _owner) {
			Color playerColor = GraphicManager.Instance.PlayerColors[_owner.Id];
			float brightnessIncrease = GraphicManager.Instance.LabelBrightnessIncrease;
			playerColor.r = Mathf.Clamp(playerColor.r + brightnessIncrease, 0f, 1f);
			playerColor.g = Mathf.Clamp(playerColor.g + brightnessIncrease, 0f, 1f);
			playerColor.b = Mathf.Clamp(playerColor.b + brightnessIncrease, 0f, 1f);
            NodeUI.Label.color = playerColor;
            m_animationController.SetPlayerColor(_owner.Id);
        }

        #endregion

        #endregion

    }
}
