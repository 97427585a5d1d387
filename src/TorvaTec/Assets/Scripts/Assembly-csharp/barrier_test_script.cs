/*
 * At start, sets up a referenced barrier as a temporal barrier, initialises its animations and
 * leaves it not active.
 */
using UnityEngine;

namespace TorvaTec
{
	public class barrier_test_script : MonoBehaviour
	{
		public GameObject barrierReference;
		
		private BarrierAnimationController m_barrierControllerRef;
		
		// Use this for initialization
		void Start ()
		{
			// The referenced object must carry a BarrierAnimationController, or the following
			// lines fail.
			m_barrierControllerRef = barrierReference.GetComponent<BarrierAnimationController>();
			
			m_barrierControllerRef.BarrierType = BarrierType.TEMPORAL;
			m_barrierControllerRef.InitAnimations();
			m_barrierControllerRef.BarrierAnimationState = BarrierAnimationState.NOT_ACTIVE;
		}
		
		// Update is called once per frame
		void Update ()
		{

		}
	}
}
