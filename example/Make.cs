using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace TorvaTec.Example
{
	// Makes objects as the Unity editor holds them: children, components, and the objects a component's
	// serialized fields point at, each a child named after its field.
	public static class Make
	{
		private const BindingFlags FIELDS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		private static readonly List<GameObject> s_roots = new List<GameObject>();

		// a scene object or prefab in the making (an asset until added to the scene)
		public static GameObject Root(string _name)
		{
			GameObject go = Host.NewPrefab(_name);
			s_roots.Add(go);
			return go;
		}

		// As Unity's deserialization, leaves no serialized string, array or list of the game's behaviours
		// in the objects made null.
		public static void Serialize()
		{
			foreach (GameObject root in s_roots)
			{
				foreach (MonoBehaviour behaviour in root.GetComponentsInChildren<MonoBehaviour>(true))
				{
					for (Type type = behaviour.GetType(); type.Assembly == typeof(Game).Assembly; type = type.BaseType)
					{
						foreach (FieldInfo field in type.GetFields(FIELDS))
						{
							Type fieldType = field.FieldType;
							if (!(field.IsPublic || field.IsDefined(typeof(SerializeField), false)) || field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false) || field.GetValue(behaviour) != null)
							{
								continue;
							}
							if (fieldType == typeof(string))
							{
								field.SetValue(behaviour, string.Empty);
							}
							else if (fieldType.IsArray)
							{
								field.SetValue(behaviour, Array.CreateInstance(fieldType.GetElementType(), 0));
							}
							else if (fieldType.IsGenericType && fieldType.GetGenericTypeDefinition() == typeof(List<>))
							{
								field.SetValue(behaviour, Activator.CreateInstance(fieldType));
							}
						}
					}
				}
			}
			s_roots.Clear();
		}

		// a child of _parent (a RectTransform under a RectTransform), with the components
		public static GameObject Go(Transform _parent, string _name, params Type[] _components)
		{
			GameObject go = new GameObject(_name);
			go.transform.SetParent(_parent, false);
			if (_parent is RectTransform)
			{
				go.AddComponent<RectTransform>();
			}
			foreach (Type type in _components)
			{
				go.AddComponent(type);
			}
			return go;
		}

		// the component T of _go (added if missing) with its serialized fields filled; _counts: field name,
		// count pairs: an array field gets that many elements (none if not given), a single field given 0 none
		public static T Add<T>(GameObject _go, params object[] _counts) where T : Component
		{
			T component = _go.GetComponent<T>() ?? _go.AddComponent<T>();
			var counts = new Dictionary<string, int>();
			for (int i = 0; i + 1 < _counts.Length; i += 2)
			{
				counts[(string)_counts[i]] = (int)_counts[i + 1];
			}
			FillFields(component, counts);
			return component;
		}

		private static void FillFields(Component _component, Dictionary<string, int> _counts)
		{
			for (Type type = _component.GetType(); type != typeof(MonoBehaviour) && type != null; type = type.BaseType)
			{
				foreach (FieldInfo field in type.GetFields(FIELDS))
				{
					if (!(field.IsPublic || field.IsDefined(typeof(SerializeField), false)) || field.IsInitOnly || field.IsDefined(typeof(HideInInspector), false))
					{
						continue;
					}
					int count;
					bool given = _counts.TryGetValue(field.Name, out count);
					Type fieldType = field.FieldType;
					if (fieldType.IsArray && Makeable(fieldType.GetElementType()))
					{
						Array current = (Array)field.GetValue(_component);
						if (current != null && current.Length > 0)
						{
							continue;
						}
						Array array = Array.CreateInstance(fieldType.GetElementType(), count);
						for (int i = 0; i < count; i++)
						{
							array.SetValue(New(_component.transform, field.Name + i, fieldType.GetElementType(), _counts), i);
						}
						field.SetValue(_component, array);
					}
					else if (Makeable(fieldType) && (!given || count > 0) && (UnityEngine.Object)field.GetValue(_component) == null)
					{
						field.SetValue(_component, New(_component.transform, field.Name, fieldType, _counts));
					}
				}
			}
		}

		private static bool Makeable(Type _type)
		{
			return _type == typeof(GameObject) || _type == typeof(Material) || _type == typeof(Texture)
				|| (typeof(Component).IsAssignableFrom(_type) && !_type.IsAbstract && _type != typeof(Camera));
		}

		private static object New(Transform _parent, string _name, Type _type, Dictionary<string, int> _counts)
		{
			if (_type == typeof(Material))
			{
				return new Material { name = _name };
			}
			if (_type == typeof(Texture))
			{
				return new Texture2D(4, 4) { name = _name };
			}
			GameObject go = Go(_parent, _name);
			if (_type == typeof(GameObject))
			{
				return go;
			}
			Component component = go.AddComponent(_type);
			if (component is MonoBehaviour && _type.Assembly == typeof(Game).Assembly)
			{
				FillFields(component, _counts);
			}
			return component;
		}

		// puts the objects (components, game objects or arrays of them) under _parent
		public static void Move(Transform _parent, params object[] _objects)
		{
			foreach (object o in _objects)
			{
				if (o is Array)
				{
					Move(_parent, (object[])o);
				}
				else
				{
					(o is GameObject ? ((GameObject)o).transform : ((Component)o).transform).SetParent(_parent, false);
				}
			}
		}

		#region Controls

		// a button child calling _method(_argument) on _target
		public static Button Button(Transform _parent, string _name, Component _target, string _method, string _argument = null)
		{
			Button button = Go(_parent, _name, typeof(Image), typeof(Button)).GetComponent<Button>();
			On(button, _target, _method, _argument);
			return button;
		}

		// wires a control's event to _target's public _method, with the static _argument, as the inspector does
		public static void On(Component _control, Component _target, string _method, string _argument = null)
		{
			Call call = _control.gameObject.AddComponent<Call>();
			call.Target = _target;
			call.Method = _method;
			call.Argument = _argument;
			if (_control is Button)
			{
				((Button)_control).onClick.AddPersistentListener(call.Run);
			}
			else if (_control is Toggle)
			{
				((Toggle)_control).onValueChanged.AddPersistentListener(call.Run);
			}
			else if (_control is Slider)
			{
				((Slider)_control).onValueChanged.AddPersistentListener(call.Run);
			}
			else if (_control is InputField)
			{
				((InputField)_control).onEndEdit.AddPersistentListener(call.Run);
			}
		}

		// gives a control its component (Button, Toggle ...) with a graphic, off for toggles
		public static T Control<T>(Component _on) where T : Selectable
		{
			if (_on.GetComponent<Graphic>() == null)
			{
				_on.gameObject.AddComponent<Image>();
			}
			T control = _on.gameObject.AddComponent<T>();
			Toggle toggle = control as Toggle;
			if (toggle != null)
			{
				toggle.isOn = false;
			}
			return control;
		}

		#endregion
	}

	// A persistent call as the inspector stores it: target, public method and static argument. Being a
	// component, it is cloned with its prefab and then calls the clone's target.
	public class Call : MonoBehaviour
	{
		public Component Target;
		public string Method;
		public string Argument;

		public void Run()
		{
			MethodInfo method = Target.GetType().GetMethod(Method, BindingFlags.Instance | BindingFlags.Public);
			method.Invoke(Target, BindingFlags.DoNotWrapExceptions, null, method.GetParameters().Length == 0 ? null : new object[] { Argument }, null);
		}

		public void Run(bool _value) { Run(); }
		public void Run(float _value) { Run(); }
		public void Run(string _value) { Run(); }
	}
}
