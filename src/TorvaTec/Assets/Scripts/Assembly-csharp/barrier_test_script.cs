using UnityEngine;

namespace TorvaTec
{
	public class barrier_test_script : MonoBehaviour
	{
		public GameObject barrierReference;
		
		private BarrierAnimationController m_blockerControllerRef;
		
		// Use this for initialization
		void Start ()
		{
			m_blockerControllerRef = barrierReference.GetComponent<BarrierAnimationController>();
			
			m_blockerControllerRef.BarrierType = BarrierType.TEMPORAL;
			m_blockerControllerRef.InitAnimations();
			m_blockerControllerRef.BarrierAnimationState = BarrierAnimationState.NOT_ACTIVE;
		}
		
		// Update is called once per frame
		void Update ()
		{

		}
	}
}
