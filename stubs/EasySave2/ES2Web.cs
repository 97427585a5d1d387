// Stand-in for Easy Save 2's ES2Web: a replacement "server" kept in a folder on this machine, no network.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class ES2Web
{
	#region private variables
	private readonly Dictionary<string, string> m_parameters = new Dictionary<string, string>();
	private byte[] m_data;
	#endregion

	// Folder that holds the server's files: <ServerPath>/<webusername>/<tag>/<webfilename>.
	public static string ServerPath = Path.Combine(Path.GetTempPath(), "ES2Web");

	public ES2Web(string _url)
	{
		int query = _url.IndexOf('?');
		if (query < 0)
		{
			return;
		}
		foreach (string parameter in _url.Substring(query + 1).Split('&'))
		{
			int equals = parameter.IndexOf('=');
			if (equals > 0)
			{
				m_parameters[Uri.UnescapeDataString(parameter.Substring(0, equals))] = Uri.UnescapeDataString(parameter.Substring(equals + 1));
			}
		}
	}

	#region properties
	public bool isError { get; private set; }
	public string errorCode { get; private set; }
	public string error { get; private set; }
	#endregion

	#region public methods
	public IEnumerator UploadRaw(byte[] _bytes)
	{
		// One yield and no web request: the real class waits on a request to its server script.
		yield return null;
		string path = ServerFile();
		if (path == null)
		{
			yield break;
		}
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.WriteAllBytes(path, _bytes);
		Debug.Log("ES2Web: uploaded " + _bytes.Length + " bytes to " + path);
	}

	public IEnumerator Download()
	{
		yield return null;
		string path = ServerFile();
		if (path == null)
		{
			yield break;
		}
		if (!File.Exists(path))
		{
			SetError("404", "no file " + m_parameters["webfilename"] + " on the server");
			yield break;
		}
		m_data = File.ReadAllBytes(path);
		Debug.Log("ES2Web: downloaded " + m_data.Length + " bytes from " + path);
	}

	public byte[] LoadRaw()
	{
		if (m_data == null)
		{
			throw new InvalidOperationException("ES2Web: nothing downloaded");
		}
		return m_data;
	}
	#endregion

	#region private methods
	private string ServerFile()
	{
		string fileName;
		if (!m_parameters.TryGetValue("webfilename", out fileName) || fileName.Length == 0)
		{
			SetError("400", "the url names no webfilename");
			return null;
		}
		isError = false;
		// No credentials are checked here and webpassword is ignored, whereas the real server
		// script checks the username and password.
		return Path.Combine(ServerPath, SafeName(Parameter("webusername")), SafeName(Parameter("tag")), SafeName(fileName));
	}

	private string Parameter(string _name)
	{
		string value;
		return m_parameters.TryGetValue(_name, out value) && value.Length > 0 ? value : "_";
	}

	private static string SafeName(string _name)
	{
		foreach (char c in Path.GetInvalidFileNameChars())
		{
			_name = _name.Replace(c, '_');
		}
		return _name == "." || _name == ".." ? "_" : _name;
	}

	private void SetError(string _code, string _message)
	{
		isError = true;
		errorCode = _code;
		error = _message;
	}
	#endregion
}
