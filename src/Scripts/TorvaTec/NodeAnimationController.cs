/*
 * Animates a node's landing and relocation with DOTween sequences, an Animator and thruster
 * particles, and records the phase in NodeAnimationState. InitLanding places the node at a random
 * point high up, and after a delay LandNode spins it down onto the landing point and ends in
 * StartHarvesting. InitStart lifts the node, flies it to a new point and ends in
 * RespostionComplete, which forces the idle state. Both paths invoke the optional onComplete
 * callback at their end. Awake has to run first, because it caches the Animator, the rotation
 * child and both particle systems.
 */
using System;
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;

namespace TorvaTec
{
	public class NodeAnimationController : MonoBehaviour
	{
		public GameObject Beam;
		public GameObject NodeMiddle;
		public GameObject LandingSmokeRing;
		public GameObject Thrusters;
		public GameObject EnergyBeam;
		public GameObject AllUpgrades;

		public GameObject AttackUpgrade;
		public GameObject ProductionUpgrade;
		public GameObject ShieldUpgrade;
		public GameObject StorageUpgrade;
		public MeshRenderer[] NodeWings;

		[SerializeField]
		public float LandingDuration;
		public float FlyToDuration;

		/// <summary>
		/// Target of both landing and relocation; ForceIdle snaps the node here.
		/// </summary>
		private Vector3 m_landingPosition = new Vector3( 0f, 0f, 0f );
		/// <summary>
		/// 720 degrees is two full turns about Y, applied to the node_rotation child.
		/// </summary>
		private readonly Vector3 m_nodeLandingRotation = new Vector3( 0f, 720f, 0f );

		private Transform m_nodeRotationTransform;
		private Animator m_nodeAnimationController;
		private ParticleSystem m_thruster;
		private ParticleSystem m_sparks;
		private Action m_onComplete;

		private Sequence m_landing;
		private Sequence m_starting;

		private Tween m_startLandTween;


		public NodeAnimationState NodeAnimationState { get; private set; }


		public void InitLanding( Vector3 _landingPoint, float _delay, Action _onComplete = null )
		{
			AllUpgrades.SetActive( false );

			// Spawn point is x and z in [-10, 10] and y in [30, 35].
			transform.position = new Vector3( Random.Range( -10f, 10f ), Random.Range( 30f, 35f ), Random.Range( -10f, 10f ) );
			transform.localScale = Vector3.one;

			m_landingPosition = _landingPoint;

			NodeAnimationState = NodeAnimationState.LANDING;

			m_onComplete = _onComplete;

			// Kept so ForceIdle can kill the pending landing before it starts.
			m_startLandTween = DOVirtual.DelayedCall( _delay, LandNode );
		}

		public void InitStart( Vector3 _flyToPosition, Action _onComplete = null )
		{
			m_landingPosition = _flyToPosition;

			NodeAnimationState = NodeAnimationState.STARTING;

			m_onComplete = _onComplete;

			RepositionNode( m_landingPosition );
		}

		/// <summary>
		/// Timeline: at 0.25 s Unfold(-0.5) sets the Animator Speed parameter to -0.5. From 0 to 1
		/// s the node rises 15 units, then Unfold(0.5). From 0.75 s it flies to the target in 2 s
		/// and calls Land at 2.75 s. The spin runs from 0.15 s to 3.15 s, so the sequence ends
		/// there and calls RespostionComplete.
		/// </summary>
		private void RepositionNode( Vector3 _flyToPosition )
		{
			LandingSmokeRing.gameObject.SetActive( false );

			Thrusters.gameObject.SetActive( true );

			m_thruster.Play();
			m_sparks.Play();

			m_starting = DOTween.Sequence();

			// Unfold the node shortly before flightstart
			DOVirtual.DelayedCall( 0.25f, () => Unfold( -.5f ) );

			m_starting.Append( transform.DOMoveY( transform.position.y + 15f, 1f, false ).SetEase( Ease.InCubic ).OnComplete( () => Unfold( .5f ) ) );
			m_starting.Insert( 0.75f, transform.DOMove( _flyToPosition, 2f, false ).SetEase( Ease.InOutCubic ).OnComplete( Land ) );
			m_starting.Insert( .15f, m_nodeRotationTransform.DORotate( m_nodeLandingRotation, 3f, RotateMode.FastBeyond360 ) );
			m_starting.OnComplete( RespostionComplete );
		}

		public void Idle()
		{
			m_nodeAnimationController.SetTrigger( "Idle" );
			NodeAnimationState = NodeAnimationState.HARVESTING;
		}

		public void Shutdown()
		{
			m_nodeAnimationController.SetTrigger( "ShutDown" );
			EnergyBeam.SetActive( false );
			NodeAnimationState = NodeAnimationState.OFF;
		}




		/// <summary>
		/// Also used as the end callback of the relocation sequence, so onComplete runs after the
		/// forced idle.
		/// </summary>
		public void RespostionComplete()
		{
			ForceIdle();

			m_onComplete?.Invoke();
		}

		/// <summary>
		/// Kills the delayed landing and the landing sequence with completion, then snaps to the
		/// target and sets the idle look regardless of how far the animations got.
		/// </summary>
		public void ForceIdle()
		{
			if( m_startLandTween != null )
				m_startLandTween.Kill( true );

			m_landing.Kill( true );

			gameObject.transform.position = m_landingPosition;

			EnergyBeam.SetActive( true );

			m_nodeAnimationController.SetTrigger( "Idle" );

			Thrusters.gameObject.SetActive( false );

			LandingSmokeRing.gameObject.SetActive( false );

			NodeAnimationState = NodeAnimationState.HARVESTING;
		}

		/// <summary>
		/// All four upgrade objects are hidden first, then at most one is shown, checked in the
		/// order PRODUCTION, STORAGE, ATTACK, DEFENSE. A null card leaves all four hidden, and
		/// _ownerId must index PlayerMaterialsUpgrade.
		/// </summary>
		public void MakeUpgradeVisible( CardData _cardData, int _ownerId )
		{
			ProductionUpgrade.SetActive( false );
			StorageUpgrade.SetActive( false );
			AttackUpgrade.SetActive( false );
			ShieldUpgrade.SetActive( false );

			if( _cardData == null )
				return;

			if( _cardData.Modifiers.ContainsKey( CardData.ModifierEnum.PRODUCTION ) )
			{
				ProductionUpgrade.SetActive( true );
				ProductionUpgrade.GetComponent<MeshRenderer>().material = GraphicManager.Instance.PlayerMaterialsUpgrade[ _ownerId ];
			}
			else if( _cardData.Modifiers.ContainsKey( CardData.ModifierEnum.STORAGE ) )
			{
				StorageUpgrade.SetActive( true );
				StorageUpgrade.GetComponent<MeshRenderer>().material = GraphicManager.Instance.PlayerMaterialsUpgrade[ _ownerId ];
			}
			else if( _cardData.Modifiers.ContainsKey( CardData.ModifierEnum.ATTACK ) )
			{
				AttackUpgrade.SetActive( true );
				AttackUpgrade.GetComponent<MeshRenderer>().material = GraphicManager.Instance.PlayerMaterialsUpgrade[ _ownerId ];
			}
			else if( _cardData.Modifiers.ContainsKey( CardData.ModifierEnum.DEFENSE ) )
			{
				ShieldUpgrade.SetActive( true );
				ShieldUpgrade.GetComponent<MeshRenderer>().material = GraphicManager.Instance.PlayerMaterialsUpgrade[ _ownerId ];
			}
		}

		public void SetPlayerColor( int _ownerId )
		{
			foreach( MeshRenderer meshRenderer in NodeWings )
			{
				// Each wing gets the material at _ownerId from PlayerMaterialsNodes.
				meshRenderer.material = GraphicManager.Instance.PlayerMaterialsNodes[ _ownerId ];
			}
		}

		
		
		

		private void Awake()
		{
			NodeAnimationState = NodeAnimationState.STARTING;

			m_nodeAnimationController = gameObject.GetComponent<Animator>();
			// RepositionNode and LandNode spin this child, so the node prefab needs a direct child
			// named node_rotation.
			m_nodeRotationTransform = gameObject.transform.Find( "node_rotation" );


			LandingSmokeRing.gameObject.SetActive( false );
			EnergyBeam.SetActive( false );

			Thrusters.SetActive( false );

			m_thruster = Thrusters.GetComponent<ParticleSystem>();
			ParticleSystem[] thrusterSystems = Thrusters.GetComponentsInChildren<ParticleSystem>( true );
			// GetComponentsInChildren also returns the Thrusters object's own system and includes
			// inactive children. The last one found is taken as sparks, so with a single system
			// m_sparks and m_thruster are the same.
			m_sparks = thrusterSystems[ thrusterSystems.Length - 1 ];
		}

		private void LandNode()
		{
			MasterAudio.PlaySoundAndForget( "node_land" );

			LandingSmokeRing.gameObject.SetActive( false );
			EnergyBeam.SetActive( false );

			Thrusters.SetActive( true );

			// fuzzy time
			float landTime = LandingDuration + Random.Range( -0.5f, 0.5f );
			// For example, LandingDuration 2 gives landTime between 1.5 and 2.5. With landTime 2,
			// the wings unfold at 1 s, Land fires at 1.5 s and the move ends at 2 s.
			float timeUntilUnfold = landTime / 2f;

			// Passing false makes this delay follow Time.timeScale.
			DOVirtual.DelayedCall( timeUntilUnfold, () => Unfold(), false );

			m_landing = DOTween.Sequence();


			m_landing.Append( m_nodeRotationTransform.DORotate( m_nodeLandingRotation, landTime, RotateMode.FastBeyond360 ) );

			m_landing.InsertCallback( landTime - 0.5f, Land );

			// half of the rotation you have to fall down and smoke...
			m_landing.Insert( 0, transform.DOMove( m_landingPosition, landTime ).SetEase( Ease.OutSine ) ).OnComplete( StartHarvesting );


			// The delay is landTime divided by the time scale, so landTime 2 at timeScale 0.5
			// gives 4.
			MasterAudio.PlaySoundAndForget("node_land_impact", 1f, null, landTime / Time.timeScale );
		}

		private void Unfold( float _direction = .5f )
		{
			m_thruster.Stop();
			m_sparks.Stop();
			m_nodeAnimationController.SetFloat( "Speed", _direction );
			m_nodeAnimationController.SetTrigger( "UnfoldWings" );
		}

		private void Land()
		{
			Thrusters.gameObject.SetActive( false );

			LandingSmokeRing.gameObject.SetActive( true );
		}

		private void StartHarvesting()
		{


			// node machine start
			m_nodeAnimationController.SetTrigger( "StartHarvesting" );
			// Upgrades and beam only appear once the node has landed; onComplete runs after the
			// state is HARVESTING.
			AllUpgrades.SetActive( true );
			EnergyBeam.SetActive( true );

			NodeAnimationState = NodeAnimationState.HARVESTING;

			m_onComplete?.Invoke();
		}
	}
}
