// Stand-in for Unity IAP's UnityEngine.Purchasing: what the store tells of a product.
namespace UnityEngine.Purchasing
{
	public class ProductMetadata
	{
		internal ProductMetadata(string _localizedPriceString)
		{
			localizedPriceString = _localizedPriceString;
		}

		public string localizedPriceString { get; }
	}
}
