// Stand-in for Unity's UnityEngine engine: RectTransform (anchors, pivot, anchoredPosition, sizeDelta, rect).
namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
		private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
		private Vector2 m_AnchoredPosition;
		private Vector2 m_SizeDelta = new Vector2(100, 100);
		/// <summary>
		/// Fixed at the centre: unlike Unity's RectTransform, this stub has no pivot property, so
		/// rect always starts at minus half its size.
		/// </summary>
		private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

		public Vector2 anchorMin { get { return m_AnchorMin; } set { m_AnchorMin = value; } }
		public Vector2 anchorMax { get { return m_AnchorMax; } set { m_AnchorMax = value; } }
		public Vector2 anchoredPosition { get { return m_AnchoredPosition; } set { m_AnchoredPosition = value; } }
		public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }

		public Vector3 anchoredPosition3D
		{
			get { return new Vector3(m_AnchoredPosition.x, m_AnchoredPosition.y, base.GetLocalPosition().z); }
			set { m_AnchoredPosition = value; base.SetLocalPosition(new Vector3(0, 0, value.z)); }
		}

		public Rect rect
		{
			get
			{
				Vector2 size = m_SizeDelta;
				RectTransform p = m_Parent as RectTransform;
				if (p != null)
				{
					Rect pr = p.rect;
					size += new Vector2(pr.width * (m_AnchorMax.x - m_AnchorMin.x), pr.height * (m_AnchorMax.y - m_AnchorMin.y));
				}
				return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
			}
		}

		private Vector2 AnchorReference()
		{
			RectTransform p = m_Parent as RectTransform;
			if (p == null) { return Vector2.zero; }
			Rect pr = p.rect;
			return new Vector2(pr.x + pr.width * (m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x),
				pr.y + pr.height * (m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y));
		}

		internal override Vector3 GetLocalPosition()
		{
			Vector2 p = AnchorReference() + m_AnchoredPosition;
			return new Vector3(p.x, p.y, base.GetLocalPosition().z);
		}

		internal override void SetLocalPosition(Vector3 _value)
		{
			m_AnchoredPosition = new Vector2(_value.x, _value.y) - AnchorReference();
			base.SetLocalPosition(new Vector3(0, 0, _value.z));
		}
	}
}
