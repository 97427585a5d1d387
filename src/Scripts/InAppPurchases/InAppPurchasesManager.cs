/*
 * Wraps Unity IAP for two consumable products. Awake registers them and starts initialization with
 * this object as the store listener, and OnInitialized keeps the controller and the products that
 * can be bought. A caller sets a success and a failure callback, then submits a purchase. The
 * store later answers through ProcessPurchase or OnPurchaseFailed. Both clear the in-progress flag
 * and invoke one of the two callbacks. ProcessPurchase only reports success once the receipt
 * passes the cross-platform validator and VerifyReceipts finds a matching entry.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Purchasing;

namespace TorvaTec
{
	public class InAppPurchasesManager : MonoBehaviour, IStoreListener
	{
		#region ------------ instance -------------
		private static InAppPurchasesManager m_instance;

		public static InAppPurchasesManager Instance {
			get {
				// The scene is searched only while the cached field is null, so if no manager
				// exists every access searches again and returns null.
				return m_instance != null ? m_instance : ( m_instance = FindObjectOfType<InAppPurchasesManager>() );
			}
		}
		#endregion

		/// <summary>
		/// Stays null until OnInitialized runs.
		/// </summary>
		public List<Product> Products { get; private set; }
		/// <summary>
		/// Set by SumbitPurchase and cleared by ProcessPurchase or OnPurchaseFailed, so a second
		/// purchase is refused while one is open.
		/// </summary>
		public bool PurchaseInProgress { get; private set; }


		private const string PRODUCT_ID1 = "net.zalrenia.neowars_consumable_0";
		private const string PRODUCT_ID2 = "net.zalrenia.neowars_consumable_1";

		private IStoreController m_controller;
		private IAppleExtensions m_appleExtensions;

		private Action<Product> m_purchaseSuccessCallback;
		private Action<Product> m_purchaseFailureCallback;

		/// <summary>
		/// Replaces any earlier pair; each finished purchase invokes exactly one of them.
		/// </summary>
		public void SetActionCallbacks( [NotNull] Action<Product> _successCallback, [NotNull] Action<Product> _failureCallback )
		{
			m_purchaseSuccessCallback = _successCallback;
			m_purchaseFailureCallback = _failureCallback;
		}

		/// <summary>
		/// Throws if SetActionCallbacks was never called. m_controller is only assigned in
		/// OnInitialized, so this needs a completed initialization.
		/// </summary>
		public bool SumbitPurchase( Product _product )
		{
			if( m_purchaseFailureCallback == null || m_purchaseSuccessCallback == null )
				throw new ApplicationException( "call SetActionCallbacks before making a purchase" );

			if( PurchaseInProgress )
				return false;

			m_controller.InitiatePurchase( _product );

			PurchaseInProgress = true;
			return false;
		}

		public void OnInitialized( IStoreController _controller, IExtensionProvider _extensions )
		{
			m_controller = _controller;
			m_appleExtensions = _extensions.GetExtension<IAppleExtensions>();

			// Deferred purchases are only logged by OnDeferred; neither callback runs for them.
			m_appleExtensions.RegisterPurchaseDeferredListener( OnDeferred );

			Products = new List<Product>();

			// Products that are not available to purchase are left out of the list.
			foreach( var product in _controller.products.all )
			{
				if( product.availableToPurchase )
					Products.Add( product );
			}
		}

		public PurchaseProcessingResult ProcessPurchase( PurchaseEventArgs _event )
		{
			Debug.Log("IAP    PurchaseSUCCESSFUL .... next up verify");

			UnityEngine.Purchasing.Security.IPurchaseReceipt[] result = null;
			bool valid = false;

			try
				{
				// Validate throws IAPSecurityException for a receipt that fails validation, which
				// leaves valid false and result null.
				var validator = new UnityEngine.Purchasing.Security.CrossPlatformValidator(UnityEngine.Purchasing.Security.GooglePlayTangle.Data(), UnityEngine.Purchasing.Security.AppleTangle.Data(), Application.bundleIdentifier);

				result = validator.Validate(_event.purchasedProduct.receipt);

				valid = true;
				}
			catch (UnityEngine.Purchasing.Security.IAPSecurityException)
				{
				Debug.Log("IAP Invalid receipt, not unlocking content");
				}
			
			// Success needs both the validator pass and a receipt matching this product and
			// transaction.
			if( !valid || !VerifyReceipts( _event.purchasedProduct, result ) )
			{
				Debug.Log( "Purchase Failed: " + _event.purchasedProduct.definition.id );

				PurchaseInProgress = false;

				m_purchaseFailureCallback?.Invoke( _event.purchasedProduct );
			}
			else
			{
				Debug.Log( "Purchase OK: " + _event.purchasedProduct.definition.id );
				Debug.Log( "Receipt: "     + _event.purchasedProduct.receipt );

				PurchaseInProgress = false;

				m_purchaseSuccessCallback?.Invoke( _event.purchasedProduct );
			}

			// Complete is returned in both branches, so the store treats the transaction as
			// finished even after the failure callback ran.
			return PurchaseProcessingResult.Complete;
		}

		public void OnPurchaseFailed( Product _product, PurchaseFailureReason _reason )
		{
			Debug.Log( "Purchase failed: " + _product.definition.id );
			Debug.Log( _reason );

			PurchaseInProgress = false;

			m_purchaseFailureCallback?.Invoke( _product );
		}

		/// <summary>
		/// Returns true when any receipt has the product's store-specific id and also carries its
		/// transaction id, either as transactionID or, for a Google Play receipt, as purchaseToken.
		/// For example, with store id "a" and transaction "t", a Google receipt {productID "a",
		/// transactionID "x", purchaseToken "t"} matches. Null inputs or empty ids give false.
		/// </summary>
		private bool VerifyReceipts( Product _product, UnityEngine.Purchasing.Security.IPurchaseReceipt[] _result )
		{
			if( _product == null || _result == null )
				return false;

			string productId = _product.definition.storeSpecificId;
			string transactionId = _product.transactionID;

			if( string.IsNullOrEmpty( productId ) || string.IsNullOrEmpty( transactionId ) )
				return false;

			foreach( var receipt in _result )
			{
				if( receipt == null || receipt.productID != productId )
					continue;

				if( receipt.transactionID == transactionId )
					return true;

				var googleReceipt = receipt as UnityEngine.Purchasing.Security.GooglePlayReceipt;
				if( googleReceipt != null && googleReceipt.purchaseToken == transactionId )
					return true;
			}

			return false;
		}

		public void OnInitializeFailed( InitializationFailureReason _error )
		{
			Debug.Log( "Billing failed to initialize!" );

			// Any other reason gets only the general log line above.
			switch( _error )
			{
				case InitializationFailureReason.AppNotKnown:
					Debug.LogError( "Is your App correctly uploaded on the relevant publisher console?" );
					break;

				case InitializationFailureReason.PurchasingUnavailable:
					Debug.Log( "Billing disabled!" );
					break;

				case InitializationFailureReason.NoProductsAvailable:
					Debug.Log( "No products available for purchase!" );
					break;
			}
		}

		private void Awake()
		{
			var module = StandardPurchasingModule.Instance();
			// StandardUser selects the standard fake-store dialog used when no real store is
			// present.
			module.useFakeStoreUIMode = FakeStoreUIMode.StandardUser;

			var builder = ConfigurationBuilder.Instance( module );
			builder.AddProduct( PRODUCT_ID1, ProductType.Consumable );
			builder.AddProduct( PRODUCT_ID2, ProductType.Consumable );

			UnityPurchasing.Initialize( this, builder );
		}


		private void RestoreTransactions()
		{
			// OnTransactionsRestored logs the same message whether or not the restore succeeded.
			m_appleExtensions.RestoreTransactions( OnTransactionsRestored );
		}

		private void OnTransactionsRestored( bool _success )
		{
			Debug.Log( "Transactions restored." );
		}

		private void OnDeferred( Product _product )
		{
			Debug.Log( "Purchase deferred: " + _product.definition.id );
		}
	}
}
