/*
 * Keeps a node's base stats (the Orig fields) and derives its current stats from them through up
 * to three cards: a lasting upgrade, a timed booster and a timed debuff. Every card change calls
 * RecalulateValues. It resets each current stat to its base value and then applies the upgrade,
 * booster and debuff modifiers in that order. If the line speed changed, it also resets the speed
 * of the node's connections. Update counts the two durations down while the game plays and drops a
 * card when its time runs out. Save and Load keep only the six base values shown there.
 */
using UnityEngine;

namespace TorvaTec
{
	public class NodeData : MonoBehaviour
	{
		#region ------------ Monobehaviour -------------

		public int OrigSpace = 50;
		// seconds per virus produced, and sent along a connection
		public float OrigProdSpeed = 1.0f;
		public float OrigSendSpeed = 0.5f;
		public float OrigLineSpeed = 30.0f;
		public float OrigAttack = 1.0f;
		public float OrigDefense = 1.0f;
		public int OrigMaxConnections = 2;

		public bool DynamicBarrier;
		public float ChangeTime;
		public float StartTime;

		#endregion

		#region Properties

		/// <summary>
		/// Set from outside; while it or its ConnectionHandler is null, recalculating never touches
		/// a connection.
		/// </summary>
		public Node Node { get; set; }

		public int Space { get; private set; }
		public float ProdSpeed { get; private set; }
		public float SendSpeed { get; private set; }
		public float LineSpeed { get; private set; }
		public float Attack { get; private set; }
		public float Defense { get; private set; }
		public int MaxConnections { get; private set; }

		public CardData CardUpgrade { get; private set; }
		public CardData CardBooster { get; private set; }
		public CardData CardDebuff { get; private set; }
		public float BoosterDuration { get; private set; }
		public float DebuffDuration { get; private set; }

		#endregion

		#region Public Methods

		// a booster or debuff card with a duration; a debuff is refused while a booster removes debuffs
		public void ApplyCard(CardData _card)
		{
			// A card with zero or negative duration is ignored and leaves every stat as it was.
			if (_card == null || _card.Duration <= 0.0f)
			{
				return;
			}

			if (_card.Alignment == CardData.AlignmentEnum.NEGATIVE)
			{
				if (CardBooster != null && CardBooster.Effect == CardData.EffectEnum.REMOVE_DEBUFFS)
				{
					return;
				}
				// A new debuff replaces the old one and restarts with its full duration; the
				// booster branch below does the same for boosters.
				CardDebuff = _card;
				DebuffDuration = _card.Duration;
			}
			else
			{
				CardBooster = _card;
				BoosterDuration = _card.Duration;
			}

			RecalulateValues();
		}

		public void ApplyUpgrade(CardData _card)
		{
			// The upgrade has no duration and is never counted down; passing null removes it.
			CardUpgrade = _card;
			RecalulateValues();
		}

		public void InvalidateBoosterDuration()
		{
			BoosterDuration = 0.0f;
			CardBooster = null;
			RecalulateValues();
		}

		public void InvalidateDebuffDuration()
		{
			DebuffDuration = 0.0f;
			CardDebuff = null;
			RecalulateValues();
		}

		public void RecalulateValues()
		{
			// The old line speed is kept so that connections are reset only when the recalculated
			// value differs.
			float lineSpeed = LineSpeed;

			Space = OrigSpace;
			ProdSpeed = OrigProdSpeed;
			SendSpeed = OrigSendSpeed;
			LineSpeed = OrigLineSpeed;
			Attack = OrigAttack;
			Defense = OrigDefense;
			MaxConnections = OrigMaxConnections;

			ApplyModifiers(CardUpgrade);
			ApplyModifiers(CardBooster);
			ApplyModifiers(CardDebuff);

			// lines growing at the moment take on the new speed
			if (Node != null && Node.ConnectionHandler != null && lineSpeed != LineSpeed)
			{
				foreach (Connection connection in Node.ConnectionHandler.Connections)
				{
					connection.ResetConnectionSpeed();
				}
			}
		}

		public void Save(ES2Writer _writer)
		{
			_writer.Write(OrigSpace);
			_writer.Write(OrigProdSpeed);
			_writer.Write(OrigSendSpeed);
			_writer.Write(OrigLineSpeed);
			_writer.Write(OrigAttack);
			_writer.Write(OrigDefense);
		}

		public void Load(ES2Reader _reader)
		{
			// Values are read in the order Save wrote them; MaxConnections isn't stored and keeps
			// its current base value.
			OrigSpace = _reader.Read<int>();
			OrigProdSpeed = _reader.Read<float>();
			OrigSendSpeed = _reader.Read<float>();
			OrigLineSpeed = _reader.Read<float>();
			OrigAttack = _reader.Read<float>();
			OrigDefense = _reader.Read<float>();
			RecalulateValues();
		}

		#endregion

		#region Private Methods

		private void Awake()
		{
			// Fills the current stats from the base values before any card is applied.
			RecalulateValues();
		}

		private void Update()
		{
			// While the game isn't playing, booster and debuff times stand still.
			if (!Game.Instance.IsPlaying())
			{
				return;
			}

			if (CardBooster != null)
			{
				BoosterDuration -= Time.deltaTime;
				if (BoosterDuration <= 0.0f)
				{
					InvalidateBoosterDuration();
				}
			}

			if (CardDebuff != null)
			{
				DebuffDuration -= Time.deltaTime;
				if (DebuffDuration <= 0.0f)
				{
					InvalidateDebuffDuration();
				}
			}
		}

		// factors scale a value (production and send speed as seconds per virus divide), connections add up
		private void ApplyModifiers(CardData _card)
		{
			if (_card == null)
			{
				return;
			}

			foreach (var modifier in _card.Modifiers)
			{
				switch (modifier.Key)
				{
					case CardData.ModifierEnum.PRODUCTION:
						// PRODUCTION 2 turns 1.0 second per virus into 0.5, so viruses come twice
						// as fast.
						ProdSpeed /= modifier.Value;
						break;
					case CardData.ModifierEnum.STORAGE:
						// STORAGE 1.5 on a base of 50 gives 75; each result is rounded to a whole
						// number.
						Space = Mathf.RoundToInt(Space * modifier.Value);
						break;
					case CardData.ModifierEnum.ATTACK:
						Attack *= modifier.Value;
						break;
					case CardData.ModifierEnum.DEFENSE:
						Defense *= modifier.Value;
						break;
					case CardData.ModifierEnum.SPEED:
						LineSpeed *= modifier.Value;
						// SPEED 2 doubles the line speed from 30 to 60 and halves the send
						// interval from 0.5 to 0.25.
						SendSpeed /= modifier.Value;
						break;
					case CardData.ModifierEnum.CONNECTIONS:
						// CONNECTIONS is rounded and added: 1.0 on a base of 2 gives 3.
						MaxConnections += Mathf.RoundToInt(modifier.Value);
						break;
				}
			}
		}

		#endregion
	}
}
