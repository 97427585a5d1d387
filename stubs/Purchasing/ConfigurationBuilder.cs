// Stand-in for Unity IAP's UnityEngine.Purchasing: the products the game asks the store for.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public class ConfigurationBuilder
	{
		private ConfigurationBuilder()
		{
			products = new List<ProductDefinition>();
		}

		internal List<ProductDefinition> products { get; }

		public static ConfigurationBuilder Instance(StandardPurchasingModule _module)
		{
			return new ConfigurationBuilder();
		}

		public ConfigurationBuilder AddProduct(string _id, ProductType _type)
		{
			products.Add(new ProductDefinition(_id));
			return this;
		}
	}
}
