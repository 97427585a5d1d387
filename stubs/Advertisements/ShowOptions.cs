// Stand-in for Unity Ads' UnityEngine.Advertisements: options of an ad, with the callback for its result.
using System;

namespace UnityEngine.Advertisements
{
	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}
}
