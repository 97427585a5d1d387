/*
 * Holds inspector references for a gear shown during play: card-count text, frame, icon and rarity
 * images, and arrays of play-card handlers and cooldown overlays.
 */
using System;
using DarkTonic.MasterAudio;
using DG.Tweening;
using HedgehogTeam.EasyTouch;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;


namespace TorvaTec.UI
{
    public class GearPlayingPanel : MonoBehaviour
    {
        public const int MAX_ACTIVE_CARDS = 3;
        #region members
        public TextMeshProUGUI CardCount;

        public Image GearFrame;
        public Image GearIcon;
        public Image GearIconRarity;
        public PlayCardHandler[] PlayCardHandlerList;
        public CoolDownOverlay[] CoolDownOverlayList;

        #endregion members
    }
}
