/*
 * Moves a pooled virus along a connection with a linear DOTween move, from StartPoint to EndPoint,
 * at the start city's line speed. On arrival it calls AttackCounterVirus once when a counter
 * connection exists, and dies there if its health, set from the attack value, drops to zero or
 * less. Otherwise it moves on to the end city's container, where ApplyToContainer is called before
 * the virus leaves the connection and is despawned. PrepareKill sends it back to StartPoint
 * instead, where ApplyToContainer gets true. Destroy clears the connection, after which Kill,
 * PrepareKill and Destroy do nothing.
 */
using DG.Tweening;
using UnityEngine;

namespace TorvaTec
{
	public class Virus : MonoBehaviour
	{
		private const float ARRIVAL_DISTANCE = 0.01f;
		private const float MIN_SPEED = 0.01f;

		private Connection m_connection;
		private Tween m_moveTween;
		private bool m_fought;
		private bool m_returning;

		public float Health { get; set; }

		public Vector3 Target { get; private set; }

		#region Public Methods

		public void Init( Connection _connection, float _attack )
		{
			m_connection = _connection;
			m_fought = false;
			m_returning = false;

			Health = _attack;

			transform.position = _connection.StartPoint;
			MoveTo( _connection.EndPoint );
		}

		public void Kill()
		{
			if( m_connection == null )
				return;

			m_connection.RemoveFrontVirus( this );
			Destroy();
		}

		public void PrepareKill()
		{
			if( m_connection == null )
				return;

			m_returning = true;
			MoveTo( m_connection.StartPoint );
		}

		public void Destroy()
		{
			if( m_connection == null )
				return;

			// The tween is killed before the connection is cleared, so OnArrived can't run later
			// on a despawned virus.
			KillTween();
			m_connection = null;

			ObjectManager.Instance.VirusPool.Despawn( transform );
		}

		#endregion

		#region Movement

		private void MoveTo( Vector3 _target )
		{
			KillTween();

			Target = _target;

			// Line speed 30 gives 30 times SPEED_MULTIPLIER units per second; MIN_SPEED keeps the
			// duration finite when the line speed is zero or below.
			float speed = Mathf.Max( m_connection.StartCity.Data.LineSpeed * Connection.SPEED_MULTIPLIER, MIN_SPEED );
			float duration = Vector3.Distance( transform.position, _target ) / speed;

			m_moveTween = transform
				.DOMove( _target, duration )
				.SetEase( Ease.Linear )
				.SetId( "virus" )
				.OnComplete( OnArrived );
		}

		private void OnArrived()
		{
			m_moveTween = null;

			if( m_returning )
			{
				m_connection.ApplyToContainer( this, true );
				Kill();
				return;
			}

			if( !m_fought && m_connection.CounterConnection != null )
			{
				// Once this is set, the virus doesn't fight again on its second leg to the
				// container.
				m_fought = true;
				m_connection.AttackCounterVirus( this );

				if( Health <= 0f )
				{
					Kill();
					return;
				}
			}

			Vector3 end = m_connection.EndCity.Container.transform.position;

			// When EndPoint lies short of the end city's container, a second leg carries the virus
			// on to it.
			if( Vector3.Distance( transform.position, end ) > ARRIVAL_DISTANCE )
			{
				MoveTo( end );
				return;
			}

			m_connection.ApplyToContainer( this );
			Kill();
		}

		private void KillTween()
		{
			if( m_moveTween != null )
				m_moveTween.Kill();

			m_moveTween = null;
		}

		#endregion
	}
}
