// Stand-in for Master Audio's DarkTonic.MasterAudio: no sound device; sound groups log what plays and volumes are kept as values.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public static class MasterAudio
	{
		#region private variables
		private static readonly Dictionary<string, SoundGroupVariation> m_groups = new Dictionary<string, SoundGroupVariation>();
		private static float m_masterVolumeLevel = 1f;
		private static float m_playlistMasterVolume = 1f;
		private static int m_playlistClip;
		#endregion

		static MasterAudio()
		{
			Host.Resetting += OnHostResetting;
		}

		#region properties
		public static float MasterVolumeLevel
		{
			get { return m_masterVolumeLevel; }
			set
			{
				m_masterVolumeLevel = Mathf.Clamp01(value);
				Debug.Log("MasterAudio: master volume " + m_masterVolumeLevel);
			}
		}

		public static float PlaylistMasterVolume
		{
			get { return m_playlistMasterVolume; }
			set
			{
				m_playlistMasterVolume = Mathf.Clamp01(value);
				Debug.Log("MasterAudio: playlist volume " + m_playlistMasterVolume);
			}
		}
		#endregion

		#region public methods
		/// <summary>
		/// The pitch argument is ignored here, while the real library plays the sound at that
		/// pitch; only the volume, scaled by the master volume, and the delay reach the log.
		/// </summary>
		public static void PlaySoundAndForget(string _soundGroup, float _volumePercentage = 1f, float? _pitch = null, float _delaySoundTime = 0f)
		{
			Play(_soundGroup, _volumePercentage, _delaySoundTime);
		}

		public static PlaySoundResult PlaySound(string _soundGroup)
		{
			return new PlaySoundResult(Play(_soundGroup, 1f, 0f));
		}

		/// <summary>
		/// Always gives one entry, for a group made on demand if unknown, so a missing group is
		/// never reported.
		/// </summary>
		public static List<AudioInfo> GetAllVariationsOfGroup(string _soundGroup, bool _logIfMissing = true)
		{
			return new List<AudioInfo> { new AudioInfo(Group(_soundGroup)) };
		}

		public static void TriggerNextPlaylistClip()
		{
			m_playlistClip++;
			Debug.Log("MasterAudio: playlist clip " + m_playlistClip);
		}
		#endregion

		#region private methods
		private static SoundGroupVariation Group(string _soundGroup)
		{
			SoundGroupVariation variation;
			if (!m_groups.TryGetValue(_soundGroup, out variation))
			{
				variation = new SoundGroupVariation(_soundGroup);
				m_groups.Add(_soundGroup, variation);
			}
			return variation;
		}

		private static SoundGroupVariation Play(string _soundGroup, float _volumePercentage, float _delaySoundTime)
		{
			Debug.Log("MasterAudio: play " + _soundGroup + " (volume " + _volumePercentage * m_masterVolumeLevel + ", delay " + _delaySoundTime + ")");
			SoundGroupVariation variation = Group(_soundGroup);
			variation.Play(_delaySoundTime);
			return variation;
		}

		private static void OnHostResetting()
		{
			m_groups.Clear();
			m_masterVolumeLevel = 1f;
			m_playlistMasterVolume = 1f;
			m_playlistClip = 0;
		}
		#endregion
	}
}
