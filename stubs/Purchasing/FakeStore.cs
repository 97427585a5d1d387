// Stand-in for Unity IAP's UnityEngine.Purchasing: the local fake store answering purchases at the end of the frame.
using System;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine.Purchasing.Security;

namespace UnityEngine.Purchasing
{
	internal class FakeStore : IStoreController, IExtensionProvider, IAppleExtensions
	{
		#region private variables
		private const string PRICE = "$0.01";

		private readonly IStoreListener m_listener;
		#endregion

		public FakeStore(IStoreListener _listener, List<ProductDefinition> _definitions)
		{
			m_listener = _listener;
			products = new ProductCollection(_definitions.ConvertAll(_definition => new Product(_definition, new ProductMetadata(PRICE))).ToArray());
		}

		#region properties
		public ProductCollection products { get; }
		#endregion

		#region public methods
		public void InitiatePurchase(Product _product)
		{
			Debug.Log("UnityPurchasing: purchase of " + _product.definition.id + " requested");
			UnityPurchasing.AtFrameEnd(() => AnswerPurchase(_product));
		}

		public T GetExtension<T>() where T : IStoreExtension
		{
			return this is T ? (T)(object)this : default(T);
		}

		public void RegisterPurchaseDeferredListener(Action<Product> _callback)
		{
			// The fake store answers every purchase at once, it never defers one.
		}

		public void RestoreTransactions(Action<bool> _callback)
		{
			Debug.Log("UnityPurchasing: no non-consumable purchases to restore");
			_callback(true);
		}
		#endregion

		#region private methods
		private void AnswerPurchase(Product _product)
		{
			if (!UnityPurchasing.TestStorePays)
			{
				Debug.Log("UnityPurchasing: payment for " + _product.definition.id + " declined");
				m_listener.OnPurchaseFailed(_product, PurchaseFailureReason.PaymentDeclined);
				return;
			}
			_product.transactionID = "GPA." + Guid.NewGuid().ToString("N");
			_product.receipt = IssueReceipt(_product);
			Debug.Log("UnityPurchasing: payment for " + _product.definition.id + " made, transaction " + _product.transactionID);
			m_listener.ProcessPurchase(new PurchaseEventArgs(_product));
		}

		/// <summary>
		/// The signature is an HMAC over the tangle data, which this stub's CrossPlatformValidator
		/// checks, whereas Google Play signs its purchases with an RSA key.
		/// </summary>
		private static string IssueReceipt(Product _product)
		{
			string purchase = JsonSerializer.Serialize(new Dictionary<string, object>
			{
				{ "orderId", _product.transactionID },
				{ "packageName", Application.bundleIdentifier },
				{ "productId", _product.definition.storeSpecificId },
				{ "purchaseTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() },
				{ "purchaseToken", _product.transactionID }
			});
			string payload = JsonSerializer.Serialize(new Dictionary<string, string>
			{
				{ "json", purchase },
				{ "signature", CrossPlatformValidator.Sign(GooglePlayTangle.Data(), purchase) }
			});
			return JsonSerializer.Serialize(new Dictionary<string, string>
			{
				{ "Store", "GooglePlay" },
				{ "TransactionID", _product.transactionID },
				{ "Payload", payload }
			});
		}
		#endregion
	}
}
