// Stand-in for Unity's UnityEngine.UI: Image (sprite, fill settings) with no drawing.
namespace UnityEngine.UI
{
	public class Image : MaskableGraphic
	{
		public enum Type { Filled }
		public enum FillMethod { Horizontal, Radial360 }
		public enum OriginHorizontal { Right = 1 }

		private float m_FillAmount = 1f;

		public Sprite sprite;
		/// <summary>
		/// Defaults to Filled, the only value here; Unity's default is Simple.
		/// </summary>
		public Type type;
		public FillMethod fillMethod = FillMethod.Radial360;
		public int fillOrigin;

		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }

		public void SetNativeSize()
		{
			if (sprite != null) { rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height); }
		}
	}
}
