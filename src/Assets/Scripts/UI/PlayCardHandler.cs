/*
 * Represents one card slot in the in-game UI. SetNextCard binds the card's data to the icon and
 * the rarity frame. Pressing shows the shared status bar for that card and, while playing, asks
 * Player to highlight it; releasing reverses both. StatusBar is static and set by
 * PlayingPanel.OnEnable.
 */
using LORVIVIOLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TorvaTec.UI
{
    public class PlayCardHandler : MonoBehaviour, IPointerUpHandler, IPointerDownHandler
    {
        public Image CardIcon;

        public Image RarityFrame;

        public CardData CardData { get; private set; }

        public static StatusBar StatusBar { get; set; }

        /// <summary>
        /// A null card clears CardData but leaves the sprites as they were.
        /// </summary>
        public void SetNextCard(CardData _nextCard, bool _useNativeSize = false)
        {
            CardData = _nextCard;

            if (_nextCard == null)
                return;

            CardIcon.sprite = SpriteManager.Instance.GetSprite(_nextCard.IconName + "_icon");

            RarityFrame.sprite = _nextCard.GetCardFrame("cardBG");
            RarityFrame.material = _nextCard.GetCardMaterial();

            if (_useNativeSize)
            {
                RarityFrame.SetNativeSize();
                CardIcon.SetNativeSize();
            }

            // The icon is always resized to its sprite's pixel rect, even after SetNativeSize.
            CardIcon.rectTransform.sizeDelta = new Vector2(CardIcon.sprite.rect.width, CardIcon.sprite.rect.height);
        }

        /// <summary>
        /// OnPointerUp undoes this step for step, so the status bar and selection last only while
        /// the card is held.
        /// </summary>
        public void OnPointerDown(PointerEventData _eventData)
        {
            StatusBar bar = StatusBar.GetComponent<StatusBar>();
            bar.SetStatusBarType(StatusBar.StatusBarType.GEAR_CARD, CardData);
            bar.ToggleStatusBar(true);

            if (Game.Instance.IsPlaying())
                Game.Instance.Player.ShowSelectionForCards(CardData);
        }

        public void OnPointerUp(PointerEventData _eventData)
        {
            StatusBar.GetComponent<StatusBar>().ToggleStatusBar(false);

            if (Game.Instance.IsPlaying())
                Game.Instance.Player.HideSelectionForCards();
        }
    }
}
