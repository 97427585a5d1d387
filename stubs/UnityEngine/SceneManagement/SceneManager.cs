// Stand-in for Unity's UnityEngine.SceneManagement: the namespace a game file names; the one scene is the host's.
namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
	}
}
