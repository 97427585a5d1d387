/*
 * Shows one planet in the selection view: its model, material, name, lock, new marker, difficulty
 * stars and reward badge. PlanetSystemVisuals calls Init with a parsed record. UpdateLocksAndStars
 * then refreshes the state from the player's persistent data. AnimateUnlocking chains a shake, a
 * sound with a lock fade, and finally swaps the lock for the new marker. ShowSelected plays or
 * completes the selection-marker sequence.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using LORVIVIOLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorvaTec.UI
{
    public class PlanetVisual : MonoBehaviour
    {
		public Transform PlanetRoot;

		public MeshRenderer[] PlanetModels;

		public GameObject StarContainer;

		public GameObject Selected;

		public Image[] Stars;

		public GameObject New;

		public GameObject Lock;

		public TextMeshProUGUI NameLabel;

		public TextMeshProUGUI StarsLabel;

		public Material[] PlanetMaterials;

		public GameObject Reward;

		public float NormalScale = 2.7f;

		public RectTransform PlanetUITransform;

		private Sequence m_planetSelectionMarker;

		public PlanetSystemVisuals.PlanetSystemData Data { get; private set; }

		public SphereCollider Collider { get; private set; }

		public void Init(string _systemName, PlanetSystemVisuals.PlanetSystemData _data, int _starAchieved)
		{
			Collider = GetComponent<SphereCollider>();

			// The collider radius is 1.5 times the applied scale: Size 1 with NormalScale 2.7
			// gives scale 2.7 and radius 4.05.
			PlanetRoot.localScale = Vector3.one * (NormalScale * _data.Size);
			Collider.radius = PlanetRoot.localScale.x * 1.0f + (PlanetRoot.localScale.x * 0.5f);

			Data = _data;
			NameLabel.text = _systemName + " " + _data.Name;

			// Data is assigned first because UpdateLocksAndStars does nothing while Data is null.
			UpdateLocksAndStars();

			Selected.transform.localScale = _data.Size * Vector3.one;

			Reward.SetActive(_data.Elite);
		}

		public void UpdateLocksAndStars()
		{
			if (Data == null)
				return;

			PersistentPlayerData persistantData = Game.Instance.Player.PersistentData;

			// The planet is locked while its star requirement exceeds NumStarsInPlanetSelection;
			// the label then shows NumStarsEarned over that requirement. An unlocked planet shows
			// New until its Id is in LevelsPlayed.
			Lock.SetActive(Data.Stars > (int)persistantData.NumStarsInPlanetSelection);
			if (Lock.activeSelf)
			{
				// The alpha is restored because FadeOutLock fades the lock to zero.
				Lock.GetComponent<CanvasGroup>().alpha = 1.0f;
				StarsLabel.text = persistantData.NumStarsEarned + "/" + Data.Stars;
				New.SetActive(false);
			}
			else
			{
				New.SetActive(!persistantData.LevelsPlayed.Contains(Data.Id));
			}

			// Only the model whose index equals Data.Model is active, but every model gets the
			// material.
			for (int a = 0; a < PlanetModels.Length; a++)
			{
				MeshRenderer model = PlanetModels[a];
				model.gameObject.SetActive((Data.Model == a));

				model.material = PlanetMaterials[Game.Instance.Playfield.PlanetColor(Data.StoryName)];
			}

			// The stored difficulty is zero-based and is shifted by one to count earned stars.
			// Example: a stored 1 with 3 difficulties gives full, full, empty.
			int levelDifficulty = 0;
            if (persistantData.LevelDifficulty.ContainsKey(Data.Id))
            {
                levelDifficulty = persistantData.LevelDifficulty[Data.Id] + 1;
            }

            // Stars must hold NUM_DIFFICULTIES images; those beyond Difficulties are hidden.
            for (int a = 0; a < Game.NUM_DIFFICULTIES; a++)
			{
				Stars[a].gameObject.SetActive(a < Data.Difficulties);
            }

			for(int a = 0; a < Data.Difficulties; a++)
			{
				Stars[a].sprite = SpriteManager.Instance.GetSprite(a + 1 > levelDifficulty ? "starEmpty_iconSmall" : "starFull_iconSmall");
            }
		}

		public void SetPlanetPosition(Vector3 _position)
		{
			transform.localPosition = _position;
		}

		public void ShowSelected(bool _selected)
		{
			Image img = Selected.GetComponent<Image>();
			// Full alpha is set first because the fade runs From zero up to this value.
			img.color = new Color32(255, 255, 255, 255);

			Selected.SetActive(_selected);

			if (_selected)
			{
				m_planetSelectionMarker = DOTween.Sequence();
				m_planetSelectionMarker.Append(img.DOFade(0f, 0.5f).From());
				m_planetSelectionMarker.Insert(0f, Selected.transform.DOLocalRotate(new Vector3(0f, 0f, 45f), 0.25f, RotateMode.Fast).From());
				m_planetSelectionMarker.Insert(0f, Selected.transform.DOScale(1.25f, 0.5f).From().SetEase(Ease.OutBounce));
			}
			else
			{
				// Kill(true) completes the sequence so the marker ends at its final values.
				m_planetSelectionMarker.Kill(true);
			}
        }

		private void OnDisable()
		{
			// Completes any lock shake when the planet is disabled.
			Lock.transform.DOKill(true);
		}

		/// <summary>
		/// Returns true only when an unlock starts: the planet is active, still locked, and
		/// NumStarsEarned meets the requirement. This differs from the NumStarsInPlanetSelection
		/// value used by the lock display.
		/// </summary>
		public bool AnimateUnlocking(float _delay)
		{
			if (!gameObject.activeSelf) return false;
			if (!Lock.activeSelf) return false;

			PersistentPlayerData persistantData = Game.Instance.Player.PersistentData;
			if (Data.Stars > (int)persistantData.NumStarsEarned) return false;

			Lock.transform.DOShakePosition(1.0f, 1.0f, 25, 90.0f).SetDelay(_delay).OnComplete(FadeOutLock);

			return true;
		}

		private void FadeOutLock()
		{
			MasterAudio.PlaySoundAndForget("planet_unlock");
			Lock.GetComponent<CanvasGroup>().DOFade(0.0f, 0.5f).OnComplete(UnlockComplete);
		}

		private void UnlockComplete()
		{
			Lock.SetActive(false);
			New.SetActive(true);
		}
	}
}
