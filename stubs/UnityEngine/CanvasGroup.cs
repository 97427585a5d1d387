// Stand-in for Unity's UnityEngine engine: CanvasGroup (alpha, interactable, blocksRaycasts for its children).
namespace UnityEngine
{
	public sealed class CanvasGroup : Behaviour
	{
		public float alpha = 1f;
		public bool interactable = true;
		public bool blocksRaycasts = true;

		internal static bool Allows(GameObject _go, bool _raycast)
		{
			for (Transform t = _go.transform; t != null; t = t.parent)
			{
				foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
				{
					if (!g.enabled) { continue; }
					if (!(_raycast ? g.blocksRaycasts : g.interactable)) { return false; }
				}
			}
			return true;
		}
	}
}
