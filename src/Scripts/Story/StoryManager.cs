/*
 * Loads intro lines, dialogs and dialog triggers from semicolon-separated text assets the first
 * time any of them is needed, then picks the dialog to show for the current game state.
 * CheckDialogTriggers walks the triggers in file order and returns the first one that matches the
 * state, has not already fired, and passes both of its conditions. A one-shot trigger is skipped
 * once its id is in the persistent DialogsTriggered list, which this class only reads. A
 * repeatable trigger is skipped after it fires, until the state name changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TorvaTec.Story
{
	public class StoryManager : MonoBehaviour
	{
		private const string TRIGGER_NONE = "NONE";
		private const string TRIGGER_STARS = "STARS";
		private const string TRIGGER_PLANET = "PLANET";

		#region Private Member

		private static StoryManager m_instance;

		private string[] m_introData;
		private Dictionary<int, DialogData> m_dialogs;
		private List<DialogTriggerData> m_triggers;
		/// <summary>
		/// Ids of repeatable dialogs already returned since the state last changed.
		/// </summary>
		private readonly List<int> m_repeatedInState = new List<int>();
		private string m_lastCheckedState;

		#endregion

		#region Properties

		public static StoryManager Instance
		{
			get
			{
				if (m_instance == null)
				{
					m_instance = FindObjectOfType<StoryManager>();
				}
				return m_instance;
			}
		}

		public string[] IntroData
		{
			get
			{
				LoadData();
				return m_introData;
			}
		}

		#endregion

		#region Public Methods

		public DialogData CheckDialogTriggers()
		{
			LoadData();

			string state = Game.Instance.GameFsm.GetStateName();
			if (state != m_lastCheckedState)
			{
				// Entering a new state lets repeatable dialogs fire again.
				m_repeatedInState.Clear();
				m_lastCheckedState = state;
			}

			PersistentPlayerData persistentData = Game.Instance.Player.PersistentData;

			foreach (DialogTriggerData trigger in m_triggers)
			{
				if (trigger.State != state)
				{
					continue;
				}

				// Any non-zero Repeat value marks the trigger as repeatable.
				bool repeat = trigger.Repeat != 0;
				if (repeat ? m_repeatedInState.Contains(trigger.DialogId) : persistentData.DialogsTriggered.Contains(trigger.DialogId))
				{
					continue;
				}

				if (!TriggerHolds(trigger.Trigger1, trigger.TriggerValue1) || !TriggerHolds(trigger.Trigger2, trigger.TriggerValue2))
				{
					continue;
				}

				if (repeat)
				{
					m_repeatedInState.Add(trigger.DialogId);
				}

				// The id must have been loaded from DialogData, or the dictionary lookup throws.
				return m_dialogs[trigger.DialogId];
			}

			return null;
		}

		#endregion

		#region Private Methods

		private static bool TriggerHolds(string _trigger, string _value)
		{
			switch (_trigger)
			{
				// An empty or NONE condition always passes. STARS passes once earned stars reach
				// the value, e.g. 12 stars meets STARS 10, and PLANET needs the current planet to
				// equal it.
				case "":
				case TRIGGER_NONE:
					return true;

				case TRIGGER_STARS:
					return Game.Instance.Player.PersistentData.NumStarsEarned >= int.Parse(_value);

				case TRIGGER_PLANET:
					return Game.Instance.Planet == int.Parse(_value);
			}

			// Any other condition name is treated as a data error.
			throw new ApplicationException("unknown dialog trigger " + _trigger);
		}

		private void LoadData()
		{
			// A non-null m_dialogs marks the data as loaded, so the three files are read only
			// once.
			if (m_dialogs != null)
			{
				return;
			}

			List<string> intro = new List<string>();
			foreach (string[] line in ReadLines("Data/IntroData"))
			{
				intro.Add(line[0].Trim());
			}
			m_introData = intro.ToArray();

			m_dialogs = new Dictionary<int, DialogData>();
			foreach (string[] line in ReadLines("Data/DialogData"))
			{
				// Several lines may share an id; they are added in file order to one DialogData.
				int id = int.Parse(line[DialogData.DATA_DIALOG_ID].Trim());
				if (!m_dialogs.ContainsKey(id))
				{
					m_dialogs.Add(id, new DialogData(id));
				}
				m_dialogs[id].AddDialogLine(line);
			}

			m_triggers = new List<DialogTriggerData>();
			foreach (string[] line in ReadLines("Data/DialogTriggerData"))
			{
				DialogTriggerData trigger = new DialogTriggerData();
				trigger.ParseData(line);
				m_triggers.Add(trigger);
			}
		}

		private static List<string[]> ReadLines(string _path)
		{
			List<string[]> lines = new List<string[]>();
			TextAsset textAsset = Resources.Load<TextAsset>(_path);

			foreach (string line in textAsset.text.Split('\n'))
			{
				// Tabs are stripped before splitting on semicolons, and lines whose first field is
				// blank are skipped.
				string[] lineElements = line.Replace("\t", string.Empty).Split(';');
				if (lineElements[0].Trim() == string.Empty)
				{
					continue;
				}
				lines.Add(lineElements);
			}

			return lines;
		}

		#endregion
	}
}
