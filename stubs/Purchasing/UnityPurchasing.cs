// Stand-in for Unity IAP's UnityEngine.Purchasing: starts the local fake store, which declines every purchase unless a test makes it pay.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public static class UnityPurchasing
	{
		#region private variables
		private static readonly List<Action> m_pending = new List<Action>();
		#endregion

		// Test-only switch: while set, the store pays purchases and issues signed receipts. Off after Host.Reset.
		public static bool TestStorePays;

		static UnityPurchasing()
		{
			Host.FrameEnded += OnFrameEnded;
			Host.Resetting += OnHostResetting;
		}

		#region public methods
		public static void Initialize(IStoreListener _listener, ConfigurationBuilder _builder)
		{
			if (_builder.products.Count == 0)
			{
				_listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
				return;
			}
			FakeStore store = new FakeStore(_listener, _builder.products);
			_listener.OnInitialized(store, store);
		}
		#endregion

		#region internal methods
		internal static void AtFrameEnd(Action _action)
		{
			m_pending.Add(_action);
		}
		#endregion

		#region private methods
		private static void OnFrameEnded()
		{
			Action[] pending = m_pending.ToArray();
			m_pending.Clear();
			foreach (Action action in pending)
			{
				action();
			}
		}

		private static void OnHostResetting()
		{
			m_pending.Clear();
			TestStorePays = false;
		}
		#endregion
	}
}
