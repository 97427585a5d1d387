// Stand-in for Unity's UnityEngine engine: Resources.Load of registered prefabs and of text assets from files.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		internal const string ROOT = "Assets/Prefabs/Resources/";

		internal static readonly Dictionary<string, Object> s_Registered = new Dictionary<string, Object>();

		public static T Load<T>(string _path) where T : Object
		{
			Object asset;
			if (s_Registered.TryGetValue(_path, out asset))
			{
				if (asset is T) { return (T)asset; }
				GameObject go = asset as GameObject;
				if (go != null && typeof(Component).IsAssignableFrom(typeof(T))) { return (T)(object)go.GetComponent(typeof(T)); }
				return null;
			}
			if (!typeof(T).IsAssignableFrom(typeof(TextAsset))) { return null; }
			// Only .txt and .bytes are tried here; Unity also loads .json, .xml, .csv and others
			// as TextAsset.
			foreach (string ext in new[] { ".txt", ".bytes" })
			{
				string file = ROOT + _path + ext;
				if (File.Exists(file)) { return (T)(object)new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(_path) }; }
			}
			return null;
		}
	}
}
