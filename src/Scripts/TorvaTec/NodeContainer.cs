/*
 * Holds a city's virus count and applies what arriving viruses do to it. Attack subtracts virus
 * health scaled by defence and turns the city neutral at zero. TakeOver adds points per attacking
 * player until one reaches the capacity of half the city's Space; that player becomes the new
 * owner. Update produces viruses for a non-neutral producer set by SpawnNew, one per ProdSpeed
 * seconds, up to Space. Reset clears take-over progress and sets the new owner's starting count.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TorvaTec
{
	public class NodeContainer : MonoBehaviour
	{
		public class PlayerInfo
		{
			public int Id;
			public float Points;
		}

		private const float TAKE_OVER_FACTOR = 0.5f;
		private const float MIN_DEFENSE = 0.1f;

		private City m_city;
		private PlayerData m_producer;
		private bool m_produce;
		private float m_prodTimer;

		public float VirusCount { get; set; }

		public List<PlayerInfo> TakeOverCandidates { get; private set; }

		public NodeConnectionHandler ConnectionHandler
		{
			get
			{
				return m_city.ConnectionHandler;
			}
		}

		public float TakeOverIndicator
		{
			get
			{
				float points = 0f;

				foreach( PlayerInfo info in TakeOverCandidates )
					points = Mathf.Max( points, info.Points );

				// The best candidate's points as a fraction of capacity, e.g. 6 points at Space 20
				// gives 6 / 10 = 0.6.
				return points / TakeOverCapacity;
			}
		}

		private float TakeOverCapacity
		{
			get
			{
				return Mathf.Max( m_city.Data.Space * TAKE_OVER_FACTOR, MIN_DEFENSE );
			}
		}

		#region Public Methods

		public void Init( City _city, float _virusCount, bool _produce )
		{
			m_city = _city;
			m_produce = _produce;
			m_producer = null;
			m_prodTimer = 0f;

			VirusCount = _virusCount;
			TakeOverCandidates = new List<PlayerInfo>();
		}

		public void AddVirus( float _amount )
		{
			VirusCount = Mathf.Clamp( VirusCount + _amount, 0f, m_city.Data.Space );
		}

		public void Attack( Virus _virus, Connection _connection, City _attacker )
		{
			if( m_city.NewOwner != null )
				return;

			float defense = m_city.Data.Defense;

			// While the city sends live connections its defence is capped at 1, so only an idle
			// city benefits from defence above 1.
			if( !ConnectionHandler.DefenseActive() )
				defense = Mathf.Clamp( defense, 0f, 1f );

			// Each virus removes health / defence, with defence floored at MIN_DEFENSE; e.g.
			// health 1 at defence 2 removes 0.5.
			VirusCount -= _virus.Health / Mathf.Max( defense, MIN_DEFENSE );

			if( VirusCount > 0f )
				return;

			VirusCount = 0f;
			m_city.SetToNeutralOwner();
		}

		public void TakeOver( Virus _virus, Connection _connection, City _attacker )
		{
			if( m_city.NewOwner != null )
				return;

			// Points are kept per attacking player id, so rival attackers race separately.
			PlayerInfo info = TakeOverCandidates.Find( _info => _info.Id == _attacker.Owner.Id );

			if( info == null )
			{
				info = new PlayerInfo { Id = _attacker.Owner.Id };
				TakeOverCandidates.Add( info );
			}

			info.Points += _virus.Health / Mathf.Max( m_city.Data.Defense, MIN_DEFENSE );

			// At Space 20 the first player to reach 10 points becomes the new owner, and after
			// that the NewOwner check ignores further viruses.
			if( info.Points >= TakeOverCapacity )
				m_city.SetNewOwner( _attacker.Owner );
		}

		public float GetTakOverValue( PlayerData _player )
		{
			PlayerInfo info = TakeOverCandidates.Find( _info => _info.Id == _player.Id );

			return info == null ? 0f : info.Points / TakeOverCapacity;
		}

		public void Reset( PlayerData _newOwner, float _takeOverFactor )
		{
			TakeOverCandidates.Clear();
			m_producer = null;
			m_prodTimer = 0f;

			// A neutral owner starts empty; any other starts with Space * _takeOverFactor, e.g. 20
			// * 0.3 = 6.
			VirusCount = _newOwner.IsNeutral() ? 0f : m_city.Data.Space * _takeOverFactor;
		}

		public void SpawnNew( PlayerData _owner )
		{
			m_producer = _owner;
			m_prodTimer = 0f;
		}

		public void Remove()
		{
			m_producer = null;
		}

		public void Destroy()
		{
			m_producer = null;
			m_city = null;
			TakeOverCandidates.Clear();
		}

		public void ApplyKillBooster( IDictionary<CardData.ModifierEnum, float> _modifiers )
		{
			float amount;
			// Removes the clamped VIRUS_FILL fraction of the current count, e.g. 0.25 of 40 leaves
			// 30.
			if( _modifiers.TryGetValue( CardData.ModifierEnum.VIRUS_FILL, out amount ) )
				VirusCount -= VirusCount * Mathf.Clamp( amount, 0f, 1f );
		}

		public void ApplyFillBooster( IDictionary<CardData.ModifierEnum, float> _modifiers )
		{
			float amount;
			// Adds the absolute VIRUS_FILL value as a fraction of Space, still capped by AddVirus,
			// e.g. 0.2 at Space 50 adds 10.
			if( _modifiers.TryGetValue( CardData.ModifierEnum.VIRUS_FILL, out amount ) )
				AddVirus( Mathf.Abs( amount ) * m_city.Data.Space );
		}

		#endregion

		#region Production

		private void Update()
		{
			if( m_city == null || m_city.Data == null || !m_produce || m_producer == null || m_producer.IsNeutral() )
				return;

			if( m_city.NewOwner != null || !Game.Instance.IsPlaying() )
				return;

			// At full capacity the timer is held at zero, so production resumes a full interval
			// after room appears.
			if( VirusCount >= m_city.Data.Space )
			{
				m_prodTimer = 0f;
				return;
			}

			m_prodTimer += Time.deltaTime;

			if( m_prodTimer < m_city.Data.ProdSpeed )
				return;

			// The remainder carries over, so long frames lose no production time, though at most
			// one virus is added per frame.
			m_prodTimer -= m_city.Data.ProdSpeed;
			AddVirus( 1f );
		}

		#endregion
	}
}
