// Stand-in for Unity's UnityEngine engine: Object.Instantiate by copying serialized state, repointing inner references.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
	internal static class Cloner
	{
		private const BindingFlags FIELDS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static Object Instantiate(Object _original, Transform _parent, bool _worldPositionStays)
		{
			GameObject source = _original is Component ? ((Component)_original).gameObject : _original as GameObject;
			// Unity's Instantiate also copies other objects, such as materials; this one throws
			// for anything but a GameObject or a Component.
			if (source == null) { throw new ArgumentException("Instantiate takes a GameObject or a Component."); }
			var map = new Dictionary<Object, Object>();
			var pairs = new List<KeyValuePair<Component, Component>>();
			GameObject clone = CloneTree(source, null, map, pairs);
			foreach (var pair in pairs) { CopyFields(pair.Key, pair.Value, map); }
			clone.name = source.name + "(Clone)";
			Transform t = clone.transform;
			if (_parent != null)
			{
				t.SetParentRaw(_parent);
				if (_worldPositionStays)
				{
					t.position = source.transform.position;
					t.rotation = source.transform.rotation;
				}
			}
			else
			{
				clone.m_Asset = false;
				t.localPosition = source.transform.position;
				t.localRotation = source.transform.rotation;
			}
			clone.Refresh();
			return map[_original];
		}

		private static GameObject CloneTree(GameObject _source, GameObject _parent, Dictionary<Object, Object> _map, List<KeyValuePair<Component, Component>> _pairs)
		{
			var go = new GameObject(_source.name);
			if (_parent == null) { go.m_Asset = true; } else { go.transform.SetParentRaw(_parent.transform); }
			go.tag = _source.tag;
			go.m_ActiveSelf = _source.m_ActiveSelf;
			_map[_source] = go;
			foreach (Component c in _source.m_Components)
			{
				if (c.m_Destroyed) { continue; }
				Component copy = c is Transform ? go.AddComponent(c.GetType()) : go.AddComponentRaw(c.GetType());
				_map[c] = copy;
				_pairs.Add(new KeyValuePair<Component, Component>(c, copy));
			}
			foreach (Transform child in _source.transform.m_Children) { CloneTree(child.gameObject, go, _map, _pairs); }
			return go;
		}

		private static void CopyFields(object _source, object _target, Dictionary<Object, Object> _map, int _depth = 0)
		{
			for (Type t = _source.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				bool engine = t.Namespace != null && (t.Namespace.StartsWith("UnityEngine") || t.Namespace == "TMPro");
				foreach (FieldInfo f in t.GetFields(FIELDS))
				{
					if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || f.IsLiteral) { continue; }
					if (!engine && (!(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || !IsSerializable(f.FieldType))) { continue; }
					f.SetValue(_target, CloneValue(f.GetValue(_source), _map, _depth));
				}
			}
		}

		private static bool IsSerializable(Type _type)
		{
			if (_type.IsPrimitive || _type.IsEnum || _type == typeof(string) || _type.IsValueType) { return true; }
			if (typeof(Object).IsAssignableFrom(_type) || typeof(UnityEventBase).IsAssignableFrom(_type)) { return true; }
			if (_type.IsArray) { return _type.GetArrayRank() == 1 && IsSerializable(_type.GetElementType()); }
			if (_type.IsGenericType && _type.GetGenericTypeDefinition() == typeof(List<>)) { return IsSerializable(_type.GetGenericArguments()[0]); }
			return _type.IsClass && _type.IsDefined(typeof(SerializableAttribute), false) && !_type.IsGenericType && !_type.IsAbstract && !typeof(Delegate).IsAssignableFrom(_type);
		}

		private static object CloneValue(object _value, Dictionary<Object, Object> _map, int _depth)
		{
			// A null field stays null in the copy, whereas Unity's serializer gives a null field
			// of a Serializable class a fresh instance.
			if (_value == null || _value is string || _value.GetType().IsValueType) { return _value; }
			Object o = _value as Object;
			if (!ReferenceEquals(o, null))
			{
				Object mapped;
				return _map.TryGetValue(o, out mapped) ? mapped : o;
			}
			UnityEventBase e = _value as UnityEventBase;
			if (e != null) { return e.CloneFor(_map); }
			Type type = _value.GetType();
			if (type.IsArray)
			{
				Array src = (Array)_value;
				Array dst = Array.CreateInstance(type.GetElementType(), src.Length);
				for (int i = 0; i < src.Length; i++) { dst.SetValue(CloneValue(src.GetValue(i), _map, _depth), i); }
				return dst;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList dst = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)_value) { dst.Add(CloneValue(item, _map, _depth)); }
				return dst;
			}
			if (!IsSerializable(type) || _depth > 10) { return _value; }
			object copy = type.GetConstructor(FIELDS & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
			CopyFields(_value, copy, _map, _depth + 1);
			return copy;
		}
	}
}
