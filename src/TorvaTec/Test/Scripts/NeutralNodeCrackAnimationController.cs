/*
 * Turns each neutral node crack to a random Y angle on Awake. In Start it loops the energy beams'
 * Z scale to 2 over 2 seconds and back, forever and with linear easing.
 */
using UnityEngine;
using DG.Tweening;
using Random = UnityEngine.Random;

namespace TorvaTec
{
	public class NeutralNodeCrackAnimationController : MonoBehaviour
	{
		private LoopType m_loopType = LoopType.Yoyo;
		public GameObject Energybeams;

		// Use this for initialization
		void Awake ()
		{
			Vector3 euler = transform.eulerAngles;
			euler.y = Random.Range( 0f, 360f );

			transform.eulerAngles = euler;
		}

		private void Start()
		{
			TweenParams tweenParams = new TweenParams();

			// A loop count of -1 repeats forever, and Yoyo plays every other cycle backwards.
			tweenParams.SetLoops( -1, m_loopType );

			Energybeams.transform.DOScaleZ( 2, 2 ).SetAs( tweenParams ).SetEase( Ease.Linear );
		}
	}
}
