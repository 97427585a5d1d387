// Stand-in for Unity IAP's UnityEngine.Purchasing: the store's products and purchases.
namespace UnityEngine.Purchasing
{
	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product _product);
	}
}
