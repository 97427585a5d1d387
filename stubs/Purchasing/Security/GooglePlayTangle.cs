// Stand-in for Unity IAP's UnityEngine.Purchasing.Security: the key data the Google Play receipts are checked with.
using System;

namespace UnityEngine.Purchasing.Security
{
	public static class GooglePlayTangle
	{
		public static byte[] Data()
		{
			return Convert.FromHexString("3A915CE207B46F18D3428E7BC025F9641DA853EE960B7C31CF842AB75EF1680D");
		}
	}
}
