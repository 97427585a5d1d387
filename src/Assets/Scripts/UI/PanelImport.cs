/*
 * Instantiates Prefab in Awake under Parent, or under this object when Parent is unset, keeping
 * local transform values; without a prefab nothing is created.
 */
using UnityEngine;


namespace TorvaTec.UI
{
	public class PanelImport : MonoBehaviour
	{
		public Transform Parent;
		public GameObject Prefab;

		[HideInInspector]
		public GameObject Target;


		void Awake()
		{
			if (!Prefab)
			{
				return;
			}

			Target = Instantiate(Prefab);
			Target.transform.SetParent(Parent != null ? Parent : this.transform, false);
		}
	}
}
