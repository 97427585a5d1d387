/*
 * Controls a barrier node on the playfield. Init sets it up closed, with its collider, animation
 * and UI, and reports it ready to the playfield. For a dynamic barrier, Update waits StartTime
 * seconds of play, then toggles it open and closed every ChangeTime seconds, cutting connections
 * that cross it each time it closes. Explode opens it, shrinks it with a tween, then removes it
 * from the playfield and destroys it.
 */
using DG.Tweening;
using UnityEngine;

namespace TorvaTec
{
	public class Barrier : Node
	{
		private BarrierAnimationController m_animationController;
		private float m_startTimer;
		private Tween m_explodeTween;

		public bool Closed { get; private set; }

		public float ChangeTimer { get; private set; }

		public void Init( Vector3 _position, bool _dynamic, float _changeTime, float _startTime )
		{
			InitDataObject( true );

			Data.DynamicBarrier = _dynamic;
			Data.ChangeTime = _changeTime;
			Data.StartTime = _startTime;

			transform.position = _position;
			transform.localScale = Vector3.one;

			m_startTimer = 0f;
			ChangeTimer = 0f;

			m_animationController = GetComponentInChildren<BarrierAnimationController>();
			m_animationController.BarrierType = _dynamic ? BarrierType.TEMPORAL : BarrierType.STATIC;
			m_animationController.InitAnimations();

			SetClosed( true );

			InitUi();

			Game.Instance.Playfield.SetNodeReady( this );
		}

		public void SetDynamic( bool _dynamic )
		{
			Data.DynamicBarrier = _dynamic;

			m_animationController.BarrierType = _dynamic ? BarrierType.TEMPORAL : BarrierType.STATIC;
			m_animationController.InitAnimations();

			NodeUI.SetBarrierProgressVisibility( _dynamic );
		}

		public void Explode( float _duration, float _delay )
		{
			// While an explode tween runs, further calls do nothing, so the removal happens once.
			if( m_explodeTween != null )
				return;

			// Opened first, so Connectable stops treating it as an obstacle while it shrinks.
			SetClosed( false );

			m_explodeTween = transform
				.DOScale( 0f, _duration )
				.SetEase( Ease.InCirc )
				.SetDelay( _delay )
				.OnComplete( ExplodeComplete );
		}

		public override void Destroy()
		{
			if( m_explodeTween != null )
				m_explodeTween.Kill();

			m_explodeTween = null;
			// The killed tween may have left it partly shrunk, so the scale is set back to one.
			transform.localScale = Vector3.one;

			base.Destroy();
		}

		private void ExplodeComplete()
		{
			m_explodeTween = null;

			Game.Instance.Playfield.RemoveNode( this );
			Destroy();
		}

		private void SetClosed( bool _closed )
		{
			Closed = _closed;
			GetComponent<Collider>().enabled = _closed;
			m_animationController.BarrierAnimationState = _closed ? BarrierAnimationState.ACTIVE : BarrierAnimationState.NOT_ACTIVE;
		}

		private void Update()
		{
			// Static barriers, exploding ones and a ChangeTime of zero or less never toggle.
			if( Data == null || !Data.DynamicBarrier || m_explodeTween != null || Data.ChangeTime <= 0f )
				return;

			if( !Game.Instance.IsPlaying() )
				return;

			if( m_startTimer < Data.StartTime )
			{
				m_startTimer += Time.deltaTime;
				return;
			}

			// Time only counts while the game is playing, so pauses do not advance the cycle.
			ChangeTimer += Time.deltaTime;

			if( ChangeTimer < Data.ChangeTime )
				return;

			ChangeTimer = 0f;

			SetClosed( !Closed );
			NodeUI.SwitchBarrierProgressColors();

			// Only closing cuts connections; opening just lets Connectable accept paths through it
			// again.
			if( !Closed )
				return;

			foreach( City city in Game.Instance.Playfield.CityList )
				city.ConnectionHandler.CutConnectionsAcross( this );
		}
	}
}
