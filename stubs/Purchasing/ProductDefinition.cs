// Stand-in for Unity IAP's UnityEngine.Purchasing: a product as configured.
namespace UnityEngine.Purchasing
{
	public class ProductDefinition
	{
		internal ProductDefinition(string _id)
		{
			id = _id;
		}

		public string id { get; }
		public string storeSpecificId { get { return id; } }
	}
}
