/*
 * Holds inspector-tuned materials, colors, textures and timings that other components read through
 * the lazily found Instance. Each frame it copies TMP_EnvColor into the global shader color
 * _EnvColor. The player material arrays are indexed by owner id: NodeAnimationController reads
 * PlayerMaterialsNodes and PlayerMaterialsUpgrade this way, so each array needs an entry for every
 * owner id in use.
 */
using UnityEngine;

namespace TorvaTec
{
	public class GraphicManager : MonoBehaviour
	{
		#region ------------ instance -------------

		private static GraphicManager m_instance;

		public static GraphicManager Instance {
			get {
				// The scene is searched only while the cached field is null.
				return m_instance != null ? m_instance : ( m_instance = FindObjectOfType<GraphicManager>() );
			}
		}

		#endregion

		public Material[] RarityMaterials;

		public Material[] PlayerMaterialsNodes;
		public Material[] PlayerMaterialsVirus;
		public Material[] PlayerMaterialsUpgrade;

		public Color [] RarityColors;
		/// <summary>
		/// One entry per player slot by default; serialized inspector values replace this array.
		/// </summary>
		public Color[] PlayerColors = new Color[Playfield.MAX_PLAYERS];
		public Color[] PlanetColors;

		[Tooltip( "Player Color is blended with this color rgb value, by this color alpha value" )]
		public Color WeakPlayerColor = Color.gray;
		public Color TMP_EnvColor;
		
		public Texture[] PlanetColorCorrections;

		public Texture StandardLut;

		public float LabelBrightnessIncrease;

		public float PaintCookieScale = 15f;

		public float CitySpawnDelay = 0.25f;
		public float CitySpawnDuration = 1.0f;
		public float CityRemoveTime = 0.5f;

		public float NeutralSpawnDelay = 0.25f;
		public float NeutralSpawnDuration = 1.0f;

		public float ContainerMinDisplayScale = 0.01f;
		public float ContainerMinScale = 0.25f;
		public float ContainerMaxScale = 1.0f;
		public float ContainerSpawnDelay = 0.25f;
		public float ContainerScaleSmoothTime = 2f;
		public float ContainerRotateSpeed = 50.0f;
		public float ContainerFullEffectDuration = 1f;
		public float ToggleUpgradeDuration = 0.25f;

		public float ShieldFadeDuration = 0.75f;
		
		public float ExplosionDelay;
		public float ExplosionDuration = 0.5f;
		public Color ExplosionPaintColor;
		public float ExplosionPaintPaintCookieScale = 5f;
		
		public float ExplosionCameraShakeIntensity = 1f;
		public int ExplosionCameraShakeVibrato = 20;
		
		public Color NeutralStatePaintColor;
		public float NeutralStatePaintCookieScale = 15f;

		public float StatusBarPanelFadeDuration = 0.25f;
		
		private void Update()
		{
			// Written every frame, so edits to TMP_EnvColor at runtime show up on the next frame.
			Shader.SetGlobalColor( "_EnvColor", TMP_EnvColor );
		}
	}
}
