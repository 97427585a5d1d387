// Stand-in for Unity IAP's UnityEngine.Purchasing: what the store reports to the game.
namespace UnityEngine.Purchasing
{
	public interface IStoreListener
	{
		void OnInitialized(IStoreController _controller, IExtensionProvider _extensions);
		void OnInitializeFailed(InitializationFailureReason _error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs _event);
		void OnPurchaseFailed(Product _product, PurchaseFailureReason _reason);
	}
}
