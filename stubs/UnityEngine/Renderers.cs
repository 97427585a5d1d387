// Stand-in for Unity's UnityEngine engine: renderers, light, particle system and animator without any drawing.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled = true;
		private Material m_Material;
		private bool m_Instanced;

		public Material sharedMaterial { get { return m_Material; } set { m_Material = value; m_Instanced = false; } }

		public Material material
		{
			get
			{
				if (!m_Instanced) { m_Material = m_Material == null ? new Material() : new Material(m_Material); m_Instanced = true; }
				return m_Material;
			}
			set { m_Material = value; m_Instanced = true; }
		}
	}

	public sealed class MeshRenderer : Renderer
	{
	}

	public sealed class Light : Behaviour
	{
		public Color color = Color.white;
	}

	public sealed class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }

		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}

	public sealed class Animator : Behaviour
	{
		private readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
		private readonly HashSet<string> m_Triggers = new HashSet<string>();

		public void SetTrigger(string _name) { m_Triggers.Add(_name); }
		public void ResetTrigger(string _name) { m_Triggers.Remove(_name); }
		public void SetFloat(string _name, float _value) { m_Floats[_name] = _value; }
		public float GetFloat(string _name) { float v; return m_Floats.TryGetValue(_name, out v) ? v : 0f; }
	}
}
