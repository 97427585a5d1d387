// Stand-in for Unity IAP's UnityEngine.Purchasing.Security: a validated receipt.
namespace UnityEngine.Purchasing.Security
{
	public interface IPurchaseReceipt
	{
		string productID { get; }
		string transactionID { get; }
	}
}
