// Stand-in for Unity's UnityEngine.Events: UnityEvent with runtime listeners and persistent (inspector) listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 _arg0);

	[Serializable]
	public abstract class UnityEventBase
	{
		[NonSerialized] internal List<Delegate> m_Runtime = new List<Delegate>();
		[NonSerialized] internal List<Delegate> m_Persistent = new List<Delegate>();

		public void RemoveAllListeners() { m_Runtime.Clear(); }

		internal UnityEventBase CloneFor(Dictionary<Object, Object> _map)
		{
			var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
			foreach (Delegate d in m_Persistent)
			{
				Object target = d.Target as Object, mapped;
				copy.m_Persistent.Add(!ReferenceEquals(target, null) && _map.TryGetValue(target, out mapped) ? Delegate.CreateDelegate(d.GetType(), mapped, d.Method) : d);
			}
			return copy;
		}

		internal List<Delegate> Listeners()
		{
			var all = new List<Delegate>(m_Persistent);
			all.AddRange(m_Runtime);
			all.RemoveAll(d => d.Target is Object && (Object)d.Target == null);
			return all;
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction _call) { m_Runtime.Add(_call); }
		/// <summary>
		/// Unity's UnityEvent has no such method; this stub adds it.
		/// </summary>
		public void AddPersistentListener(UnityAction _call) { m_Persistent.Add(_call); }
		public void Invoke() { foreach (Delegate d in Listeners()) { ((UnityAction)d)(); } }
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		/// <summary>
		/// Unity's generic UnityEvent also has AddListener for runtime listeners; this one has
		/// none.
		/// </summary>
		public void AddPersistentListener(UnityAction<T0> _call) { m_Persistent.Add(_call); }
		public void Invoke(T0 _arg0) { foreach (Delegate d in Listeners()) { ((UnityAction<T0>)d)(_arg0); } }
	}
}
