// Stand-in for Unity's UnityEngine engine: blank Texture, Texture2D, Sprite, Material, Shader and TextAsset assets.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public enum TextureFormat
	{
		RGB24 = 3
	}

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public sealed class Texture2D : Texture
	{
		private const string BLANK_JPG = "/9j/4AAQSkZJRgABAQAAAQABAAD/2wBDAAEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQH/wAALCAABAAEBAREA/8QAFAABAAAAAAAAAAAAAAAAAAAAAP/EABQQAQAAAAAAAAAAAAAAAAAAAAD/2gAIAQEAAD8AP//Z";

		private Color[] m_Pixels;

		public Texture2D(int _width, int _height) { width = _width; height = _height; }
		public Texture2D(int _width, int _height, TextureFormat _format, bool _mipChain) : this(_width, _height) { }

		/// <summary>
		/// Copies nothing, unlike Unity, which reads screen pixels into the texture, so GetPixels
		/// keeps the last SetPixels colours or all zeros.
		/// </summary>
		public void ReadPixels(Rect _source, int _destX, int _destY) { }
		public void Apply() { }
		public Color[] GetPixels() { return (Color[])(m_Pixels ?? new Color[width * height]).Clone(); }
		public void SetPixels(Color[] _colors) { m_Pixels = (Color[])_colors.Clone(); }

		public bool Resize(int _width, int _height)
		{
			width = _width;
			height = _height;
			m_Pixels = null;
			return true;
		}

		/// <summary>
		/// Gives the same fixed bytes whatever the pixels, size or quality, where Unity encodes the
		/// texture's contents.
		/// </summary>
		public byte[] EncodeToJPG(int _quality) { return Convert.FromBase64String(BLANK_JPG); }
	}

	public sealed class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }

		public static Sprite Create(Texture2D _texture, Rect _rect, Vector2 _pivot)
		{
			return new Sprite { texture = _texture, rect = _rect, name = _texture == null ? string.Empty : _texture.name };
		}
	}

	public class Shader : Object
	{
		public static void SetGlobalColor(string _name, Color _value) { }
	}

	public class Material : Object
	{
		private Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();

		public Material() { }

		public Material(Material _source)
		{
			name = _source.name;
			m_Colors = new Dictionary<string, Color>(_source.m_Colors);
		}

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

		public void SetColor(string _name, Color _value) { m_Colors[_name] = _value; }
		public Color GetColor(string _name) { Color c; return m_Colors.TryGetValue(_name, out c) ? c : Color.white; }
	}

	public class TextAsset : Object
	{
		private readonly byte[] m_Bytes;

		public TextAsset(byte[] _bytes) { m_Bytes = _bytes; }

		public string text { get { return Encoding.UTF8.GetString(m_Bytes); } }
		public byte[] bytes { get { return m_Bytes; } }
	}
}
