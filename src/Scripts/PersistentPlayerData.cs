/*
 * Keeps the player's save state: currencies, star counts and settings, plus collections of owned
 * gears, pending gacha draws, per-planet difficulty, and seen levels and dialogs. The constructor
 * and ResetSaveGame fill in defaults. Save and Load stream every field through ES2Writer and
 * ES2Reader by position in one fixed order, so both methods must change together; data written in
 * one order does not read correctly in another. Dictionaries are stored as two parallel int lists.
 */
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

namespace TorvaTec
{
	public class PersistentPlayerData
	{
		#region Properties

		public ObscuredInt SoftCurrency { get; set; }
		public ObscuredInt PointsForPaidMode { get; set; }
		public ObscuredInt NumStarsEarned { get; set; }
		public ObscuredInt NumStarsInPlanetSelection { get; set; }
		public ObscuredInt GearCatergoriesUnlocked { get; set; }
		public ObscuredInt LastSelectedSystem { get; set; }

		public bool IntroWatched { get; set; }
		public bool DeveloperTransmisson { get; set; }
		public bool LeftHanded { get; set; }
		public bool BestQuality { get; set; }
		public float TempMusicVolume { get; set; }
		public float TempSfxVolume { get; set; }

		// gear id -> count owned
		public Dictionary<int, ObscuredInt> Gears { get; private set; }
		// draw type (a difficulty or GachaManager.DRAW_...) -> number of draws pending
		public Dictionary<int, ObscuredInt> GachaDraws { get; private set; }
		// planet id -> highest difficulty won
		public Dictionary<int, ObscuredInt> LevelDifficulty { get; private set; }
		public List<int> GearsRewarded { get; private set; }
		public List<int> LevelsPlayed { get; private set; }
		public List<int> DialogsTriggered { get; private set; }

		#endregion

		public PersistentPlayerData()
		{
			SetDefaults();
		}

		#region Public Methods

		public void ResetSaveGame()
		{
			SetDefaults();
			// Defaults are restored first, so the Save that follows writes the reset state.
			SaveGameManager.Instance.Save();
		}

		public void AddGear(int _gearId, int _count = 1)
		{
			// A missing id starts from zero, e.g. adding 2 to an unknown gear stores 2.
			Gears[_gearId] = (Gears.ContainsKey(_gearId) ? (int)Gears[_gearId] : 0) + _count;
		}

		public void RemoveGear(int _gearId)
		{
			if (!Gears.ContainsKey(_gearId))
			{
				return;
			}

			// Takes one unit away; when the result is zero or less the entry is deleted rather
			// than kept.
			int count = (int)Gears[_gearId] - 1;
			if (count > 0)
			{
				Gears[_gearId] = count;
			}
			else
			{
				Gears.Remove(_gearId);
			}
		}

		public GearData FindGear(int _category, int _rarity)
		{
			// Each owned id is looked up in GachaManager's GearPool. The first entry with a
			// positive count and a matching category and rarity wins, in dictionary enumeration
			// order, and null means no entry matched.
			foreach (KeyValuePair<int, ObscuredInt> gear in Gears)
			{
				GearData gearData = GachaManager.Instance.GearPool[gear.Key];
				if (gear.Value > 0 && gearData.Category == _category && gearData.Rarity == _rarity)
				{
					return gearData;
				}
			}
			return null;
		}

		public void AddGearsRewarded(int _gearId)
		{
			GearsRewarded.Add(_gearId);
		}

		public void ClearGearsRewarded()
		{
			GearsRewarded.Clear();
		}

		public void AddGachaDraws(int _drawType, int _count)
		{
			// Pending draws accumulate per draw type, starting from zero for a new type.
			GachaDraws[_drawType] = (GachaDraws.ContainsKey(_drawType) ? (int)GachaDraws[_drawType] : 0) + _count;
		}

		public void RemoveAllGachaDraws()
		{
			GachaDraws.Clear();
		}

		public void SetDifficultyForPlanet(int _planetId, int _difficulty)
		{
			// Stores the value as given, replacing any earlier one.
			LevelDifficulty[_planetId] = _difficulty;
		}

		public void AddPlayedLevel(int _planetId)
		{
			// The list is kept free of duplicates, so a planet already listed is not added again.
			if (!LevelsPlayed.Contains(_planetId))
			{
				LevelsPlayed.Add(_planetId);
			}
		}

		public void AddDialogTriggered(int _dialogId)
		{
			// Same duplicate check as AddPlayedLevel, so each dialog id appears at most once.
			if (!DialogsTriggered.Contains(_dialogId))
			{
				DialogsTriggered.Add(_dialogId);
			}
		}

		public void Save(ES2Writer _writer)
		{
			// Order must match Load exactly: six ints, four bools, two floats, three dictionaries,
			// three lists; ObscuredInt values are cast to plain int first.
			_writer.Write((int)SoftCurrency);
			_writer.Write((int)PointsForPaidMode);
			_writer.Write((int)NumStarsEarned);
			_writer.Write((int)NumStarsInPlanetSelection);
			_writer.Write((int)GearCatergoriesUnlocked);
			_writer.Write((int)LastSelectedSystem);

			_writer.Write(IntroWatched);
			_writer.Write(DeveloperTransmisson);
			_writer.Write(LeftHanded);
			_writer.Write(BestQuality);
			_writer.Write(TempMusicVolume);
			_writer.Write(TempSfxVolume);

			WriteDictionary(_writer, Gears);
			WriteDictionary(_writer, GachaDraws);
			WriteDictionary(_writer, LevelDifficulty);
			_writer.Write(GearsRewarded);
			_writer.Write(LevelsPlayed);
			_writer.Write(DialogsTriggered);
		}

		public void Load(ES2Reader _reader)
		{
			SoftCurrency = _reader.Read<int>();
			PointsForPaidMode = _reader.Read<int>();
			NumStarsEarned = _reader.Read<int>();
			NumStarsInPlanetSelection = _reader.Read<int>();
			GearCatergoriesUnlocked = _reader.Read<int>();
			LastSelectedSystem = _reader.Read<int>();

			IntroWatched = _reader.Read<bool>();
			DeveloperTransmisson = _reader.Read<bool>();
			LeftHanded = _reader.Read<bool>();
			BestQuality = _reader.Read<bool>();
			TempMusicVolume = _reader.Read<float>();
			TempSfxVolume = _reader.Read<float>();

			// Load replaces the collection instances instead of filling the existing ones.
			Gears = ReadDictionary(_reader);
			GachaDraws = ReadDictionary(_reader);
			LevelDifficulty = ReadDictionary(_reader);
			GearsRewarded = _reader.ReadList<int>();
			LevelsPlayed = _reader.ReadList<int>();
			DialogsTriggered = _reader.ReadList<int>();
		}

		#endregion

		#region Private Methods

		private void SetDefaults()
		{
			SoftCurrency = 0;
			PointsForPaidMode = 0;
			NumStarsEarned = 0;
			NumStarsInPlanetSelection = 0;
			GearCatergoriesUnlocked = 0;
			LastSelectedSystem = 1;

			IntroWatched = false;
			DeveloperTransmisson = false;
			LeftHanded = false;
			BestQuality = true;
			TempMusicVolume = 1.0f;
			TempSfxVolume = 1.0f;

			Gears = new Dictionary<int, ObscuredInt>();
			GachaDraws = new Dictionary<int, ObscuredInt>();
			LevelDifficulty = new Dictionary<int, ObscuredInt>();
			GearsRewarded = new List<int>();
			LevelsPlayed = new List<int>();
			DialogsTriggered = new List<int>();
		}

		// a dictionary is written as the list of its keys, then the list of its values
		private static void WriteDictionary(ES2Writer _writer, Dictionary<int, ObscuredInt> _dictionary)
		{
			List<int> values = new List<int>();
			foreach (ObscuredInt value in _dictionary.Values)
			{
				values.Add(value);
			}
			// Keys and Values of an unchanged dictionary enumerate in matching order, so the two
			// lists line up index by index.
			_writer.Write(new List<int>(_dictionary.Keys));
			_writer.Write(values);
		}

		private static Dictionary<int, ObscuredInt> ReadDictionary(ES2Reader _reader)
		{
			List<int> keys = _reader.ReadList<int>();
			List<int> values = _reader.ReadList<int>();
			Dictionary<int, ObscuredInt> dictionary = new Dictionary<int, ObscuredInt>();
			// Pairs keys and values by index, and a repeated key in the saved list makes
			// Dictionary.Add throw.
			for (int i = 0; i < keys.Count; i++)
			{
				dictionary.Add(keys[i], values[i]);
			}
			return dictionary;
		}

		#endregion
	}
}
