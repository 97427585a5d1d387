// Stand-in for TextMesh Pro (TMPro): TextMeshProUGUI text graphic.
using UnityEngine.UI;

namespace TMPro
{
	public class TextMeshProUGUI : MaskableGraphic
	{
		/// <summary>
		/// This is a plain field here, but in TextMesh Pro setting text also marks the graphic for
		/// a rebuild.
		/// </summary>
		public string text = string.Empty;
		public int maxVisibleCharacters = 99999;
	}
}
