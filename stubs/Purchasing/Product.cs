// Stand-in for Unity IAP's UnityEngine.Purchasing: a product of the store, with the receipt of its last purchase.
namespace UnityEngine.Purchasing
{
	public class Product
	{
		internal Product(ProductDefinition _definition, ProductMetadata _metadata)
		{
			definition = _definition;
			metadata = _metadata;
		}

		public ProductDefinition definition { get; }
		public ProductMetadata metadata { get; }
		public bool availableToPurchase { get { return true; } }
		public string receipt { get; internal set; }
		public string transactionID { get; internal set; }
	}
}
