// Stand-in for Unity IAP's UnityEngine.Purchasing: the store's products.
namespace UnityEngine.Purchasing
{
	public class ProductCollection
	{
		internal ProductCollection(Product[] _all)
		{
			all = _all;
		}

		public Product[] all { get; }
	}
}
