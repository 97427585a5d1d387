/*
 * Drives a settings screen. On enable it copies the audio volumes and the left-handed and
 * best-quality flags from AudioSystem and the player's persistent data into its sliders and
 * toggles, and the change handlers write user edits straight back to those same stores, each with
 * a UI sound. In debug builds it also shows a panel whose buttons add stars, soft currency or
 * gacha draws or reset the save, and each then calls UpdateCurrencies to refresh the labels.
 * Leaving goes through the static Button_Back, which Start hands to the BottomNavigation child.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using DarkTonic.MasterAudio;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace TorvaTec.UI
{
    public class SettingsPanel : MonoBehaviour
    {
        public const int   MOBILE_ANTIALIASING_LOW_QUALITY  = 0;
        public const int   MOBILE_ANTIALIASING_HIGH_QUALITY = 2;

        public const int   PC_ANTIALIASING_LOW_QUALITY      = 2;
        public const int   PC_ANTIALIASING_HIGH_QUALITY     = 8;

        public GameObject        DebugPanel;
        public Toggle            LeftHandedToggle;
        public Toggle            BestQualityToggle;
        public TextMeshProUGUI   CurrencyLabel;
        public TextMeshProUGUI   StarsLabel;
        public TextMeshProUGUI   GearLabel;
        public Slider            MusicVolumeSlider;
        public Slider            SfxVolumeSlider;
        public TextMeshProUGUI   MusicVolumeSliderLabel;
        public TextMeshProUGUI   SfxVolumeSliderLabel;
        
        /// <summary>
        /// Must hold static methods, because a field initializer cannot reference instance members;
        /// that is why Button_Back is static.
        /// </summary>
        private readonly Action[] m_buttonMethodsToInit = { Button_Back };

        private void Start()
        {
            BottomNavigation bottomNav = GetComponentInChildren<BottomNavigation>();
            bottomNav.InitButtons(m_buttonMethodsToInit);
            bottomNav.ShowButtons();
        }

        public static void Button_Back()
        {
            // Runs in this order: persist, apply quality settings, then return the state machine
            // to the state it held before this one.
            SaveGameManager.Instance.Save();
            MasterAudio.PlaySoundAndForget("ui_button_back");
            Game.Instance.UpdateQualitySettings();
            Game.Instance.GameFsm.SetState(Game.Instance.GameFsm.GetLastState());
        }
        
        private void OnEnable()
        {
            MusicVolumeSlider.value           = AudioSystem.Instance.GetMusicVolume();
            SfxVolumeSlider.value             = AudioSystem.Instance.GetSfxVolume();
            LeftHandedToggle.isOn             = Game.Instance.Player.PersistentData.LeftHanded;
            BestQualityToggle.isOn            = Game.Instance.Player.PersistentData.BestQuality;

            // The debug panel's visibility follows the build type, and its labels are filled in
            // only in debug builds.
            DebugPanel.SetActive(Debug.isDebugBuild);
            if (Debug.isDebugBuild)
            {
                UpdateCurrencies();
            }
        }

        /// <summary>
        /// Each cheat changes the persistent data in place and refreshes the labels, and nothing is
        /// saved here; the only Save call in this class is in Button_Back.
        /// </summary>
        public void CheatStars()
        {
            if (Debug.isDebugBuild)
            {
                PersistentPlayerData data = Game.Instance.Player.PersistentData;
                data.NumStarsEarned += 10;
                UpdateCurrencies();
            }
        }
        
        public void CheatCurrency()
        {
            if (Debug.isDebugBuild)
            {
                PersistentPlayerData data = Game.Instance.Player.PersistentData;
                data.SoftCurrency += 50;
                UpdateCurrencies();
            }
        }

        public void CheatGear()
        {
            if (Debug.isDebugBuild)
            {
                PersistentPlayerData data = Game.Instance.Player.PersistentData;
                data.AddGachaDraws(7, 1);
                UpdateCurrencies();
            }
        }

        public void ResetSaveGame()
        {
            if (Debug.isDebugBuild)
            {
                // After a reset the labels are read again so they show the reset values.
                Game.Instance.Player.PersistentData.ResetSaveGame();
                UpdateCurrencies();
            }
        }

        public void OnChangeMusicVolumeSlider()
        {
            MasterAudio.PlaySoundAndForget("ui_slider");
            AudioSystem.Instance.SetMusicVolume(MusicVolumeSlider.value);
            // The slider value is truncated, not rounded, so 0.756 shows as 75%.
            MusicVolumeSliderLabel.text = "Music Volume:" + (int)(MusicVolumeSlider.value * 100) + "%";
        }

        public void OnChangeLeftHanded()
        {
            MasterAudio.PlaySoundAndForget("ui_button");
            Game.Instance.Player.PersistentData.LeftHanded = LeftHandedToggle.isOn;
        }
        
        public void OnChangeBestQuality()
        {
            MasterAudio.PlaySoundAndForget("ui_button");
            Game.Instance.Player.PersistentData.BestQuality = BestQualityToggle.isOn;
        }

        public void OnChangeSfxVolumeSlider()
        {
            MasterAudio.PlaySoundAndForget("ui_slider");
            AudioSystem.Instance.SetSfxVolume(SfxVolumeSlider.value);
            SfxVolumeSliderLabel.text = "SFX Volume:" + (int)(SfxVolumeSlider.value * 100) + "%";
        }

        /// <summary>
        /// Refreshes the debug labels from persistent data; it repeats the callers' guard, so it
        /// does nothing outside debug builds.
        /// </summary>
        private void UpdateCurrencies()
        {
            if (Debug.isDebugBuild)
            {
                PersistentPlayerData data = Game.Instance.Player.PersistentData;
                CurrencyLabel.text        = data.SoftCurrency.ToString();
                StarsLabel.text           = data.NumStarsEarned.ToString();

                // Totals the draws across all keys, with ObscuredInt values converted to int for
                // the sum; for example, entries of 1 and 2 show "Gear Draws: 3".
                int count                 = 0;
                foreach (KeyValuePair<int, ObscuredInt> kvp in data.GachaDraws)
                {
                    count += kvp.Value;
                }

                GearLabel.text            = "Gear Draws: " + count;
            }
        }
    }
}
