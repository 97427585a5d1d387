// Stand-in for Unity IAP's UnityEngine.Purchasing.Security: a validated Google Play receipt.
namespace UnityEngine.Purchasing.Security
{
	public class GooglePlayReceipt : IPurchaseReceipt
	{
		internal GooglePlayReceipt(string _productID, string _transactionID, string _purchaseToken)
		{
			productID = _productID;
			transactionID = _transactionID;
			purchaseToken = _purchaseToken;
		}

		public string productID { get; }
		public string transactionID { get; }
		public string purchaseToken { get; }
	}
}
