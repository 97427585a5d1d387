/*
 * Builds a gear item from a row of fields. Besides the plain columns, ParseData expands the card
 * list into a deck, resolving each card name through the gacha manager's card pool, and tallies
 * the count per name in CardCounts. Every copy of a card in Gear is the same CardData reference.
 * The card pool must be filled before any gear is parsed, because a missing card throws.
 */
using System;
using System.Collections.Generic;

namespace TorvaTec
{
	public class GearData
	{
		#region Constants

		private const int DATA_ID = 0;
		private const int DATA_NAME = 1;
		private const int DATA_DESCRIPTION = 2;
		private const int DATA_ICON_NAME = 3;
		private const int DATA_CATEGORY = 4;
		private const int DATA_RARITY = 5;
		private const int DATA_CARDS = 6;

		#endregion

		#region Properties

		public int Id { get; private set; }
		public string Name { get; private set; }
		public string Description { get; private set; }
		public string IconName { get; private set; }
		public int Category { get; private set; }
		public int Rarity { get; private set; }
		public List<CardData> Gear { get; private set; }
		public Dictionary<string, int> CardCounts { get; private set; }

		#endregion

		#region Public Methods

		// the cards are written as CardName:count, separated by commas; the deck holds them in that order
		public void ParseData(string[] _gearData)
		{
			Id = int.Parse(_gearData[DATA_ID].Trim());
			Name = _gearData[DATA_NAME].Trim();
			Description = _gearData[DATA_DESCRIPTION].Trim();
			IconName = _gearData[DATA_ICON_NAME].Trim();
			Category = int.Parse(_gearData[DATA_CATEGORY].Trim());
			Rarity = int.Parse(_gearData[DATA_RARITY].Trim());

			Gear = new List<CardData>();
			CardCounts = new Dictionary<string, int>();
			foreach (string entry in _gearData[DATA_CARDS].Split(','))
			{
				string[] pair = entry.Split(':');
				string cardName = pair[0].Trim();
				if (cardName == string.Empty)
				{
					continue;
				}

				CardData card = GachaManager.Instance.GetCardFromPool(cardName);
				// An unknown card name aborts the whole parse with an exception that names both
				// the card and the gear.
				if (card == null)
				{
					throw new ApplicationException("card " + cardName + " of gear " + Name + " not found in card pool!");
				}

				// An entry without ':' throws at pair[1]. A count of zero or less adds no copies
				// but is still recorded.
				int count = int.Parse(pair[1].Trim());
				// A name listed twice adds up: "A:2,A:1" gives A = 3 in CardCounts and three
				// copies in Gear.
				CardCounts[cardName] = CardCounts.ContainsKey(cardName) ? CardCounts[cardName] + count : count;
				for (int i = 0; i < count; i++)
				{
					Gear.Add(card);
				}
			}
		}

		#endregion
	}
}
