// Stand-in for Unity's UnityEngine engine: renderers, light, particle system and animator without any drawing.
namespace UnityEngine
{
	public class Renderer : Component
	{
		private Material m_Material;
		private bool m_Instanced;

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
		/// <summary>
		/// Play and Stop do nothing here; Unity starts and stops emission.
		/// </summary>
		public void Play() { }
		public void Stop() { }
	}

	public sealed class Animator : Behaviour
	{
		public void SetTrigger(string _name) { }
		public void SetFloat(string _name, float _value) { }
	}
}
