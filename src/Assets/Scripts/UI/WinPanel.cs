/*
 * Shows the results after a win: stars for the planet's beaten difficulties, the difficulty just
 * won, the coins in RewardedCoins and the number of gear draws waiting in the shop. The texts are
 * filled in OnEnable, so RewardedCoins must be set before the panel is enabled. OnDisable clears
 * it, so a later win without coins shows none. The next button acts like the lose panel's gear
 * selection button.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using CodeStage.AntiCheat.ObscuredTypes;
using LORVIVIOLib;

namespace TorvaTec.UI
{
	public class WinPanel : MonoBehaviour
	{
		public Image[] Stars;
		public TextMeshProUGUI Difficulty;
		public TextMeshProUGUI CoinRewardText;
		public TextMeshProUGUI GearRewardText;

		#region Private Member

		private readonly System.Action[] m_buttonMethodsToInit = new System.Action[] { Button_Next };

		#endregion

		public int RewardedCoins { get; set; }

		private void Start()
		{
			BottomNavigation navigation = GetComponentInChildren<BottomNavigation>();
			navigation.InitButtons(m_buttonMethodsToInit);
			navigation.ShowButtons();
		}

		private void OnEnable()
		{
			PlanetSystemVisuals.PlanetSystemData data = Game.Instance.PlanetData;
			if (data == null)
			{
				return;
			}

			PersistentPlayerData persistentData = Game.Instance.Player.PersistentData;
			// A stored record of 1 lights two stars, as in PlanetInfo.
			int starCount = persistentData.LevelDifficulty.ContainsKey(data.Id) ? persistentData.LevelDifficulty[data.Id] + 1 : 0;

			for (int i = 0; i < Stars.Length; i++)
			{
				Stars[i].gameObject.SetActive(i < data.Difficulties);
				Stars[i].sprite = SpriteManager.Instance.GetSprite(i + 1 > starCount ? "starEmpty_icon" : "starFull_icon");
			}

			Difficulty.text = "Difficulty won: " + Game.Instance.GetDifficultyText(Game.Instance.Difficulty);

			CoinRewardText.gameObject.SetActive(RewardedCoins > 0);
			CoinRewardText.text = "+" + RewardedCoins;

			int gearDraws = 0;
			// Draws are summed over every entry of GachaDraws, whatever its key.
			foreach (KeyValuePair<int, ObscuredInt> draws in persistentData.GachaDraws)
			{
				gearDraws += draws.Value;
			}

			GearRewardText.gameObject.SetActive(gearDraws > 0);
			GearRewardText.text = gearDraws + " gear to open in the shop";
		}

		private void OnDisable()
		{
			RewardedCoins = 0;
		}

		#region Button Callbacks

		public static void Button_Next()
		{
			LosePanel.Button_GearSelection();
		}

		#endregion
	}
}
