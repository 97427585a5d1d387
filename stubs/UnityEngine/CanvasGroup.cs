// Stand-in for Unity's UnityEngine engine: CanvasGroup (alpha, interactable for its children).
namespace UnityEngine
{
	public sealed class CanvasGroup : Behaviour
	{
		public float alpha = 1f;
		public bool interactable = true;

		internal static bool Allows(GameObject _go)
		{
			for (Transform t = _go.transform; t != null; t = t.parent)
			{
				foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
				{
					if (g.enabled && !g.interactable) { return false; }
				}
			}
			return true;
		}
	}
}
