/*
 * Helpers for creating a prefab instance, resetting a transform to its local identity and turning
 * a packed colour number into a Unity Color.
 */
using UnityEngine;

namespace LORVIVIOLib.utility
{
	public static class Utils
	{
		// instantiates the prefab at _path under _parent (keeping its local values) and returns its T
		public static T InstantiateFromResource<T>(string _path, Transform _parent, string _name = null) where T : Component
		{
			GameObject prefab = Resources.Load<GameObject>(_path);
			if (prefab == null)
			{
				throw new System.ArgumentException("no prefab in Resources at " + _path);
			}

			GameObject instance = Object.Instantiate(prefab, _parent, false);
			if (!string.IsNullOrEmpty(_name))
			{
				instance.name = _name;
			}

			// A missing prefab throws, while a prefab whose root has no T gives null.
			return instance.GetComponent<T>();
		}

		public static void ResetItemTransform(this Transform _transform)
		{
			_transform.localPosition = Vector3.zero;
			_transform.localRotation = Quaternion.identity;
			_transform.localScale = Vector3.one;
		}

		// _hex is 0xRRGGBBAA
		public static Color HexToColor(uint _hex)
		{
			// For example, 0xFF000080 gives red 1, green 0, blue 0 and alpha about 0.5.
			return new Color(((_hex >> 24) & 0xFF) / 255.0f, ((_hex >> 16) & 0xFF) / 255.0f, ((_hex >> 8) & 0xFF) / 255.0f, (_hex & 0xFF) / 255.0f);
		}
	}
}
