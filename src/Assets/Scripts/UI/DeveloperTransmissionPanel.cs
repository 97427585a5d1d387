/*
 * Handles the OK button: it marks the transmission as seen in the persistent player data, saves,
 * and switches to the paid shop state.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

namespace TorvaTec.UI
{
	public class DeveloperTransmissionPanel : MonoBehaviour
	{
		public void OnOkButton()
		{
			MasterAudio.PlaySoundAndForget("ui_button");

			Game.Instance.Player.PersistentData.DeveloperTransmisson = true;
			SaveGameManager.Instance.Save();

			Game.Instance.GameFsm.SetState(Game.STATE_SHOP_PAID);
		}
	}
}
