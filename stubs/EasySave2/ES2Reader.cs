// Stand-in for Easy Save 2's ES2Reader: typed sequential reading from a file, from PlayerPrefs, from Resources or from bytes.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class ES2Reader : IDisposable
{
	#region private variables
	private readonly BinaryReader m_reader;
	#endregion

	private ES2Reader(byte[] _bytes)
	{
		m_reader = new BinaryReader(new MemoryStream(_bytes));
	}

	#region public methods
	public static ES2Reader Create(string _identifier)
	{
		return Create(_identifier, new ES2Settings());
	}

	public static ES2Reader Create(ES2Settings _settings)
	{
		return Create(ES2.DEFAULT_FILE, _settings);
	}

	public static ES2Reader Create(string _identifier, ES2Settings _settings)
	{
		switch (_settings.saveLocation)
		{
			case ES2Settings.SaveLocation.File:
			// In this stub PlayerPrefs data is read from a file at ES2.FilePath, while Easy Save 2
			// reads it from Unity's PlayerPrefs.
			case ES2Settings.SaveLocation.PlayerPrefs:
				string path = ES2.FilePath(_identifier, _settings.saveLocation);
				if (!File.Exists(path))
				{
					throw new FileNotFoundException("ES2: no file " + path);
				}
				return new ES2Reader(File.ReadAllBytes(path));
			case ES2Settings.SaveLocation.Resources:
				return new ES2Reader(ES2.LoadResource(_identifier));
			default:
				throw new ArgumentException("ES2Reader: reading from memory needs the bytes");
		}
	}

	public static ES2Reader Create(byte[] _bytes, ES2Settings _settings)
	{
		return new ES2Reader(_bytes);
	}

	public T Read<T>()
	{
		return (T)ReadValue(typeof(T));
	}

	public void Read<T>(T _component) where T : Component
	{
		ReadKind(typeof(T).Name);
		Transform transform = _component as Transform;
		if (transform == null)
		{
			throw new NotSupportedException("ES2Reader: type " + typeof(T).Name + " is not supported");
		}
		transform.position = ReadVector3();
		transform.rotation = new Quaternion(m_reader.ReadSingle(), m_reader.ReadSingle(), m_reader.ReadSingle(), m_reader.ReadSingle());
		transform.localScale = ReadVector3();
	}

	public List<T> ReadList<T>()
	{
		ReadKind("List");
		int count = m_reader.ReadInt32();
		List<T> list = new List<T>(count);
		for (int i = 0; i < count; i++)
		{
			list.Add((T)ReadValue(typeof(T)));
		}
		return list;
	}

	public void Dispose()
	{
		m_reader.Dispose();
	}
	#endregion

	#region private methods
	private void ReadKind(string _expected)
	{
		string kind = m_reader.ReadString();
		if (kind != _expected)
		{
			throw new InvalidDataException("ES2Reader: expected " + _expected + " but found " + kind);
		}
	}

	private object ReadValue(Type _type)
	{
		string kind = _type.Name;
		ReadKind(kind);
		// Only String, Boolean, Int32, Single and Vector3 are read here; Easy Save 2 supports many
		// more types.
		switch (kind)
		{
			case "String":
				return m_reader.ReadBoolean() ? m_reader.ReadString() : null;
			case "Boolean":
				return m_reader.ReadBoolean();
			case "Int32":
				return m_reader.ReadInt32();
			case "Single":
				return m_reader.ReadSingle();
			case "Vector3":
				return ReadVector3();
			default:
				throw new NotSupportedException("ES2Reader: type " + _type.Name + " is not supported");
		}
	}

	private Vector3 ReadVector3()
	{
		return new Vector3(m_reader.ReadSingle(), m_reader.ReadSingle(), m_reader.ReadSingle());
	}
	#endregion
}
