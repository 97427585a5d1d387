/*
 * Rebuilds the game's scene from nothing. Build resets Host, the game's static object references
 * and the command state, points the save path at the given folder and registers the loaded
 * prefabs. It then makes each scene root with Make and sets the managers' data. Make.Serialize
 * runs once all roots exist, before Host.AddToScene, and cheat detection starts last, once Game is
 * in the scene.
 */
using System;
using System.Reflection;
using CodeStage.AntiCheat.Detectors;
using LORVIVIOLib;
using LostPolygon.SwiftShadows;
using TorvaTec.Story;
using TorvaTec.UI;
using UnityEngine;

namespace TorvaTec.Example
{
	// The scene Unity would load for the game: camera, managers, GameUI with its panels, and Game.
	public static class Scene
	{
		/// <summary>
		/// Prefabs also reads these to place the planet system along the camera's view.
		/// </summary>
		public static readonly Vector3 CAMERA_POSITION = new Vector3(0f, 100f, 0f);
		public static readonly Vector3 CAMERA_ROTATION = new Vector3(90f, 0f, 0f);

		/// <summary>
		/// Five colours, as many as the player material arrays made for GraphicManager.
		/// </summary>
		public static readonly Color[] PLAYER_COLORS =
		{
			new Color(0.6f, 0.6f, 0.6f), new Color(0.27f, 0.58f, 0.88f), new Color(0.82f, 0.2f, 0.23f),
			new Color(0.96f, 0.78f, 0.2f), new Color(0.53f, 0.6f, 0.15f)
		};

		// A fresh scene: everything of the last one is gone, the game's static instances included.
		public static void Build(string _saveFolder, bool _debugBuild)
		{
			// Host and the statics are cleared first, so nothing from an earlier Build is found by
			// the prefabs and objects made below.
			Host.Reset();
			ClearStatics();
			Commands.Reset();
			Application.persistentDataPath = _saveFolder;
			Debug.isDebugBuild = _debugBuild;

			Prefabs.Register();

			GameObject cameraRoot = Make.Root("CameraRoot");
			GameObject camera = Make.Go(cameraRoot.transform, "MainCamera", typeof(Camera), typeof(GameCamera), typeof(AmplifyColorEffect), typeof(ShadowsCameraEvents));
			// Unity's Camera.main finds the camera by this tag.
			camera.tag = "MainCamera";
			camera.transform.localPosition = CAMERA_POSITION;
			camera.transform.localEulerAngles = CAMERA_ROTATION;

			GameObject graphics = Make.Root("GraphicManager");
			GraphicManager graphicManager = Make.Add<GraphicManager>(graphics, "RarityMaterials", 5, "PlayerMaterialsNodes", 5, "PlayerMaterialsVirus", 5,
				"PlayerMaterialsUpgrade", 5, "PlanetColorCorrections", 5);
			graphicManager.PlayerColors = PLAYER_COLORS;
			graphicManager.RarityColors = new[] { Color.white, Color.green, new Color(0.2f, 0.5f, 1f), new Color(0.7f, 0.3f, 0.9f), new Color(1f, 0.6f, 0.1f) };
			graphicManager.PlanetColors = new[] { new Color(0.55f, 0.45f, 0.35f), new Color(0.35f, 0.55f, 0.35f), new Color(0.4f, 0.45f, 0.6f), new Color(0.6f, 0.35f, 0.3f), new Color(0.7f, 0.7f, 0.75f) };
			graphicManager.LabelBrightnessIncrease = 0.2f;

			GameObject objects = Make.Root("ObjectManager");
			ObjectManager objectManager = Make.Add<ObjectManager>(objects);
			Prefabs.FillPools(objectManager);

			GameObject detector = Make.Root("AntiCheatDetector");
			detector.AddComponent<ObscuredCheatingDetector>();

			GameObject game = Make.Root("Game");
			game.AddComponent<Game>().DifficultyNames = new[] { "Easy", "Normal", "Hard", "Very Hard", "Insane" };

			GameObject[] roots = { cameraRoot, graphics, Manager<GachaManager>(), Manager<SaveGameManager>(), Manager<InAppPurchasesManager>(), objects,
				Manager<StoryManager>(), Manager<AudioSystem>(), Manager<SpriteManager>(), detector, Ui.Build(), game };
			// Fills the null strings, arrays and lists of every root made so far, the prefabs
			// included, so the objects enter the scene already filled.
			Make.Serialize();
			Host.AddToScene(roots);

			// This uses Game.Instance, so it comes after the Game root has been added.
			ObscuredCheatingDetector.StartDetection(Game.Instance.OnCheatDetected);
		}

		private static GameObject Manager<T>() where T : Component
		{
			// The manager root is named after its type, e.g. GachaManager, and its component is
			// left unfilled.
			GameObject go = Make.Root(typeof(T).Name);
			go.AddComponent<T>();
			return go;
		}

		// The game keeps its singletons (and a few objects) in static fields, filled with ?? once:
		// a fresh scene clears them.
		private static void ClearStatics()
		{
			foreach (Type type in typeof(Game).Assembly.GetTypes())
			{
				// Open generic types are skipped, because reflection cannot get or set their
				// static fields.
				if (type.IsGenericTypeDefinition)
				{
					continue;
				}
				foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
				{
					// Only writable, non-constant fields that hold a UnityEngine.Object are
					// nulled; other statics keep their values.
					if (!field.IsInitOnly && !field.IsLiteral && typeof(UnityEngine.Object).IsAssignableFrom(field.FieldType))
					{
						field.SetValue(null, null);
					}
				}
			}
		}
	}
}
