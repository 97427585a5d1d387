// Stand-in for Unity IAP's UnityEngine.Purchasing.Security: the key data App Store receipts would be checked with.
using System;

namespace UnityEngine.Purchasing.Security
{
	public static class AppleTangle
	{
		public static byte[] Data()
		{
			return Convert.FromHexString("B24E19C760FD358A0FD6732CE951A41B873EF06D12CB58A54F9027DE6B03BA75");
		}
	}
}
