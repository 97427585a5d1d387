/*
 * Shows the player's card cooldown as the fill of an image, refreshed every frame. It switches
 * itself off once the player may use a card again, or when Init has not run.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TorvaTec.UI
{
	public class CoolDownOverlay : MonoBehaviour
	{
		#region Private Member

		private Image m_image;

		#endregion

		public void Init(Sprite _sprite)
		{
			m_image = GetComponent<Image>();
			m_image.sprite = _sprite;
			gameObject.SetActive(true);

			UpdateFill();
		}

		private void Update()
		{
			UpdateFill();
		}

		private void UpdateFill()
		{
			PlayerData data = Game.Instance.Player.Data;

			if (m_image == null || data.IsAllowedToUseCard())
			{
				gameObject.SetActive(false);
				return;
			}

			m_image.fillAmount = data.CardCoolDownTimer / PlayerData.CARD_COOLDOWN_TIME;
		}
	}
}
