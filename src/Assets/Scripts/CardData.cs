/*
 * Turns one row of card fields into a card. ParseData reads the fixed columns by their DATA_
 * indices and turns the type, target, effect, alignment and usage columns into enums. It then
 * reads the modifier list and builds Description by filling the placeholders of the raw
 * description with the values from GetStringReplacementList. The rarity stays private and picks
 * both the frame sprite and the material, so GetCardFrame and GetCardMaterial need ParseData to
 * have run first. Numbers are read with the invariant culture, so a dot is the decimal separator
 * whatever the device's locale.
 */
using System.Collections.Generic;
using System.Globalization;
using LORVIVIOLib;
using UnityEngine;

namespace TorvaTec
{
	public class CardData
	{
		#region Enums

		public enum TypeEnum
		{
			NONE,
			UPGRADE,
			BOOSTER
		}

		public enum TargetEnum
		{
			PLAYER_NODE,
			ENEMY_NODE,
			NEUTRAL_NODE,
			PLAYFIELD,
			BARRIER,
			NODE_FIELD
		}

		public enum EffectEnum
		{
			NONE,
			VIRUS_KILL,
			VIRUS_FILL,
			BLOCK_SUPPORT_CONNECTION,
			BLOCK_ENEMY_CONNECTION,
			CUT_CONNECTION,
			NEUTRALIZE_NODE,
			CHANGE_NODE_OWNER,
			REMOVE_BOOSTER,
			REMOVE_DEBUFFS,
			BARRIER_DESTRUCTION,
			RANDOM
		}

		public enum AlignmentEnum
		{
			POSITIVE,
			NEGATIVE,
			NEUTRAL
		}

		public enum UsageEnum
		{
			OFFENSIVE,
			DEFENSIVE,
			NEUTRAL
		}

		public enum ModifierEnum
		{
			DEFENSE,
			ATTACK,
			PRODUCTION,
			STORAGE,
			SPEED,
			CONNECTIONS,
			VIRUS_FILL
		}

		#endregion

		#region Constants

		private const int DATA_NAME = 0;
		private const int DATA_DESCRIPTION = 1;
		private const int DATA_ICON_NAME = 2;
		private const int DATA_RARITY = 3;
		private const int DATA_TYPE = 4;
		private const int DATA_TARGET = 5;
		private const int DATA_EFFECT = 6;
		private const int DATA_ALIGNMENT = 7;
		private const int DATA_USAGE = 8;
		private const int DATA_DURATION = 9;
		private const int DATA_MODIFIERS = 10;

		#endregion

		#region Properties

		public string Name { get; private set; }
		public string Description { get; private set; }
		public string OriginalDescription { get; private set; }
		public string IconName { get; private set; }
		public float Duration { get; private set; }
		public TypeEnum Type { get; private set; }
		public TargetEnum Target { get; private set; }
		public EffectEnum Effect { get; private set; }
		public AlignmentEnum Alignment { get; private set; }
		public UsageEnum Usage { get; private set; }
		public Dictionary<ModifierEnum, float> Modifiers { get; private set; }

		#endregion

		private int m_rarity;

		#region Public Methods

		/// <summary>
		/// The row must have all eleven columns. A number that does not parse, or a name that
		/// matches no enum member, throws; the enum names must match in case.
		/// </summary>
		public void ParseData(string[] _cardData)
		{
			Name = _cardData[DATA_NAME].Trim();
			OriginalDescription = _cardData[DATA_DESCRIPTION].Trim();
			IconName = _cardData[DATA_ICON_NAME].Trim();
			m_rarity = int.Parse(_cardData[DATA_RARITY].Trim());
			Type = System.Enum.Parse<TypeEnum>(_cardData[DATA_TYPE].Trim());
			Target = System.Enum.Parse<TargetEnum>(_cardData[DATA_TARGET].Trim());
			Effect = System.Enum.Parse<EffectEnum>(_cardData[DATA_EFFECT].Trim());
			Alignment = System.Enum.Parse<AlignmentEnum>(_cardData[DATA_ALIGNMENT].Trim());
			Usage = System.Enum.Parse<UsageEnum>(_cardData[DATA_USAGE].Trim());
			Duration = float.Parse(_cardData[DATA_DURATION].Trim(), CultureInfo.InvariantCulture);

			// modifiers are written as MODIFIER=value, separated by commas
			Modifiers = new Dictionary<ModifierEnum, float>();
			foreach (string modifier in _cardData[DATA_MODIFIERS].Split(','))
			{
				string[] pair = modifier.Split('=');
				// An empty modifier column splits into one empty entry, which is skipped here, so
				// a card may have no modifiers. An entry without '=' throws at pair[1], and a
				// modifier named twice makes Add throw.
				if (pair[0].Trim() == string.Empty)
				{
					continue;
				}
				Modifiers.Add(System.Enum.Parse<ModifierEnum>(pair[0].Trim()), float.Parse(pair[1].Trim(), CultureInfo.InvariantCulture));
			}

			// The text counts as a percentage text when it contains a '%' anywhere. A placeholder
			// number beyond the count of modifiers makes string.Format throw. Duration is cut to a
			// whole number, so 2.5 shows as 2.
			Description = string.Format(OriginalDescription, GetStringReplacementList((int)Duration, Modifiers, OriginalDescription.Contains("%")));
		}

		public Sprite GetCardFrame(string _prefix)
		{
			// Frame sprites are named prefix, underscore, rarity: prefix "frame" with rarity 2
			// asks for "frame_2".
			return SpriteManager.Instance.GetSprite(_prefix + "_" + m_rarity);
		}

		public Material GetCardMaterial()
		{
			// The rarity is used directly as an index, so it must lie within RarityMaterials.
			return GraphicManager.Instance.RarityMaterials[m_rarity];
		}

		// {0} is the duration, {1}... the modifiers in their order; as percentage a factor shows its change
		// (1.5 and 0.5 both show 50), a fill amount its share
		public static object[] GetStringReplacementList(int _duration, Dictionary<ModifierEnum, float> _modifiers, bool _isPercentage)
		{
			List<object> list = new List<object> { _duration };
			foreach (KeyValuePair<ModifierEnum, float> modifier in _modifiers)
			{
				// CONNECTIONS keeps its raw value even in a percentage text.
				if (!_isPercentage || modifier.Key == ModifierEnum.CONNECTIONS)
				{
					list.Add(modifier.Value);
				}
				else if (modifier.Key == ModifierEnum.VIRUS_FILL)
				{
					list.Add(Mathf.RoundToInt(modifier.Value * 100.0f));
				}
				else
				{
					list.Add(Mathf.RoundToInt(Mathf.Abs(modifier.Value - 1.0f) * 100.0f));
				}
			}
			return list.ToArray();
		}

		#endregion
	}
}
