// Stand-in for Unity's UnityEngine engine: MonoBehaviour with the lifecycle messages and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal static readonly List<MonoBehaviour> s_All = new List<MonoBehaviour>();
		private static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> s_Methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

		[NonSerialized] internal bool m_Awoken;
		[NonSerialized] internal bool m_Started;

		#region Lifecycle

		internal override void RefreshState()
		{
			if (m_Destroyed) { return; }
			bool live = m_GameObject.IsLive;
			if (live && !m_Awoken)
			{
				m_Awoken = true;
				Message("Awake");
				if (m_Destroyed) { return; }
				live = m_GameObject.IsLive;
			}
			bool on = live && enabled;
			if (on != m_On)
			{
				m_On = on;
				Message(on ? "OnEnable" : "OnDisable");
			}
			if (!m_Destroyed && !m_GameObject.activeInHierarchy) { StopAllCoroutines(); }
		}

		internal override void BeforeDestroy()
		{
			if (m_On) { m_On = false; Message("OnDisable"); }
			if (m_Awoken) { Message("OnDestroy"); }
			StopAllCoroutines();
		}

		internal override void Forget()
		{
			base.Forget();
			s_All.Remove(this);
		}

		internal void RunStart()
		{
			m_Started = true;
			MethodInfo m = Find(GetType(), "Start");
			if (m == null) { return; }
			IEnumerator routine = Call(this, m, null) as IEnumerator;
			if (routine != null) { StartCoroutine(routine); }
		}

		internal void Message(string _name)
		{
			MethodInfo m = Find(GetType(), _name);
			if (m != null) { Call(this, m, null); }
		}

		private static MethodInfo Find(Type _type, string _name)
		{
			var key = new KeyValuePair<Type, string>(_type, _name);
			MethodInfo found;
			if (s_Methods.TryGetValue(key, out found)) { return found; }
			for (Type t = _type; found == null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				// Only parameterless methods are found, so messages never carry arguments; Unity
				// also calls messages with parameters, such as OnApplicationPause(bool).
				found = t.GetMethod(_name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			}
			s_Methods[key] = found;
			return found;
		}

		internal static object Call(object _target, MethodInfo _method, object[] _args)
		{
			try
			{
				return _method.Invoke(_target, BindingFlags.DoNotWrapExceptions, null, _args, null);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				return null;
			}
		}

		#endregion

		#region Coroutines

		public Coroutine StartCoroutine(IEnumerator _routine)
		{
			if (!m_GameObject.IsLive)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			var co = new Coroutine(this, _routine);
			Coroutine.s_Running.Add(co);
			co.Step();
			return co;
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine co in Coroutine.s_Running)
			{
				if (co.m_Owner == this) { co.m_Done = true; }
			}
		}

		#endregion
	}
}
