// Stand-in for Unity IAP's UnityEngine.Purchasing.Security: an invalid receipt.
using System;

namespace UnityEngine.Purchasing.Security
{
	public class IAPSecurityException : Exception
	{
		public IAPSecurityException(string _message) : base(_message)
		{
		}
	}
}
