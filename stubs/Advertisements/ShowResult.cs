// Stand-in for Unity Ads' UnityEngine.Advertisements: how an ad ended.
namespace UnityEngine.Advertisements
{
	public enum ShowResult
	{
		Failed,
		Skipped,
		Finished
	}
}
