// Stand-in for Easy Save 2's ES2: file checks and where the stand-in's readers and writers find their data
// (PlayerPrefs: a folder PlayerPrefs in the data path, a file per key).
using System.IO;
using UnityEngine;

public static class ES2
{
	internal const string DEFAULT_FILE = "defaultFile.txt";

	#region public methods
	public static bool Exists(string _identifier)
	{
		return File.Exists(FilePath(_identifier));
	}
	#endregion

	#region internal methods
	internal static string FilePath(string _identifier, ES2Settings.SaveLocation _location = ES2Settings.SaveLocation.File)
	{
		if (_location == ES2Settings.SaveLocation.PlayerPrefs)
		{
			return Path.Combine(Application.persistentDataPath, "PlayerPrefs", _identifier);
		}
		return Path.IsPathRooted(_identifier) ? _identifier : Path.Combine(Application.persistentDataPath, _identifier);
	}

	internal static byte[] LoadResource(string _identifier)
	{
		string path = _identifier;
		int dot = path.LastIndexOf('.');
		if (dot > path.LastIndexOf('/'))
		{
			path = path.Substring(0, dot);
		}
		TextAsset asset = Resources.Load<TextAsset>(path);
		if (asset == null)
		{
			throw new FileNotFoundException("ES2: no resource " + _identifier);
		}
		return asset.bytes;
	}
	#endregion
}
