// Stand-in for Unity IAP's UnityEngine.Purchasing: the store's products.
using System;

namespace UnityEngine.Purchasing
{
	public class ProductCollection
	{
		internal ProductCollection(Product[] _all)
		{
			all = _all;
		}

		public Product[] all { get; private set; }

		public Product WithID(string _id)
		{
			return Array.Find(all, _product => _product.definition.id == _id);
		}
	}
}
