// Stand-in for Unity's UnityEngine engine: base object with Unity's null semantics, Destroy, Instantiate, FindObjectOfType.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		[NonSerialized] internal bool m_Destroyed;
		[NonSerialized] private string m_Name = string.Empty;

		private static readonly List<KeyValuePair<Object, float>> s_DestroyQueue = new List<KeyValuePair<Object, float>>();

		public virtual string name { get { return m_Name; } set { m_Name = value; } }

		#region Null semantics

		private static bool IsNull(Object _o) { return ReferenceEquals(_o, null) || _o.m_Destroyed; }

		public static bool operator ==(Object _a, Object _b)
		{
			bool an = IsNull(_a), bn = IsNull(_b);
			return an || bn ? an && bn : ReferenceEquals(_a, _b);
		}

		public static bool operator !=(Object _a, Object _b) { return !(_a == _b); }

		public static implicit operator bool(Object _o) { return !IsNull(_o); }

		public override bool Equals(object _o) { return _o == null ? m_Destroyed : ReferenceEquals(this, _o); }

		public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }

		public override string ToString() { return IsNull(this) ? "null" : name + " (" + GetType().FullName + ")"; }

		#endregion

		#region Destroy

		public static void Destroy(Object _obj, float _delay = 0f)
		{
			if (IsNull(_obj)) { return; }
			s_DestroyQueue.Add(new KeyValuePair<Object, float>(_obj, _delay > 0 ? Time.time + _delay : float.MinValue));
		}

		internal virtual void DestroyNow() { m_Destroyed = true; }

		internal static void ProcessDestroyQueue()
		{
			for (int i = 0; i < s_DestroyQueue.Count; i++)
			{
				var entry = s_DestroyQueue[i];
				if (entry.Value > Time.time) { continue; }
				s_DestroyQueue.RemoveAt(i--);
				if (!IsNull(entry.Key)) { entry.Key.DestroyNow(); }
			}
		}

		internal static void ClearDestroyQueue() { s_DestroyQueue.Clear(); }

		#endregion

		#region Instantiate and find

		public static T Instantiate<T>(T _original) where T : Object { return (T)Cloner.Instantiate(_original, null, false); }

		public static T Instantiate<T>(T _original, Transform _parent) where T : Object { return (T)Cloner.Instantiate(_original, _parent, false); }

		public static T Instantiate<T>(T _original, Transform _parent, bool _worldPositionStays) where T : Object
		{
			return (T)Cloner.Instantiate(_original, _parent, _worldPositionStays);
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			foreach (GameObject go in GameObject.s_All)
			{
				if (!go.IsLive) { continue; }
				foreach (Component c in go.m_Components)
				{
					if (c is T && !c.m_Destroyed) { return (T)(Object)c; }
				}
			}
			return null;
		}

		#endregion
	}
}
