// Stand-in for Anti-Cheat Toolkit's CodeStage.AntiCheat.Detectors: calls back once an obscured value was found tampered with.
using System;
using UnityEngine;

namespace CodeStage.AntiCheat.Detectors
{
	public class ObscuredCheatingDetector : MonoBehaviour
	{
		#region private variables
		private static ObscuredCheatingDetector m_instance;

		private Action m_callback;
		private bool m_cheatingDetected;
		#endregion

		static ObscuredCheatingDetector()
		{
			Host.Resetting += OnHostResetting;
		}

		#region public methods
		public static void StartDetection(Action _callback)
		{
			if (m_instance == null)
			{
				m_instance = FindObjectOfType<ObscuredCheatingDetector>();
			}
			if (m_instance == null)
			{
				m_instance = new GameObject("Anti-Cheat Toolkit Detectors").AddComponent<ObscuredCheatingDetector>();
			}
			m_instance.m_callback = _callback;
			m_instance.m_cheatingDetected = false;
		}

		internal static void ReportTampering()
		{
			if (m_instance != null && m_instance.m_callback != null)
			{
				m_instance.m_cheatingDetected = true;
			}
		}
		#endregion

		#region private methods
		private void Update()
		{
			if (!m_cheatingDetected || m_callback == null)
			{
				return;
			}
			Action callback = m_callback;
			m_callback = null;
			m_cheatingDetected = false;
			Debug.Log("ObscuredCheatingDetector: obscured value tampered with, cheating detected");
			callback();
		}

		private static void OnHostResetting()
		{
			m_instance = null;
		}
		#endregion
	}
}
