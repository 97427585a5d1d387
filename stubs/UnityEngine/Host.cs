// Stand-in for Unity's engine loop: the host drives frames, scene loading, prefabs, input and reset.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Host
	{
		public static event Action FrameEnded;
		public static event Action Resetting;

		public static bool QuitRequested { get; set; }
		internal static bool InFrame { get; private set; }

		#region Frames

		/// <summary>
		/// Unlike Unity's player loop, a frame here has no FixedUpdate, physics step or rendering:
		/// only Start, Update, coroutine resumes, LateUpdate, end-of-frame work and queued
		/// destroys.
		/// </summary>
		public static void Frame(float _deltaTime)
		{
			InFrame = true;
			try
			{
				Time.Advance(_deltaTime);
				Input.BeginFrame();
				foreach (MonoBehaviour mb in MonoBehaviour.s_All.ToArray())
				{
					if (mb.m_On && !mb.m_Started && !mb.m_Destroyed) { mb.RunStart(); }
				}
				Call("Update");
				Coroutine.Advance(false);
				Call("LateUpdate");
				Coroutine.Advance(true);
				if (FrameEnded != null) { FrameEnded(); }
				Object.ProcessDestroyQueue();
			}
			finally
			{
				InFrame = false;
			}
		}

		private static void Call(string _message)
		{
			foreach (MonoBehaviour mb in MonoBehaviour.s_All.ToArray())
			{
				if (mb.m_On && mb.m_Started && !mb.m_Destroyed) { mb.Message(_message); }
			}
		}

		#endregion

		#region Scene and assets

		public static GameObject NewPrefab(string _name)
		{
			var go = new GameObject(_name);
			go.m_Asset = true;
			return go;
		}

		public static void RegisterPrefab(string _path, Object _asset) { Resources.s_Registered[_path] = _asset; }

		public static void AddToScene(params GameObject[] _assetRoots)
		{
			foreach (GameObject go in _assetRoots) { go.m_Asset = false; }
			foreach (GameObject go in _assetRoots) { go.Refresh(); }
		}

		public static IEnumerable<GameObject> SceneRoots()
		{
			foreach (GameObject go in GameObject.s_All.ToArray())
			{
				if (go.transform.parent == null && !go.IsAsset) { yield return go; }
			}
		}

		#endregion

		#region Input

		public static void PressKey(KeyCode _key) { Input.Press(_key); }

		#endregion

		#region Quit and reset

		public static void Quit()
		{
			foreach (MonoBehaviour mb in MonoBehaviour.s_All.ToArray())
			{
				if (mb.m_Awoken && !mb.m_Destroyed && mb.gameObject.IsLive) { mb.Message("OnApplicationQuit"); }
			}
		}

		public static void Reset()
		{
			foreach (GameObject go in GameObject.s_All.ToArray())
			{
				if (!go.m_Destroyed && go.transform.parent == null) { go.DestroyNow(); }
			}
			GameObject.s_All.Clear();
			MonoBehaviour.s_All.Clear();
			Coroutine.s_Running.Clear();
			Object.ClearDestroyQueue();
			Resources.s_Registered.Clear();
			Time.Reset();
			Input.Reset();
			Random.s_Random = new System.Random(0);
			Screen.width = 1080;
			Screen.height = 1920;
			Application.persistentDataPath = Application.DefaultDataPath();
			Debug.isDebugBuild = false;
			QualitySettings.antiAliasing = 0;
			QuitRequested = false;
			if (Resetting != null) { Resetting(); }
		}

		#endregion
	}
}
