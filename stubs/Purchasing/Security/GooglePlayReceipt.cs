// Stand-in for Unity IAP's UnityEngine.Purchasing.Security: a validated Google Play receipt.
namespace UnityEngine.Purchasing.Security
{
	public class GooglePlayReceipt : IPurchaseReceipt
	{
		public GooglePlayReceipt(string _productID, string _transactionID, string _purchaseToken)
		{
			productID = _productID;
			transactionID = _transactionID;
			purchaseToken = _purchaseToken;
		}

		public string productID { get; private set; }
		public string transactionID { get; private set; }
		public string purchaseToken { get; private set; }
	}
}
