// Stand-in for Unity's UnityEngine engine: GameObject with components, activation and lifecycle propagation.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> s_All = new List<GameObject>();

		internal readonly List<Component> m_Components = new List<Component>();
		internal Transform m_Transform;
		internal bool m_ActiveSelf = true;
		internal bool m_Asset;
		private string m_Tag = "Untagged";

		public GameObject(string _name, params Type[] _components)
		{
			name = _name;
			m_Transform = new Transform();
			Attach(m_Transform);
			s_All.Add(this);
			foreach (Type t in _components) { AddComponent(t); }
		}

		#region Properties

		public Transform transform { get { return m_Transform; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any string is accepted and stored here; Unity throws when the tag is not defined in the
		/// project's tag list.
		/// </summary>
		public string tag { get { return m_Tag; } set { m_Tag = value; } }
		public bool activeSelf { get { return m_ActiveSelf; } }
		public bool activeInHierarchy { get { return m_ActiveSelf && (m_Transform.m_Parent == null || m_Transform.m_Parent.gameObject.activeInHierarchy); } }
		internal bool IsAsset { get { return m_Transform.root.gameObject.m_Asset; } }
		internal bool IsLive { get { return !m_Destroyed && activeInHierarchy && !IsAsset; } }

		#endregion

		#region Activation

		public void SetActive(bool _value)
		{
			if (m_ActiveSelf == _value) { return; }
			m_ActiveSelf = _value;
			Refresh();
		}

		internal void Refresh()
		{
			if (m_Destroyed) { return; }
			foreach (Component c in m_Components.ToArray())
			{
				Behaviour b = c as Behaviour;
				if (b != null) { b.RefreshState(); }
			}
			foreach (Transform child in m_Transform.m_Children.ToArray()) { child.gameObject.Refresh(); }
		}

		#endregion

		#region Components

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type _type)
		{
			if (typeof(Transform).IsAssignableFrom(_type))
			{
				if (_type == typeof(RectTransform) && !(m_Transform is RectTransform)) { m_Transform.ReplaceWith(new RectTransform()); }
				return m_Transform;
			}
			foreach (RequireComponent req in _type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (req.m_Type0 != null && GetComponent(req.m_Type0) == null) { AddComponent(req.m_Type0); }
			}
			Component c = (Component)Activator.CreateInstance(_type, true);
			Attach(c);
			Behaviour b = c as Behaviour;
			if (b != null) { b.RefreshState(); }
			return c;
		}

		internal Component AddComponentRaw(Type _type)
		{
			Component c = (Component)Activator.CreateInstance(_type, true);
			Attach(c);
			return c;
		}

		private void Attach(Component _c)
		{
			_c.m_GameObject = this;
			m_Components.Add(_c);
			MonoBehaviour mb = _c as MonoBehaviour;
			if (mb != null) { MonoBehaviour.s_All.Add(mb); }
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent(Type _type)
		{
			foreach (Component c in m_Components)
			{
				if (!c.m_Destroyed && _type.IsInstanceOfType(c)) { return c; }
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			var list = new List<T>();
			Collect(this, list, false, true);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>(bool _includeInactive = false)
		{
			T[] all = GetComponentsInChildren<T>(_includeInactive);
			return all.Length > 0 ? all[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>(bool _includeInactive = false)
		{
			var list = new List<T>();
			Collect(this, list, _includeInactive, false);
			return list.ToArray();
		}

		private static void Collect<T>(GameObject _go, List<T> _list, bool _includeInactive, bool _selfOnly)
		{
			if (!_selfOnly && !_includeInactive && !_go.activeInHierarchy) { return; }
			foreach (Component c in _go.m_Components)
			{
				if (!c.m_Destroyed && c is T) { _list.Add((T)(object)c); }
			}
			if (_selfOnly) { return; }
			foreach (Transform child in _go.m_Transform.m_Children) { Collect(child.gameObject, _list, _includeInactive, false); }
		}

		#endregion

		#region Messages and lookup

		public void SendMessageUpwards(string _methodName, object _value, SendMessageOptions _options)
		{
			for (Transform t = m_Transform; t != null; t = t.m_Parent)
			{
				if (!t.gameObject.activeInHierarchy) { continue; }
				foreach (Component c in t.gameObject.m_Components.ToArray())
				{
					if (!(c is MonoBehaviour) || c.m_Destroyed) { continue; }
					for (Type type = c.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
					{
						MethodInfo m = FindMessage(type, _methodName, _value);
						if (m == null) { continue; }
						MonoBehaviour.Call(c, m, m.GetParameters().Length == 1 ? new object[] { _value } : null);
						break;
					}
				}
			}
		}

		private static MethodInfo FindMessage(Type _type, string _name, object _value)
		{
			foreach (MethodInfo m in _type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (m.Name != _name) { continue; }
				ParameterInfo[] p = m.GetParameters();
				if (p.Length == 0 || (p.Length == 1 && (_value == null ? !p[0].ParameterType.IsValueType : p[0].ParameterType.IsInstanceOfType(_value)))) { return m; }
			}
			return null;
		}

		#endregion

		#region Destruction

		internal override void DestroyNow()
		{
			if (m_Destroyed) { return; }
			var tree = new List<GameObject>();
			Gather(this, tree);
			foreach (GameObject go in tree)
			{
				foreach (Component c in go.m_Components.ToArray()) { c.BeforeDestroy(); }
			}
			m_Transform.SetParentRaw(null);
			foreach (GameObject go in tree)
			{
				foreach (Component c in go.m_Components) { c.Forget(); }
				go.m_Destroyed = true;
				s_All.Remove(go);
			}
		}

		private static void Gather(GameObject _go, List<GameObject> _list)
		{
			_list.Add(_go);
			foreach (Transform child in _go.m_Transform.m_Children) { Gather(child.gameObject, _list); }
		}

		#endregion
	}

	public enum SendMessageOptions
	{
		/// <summary>
		/// Unity's enum also has RequireReceiver; this stub has only this value, and
		/// SendMessageUpwards ignores the option it is given.
		/// </summary>
		DontRequireReceiver
	}
}
