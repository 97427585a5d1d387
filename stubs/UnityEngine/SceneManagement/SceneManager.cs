// Stand-in for Unity's UnityEngine.SceneManagement: the one loaded scene and its root objects.
namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public GameObject[] GetRootGameObjects() { return new System.Collections.Generic.List<GameObject>(Host.SceneRoots()).ToArray(); }
	}

	public static class SceneManager
	{
		public static Scene GetActiveScene() { return new Scene(); }
	}
}
