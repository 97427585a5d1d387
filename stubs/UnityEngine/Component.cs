// Stand-in for Unity's UnityEngine engine: Component and Behaviour (enabled state and OnEnable/OnDisable switching).
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		[NonSerialized] internal GameObject m_GameObject;

		public GameObject gameObject { get { return m_GameObject; } }
		public Transform transform { get { return m_GameObject.m_Transform; } }
		public override string name { get { return m_GameObject.name; } set { m_GameObject.name = value; } }
		public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }

		public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>(bool _includeInactive = false) { return m_GameObject.GetComponentInChildren<T>(_includeInactive); }
		public T[] GetComponentsInChildren<T>(bool _includeInactive = false) { return m_GameObject.GetComponentsInChildren<T>(_includeInactive); }

		internal virtual void BeforeDestroy() { }

		internal virtual void Forget() { m_Destroyed = true; }

		internal override void DestroyNow()
		{
			// A Transform is silently kept here; Unity also refuses to destroy one but logs an
			// error telling you to destroy the game object instead.
			if (m_Destroyed || this is Transform) { return; }
			BeforeDestroy();
			Forget();
			m_GameObject.m_Components.Remove(this);
		}
	}

	public class Behaviour : Component
	{
		private bool m_Enabled = true;
		[NonSerialized] internal bool m_On;

		public bool enabled
		{
			get { return m_Enabled; }
			set { if (m_Enabled != value) { m_Enabled = value; RefreshState(); } }
		}

		public bool isActiveAndEnabled { get { return m_On; } }

		internal virtual void RefreshState()
		{
			if (m_Destroyed) { return; }
			bool on = m_Enabled && m_GameObject.IsLive;
			if (on != m_On) { m_On = on; }
		}
	}
}
