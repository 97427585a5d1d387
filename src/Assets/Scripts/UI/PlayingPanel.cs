/*
 * Drives the in-game card UI. On enable it picks the left- or right-handed layout from persistent
 * data and fills up to three slots of that gear panel from the player's active cards. It shows the
 * booster card list only for test levels. When a card is used, UpdateCardList plays the use
 * animation, and its callback refills that slot with the next card or hides it. AI cards and info
 * bars come from fixed pools, taking the first inactive object; when none is free, the request is
 * dropped.
 */
using DarkTonic.MasterAudio;
using LORVIVIOLib;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TorvaTec.UI
{
    public class PlayingPanel : MonoBehaviour
    {
		public const int MAX_ACTIVE_CARDS = 3;

        public InfoBar[] CardInfoPanels;

        public GearPlayingPanel GearPanelLeftHanded;
        public GearPlayingPanel GearPanelRightHanded;
        public GameObject LeftHanded;
        public GameObject RightHanded;

		public GameObject CardsList;

        public GearPlayingPanel CurrentGearPanel { get; private set; }

        public bool WasPaused { get; set; }

        public DragHandler[] AiCards;

        private PlayCardHandler m_usedCardHandler;
        private CardData m_nextCard;
        private int m_numCards;

        /// <summary>
        /// Works only during play. WasPaused makes the OnEnable after resuming skip the appear
        /// animations.
        /// </summary>
        public void TogglePause()
        {
            if(Game.Instance.Playfield.GameStatus != Playfield.GAMESTATUS_PLAYING)
                return;

			MasterAudio.PlaySoundAndForget("ui_button");
			WasPaused = true;
            Game.Instance.GameFsm.SetState(Game.STATE_PAUSED);
        }

        /// <summary>
        /// _numCards decides whether any gear panel is shown. A null list stops right after the
        /// panel is chosen, which is how OnEnable clears the view when there is no gear.
        /// </summary>
        public void InitCardList(GearData _gear, List<CardData> _cardList, int _numCards, int _numGearCards, bool _animate)
        {
            m_numCards = _numCards;
            
			bool leftHanded = Game.Instance.Player.PersistentData.LeftHanded;
			GearPanelRightHanded.gameObject.SetActive(!leftHanded && m_numCards > 0);
			GearPanelLeftHanded.gameObject.SetActive(leftHanded && m_numCards > 0);
			CurrentGearPanel = (leftHanded == true) ? GearPanelLeftHanded : GearPanelRightHanded;

			if (_cardList == null) { return; }

            CurrentGearPanel.GearFrame.sprite = SpriteManager.Instance.GetSprite("Gear_Icon_" + _gear.Rarity);
            CurrentGearPanel.GearIcon.sprite = SpriteManager.Instance.GetSprite("gear_object_" + _gear.IconName);
            CurrentGearPanel.GearIconRarity.sprite = SpriteManager.Instance.GetSprite("gear_object_" + _gear.IconName + "_color");
            CurrentGearPanel.GearIconRarity.color = GraphicManager.Instance.RarityColors[_gear.Rarity];

            // Example: five cards still fill only three slots.
            int cardsinHand = _cardList.Count < MAX_ACTIVE_CARDS ? _cardList.Count : MAX_ACTIVE_CARDS;

            // All slots are hidden first so that cards from an earlier hand don't linger.
            for (int a = 0; a < MAX_ACTIVE_CARDS; a++)
            {
                PlayCardHandler handler = CurrentGearPanel.PlayCardHandlerList[a];
                handler.gameObject.SetActive(false);
            }

            for (int a = 0; a < cardsinHand; a++)
            {
                PlayCardHandler handler = CurrentGearPanel.PlayCardHandlerList[a];

                handler.SetNextCard(_cardList[a], true);
                handler.gameObject.SetActive(true);

                if(_animate == true)
                    handler.GetComponent<DragHandler>().Appear(a);
            }

            UpdateGearCardCount(_numCards, _numGearCards);
        }

        /// <summary>
        /// Only one pending replacement is tracked: each call overwrites m_usedCardHandler and
        /// m_nextCard, which OnSpawnNewCard reads when the use animation ends.
        /// </summary>
        public void UpdateCardList(PlayCardHandler _cardHandler, CardData _nextCard, int _numCards, int _numGearCards)
        {
            UpdateGearCardCount(_numCards, _numGearCards);

            m_usedCardHandler = _cardHandler;
            m_usedCardHandler.GetComponent<DragHandler>().PlayUseAnimation(OnSpawnNewCard);
            m_nextCard = _nextCard;

            // Card Cooldown
            for(int a = 0; a < CurrentGearPanel.CoolDownOverlayList.Length; a++)
            {
                CardData data = CurrentGearPanel.PlayCardHandlerList[a].CardData;
                if(data != null)
                {
                    CurrentGearPanel.CoolDownOverlayList[a].Init(data.GetCardFrame("cooldownOverlays"));
                }
            }
        }

        public void UseAiCard(Vector3 _position, CardData _data)
        {
            DragHandler handler = GetFreeAiCard();

            if (handler == null) return;

            handler.GetComponent<PlayCardHandler>().SetNextCard(_data, false);

            // Using the viewport point as both anchors places the card over the world position.
            Vector2 anchor = Camera.main.WorldToViewportPoint(_position);

			handler.rectTransform().anchorMin = anchor;
			handler.rectTransform().anchorMax = anchor;

            handler.GetComponent<CanvasGroup>().alpha = 1.0f;
            handler.gameObject.SetActive(true);

            // Hiding the handler at the end returns it to the pool used by GetFreeAiCard.
            handler.PlayUseAnimation(() =>
            {
                handler.gameObject.SetActive(false);
            });
        }

        public void ShowCardInfo(Vector3 _position, CardData _cardData, int _playerId)
        {
            InfoBar bar = GetFreeCardInfoPanel();

			if(bar == null)
				return;

			bar.Show(_position, _cardData, _playerId);
        }

        private InfoBar GetFreeCardInfoPanel()
        {
            for(int a = 0; a < CardInfoPanels.Length; a++)
            {
                if(CardInfoPanels[a].gameObject.activeSelf == false)
                {
                    return CardInfoPanels[a];
                }
            }

			return null;
        }

        private DragHandler GetFreeAiCard()
        {
            for (int a = 0; a < AiCards.Length; a++)
            {
                DragHandler handler = AiCards[a];
                if (handler.gameObject.activeSelf == false)
                    return handler;
            }

			return null;
        }

        private void OnEnable()
        {
            bool leftHanded = Game.Instance.Player.PersistentData.LeftHanded;

            LeftHanded.SetActive(leftHanded);
			RightHanded.SetActive(!leftHanded);

            Player player = Game.Instance.Player;

            if(player.CurrentGear != null)
            {
                // The count is the active cards plus the remaining cards; the total is the gear's
                // card count. Animation is skipped when returning from pause.
                InitCardList(player.CurrentGear, player.ActiveCards, player.ActiveCards.Count + player.CurrentCards.Count, player.CurrentGear.Gear.Count, !WasPaused);
            }
            else
            {
                InitCardList(null, null, 0, 0, false);
            }

            // WasPaused is reset after its one use, so the next normal enable animates again.
            WasPaused = false;
            // Every PlayCardHandler shares this panel's StatusBar through the static property.
            PlayCardHandler.StatusBar = GetComponent<StatusBar>();

			bool isTestLevel = Game.Instance.GameFsm.GetState() == Game.STATE_TEST_LEVEL;
			bool withBooster = GameUI.Instance.LevelEditPanel.GetComponent<LevelEditor>().TestWithBooster;
			// The booster card list shows only in a test level that has TestWithBooster set.
			CardsList.SetActive(isTestLevel && withBooster);
			if (CardsList.activeSelf) { GameUI.Instance.LevelEditPanel.GetComponent<LevelEditor>().ShowCards(CardsList); }
        }

        private void OnSpawnNewCard()
        {
            // SetNextCard runs even for null, so CardData is cleared before the slot is hidden.
            m_usedCardHandler.SetNextCard(m_nextCard, true);

            if (m_nextCard == null)
            {
                m_usedCardHandler.gameObject.SetActive(false);
                return;
            }

            m_usedCardHandler.GetComponent<DragHandler>().Appear(0);
        }

        private void UpdateGearCardCount(int _count, int _numGearCards)
        {
            // Example: 7 and 12 display as "7/12".
            CurrentGearPanel.CardCount.text = _count + "/" + _numGearCards;
        }

        private void Awake()
        {
            WasPaused = false;
        }
	}
}
