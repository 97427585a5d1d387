/*
 * Manages the connections a city sends and receives. Outgoing connections live in this city's
 * Connections and incoming ones in the target's ForeignConnections. A connection is active for
 * this city while it is neither killed nor being killed and this city is its start (outgoing) or
 * its end (incoming). AddConnection spawns a pooled connection, pairs it with an opposing one when
 * allowed and registers it with the playfield, and the Cut methods kill or destroy connections.
 * Each frame Update prunes dead entries, then, while the game is playing and the owner is not
 * changing, sends one virus down every established connection each SendSpeed seconds.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TorvaTec
{
	public class NodeConnectionHandler : MonoBehaviour
	{
		/// <summary>
		/// Cities further apart than this in the x/z plane can never be connected.
		/// </summary>
		private const float MAX_CONNECTION_DISTANCE = 20f;
		public const float CITY_RADIUS = 1.5f;
		public const float BARRIER_RADIUS = 2.5f;

		private City m_city;
		private float m_sendTimer;
		private List<Connection> m_removeList;

		public HashSet<Connection> Connections { get; private set; }

		public HashSet<Connection> ForeignConnections { get; private set; }

		/// <summary>
		/// Counts only live outgoing connections; HasFreeConnection and DefenseActive both depend
		/// on it.
		/// </summary>
		public int ActiveConnections
		{
			get
			{
				int count = 0;

				foreach( Connection connection in Connections )
				{
					if( IsActive( connection, true ) )
						++count;
				}

				return count;
			}
		}

		#region Public Methods

		/// <summary>
		/// Checks distance first, then closed barriers, then every other city as an obstacle; open
		/// barriers never block.
		/// </summary>
		public static bool Connectable( List<City> _cities, List<Barrier> _barriers, City _start, City _end )
		{
			if( _start == null || _end == null || _start == _end )
				return false;

			if( LORVIVIOLib.utility.Math.Distance( _start.X, _start.Z, _end.X, _end.Z ) > MAX_CONNECTION_DISTANCE )
				return false;

			foreach( Barrier barrier in _barriers )
			{
				if( barrier.Closed && Crosses( _start, _end, barrier, BARRIER_RADIUS ) )
					return false;
			}

			foreach( City city in _cities )
			{
				if( city != _start && city != _end && Crosses( _start, _end, city, CITY_RADIUS ) )
					return false;
			}

			return true;
		}

		public void Init( City _city )
		{
			m_city = _city;
			m_sendTimer = 0f;
			m_removeList = new List<Connection>();

			Connections = new HashSet<Connection>();
			ForeignConnections = new HashSet<Connection>();
		}

		public void Destroy()
		{
			// A null city means Destroy has already run or Init never did, so repeated calls do
			// nothing.
			if( m_city == null )
				return;

			// Release skips killed connections and entries this city no longer owns from that
			// side.
			foreach( Connection connection in Connections )
				Release( connection, true );

			foreach( Connection connection in ForeignConnections )
				Release( connection, false );

			Connections.Clear();
			ForeignConnections.Clear();

			m_city = null;
		}

		public void AddConnection( City _endCity )
		{
			// Rejected when the city disallows connections, is changing owner, is at its
			// MaxConnections limit, or already has a live connection to the target.
			if( !m_city.ConnectionAllowed() || m_city.NewOwner != null || !HasFreeConnection() || HasConnectionTo( _endCity ) )
				return;

			Connection counter = _endCity.ConnectionHandler.FindConnectionTo( m_city );

			// An opposing connection becomes the counter only if it has no counter yet and the two
			// cities have different owners.
			if( counter != null && ( counter.CounterConnection != null || _endCity.Owner.Id == m_city.Owner.Id ) )
				counter = null;

			Connection connection = ObjectManager.Instance.ConnectionPool.Spawn( "Connection" ).GetComponent<Connection>();
			connection.Init( m_city, _endCity, counter );

			if( counter != null )
				counter.AddCounter( connection );

			Connections.Add( connection );
			// The target records the connection as incoming, so it can count attackers and cut
			// them.
			_endCity.ConnectionHandler.ForeignConnections.Add( connection );

			// The check keeps the connection from being registered with the playfield twice.
			if( !Game.Instance.Playfield.ConnectionList.Contains( connection ) )
				Game.Instance.Playfield.RegisterConnection( connection );
		}

		public bool HasConnectionTo( City _city )
		{
			return FindConnectionTo( _city ) != null;
		}

		public bool HasFreeConnection()
		{
			return ActiveConnections < m_city.Data.MaxConnections;
		}

		public bool DefenseActive()
		{
			return ActiveConnections == 0;
		}

		public bool CheckUnderAttack()
		{
			// A neutral city being taken over by a non-neutral player counts as under attack even
			// without a hostile connection.
			if( m_city.Owner.IsNeutral() && m_city.NewOwner != null && !m_city.NewOwner.IsNeutral() )
				return true;

			foreach( Connection connection in ForeignConnections )
			{
				if( IsActive( connection, false ) && connection.StartCity.Owner.Id != m_city.Owner.Id )
					return true;
			}

			return false;
		}

		public void UpdateUnderAttackRatio()
		{
			int hostile = 0;
			int total = 0;

			foreach( Connection connection in ForeignConnections )
			{
				if( !IsActive( connection, false ) )
					continue;

				++total;

				if( connection.StartCity.Owner.Id != m_city.Owner.Id )
					++hostile;
			}

			// Share of live incoming connections from other owners, e.g. 2 hostile of 3 gives
			// 0.667; no incoming connections gives 0.
			m_city.AiData.UnderAttackRatio = total > 0 ? hostile / (float)total : 0f;
		}

		public void CutConnection( Connection _connection )
		{
			if( !IsActive( _connection, true ) )
				return;

			// The counter pairing is undone on both connections before this one goes.
			ReleaseCounter( _connection );

			// A connection still in its init state is unregistered and destroyed at once; in any
			// later state it is killed instead.
			if( _connection.GetState() == Connection.STATE_INIT )
			{
				Unregister( _connection );
				_connection.Destroy();
				return;
			}

			_connection.Kill();
		}

		public void CutConnectionToCity( City _city )
		{
			foreach( Connection connection in Connections )
			{
				if( connection.EndCity == _city )
					CutConnection( connection );
			}
		}

		public void CutAllConnections()
		{
			foreach( Connection connection in Connections )
				CutConnection( connection );
		}

		public void CutConnectionsAcross( Barrier _barrier )
		{
			foreach( Connection connection in Connections )
			{
				// Only live outgoing connections whose path passes within BARRIER_RADIUS of the
				// barrier are cut.
				if( IsActive( connection, true ) && Crosses( m_city, connection.EndCity, _barrier, BARRIER_RADIUS ) )
					CutConnection( connection );
			}
		}

		public void CutAllFriendlyConnections( PlayerData _owner )
		{
			// Friendly means started by a city of _owner; the start city's handler does the
			// cutting.
			CutForeignConnections( _owner, true );
		}

		public void CutAllEnemyConnections( PlayerData _owner )
		{
			CutForeignConnections( _owner, false );
		}

		public void CutAllForeignConnectionsExceptOfOwner( PlayerData _owner )
		{
			// Uses the same filter as CutAllEnemyConnections: live incoming connections whose
			// start city is not owned by _owner.
			CutForeignConnections( _owner, false );
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Builds a segment of length 2 * _radius through the obstacle, perpendicular to the path,
		/// and tests whether the path intersects it. For example, a path along x with radius 1.5 is
		/// tested against z - 1.5 to z + 1.5 at the obstacle. A zero-length path never crosses.
		/// </summary>
		private static bool Crosses( Node _start, Node _end, Node _obstacle, float _radius )
		{
			float dx = _end.X - _start.X;
			float dz = _end.Z - _start.Z;
			float length = LORVIVIOLib.utility.Math.Distance( _start.X, _start.Z, _end.X, _end.Z );

			if( length <= 0f )
				return false;

			float nx = -dz / length * _radius;
			float nz = dx / length * _radius;

			return LORVIVIOLib.utility.Math.LineIntersect(
				new Vector2( _start.X, _start.Z ),
				new Vector2( _end.X, _end.Z ),
				new Vector2( _obstacle.X - nx, _obstacle.Z - nz ),
				new Vector2( _obstacle.X + nx, _obstacle.Z + nz ) );
		}

		private bool IsActive( Connection _connection, bool _outgoing )
		{
			int state = _connection.GetState();

			if( state == Connection.STATE_KILLED || state == Connection.STATE_BEING_KILLED )
				return false;

			return IsOwn( _connection, _outgoing );
		}

		private bool IsOwn( Connection _connection, bool _outgoing )
		{
			// Outgoing means this city is the start; incoming means it is the end.
			return ( _outgoing ? _connection.StartCity : _connection.EndCity ) == m_city;
		}

		private Connection FindConnectionTo( City _city )
		{
			foreach( Connection connection in Connections )
			{
				if( IsActive( connection, true ) && connection.EndCity == _city )
					return connection;
			}

			return null;
		}

		private void CutForeignConnections( PlayerData _owner, bool _friendly )
		{
			foreach( Connection connection in ForeignConnections )
			{
				if( !IsActive( connection, false ) )
					continue;

				// Cuts a connection when whether its start city belongs to _owner equals
				// _friendly.
				if( ( connection.StartCity.Owner.Id == _owner.Id ) == _friendly )
					connection.StartCity.ConnectionHandler.CutConnection( connection );
			}
		}

		private static void ReleaseCounter( Connection _connection )
		{
			if( _connection.CounterConnection == null )
				return;

			_connection.CounterConnection.RemoveCounter();
			_connection.RemoveCounter();
		}

		private void Release( Connection _connection, bool _outgoing )
		{
			// Skips connections that are already killed and entries whose matching end is no
			// longer this city.
			if( _connection.GetState() == Connection.STATE_KILLED || !IsOwn( _connection, _outgoing ) )
				return;

			ReleaseCounter( _connection );
			Unregister( _connection );
			_connection.Destroy();
		}

		private static void Unregister( Connection _connection )
		{
			Playfield playfield = Game.Instance.Playfield;

			if( playfield.ConnectionList.Contains( _connection ) )
				playfield.RemoveConnection( _connection );
		}

		private void CleanUp( HashSet<Connection> _connections, bool _outgoing )
		{
			// Removals are collected first because a HashSet cannot be changed while it is
			// enumerated.
			m_removeList.Clear();

			foreach( Connection connection in _connections )
			{
				if( connection.GetState() == Connection.STATE_KILLED || !IsOwn( connection, _outgoing ) )
					m_removeList.Add( connection );
			}

			foreach( Connection connection in m_removeList )
			{
				_connections.Remove( connection );

				// An outgoing connection with no start city is also taken off the playfield list.
				if( _outgoing && connection.StartCity == null )
					Unregister( connection );
			}
		}

		private void SendVirus()
		{
			m_sendTimer += Time.deltaTime;

			// With SendSpeed 0.5 a round is sent every half second; the timer resets to zero
			// instead of carrying the remainder.
			if( m_sendTimer < m_city.Data.SendSpeed )
				return;

			m_sendTimer = 0f;

			foreach( Connection connection in Connections )
			{
				// Each live, established connection costs one virus, and the loop stops once less
				// than one is left, so later connections may get none this round.
				if( m_city.Container.VirusCount < 1f )
					return;

				if( !IsActive( connection, true ) || !connection.IsEstablished() )
					continue;

				m_city.Container.VirusCount -= 1f;
				connection.AddVirus();
			}
		}

		private void Update()
		{
			if( m_city == null || m_city.Data == null )
				return;

			// Pruning runs before the pause and owner-change checks, so dead entries are dropped
			// even when nothing is sent.
			CleanUp( Connections, true );
			CleanUp( ForeignConnections, false );

			if( m_city.NewOwner != null || !Game.Instance.IsPlaying() )
				return;

			SendVirus();
		}

		#endregion
	}
}
