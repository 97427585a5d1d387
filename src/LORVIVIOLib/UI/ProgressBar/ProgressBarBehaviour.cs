/*
 * Shows a value against a maximum as the fill of an image, refreshed whenever either property is
 * set. The ratio is clamped to 0..1, and a maximum of zero or less gives an empty bar; a value of
 * 3 against 4 fills 0.75.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LORVIVIOLib.UI.ProgressBar
{
	public class ProgressBarBehaviour : MonoBehaviour
	{
		#region members
		public Image Fill;

		private float m_maxValue = 1.0f;
		private float m_value;
		#endregion

		#region properties
		public float MaxValue
		{
			get { return m_maxValue; }
			set { m_maxValue = value; UpdateFill(); }
		}

		public float Value
		{
			get { return m_value; }
			set { m_value = value; UpdateFill(); }
		}
		#endregion

		private void UpdateFill()
		{
			Fill.fillAmount = m_maxValue > 0.0f ? Mathf.Clamp01(m_value / m_maxValue) : 0.0f;
		}
	}
}
