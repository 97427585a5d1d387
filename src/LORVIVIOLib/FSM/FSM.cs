/*
 * A finite state machine keyed by integer ids. Each state has one handler, called with ON_ENTER,
 * ON_UPDATE or ON_LEAVE, and a list of guarded transitions. Update runs the current handler, then
 * tests the transitions in the order they were added and follows the first that holds, at most one
 * per call. SetState calls the old state's handler with ON_LEAVE before the new one's with
 * ON_ENTER, and keeps the old id for GetLastState. States must be added before transitions or
 * SetState name them, since an unknown id throws.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LORVIVIOLib.FSM
{
	public class FSM
	{
		#region constants
		public const int ON_UPDATE = 0;
		public const int ON_ENTER = 1;
		public const int ON_LEAVE = 2;

		private const int NO_STATE = -1;
		#endregion

		#region members
		private readonly string m_name;
		private readonly bool m_log;
		private readonly Dictionary<int, State> m_states = new Dictionary<int, State>();
		private State m_current;
		private int m_lastState = NO_STATE;
		#endregion

		private class State
		{
			public int Id;
			public string Name;
			public Action<int> Handler;
			public bool Silent;
			public readonly List<KeyValuePair<Func<bool>, int>> Transitions = new List<KeyValuePair<Func<bool>, int>>();
		}

		public FSM(string _name, bool _log = true)
		{
			m_name = _name;
			m_log = _log;
		}

		#region public methods
		// a silent state is left out of the log
		public void AddState(int _id, Action<int> _handler, string _name, bool _silent = false)
		{
			// Adding an id twice throws.
			m_states.Add(_id, new State { Id = _id, Name = _name, Handler = _handler, Silent = _silent });
		}

		public void AddTransition(int _from, Func<bool> _condition, int _to)
		{
			m_states[_from].Transitions.Add(new KeyValuePair<Func<bool>, int>(_condition, _to));
		}

		public void SetState(int _id)
		{
			State next = m_states[_id];
			State previous = m_current;

			if (m_log && !next.Silent)
			{
				Debug.Log("FSM " + m_name + ": " + (previous != null ? previous.Name : "-") + " -> " + next.Name);
			}

			// On the first SetState there is nothing to leave, and the last state stays NO_STATE
			// (-1).
			if (previous != null)
			{
				m_lastState = previous.Id;
				previous.Handler(ON_LEAVE);
			}

			m_current = next;
			next.Handler(ON_ENTER);
		}

		public int GetState()
		{
			return m_current != null ? m_current.Id : NO_STATE;
		}

		public string GetStateName()
		{
			return m_current != null ? m_current.Name : null;
		}

		public int GetLastState()
		{
			return m_lastState;
		}

		public void Update()
		{
			if (m_current == null)
			{
				return;
			}

			m_current.Handler(ON_UPDATE);

			foreach (KeyValuePair<Func<bool>, int> transition in m_current.Transitions)
			{
				if (transition.Key())
				{
					SetState(transition.Value);
					return;
				}
			}
		}
		#endregion
	}
}
