// Stand-in for Unity IAP's UnityEngine.Purchasing: the store module; here always the local fake store.
namespace UnityEngine.Purchasing
{
	public class StandardPurchasingModule
	{
		private static readonly StandardPurchasingModule m_instance = new StandardPurchasingModule();

		private StandardPurchasingModule()
		{
		}

		public FakeStoreUIMode useFakeStoreUIMode { get; set; }

		public static StandardPurchasingModule Instance()
		{
			return m_instance;
		}
	}
}
