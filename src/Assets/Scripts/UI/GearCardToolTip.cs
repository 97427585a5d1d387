/*
 * Shows a popup describing a gear and the cards it contains. Show fills one card slot for each
 * entry of the gear's CardCounts, in enumeration order. It then positions the popup, fades it in
 * and selects slot 0. OnChangeSelection reads a slot index from a string and shows that slot's
 * card name and description, using m_cardDataList, which maps slot index to CardData and is
 * rebuilt on every Show. While the popup is enabled, simple taps outside it and its card toggles
 * hide it, and Hide fades it out before deactivating it.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using DG.Tweening;
using HedgehogTeam.EasyTouch;
using LORVIVIOLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorvaTec
{
    public class GearCardToolTip : MonoBehaviour
    {

        public RectTransform Background;
        public TextMeshProUGUI HeaderName;
        public TextMeshProUGUI HeaderDescription;
        public TextMeshProUGUI CardDescription;
        public TextMeshProUGUI CardName;
        public GameObject[] Cards;
        public TextMeshProUGUI[] CardCount;
        public Image[] CardIcon;
        public Image[] CardFrame;
        public float YOffset = 50.0f;

        private readonly List<CardData> m_cardDataList = new List<CardData>();
        private CanvasGroup m_canvasGroup;
        private Tween m_tapSubscription;

        public void Show( GearData _gearData , Vector3 _position )
        {
            if ( m_canvasGroup == null )
            {
                m_canvasGroup   = GetComponent<CanvasGroup>();
            }

            m_cardDataList.Clear();

            HeaderName.text        = _gearData.Name;
            HeaderDescription.text = _gearData.Description;

            // CardCounts must have at least one entry and no more entries than the slot arrays
            // have elements. Slot 0 is selected below, and every array is indexed by the same
            // counter.
            for ( var i = 0 ; i < Cards.Length ; i++ )
            {
                Cards[ i ].SetActive( false );
            }

            var index = 0;
            foreach ( var val in _gearData.CardCounts )
            {
                var cardData                       = GachaManager.Instance.CardPool[ val.Key ];
                CardIcon[ index ].sprite           = SpriteManager.Instance.GetSprite( cardData.IconName + "_icon" );
                // Sizes the icon to the sprite's native pixel size.
                CardIcon[ index ].rectTransform.sizeDelta = new Vector2(CardIcon[ index ].sprite.rect.width , CardIcon[ index ].sprite.rect.height);
                // A count of 3 shows as "3x".
                CardCount[ index ].text            = val.Value + "x";
                Cards[ index ].SetActive( true );


                m_cardDataList.Add( cardData );
                CardFrame[ index ].sprite   = cardData.GetCardFrame("cardBG");
                CardFrame[ index ].material = cardData.GetCardMaterial();
                index++;
            }

            // Raises y by half the popup's height minus YOffset. For example, with a height of 400
            // and YOffset 50, y goes up by 150.
            _position.y                 += this.rectTransform().sizeDelta.y * 0.5f - YOffset;
            this.rectTransform().anchoredPosition = _position;


            gameObject.SetActive( true );
            // Killing without completing drops a fade-out still in progress, so its OnComplete
            // cannot deactivate the popup that is being shown again.
            m_canvasGroup.DOKill();
            m_canvasGroup.alpha = 0.0f;
            m_canvasGroup.DOFade( 1.0f , 0.25f );

            Cards[ 0 ].GetComponent<Toggle>().isOn = true;
            OnChangeSelection( "0" );
        }

        public void OnChangeSelection(string _button)
        {
            // The argument must be a decimal integer below the number of filled slots; int.Parse
            // throws otherwise.
            var index = int.Parse(_button);
            CardDescription.text = m_cardDataList[ index ].Description;
            CardName.text        = m_cardDataList[ index ].Name;
        }

        public void Hide()
        {
            // Returns early when the popup is already inactive, so no fade is started on a hidden
            // popup.
            if ( !gameObject.activeSelf ) return;
            m_canvasGroup.DOFade(0.0f , 0.25f).OnComplete(OnHideComplete);
        }

        private void OnHideComplete( )
        {
            gameObject.SetActive(false);
        }

        private void OnEnable( )
        {
            // Taps are handled only 0.25 s after activation, measured in unscaled time because the
            // last argument ignores time scale.
            m_tapSubscription = DOVirtual.DelayedCall(0.25f , () =>
            {
                EasyTouch.On_SimpleTap += OnSimpleTap;
            } , true);
        }

        private void OnDisable( )
        {
            // Kills the delayed subscription so it cannot attach the handler after the popup is
            // disabled. Removing a handler that was never added does nothing.
            m_tapSubscription.Kill();
            EasyTouch.On_SimpleTap -= OnSimpleTap;
        }

        /// <summary>
        /// A tap on a UI element that has a Button hides the popup. A tap on an element whose
        /// parent holds the GearCardToolTip, or whose parent is a Toggle with "Card" in its name,
        /// keeps it open. Every other tap hides it, including one on an element that carries
        /// GearCardToolTip itself.
        /// </summary>
        private void OnSimpleTap( Gesture _gesture )
        {
            if ( _gesture.IsOverUIElement() )
            {
                var button = _gesture.pickedUIElement.GetComponent<Button>();
                if ( button != null )
                {
                    Hide();
                    return;
                }

                var comp = _gesture.pickedUIElement.GetComponent<GearCardToolTip>();
                if ( comp == null && _gesture.pickedUIElement.transform.parent != null )
                {
                    comp = _gesture.pickedUIElement.transform.parent.GetComponent<GearCardToolTip>();
                    if ( comp != null ) return;

                    var toggle = _gesture.pickedUIElement.transform.parent.GetComponent<Toggle>();
                    if ( toggle != null && toggle.name.Contains("Card") ) return;
                }
            }

            Hide();
        }
    }
}
