// Stand-in for Easy Save 2's ES2Writer: typed sequential writing to memory, then to a file or PlayerPrefs on Save.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class ES2Writer : IDisposable
{
	#region private variables
	private readonly string m_identifier;
	private readonly ES2Settings m_settings;
	private readonly BinaryWriter m_writer;
	#endregion

	private ES2Writer(string _identifier, ES2Settings _settings)
	{
		m_identifier = _identifier;
		m_settings = _settings;
		MemoryStream memory = new MemoryStream();
		m_writer = new BinaryWriter(memory);
		stream = new ES2Stream(memory);
	}

	#region properties
	public ES2Stream stream { get; private set; }
	#endregion

	#region public methods
	public static ES2Writer Create(string _identifier)
	{
		return new ES2Writer(_identifier, new ES2Settings());
	}

	public static ES2Writer Create(ES2Settings _settings)
	{
		return new ES2Writer(ES2.DEFAULT_FILE, _settings);
	}

	public static ES2Writer Create(string _identifier, ES2Settings _settings)
	{
		return new ES2Writer(_identifier, _settings);
	}

	public void Write<T>(T _data)
	{
		WriteValue(typeof(T), _data);
	}

	public void Write<T>(List<T> _data)
	{
		m_writer.Write("List");
		m_writer.Write(_data.Count);
		foreach (T item in _data)
		{
			WriteValue(typeof(T), item);
		}
	}

	public void Save(bool _checkForOverwrite = true)
	{
		m_writer.Flush();
		switch (m_settings.saveLocation)
		{
			case ES2Settings.SaveLocation.File:
			case ES2Settings.SaveLocation.PlayerPrefs:
				string path = ES2.FilePath(m_identifier, m_settings.saveLocation);
				string folder = Path.GetDirectoryName(path);
				if (!string.IsNullOrEmpty(folder))
				{
					Directory.CreateDirectory(folder);
				}
				File.WriteAllBytes(path, stream.ReadAllBytes());
				break;
			case ES2Settings.SaveLocation.Resources:
				throw new NotSupportedException("ES2Writer: Resources are read-only");
		}
	}

	public void Dispose()
	{
		m_writer.Dispose();
	}
	#endregion

	#region private methods
	private void WriteValue(Type _type, object _value)
	{
		string kind = _type.Name;
		m_writer.Write(kind);
		switch (kind)
		{
			case "String":
				m_writer.Write(_value != null);
				if (_value != null)
				{
					m_writer.Write((string)_value);
				}
				break;
			case "Boolean":
				m_writer.Write((bool)_value);
				break;
			case "Int32":
				m_writer.Write((int)_value);
				break;
			case "Single":
				m_writer.Write((float)_value);
				break;
			case "Vector3":
				WriteVector3((Vector3)_value);
				break;
			case "Transform":
				Transform transform = (Transform)_value;
				WriteVector3(transform.position);
				Quaternion rotation = transform.rotation;
				m_writer.Write(rotation.x);
				m_writer.Write(rotation.y);
				m_writer.Write(rotation.z);
				m_writer.Write(rotation.w);
				WriteVector3(transform.localScale);
				break;
			// Only these six types can be written here; the real writer also supports many more,
			// such as Quaternion, Color, arrays and dictionaries, which throw here.
			default:
				throw new NotSupportedException("ES2Writer: type " + _type.Name + " is not supported");
		}
	}

	private void WriteVector3(Vector3 _value)
	{
		m_writer.Write(_value.x);
		m_writer.Write(_value.y);
		m_writer.Write(_value.z);
	}
	#endregion
}
