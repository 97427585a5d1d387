// Stand-in for Unity Ads' UnityEngine.Advertisements: every placement has an ad ready; showing it logs it and reports the chosen result.
using System.Collections.Generic;

namespace UnityEngine.Advertisements
{
	public static class Advertisement
	{
		// Host/test switch: the result every shown ad reports. Finished again after Host.Reset.
		public static ShowResult TestResult = ShowResult.Finished;

		// The placements of the ads shown so far, cleared on Host.Reset.
		public static readonly List<string> ShownAds = new List<string>();

		static Advertisement()
		{
			Host.Resetting += OnHostResetting;
		}

		#region properties
		public static bool isInitialized
		{
			get { return true; }
		}

		public static bool isSupported
		{
			get { return true; }
		}
		#endregion

		#region public methods
		public static bool IsReady(string _placementId)
		{
			return isInitialized;
		}

		public static void Show(string _placementId, ShowOptions _options)
		{
			ShownAds.Add(_placementId);
			Debug.Log("Advertisement: ad of placement " + _placementId + " shown, " + TestResult);
			if (_options != null && _options.resultCallback != null)
			{
				_options.resultCallback(TestResult);
			}
		}
		#endregion

		#region private methods
		private static void OnHostResetting()
		{
			TestResult = ShowResult.Finished;
			ShownAds.Clear();
		}
		#endregion
	}
}
