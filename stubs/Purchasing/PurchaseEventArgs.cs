// Stand-in for Unity IAP's UnityEngine.Purchasing: a paid purchase.
namespace UnityEngine.Purchasing
{
	public class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product _purchasedProduct)
		{
			purchasedProduct = _purchasedProduct;
		}

		public Product purchasedProduct { get; }
	}
}
