// Stand-in for Unity Ads' UnityEngine.Advertisements: every placement has an ad ready; showing it logs it and reports it finished.
namespace UnityEngine.Advertisements
{
	public static class Advertisement
	{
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

		/// <summary>
		/// Finishes at once; Unity Ads plays the ad first.
		/// </summary>
		public static void Show(string _placementId, ShowOptions _options)
		{
			Debug.Log("Advertisement: ad of placement " + _placementId + " shown, " + ShowResult.Finished);
			if (_options != null && _options.resultCallback != null)
			{
				_options.resultCallback(ShowResult.Finished);
			}
		}
		#endregion
	}
}
