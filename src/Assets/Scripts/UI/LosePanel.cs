/*
 * Drives the lose screen: when enabled it logs a LostLevel analytics event, shows the lost
 * difficulty, fills one star per cleared difficulty of the current planet and displays the
 * player's current gear. It offers one way to get the gear back: a rewarded ad while
 * PointsForPaidMode is below GachaManager.NeededPointsForPaidMode, or a paid recovery with soft
 * currency once it is not. Both paths end in RecoverGear, which flags the gear as recovered and
 * reveals the retry button that ResetBottomNavigation hides. Awake wires the ad callbacks, Start
 * builds the bottom navigation, and the long-tap handler added in OnEnable is removed in
 * OnDisable.
 */
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using HedgehogTeam.EasyTouch;
using TMPro;
using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using LORVIVIOLib;

namespace TorvaTec.UI
{
	public class LosePanel : MonoBehaviour
	{
		/// <summary>
		/// Index of the retry button in the bottom navigation; it matches the position of
		/// Button_Retry2 in m_buttonMethodsToInit.
		/// </summary>
		private const int RETRY_BUTTON = 1;

		public Image[] Stars;
		public GameObject GearObject;
		public Image GearRarityFrame;
		public Image GearIcon;
		public Image GearRarityColor;
		public GameObject GearSavedInfo;
		public Button ShowAd;
		public Button RecoverGearButton;
		public TextMeshProUGUI RecoverGearPrice;
		public TextMeshProUGUI Difficulty;
		public TextMeshProUGUI StatusText;

		#region Private Member

		/// <summary>
		/// The navigation buttons are bound to static methods, so they act on Game.Instance rather
		/// than on this panel instance.
		/// </summary>
		[HideInInspector]
		private readonly System.Action[] m_buttonMethodsToInit = new System.Action[] { Button_GearSelection, Button_Retry2 }; //order is important -> must match the enum of the prefab!
		private BottomNavigation m_navigation;
		private RewardedAds m_rewardedAds;
		#endregion

		// Use this for initialization
		void Awake()
		{
			// Callbacks are set in Awake so they are in place before OnEnable can offer an ad;
			// RewardedAds must sit on the same GameObject.
			m_rewardedAds = GetComponent<RewardedAds>();
			m_rewardedAds.SuccessCallback = GiveReward;
			m_rewardedAds.FailedCallback = FailedToShowAd;
			m_rewardedAds.SkippedCallback = SkippedAd;
		}

		void Start()
		{
			// On the first activation OnEnable runs before Start, so its ResetBottomNavigation
			// call returns early on a null m_navigation; the call here hides the retry button for
			// that first showing.
			m_navigation = GetComponentInChildren<BottomNavigation>();
			m_navigation.InitButtons(m_buttonMethodsToInit);
			ResetBottomNavigation();
		}

		void OnEnable()
		{
			TrackLevelLost();

			EasyTouch.On_LongTapStart += OnLongTapStart;

			// Below the threshold the ad button is offered; at or above it the paid recovery
			// button and the status hint are shown instead, the hint only when there is gear.
			var showRecovery = Game.Instance.Player.PersistentData.PointsForPaidMode < GachaManager.NeededPointsForPaidMode;
			RecoverGearPrice.text = GachaManager.RecoverGearPricePaid.ToString();
			StatusText.gameObject.SetActive(!showRecovery && Game.Instance.Player.CurrentGear != null);

			if (!showRecovery)
			{
				StatusText.text = "Your can reclaim your gear with retron now!";
			}

			GearSavedInfo.SetActive(false);
			ResetBottomNavigation();
			SetGearImages();

			// Cleared on every activation so a recovery from an earlier loss does not carry over
			// into UpdateShowAdButton.
			Game.Instance.Player.GearRecovered = false;
			UpdateShowAdButton();

			var data = Game.Instance.PlanetData;
			if (data == null)
			{
				return;
			}

			// The stored difficulty is zero-based, so a stored 1 means two full stars; with three
			// difficulties, star indices 0 and 1 are full and index 2 is empty because 3 > 2.
			var currentStarCount = 0;
			var persistentData = Game.Instance.Player.PersistentData;
			if (persistentData.LevelDifficulty.ContainsKey(data.Id))
			{
				currentStarCount = persistentData.LevelDifficulty[data.Id] + 1;
			}

			// Stars needs at least Game.NUM_DIFFICULTIES entries; stars beyond the planet's
			// difficulty count are hidden.
			for (var i = 0; i < Game.NUM_DIFFICULTIES; i++)
			{
				Stars[i].gameObject.SetActive(i < data.Difficulties);
			}

			for (var i = 0; i < data.Difficulties; i++)
			{
				Stars[i].sprite = SpriteManager.Instance.GetSprite(i + 1 > currentStarCount ? "starEmpty_icon" : "starFull_icon");
			}

			Difficulty.text = "Difficulty lost: " + Game.Instance.GetDifficultyText(Game.Instance.Difficulty);
		}

		private void SetGearImages()
		{
			var gearData = Game.Instance.Player.CurrentGear;
			// In a tutorial the gear is hidden, matching the tutorial check in UpdateShowAdButton.
			if (gearData == null || Game.Instance.Playfield.Tutorial)
			{
				GearObject.SetActive(false);
				return;
			}

			if (Game.Instance.Player.CurrentGear == null)
			{
				GearObject.SetActive(false);
				return;
			}

			GearObject.SetActive(true);
			GearRarityFrame.sprite = SpriteManager.Instance.GetSprite("Gear_Icon_" + gearData.Rarity);
			GearIcon.sprite = SpriteManager.Instance.GetSprite("gear_object_" + gearData.IconName);
			GearRarityColor.sprite = SpriteManager.Instance.GetSprite("gear_object_" + gearData.IconName + "_color");
			GearRarityColor.color = GraphicManager.Instance.RarityColors[gearData.Rarity];
			GearRarityFrame.SetNativeSize();
			GearIcon.SetNativeSize();
			GearRarityColor.SetNativeSize();
		}

		private void TrackLevelLost()
		{
			if (Game.Instance.PlanetData == null)
			{
				return;
			}

			// -1 stands for playing without gear in the analytics event.
			var gearId = -1;
			if (Game.Instance.Player.CurrentGear != null)
			{
				gearId = Game.Instance.Player.CurrentGear.Id;
			}

			const string EventId = "LostLevel";
			var parameters = new Dictionary<string, object>
			{
				{"level", Game.Instance.PlanetData.StoryName},
				{"gear", gearId},
				{"difficulty", Game.Instance.Difficulty},
				{"medals", Game.Instance.Player.PersistentData.NumStarsEarned},
			};

			Analytics.CustomEvent(EventId, parameters);
		}

		void OnDisable()
		{
			EasyTouch.On_LongTapStart -= OnLongTapStart;

			// Hides the gear tooltip that OnLongTapStart may have opened; it belongs to the planet
			// selection panel and would otherwise stay visible there.
			var gearCardToolTip = GameUI.Instance.PlanetSelectionPanel.GetComponent<PlanetSelectionPanel>().GearCardToolTip;
			if (gearCardToolTip)
			{
				gearCardToolTip.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Only a long tap on a UI element whose parent is named gear opens the tooltip, placed at
		/// that parent's position.
		/// </summary>
		private void OnLongTapStart(Gesture _gesture)
		{
			if (!_gesture.IsOverUIElement())
			{
				return;
			}

			var parent = _gesture.pickedUIElement.transform.parent;
			if (parent == null)
			{
				return;
			}

			if (parent.name != "gear")
			{
				return;
			}

			if (Game.Instance.Player.CurrentGear == null)
			{
				return;
			}

			GameUI.Instance.PlanetSelectionPanel.GetComponent<PlanetSelectionPanel>().GearCardToolTip.Show(Game.Instance.Player.CurrentGear, parent.transform.position);
		}

		public void UpdateShowAdButton()
		{
			// The ad button needs a non-tutorial run, current gear not yet recovered, an available
			// ad and points below the threshold; the recover button needs the same gear conditions
			// with points at or above it, and is clickable only when soft currency covers the
			// price.
			var showRecovery = Game.Instance.Player.PersistentData.PointsForPaidMode < GachaManager.NeededPointsForPaidMode;
			var showAd = !Game.Instance.Playfield.Tutorial && Game.Instance.Player.CurrentGear != null && !Game.Instance.Player.GearRecovered;
			ShowAd.gameObject.SetActive(showAd && m_rewardedAds.AdsAvailable() && showRecovery);
			RecoverGearButton.gameObject.SetActive(!showRecovery && showAd);
			RecoverGearButton.interactable = Game.Instance.Player.PersistentData.SoftCurrency >= GachaManager.RecoverGearPricePaid;
		}

		public void OnReclaimGear()
		{
			// The outcome arrives through GiveReward, FailedToShowAd or SkippedAd, wired in Awake.
			m_rewardedAds.ShowRewardedAd();
		}

		#region Button Callbacks

		/// <summary>
		/// Both navigation handlers tear down the playfield before changing state; retry re-enters
		/// STATE_PLAYING.
		/// </summary>
		public static void Button_GearSelection()
		{
			Game.Instance.Playfield.Destroy();

			MasterAudio.PlaySoundAndForget("ui_button");
			Game.Instance.GameFsm.SetState(Game.STATE_PLANET_SELECTION);
		}

		public static void Button_Retry2()
		{
			Game.Instance.Playfield.Destroy();

			MasterAudio.PlaySoundAndForget("ui_button");
			Game.Instance.GameFsm.SetState(Game.STATE_PLAYING);
		}

		#endregion

		#region Callbacks

		public void FailedToShowAd()
		{
			// Re-evaluates the buttons with the current ad availability before showing the failure
			// text.
			UpdateShowAdButton();
			StatusText.gameObject.SetActive(true);
			StatusText.color = RewardedAds.FAILED_COLOR;
			StatusText.text = RewardedAds.FAILED_TEXT;
		}

		public void SkippedAd()
		{
			UpdateShowAdButton();
			StatusText.gameObject.SetActive(true);
			StatusText.color = RewardedAds.FAILED_COLOR;
			StatusText.text = RewardedAds.SKIPPED_TEXT;
		}

		public void GiveReward()
		{
			StatusText.gameObject.SetActive(true);
			StatusText.color = RewardedAds.SUCCESS_COLOR;
			StatusText.text = RewardedAds.SUCCESS_TEXT;
			GachaManager.PointsForWatchingAd.RandomizeCryptoKey(); //cause of antihack
			var persistentData = Game.Instance.Player.PersistentData;
			// Points are added before CheckForDeveloperTransmission so this very ad can cross the
			// threshold.
			persistentData.PointsForPaidMode += GachaManager.PointsForWatchingAd;
			ShowAd.gameObject.SetActive(false);
			RecoverGear();
			CheckForDeveloperTransmission();
		}

		#endregion

		public void RecoverGearWithRetron()
		{
			var persistentData = Game.Instance.Player.PersistentData;
			// Without enough currency nothing is charged and the gear stays lost.
			if (persistentData.SoftCurrency < GachaManager.RecoverGearPricePaid)
			{
				return;
			}

			persistentData.SoftCurrency -= GachaManager.RecoverGearPricePaid;
			RecoverGearButton.gameObject.SetActive(false);
			RecoverGear();

			// Saved right away so the deduction and the recovery persist.
			SaveGameManager.Instance.Save();
		}

		private void RecoverGear()
		{
			Game.Instance.Player.GearRecovered = true;
			GearSavedInfo.SetActive(true);
			// Retry becomes available only after a recovery.
			m_navigation.ActiveButtons[RETRY_BUTTON].gameObject.SetActive(true);
			m_navigation.ButtonVisuals[RETRY_BUTTON].gameObject.SetActive(true);
		}

		private void ResetBottomNavigation()
		{
			if (m_navigation == null)
			{
				return;
			}

			m_navigation.ShowButtons();
			m_navigation.ActiveButtons[RETRY_BUTTON].gameObject.SetActive(false);
			m_navigation.ButtonVisuals[RETRY_BUTTON].gameObject.SetActive(false);
		}

		private void CheckForDeveloperTransmission()
		{
			var currentPaidCurrency = Game.Instance.Player.PersistentData.PointsForPaidMode;
			// Leaves the lose screen for the developer transmission state once points reach the
			// threshold, but only while the DeveloperTransmisson flag is still false.
			if (currentPaidCurrency < GachaManager.NeededPointsForPaidMode || Game.Instance.Player.PersistentData.DeveloperTransmisson)
			{
				return;
			}

			Game.Instance.Playfield.Destroy();
			Game.Instance.GameFsm.SetState(Game.STATE_DEVELOPER_TRANSMISSION);
		}
	}
}
