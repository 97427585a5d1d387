/*
 * Shows a text panel at a position and hides it after ShowDuration seconds of unscaled time, so
 * the countdown still runs when timeScale is zero. A new Show restarts the countdown.
 */
using TMPro;
using UnityEngine;

namespace LORVIVIOLib.UI.Tooltip
{
	public class UIToolTip : MonoBehaviour
	{
		#region members
		public RectTransform Panel;
		public TextMeshProUGUI Text;
		public float ShowDuration = 3.0f;

		private float m_timeLeft;
		#endregion

		public void Show(Vector3 _position, string _text)
		{
			Text.text = _text;
			Panel.position = _position;
			Panel.gameObject.SetActive(true);
			m_timeLeft = ShowDuration;
		}

		public void Hide()
		{
			m_timeLeft = 0.0f;
			Panel.gameObject.SetActive(false);
		}

		private void Update()
		{
			if (m_timeLeft <= 0.0f)
			{
				return;
			}

			m_timeLeft -= Time.unscaledDeltaTime;
			if (m_timeLeft <= 0.0f)
			{
				Hide();
			}
		}
	}
}
