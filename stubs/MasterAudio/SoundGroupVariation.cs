// Stand-in for Master Audio's DarkTonic.MasterAudio: a sound of a group, playing for its clip length of unscaled time.
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public class SoundGroupVariation
	{
		#region private variables
		private const float CLIP_LENGTH = 1f;

		private readonly string m_soundGroup;
		private float m_startTime = float.MinValue;
		private float m_endTime = float.MinValue;
		#endregion

		internal SoundGroupVariation(string _soundGroup)
		{
			m_soundGroup = _soundGroup;
		}

		#region properties
		public bool IsPlaying
		{
			get { return Time.unscaledTime >= m_startTime && Time.unscaledTime < m_endTime; }
		}
		#endregion

		#region public methods
		public void Stop()
		{
			if (IsPlaying)
			{
				Debug.Log("MasterAudio: stop " + m_soundGroup);
			}
			m_endTime = float.MinValue;
		}

		internal void Play(float _delay)
		{
			m_startTime = Time.unscaledTime + _delay;
			m_endTime = m_startTime + CLIP_LENGTH;
		}
		#endregion
	}
}
