/*
 * Builds and animates the planet-selection view for one star system. Awake loads planet and system
 * records from semicolon-separated text resources into dictionaries keyed by Id. It also draws a
 * tilted orbit circle with Vectrosity and samples every fourth orbit point into a looping move
 * path. Init styles the sun from a system record, and InitPlanets fills the pooled Planets slots
 * with the planets of that system, spread evenly along the path. ChangeSystem slides the root out,
 * re-inits on arrival, slides the new system in and then runs the caller's callback. All planet
 * tweens share the id "PlanetMovement", so they can be paused or resumed together.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using Vectrosity;

namespace TorvaTec.UI
{
	public class PlanetSystemVisuals : MonoBehaviour
	{
		/// <summary>
		/// These are column indexes into one record; the columns from DATA_REWARD onward hold as
		/// many reward ids as the DATA_NUM_REWARDS column gives.
		/// </summary>
		private const int DATA_ID = 0;
		private const int DATA_NAME = 1;
		private const int DATA_STORY_NAME = 2;
		private const int DATA_SYSTEM_OR_GALAXY = 3;
		private const int DATA_STARS = 4;
		private const int DATA_SIZE = 5;
		private const int DATA_MODEL = 6;
		private const int DATA_MATERIAL = 7;
		private const int DATA_DIFFICULTIES = 8;
		private const int DATA_NUM_REWARDS = 9;
		private const int DATA_REWARD = 10;

		/// <summary>
		/// Planet records point to their system through SystemOrGalaxy, which InitPlanets compares
		/// with a SystemDatabase key.
		/// </summary>
		public Dictionary<int, PlanetSystemData> PlanetDatabase;
		public Dictionary<int, PlanetSystemData> SystemDatabase;
		public PlanetSystemData SystemData { get; private set; }

		public float OrbitRadius;
		public float OrbitWidth;
		public int CircleSegements;

		public Transform PlanetsRoot;
		public TextMeshProUGUI SystemName;

		public PlanetVisual[] Planets;
		public List<PlanetVisual> CurrentPlanets { get; private set; }

		public Transform SystemRoot;
		public Transform Sun;

		public Material LineMaterial;
		public Texture LineTexture;
		public Color LineColor;

		public Transform SunGlowObjects_A;
		public Transform SunGlowObjects_B;
		public Color[] SunLightColors;

		private VectorLine m_orbitLine;
		/// <summary>
		/// m_systemId is the system on screen; m_newSystemId holds the target only while a
		/// ChangeSystem slide is running.
		/// </summary>
		private int m_systemId;
		private int m_newSystemId;
		private Vector3 m_systemPosition;
		/// <summary>
		/// Off-screen slide endpoints, mirrored on x, used by FadeOut and FadeIn.
		/// </summary>
		private static readonly Vector3 MOVE_OUT_POSITION = new Vector3(40.0f, -15.0f, 15.0f);
		private static readonly Vector3 MOVE_IN_POSITION = new Vector3(-40.0f, -15.0f, 15.0f);

		/// <summary>
		/// Holds every fourth orbit point, filled in Awake, and serves as the waypoint list of
		/// every looping planet tween.
		/// </summary>
		private Vector3[] m_movePath;

		private Action m_changeSystemCompleteCallback;

		public class PlanetSystemData
		{
			public int Id;
			public string StoryName;
			public string Name;
			public int SystemOrGalaxy;
			public int Stars;
			public float Size;
			public int Model;
			public int Material;
			public int Difficulties;

			public int[] Rewards;
			/// <summary>
			/// Elite is derived in ParseData and is true whenever at least one reward id was
			/// parsed.
			/// </summary>
			public bool Elite;
		}

		/// <summary>
		/// Kills the path tweens of the planets shown so far and empties CurrentPlanets before
		/// refilling it, so no old looping tween keeps running. _systemId must be a SystemDatabase
		/// key. Material indexes SunLightColors for the sun, both glow objects and the sun light.
		/// </summary>
		public void Init(int _systemId)
		{
			foreach(PlanetVisual planet in CurrentPlanets)
			{
				planet.transform.DOKill();
			}
			CurrentPlanets.Clear();

			m_systemId = _systemId;
			SystemData = SystemDatabase[_systemId];

			SystemName.text = SystemData.Name;

			Sun.transform.localScale = Vector3.one * SystemData.Size;
			Sun.GetComponent<MeshRenderer>().material.SetColor("_Color", SunLightColors[SystemData.Material]);
			SunGlowObjects_A.GetComponent<MeshRenderer>().material.SetColor("_Color", SunLightColors[SystemData.Material]);
			SunGlowObjects_B.GetComponent<MeshRenderer>().material.SetColor("_Color", SunLightColors[SystemData.Material]);
			Sun.GetComponentInChildren<Light>().color = SunLightColors[SystemData.Material];

			InitPlanets(_systemId);
		}

		/// <summary>
		/// Init relies on CurrentPlanets, both dictionaries and m_movePath, all created here, so
		/// Init must run after Awake.
		/// </summary>
		private void Awake()
		{
			CurrentPlanets = new List<PlanetVisual>();

			m_orbitLine = new VectorLine("orbit", new List<Vector3>(CircleSegements * 2), OrbitWidth);

			// The circle's plane normal is up rotated by a fixed Euler tilt, so the orbit is drawn
			// tilted rather than flat.
			Vector3 normal = Quaternion.Euler(26.0f, -5f, 356f) * Vector3.up;
			m_orbitLine.MakeCircle(Vector3.zero, normal, OrbitRadius, CircleSegements);
			
			m_orbitLine.Draw3DAuto();
			m_orbitLine.material = LineMaterial;
			m_orbitLine.texture = LineTexture;
			// The line is parented under SystemRoot at its origin so the orbit slides together
			// with the planets.
			m_orbitLine.rectTransform.SetParent(SystemRoot);
			m_orbitLine.rectTransform.localPosition = Vector3.zero;
			m_orbitLine.color = LineColor;
			m_orbitLine.joins = Joins.Weld;
			
			PlanetDatabase = LoadData("Data/PlanetData");
			SystemDatabase = LoadData("Data/SystemData");

			// The resting position is captured once; every FadeIn tweens back to it.
			m_systemPosition = SystemRoot.localPosition;

			// Example: 64 orbit points give a 16-waypoint path taken from points 0, 4, 8 and so
			// on.
			m_movePath = new Vector3[m_orbitLine.points3.Count / 4];

			for(int i = 0; i < m_orbitLine.points3.Count; i++)
			{
				if(i % 4 == 0)
				{
					m_movePath[i / 4] = m_orbitLine.points3[i];
				}
			}
		}

		/// <summary>
		/// The direction comes from the ids. A lower new id exits toward MOVE_OUT_POSITION and
		/// enters from MOVE_IN_POSITION; an equal or higher id uses the mirror path. The callback
		/// runs only after the slide-in completes.
		/// </summary>
		public void ChangeSystem(int _newSystemId, Action _callback)
		{
			m_newSystemId = _newSystemId;
			m_changeSystemCompleteCallback = _callback;
			FadeOut(m_newSystemId < m_systemId);
		}

		public void ChangePlanetMovement(bool _move)
		{
			if (!_move) DOTween.Pause("PlanetMovement");
			else DOTween.Play("PlanetMovement");
		}

		/// <summary>
		/// Staggers the unlocks one second apart. Each planet that starts an unlock pushes the
		/// delay up by 1, and the final delay is returned. Example: a start of 0.5 with two
		/// unlocking planets returns 2.5.
		/// </summary>
		public float AnimateUnlocking(float _delay)
		{
			float delay = _delay;

			for (int a = 0; a < Planets.Length; a++)
			{
				if (Planets[a].AnimateUnlocking(delay))
					delay += 1.0f;
			}

			return delay;
		}

		public void UpdateLocksAndStars()
		{
			for (int a = 0; a < Planets.Length; a++)
			{
				Planets[a].UpdateLocksAndStars();
			}
		}

		private void OnDisable()
		{
		}

		private Vector3 GetPlanetPosition(int _index)
		{
			int index = m_orbitLine.points3.Count / CurrentPlanets.Count * _index;
			return m_orbitLine.points3[index];
		}

		/// <summary>
		/// Every field is trimmed first, which also strips a trailing carriage return. Size is
		/// parsed with the invariant culture so a dot separator works under any device locale. A
		/// record shorter than DATA_REWARD plus its reward count, or holding non-numeric text,
		/// throws.
		/// </summary>
		private void ParseData(ref PlanetSystemData _data, string[] _fileData)
		{
			_data.Id = int.Parse(_fileData[DATA_ID].Trim());
			_data.StoryName = _fileData[DATA_STORY_NAME].Trim();
			_data.Name = _fileData[DATA_NAME].Trim();
			_data.SystemOrGalaxy = int.Parse(_fileData[DATA_SYSTEM_OR_GALAXY].Trim());
			_data.Stars = int.Parse(_fileData[DATA_STARS].Trim());
			_data.Size = float.Parse(_fileData[DATA_SIZE].Trim(), CultureInfo.InvariantCulture);
			_data.Model = int.Parse(_fileData[DATA_MODEL].Trim());
			_data.Material = int.Parse(_fileData[DATA_MATERIAL].Trim());
			_data.Difficulties = int.Parse(_fileData[DATA_DIFFICULTIES].Trim());
			int numReward = int.Parse(_fileData[DATA_NUM_REWARDS].Trim());
			_data.Rewards = new int[numReward];
			for(int i = 0; i < numReward; i++)
			{
				_data.Rewards[i] = int.Parse(_fileData[DATA_REWARD + i].Trim());
			}
			_data.Elite = _data.Rewards.Length > 0;
		}

		private void FadeIn(bool _next)
		{
			MasterAudio.PlaySoundAndForget("servo_move_02");

			SystemRoot.localPosition = _next ? MOVE_IN_POSITION : MOVE_OUT_POSITION;

			SystemRoot.transform.DOLocalMove(m_systemPosition, 0.5f).SetEase(Ease.OutCubic)
				.OnComplete(() => 
				{
					m_changeSystemCompleteCallback();
				});
		}

		private void FadeOutComplete()
		{
			// This must be computed before Init, because Init overwrites m_systemId and the
			// comparison would then always be false.
			bool next = m_newSystemId < m_systemId;
			Init(m_newSystemId);
			FadeIn(next);
		}

		private void FadeOut(bool _next)
		{
			MasterAudio.PlaySoundAndForget("servo_latch");

			Vector3 to = _next ? MOVE_OUT_POSITION : MOVE_IN_POSITION;

			SystemRoot.transform.DOLocalMove(to, 0.5f).SetEase(Ease.InQuad).OnComplete(FadeOutComplete);
		}

		private Dictionary<int, PlanetSystemData> LoadData(string _file)
		{
			Dictionary<int, PlanetSystemData> dictionary = new Dictionary<int, PlanetSystemData>();

			TextAsset f = Resources.Load<TextAsset>(_file);
			// Tabs are removed and lines that are empty or hold only a carriage return are
			// skipped; Dictionary.Add throws on a duplicate Id.
			string[] lines = f.text.Split('\n');
			foreach (string s in lines)
			{
				string sanitizedLine = s.Replace("\t", string.Empty);
				string[] fileData = sanitizedLine.Split(';');

				if (fileData[0] == string.Empty || fileData[0] == "\r")
					continue;

				PlanetSystemData data = new PlanetSystemData();
				ParseData(ref data, fileData);
				dictionary.Add(data.Id, data);
			}

			return dictionary;
		}

		/// <summary>
		/// Matching records fill Planets slots in dictionary enumeration order, so Planets needs at
		/// least as many slots as the system has planets.
		/// </summary>
		private void InitPlanets(int _systemId)
		{
			int cnt = 0;

			foreach(KeyValuePair<int, PlanetSystemData> pair in PlanetDatabase)
			{
				if (pair.Value.SystemOrGalaxy != _systemId)
					continue;

				PlanetVisual planet = Planets[cnt];
				planet.Init(SystemData.Name, pair.Value, (int)Game.Instance.Player.PersistentData.NumStarsInPlanetSelection);
				CurrentPlanets.Add(planet);
				cnt++;
			}

			int length = m_movePath.Length;

			for (int i = 0; i < Planets.Length; i++)
			{
				// Unused pool slots are hidden so that only this system's planets show.
				if(i >= CurrentPlanets.Count)
				{
					Planets[i].gameObject.SetActive(false);
					continue;
				}

				Planets[i].gameObject.SetActive(true);
				// Each planet first sits at the last waypoint before its path tween takes over.
				CurrentPlanets[i].SetPlanetPosition(m_movePath[m_movePath.Length-1]);

				// Each planet loops the same 50-second linear path. GotoWaypoint offsets the
				// planets evenly; for example, 16 waypoints and 3 planets start at waypoints 0, 5
				// and 10.
				CurrentPlanets[i].transform.DOLocalPath(m_movePath, 50, PathType.CatmullRom, PathMode.Full3D, 5)
					.SetLoops(-1)
					.SetEase(Ease.Linear)
					.SetId("PlanetMovement")
					.GotoWaypoint(length / CurrentPlanets.Count * i, true);
			}
		}
	}
}
