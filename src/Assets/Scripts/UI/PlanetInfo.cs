/*
 * Fills a planet's info panel with its name, the difficulty the next play would use, and one star
 * per difficulty the planet offers, full up to the best difficulty beaten. Elite planets shift the
 * difficulty by ELITE_DIFFICULTY and show the reward.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using LORVIVIOLib;

namespace TorvaTec.UI
{
	public class PlanetInfo : MonoBehaviour
	{
		public TextMeshProUGUI NameLabel;
		public TextMeshProUGUI DifficultyLabel;
		public Image[] Stars;
		public GameObject Reward;

		public void Init(string _systemName, PlanetSystemVisuals.PlanetSystemData _data)
		{
			PersistentPlayerData persistentData = Game.Instance.Player.PersistentData;
			int offset = _data.Elite ? Game.ELITE_DIFFICULTY : 0;
			int starCount = 0;
			int nextDifficulty = offset;

			if (persistentData.LevelDifficulty.ContainsKey(_data.Id))
			{
				int record = persistentData.LevelDifficulty[_data.Id];
				starCount = record + 1;
				// With 3 difficulties, a record of 1 gives a next difficulty of 2, while a record
				// of 2 stays at 2; the elite offset is added after that.
				nextDifficulty = (record < _data.Difficulties - 1 ? record + 1 : record) + offset;
			}

			NameLabel.text = _systemName + " " + _data.Name;
			DifficultyLabel.text = "Difficulty: " + Game.Instance.GetDifficultyText(nextDifficulty);

			for (int i = 0; i < Stars.Length; i++)
			{
				Stars[i].gameObject.SetActive(i < _data.Difficulties);
				Stars[i].sprite = SpriteManager.Instance.GetSprite(i + 1 > starCount ? "starEmpty_icon" : "starFull_icon");
			}

			Reward.SetActive(_data.Elite);
		}
	}
}
