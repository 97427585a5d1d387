// Stand-in for Unity IAP's UnityEngine.Purchasing: the App Store extension.
using System;

namespace UnityEngine.Purchasing
{
	public interface IAppleExtensions : IStoreExtension
	{
		void RegisterPurchaseDeferredListener(Action<Product> _callback);
		void RestoreTransactions(Action<bool> _callback);
	}
}
