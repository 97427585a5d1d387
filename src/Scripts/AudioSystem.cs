/*
 * Wraps MasterAudio's playlist and master volumes behind a scene singleton. Each volume that is
 * set is also copied into the player's persistent data, while the getters read straight from
 * MasterAudio.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

namespace TorvaTec
{
	public class AudioSystem : MonoBehaviour
	{
		#region Private Member

		private static AudioSystem m_instance;

		#endregion

		public static AudioSystem Instance
		{
			get
			{
				// Found lazily with FindObjectOfType on first use, and stays null if no
				// AudioSystem exists in the scene.
				if (m_instance == null)
				{
					m_instance = FindObjectOfType<AudioSystem>();
				}
				return m_instance;
			}
		}

		#region Public Methods

		public float GetMusicVolume()
		{
			return MasterAudio.PlaylistMasterVolume;
		}

		public void SetMusicVolume(float _volume)
		{
			MasterAudio.PlaylistMasterVolume = _volume;
			Game.Instance.Player.PersistentData.TempMusicVolume = _volume;
		}

		public float GetSfxVolume()
		{
			return MasterAudio.MasterVolumeLevel;
		}

		public void SetSfxVolume(float _volume)
		{
			MasterAudio.MasterVolumeLevel = _volume;
			Game.Instance.Player.PersistentData.TempSfxVolume = _volume;
		}

		public void TriggerMusicChange()
		{
			MasterAudio.TriggerNextPlaylistClip();
		}

		#endregion
	}
}
