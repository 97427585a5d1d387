/*
 * Drives a filled Image as a horizontal bar. Init configures the image once; after that, each
 * Value set fills it to Value divided by MaxValue.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TorvaTec.UI
{
	[RequireComponent(typeof(Image))]
    public class ProgressBarFill : MonoBehaviour
    {
		public float MaxValue = 0.0f;

        public BarFillDirection BarFillDirection { get; set; }

		private Image m_overlayImage;

		private float m_value;

		public void Init(BarFillDirection _barfillDirection)
		{
			BarFillDirection = _barfillDirection;
			// GetComponentInChildren checks this object first, so the required Image here is the
			// one found.
			m_overlayImage = GetComponentInChildren<Image>();

			m_overlayImage.type = Image.Type.Filled;
			m_overlayImage.fillMethod = Image.FillMethod.Horizontal;
			// The bar starts full until the first Value is set.
			m_overlayImage.fillAmount = 1f;

			if (BarFillDirection == BarFillDirection.Left)
				m_overlayImage.fillOrigin = (int)Image.OriginHorizontal.Right;
			else if (BarFillDirection == BarFillDirection.Right)
				m_overlayImage.fillOrigin = -1;
		}

		public float Value
		{
			// Only the getter rounds; the stored value is exact. Mathf.Round rounds half to even,
			// so 2.5 reads as 2.
			get { return Mathf.Round(m_value); }
			set { m_value = value; SetFillAmount(m_value); }
		}

		private void SetFillAmount(float _progress)
		{
			// Example: a Value of 30 with MaxValue 120 fills a quarter; Image clamps fillAmount to
			// 0..1.
			float amount = _progress / MaxValue;
			m_overlayImage.fillAmount = amount;
		}
	}
}
