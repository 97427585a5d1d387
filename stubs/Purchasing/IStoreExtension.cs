// Stand-in for Unity IAP's UnityEngine.Purchasing: marks a store specific extension.
namespace UnityEngine.Purchasing
{
	public interface IStoreExtension
	{
	}
}
