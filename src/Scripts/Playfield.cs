/*
 * Holds one playfield: its chosen terrain, the city and barrier nodes, the players and AI
 * controllers, and the win or loss state. Awake builds the empty collections and Init sets
 * position, size, scale and the first terrain. LoadLevel then fills the nodes and creates players
 * lazily as city owners appear, and Destroy tears everything down so Init can run again. Level
 * files share one field order across LoadLevel, SaveLevel and the header readers below them. While
 * the game is playing, Update checks for a win or loss every quarter second, and dropped cards
 * become city boosts or barrier explosions.
 */
using System;
using System.Collections.Generic;
using System.IO;

using UnityEngine;
using PathologicalGames;
using LORVIVIOLib.utility;

namespace TorvaTec {
public class Playfield : MonoBehaviour {
	#region constants
	/// <summary>
	/// Minimum seconds between two win or loss evaluations in UpdateGameStatus.
	/// </summary>
	private const float GAMESTATUS_UPDATE_TIME	= 0.25f;

	public static readonly Int32 GAMESTATUS_PLAYING = LORVIVIOLib.utility.Enum.Init(0);
	public static readonly Int32 GAMESTATUS_WON = LORVIVIOLib.utility.Enum.Inc();
	public static readonly Int32 GAMESTATUS_LOST = LORVIVIOLib.utility.Enum.Inc();

	public const Int32 SLOT_DATA_ID				= 0;
	public const Int32 SLOT_DATA_CITY_TYPE		= 1;
	public const Int32 SLOT_DATA_CITY_LEVEL		= 2;
	public const Int32 SLOT_DATA_VIRUS_STRENGTH	= 3;
	public const Int32 SLOT_DATA_PLAYER_ID		= 4;

	public const int MAX_AI_VARIATIONS			= 3;
	/// <summary>
	/// Indexed by player id minus 2 in ActivatePlayerAis, so AI ids 2, 3 and 4 map to the
	/// aggressive, balanced and defensive prefabs.
	/// </summary>
	public static readonly string[] AI_VARIATIONS = {
		"Playfield/Data/PlayerAiAggressive",
		"Playfield/Data/PlayerAiBalanced",
		"Playfield/Data/PlayerAiDefensive"
	};
	public const int MAX_PLAYERS				= 5;

	public const float FADE_IN_TIME				= 1.0f;
	public const float SCALE_IN_TIME			= 1.0f;
	public const float FADE_DELAY				= 0.1f;

	/// <summary>
	/// Also used as the "no terrain active yet" value of m_terrainId, so SetTerrain skips
	/// deactivating a previous terrain on its first call.
	/// </summary>
	public const Int32 PLAYER_INVALID			= -1;
	#endregion

	/// <summary>
	/// Counts down by frame time; once it reaches zero, UpdateGameStatus evaluates and resets it to
	/// GAMESTATUS_UPDATE_TIME.
	/// </summary>
	private float m_gameStatusTimer;
	/// <summary>
	/// Index into Terrains of the active terrain, which SetTerrainRotation, SetTerrainColor and
	/// SetTerrainCollider all act on.
	/// </summary>
	private int m_terrainId;

	#region properties
	public Int32 X { get; private set; }
	public Int32 Y { get; private set; }
	public Int32 Width { get; private set; }
	public Int32 Height { get; private set; }
	public Single Scale { get; private set; }
	public List<City> CityList { get; private set; }
	public List<Node> NodeList { get; private set; }
  public List<Barrier> BarrierList { get; private set; }
  public List<Connection> ConnectionList { get; private set; }
	public Rect Boundaries { get; set; }
	public GameObject[] Terrains;
	public PlayerData Winner { get; private set; }
	public PlayerData NeutralPlayer { get; private set; }
  public NodeData StandardNodeData { get; private set; }
	public int ActiveTerrain { get; private set; }
  public Int32 CurrentLevel { get; private set; }
  public Boolean Initialized { get; private set; }
  public Int32 GameStatus { get; private set; }
	public Boolean AllNodesReady { get; private set; }
	public string LevelName { get; set; }
	public bool Tutorial { get; set; }
	public bool ConquerNeutrals { get; set; }
	public int NumEnemies { get; set; }
	public float TerrainRotation { get; private set; }
	public int TerrainColorId { get; private set; }
	#endregion
	
	public Dictionary<Int32, PlayerData> PlayerList { get; private set; }
	public List<PlayerData> HumanPlayers;
	public List<PlayerAi> AiPlayers;
  public Int32 NumHumanPlayers { get { return (HumanPlayers != null) ? HumanPlayers.Count : 0; } }

	public Bounds BoundingBox { get; set; }

	/// <summary>
	/// HumanPlayers is not created here; CreatePlayerData creates it on first use.
	/// </summary>
	public void Awake() {
    ConnectionList = new List<Connection>();
	  NodeList = new List<Node>();
		CityList = new List<City>();
		BarrierList = new List<Barrier>();
		PlayerList = new Dictionary<Int32, PlayerData>();
		AiPlayers = new List<PlayerAi>();

	  Boundaries = new Rect();
		Initialized = false;
		m_terrainId = PLAYER_INVALID;
    StandardNodeData = Utils.InstantiateFromResource<NodeData>("Playfield/Data/NodeData_Base", transform, string.Empty);
  }
  
	/// <summary>
	/// A second call is ignored until Destroy clears Initialized, so size and scale can only change
	/// after a teardown.
	/// </summary>
	public void Init(Int32 _x, Int32 _y, Int32 _width, Int32 _height, Single _scale = 1f) {
	  if (Initialized) {
	    return;
	  }

	  X = _x;
	  Y = _y;
	  Width = _width;
	  Height = _height;
	  Scale = _scale;
	  gameObject.transform.localScale = new Vector3(_scale, _scale, _scale);

	  m_gameStatusTimer = 0f;
    GameStatus = GAMESTATUS_PLAYING;
	  Initialized = true;
		ConquerNeutrals = false;

		// This works only because NodeList is empty at this point; SetTerrain refuses to switch
		// once nodes exist.
		SetTerrain(0, 0, 0f);
  }
  
	public void HideAllTerrains() {
		foreach(var t in Terrains) {
			t.SetActive(false);
		}
	}

	/// <summary>
	/// Marks the given node ready, then recomputes AllNodesReady as the AND of every node's Ready
	/// flag. A node not in the list changes nothing but the recount, and an empty list yields true.
	/// </summary>
	public void SetNodeReady(Node _node) {
		AllNodesReady = true;
		foreach(var n in NodeList) {
			if (n == _node) {
				n.Ready = true;
			}
			AllNodesReady &= n.Ready;
		}
	}

	/// <summary>
	/// Terrain can only change before any node is placed. An index at or past the end of Terrains
	/// is ignored. Rotation and color are applied after activation because both act on
	/// Terrains[m_terrainId].
	/// </summary>
	public void SetTerrain(int _terrainId, int _colorId, float _rotation) {
		if (NodeList.Count > 0) {
			return;
		}

		if (_terrainId >= Terrains.Length) {
			return;
		}

		if (m_terrainId >= 0) {	
			Terrains[m_terrainId].SetActive(false);
		}

		m_terrainId = _terrainId;
		Terrains[m_terrainId].SetActive(true);
		SetTerrainRotation(_rotation);
		SetTerrainColor(_colorId);
	}

	public void SetTerrainRotation(float _rotation) {
		TerrainRotation = _rotation;
		// Only the yaw is replaced; the existing x and z rotation of the terrain are kept.
		var euler = Terrains[m_terrainId].transform.rotation.eulerAngles;
		euler.y = _rotation;
		Terrains[m_terrainId].transform.rotation = Quaternion.Euler(euler);
	}

	/// <summary>
	/// The same index selects both the planet color and the matching color-correction texture, so
	/// both GraphicManager arrays must share one ordering.
	/// </summary>
	public void SetTerrainColor(int _color) {
		TerrainColorId = _color;
		var r = Terrains[m_terrainId].GetComponentInChildren<MeshRenderer>();
		r.material.color = GraphicManager.Instance.PlanetColors[_color];
		var a = Camera.main.GetComponent<AmplifyColorEffect>();
		a.LutTexture = GraphicManager.Instance.PlanetColorCorrections[_color];
	}

	/// <summary>
	/// Cycles through the terrains and wraps around; with three terrains, index 2 goes back to 0.
	/// Color and rotation reset to 0.
	/// </summary>
	public void SetNextTerrain() {
		if (NodeList.Count > 0) {
			return;
		}

		var t = m_terrainId + 1;
		if (t >= Terrains.Length) {
			t = 0;
		}
		SetTerrain(t, 0, 0f);
	}

	public void SetTerrainCollider(bool _set) {
		Terrains[m_terrainId].GetComponentInChildren<Collider>().enabled = _set;
	}

	/// <summary>
	/// Recounts each player's cities, using a city's pending NewOwner when one is set. A player
	/// holding every city wins, but only when all cities are Ready. Because the count can only
	/// reach numCities at the last city, readyCities then covers the whole list. Without
	/// ConquerNeutrals, neutral cities count for any non-neutral player. For example, with 10
	/// cities, a player holding 6 while neutrals hold 4 wins. Players checked before a winner is
	/// returned and holding zero cities are marked Killed.
	/// </summary>
	public PlayerData AllCitiesConquered() {
	  var numCities = CityList.Count;
		var numNeutralCities = 0;

	  foreach (var player in PlayerList) {
      player.Value.NumCities = 0;
    }

	  var readyCities = true;
	  for (var i = 0; i < numCities; i++) {
	    var city = CityList[i];

	    if (!city.Ready) {
	      readyCities = false;
	    }

	    var cityOwner = city.NewOwner ?? city.Owner;
		  cityOwner.NumCities += 1;

			if (cityOwner.IsNeutral()) {
				numNeutralCities++;
			}

		  if (cityOwner.NumCities >= numCities && readyCities) {
	      return city.Owner;
	    }
	  }

		if (ConquerNeutrals) {
			return null;
		}

		foreach(var p in PlayerList) {
			var player = p.Value;
			if (!player.IsNeutral()) {
				if ((player.NumCities + numNeutralCities) >= numCities) {
					return player;
				}
				if (player.NumCities == 0) {
					player.Killed = true;
				}
			}
		}

	  return null;
  }

	/// <summary>
	/// Returns false as soon as any city, counting its pending owner, belongs to a human. With no
	/// cities at all it returns true.
	/// </summary>
	public bool AllHumanPlayersKilled() {
	  var numCities = CityList.Count;

	  for (var i = 0; i < numCities; i++) {
	    var city = CityList[i];
	    var cityOwner = city.NewOwner ?? city.Owner;
			if (cityOwner.IsHuman()) {
				return false;
			}
	  }

		return true;
	}
  
  /// <summary>
  /// Duplicates are rejected with an exception rather than ignored.
  /// </summary>
  public void RegisterConnection(Connection _connection) {
    if (ConnectionList.Contains(_connection)) {
      throw new ApplicationException("connection already registered");
    }
    ConnectionList.Add(_connection);
  }
  
  public void RemoveConnection(Connection _connection) {
    if (!ConnectionList.Contains(_connection)) {
      throw new ApplicationException("connection is not registered!");
    }
    ConnectionList.Remove(_connection);
  }
  
	/// <summary>
	/// Terrains are hidden even when not initialized. Node, AI and player objects are destroyed
	/// before the lists are cleared. The empty NodeList lets SetTerrain work again, and the cleared
	/// Initialized flag lets Init run again.
	/// </summary>
	public void Destroy() {
		HideAllTerrains();
		if (!Initialized) {
			return;
		}

		foreach (var city in CityList) {
			city.Destroy();
		}

		foreach (var barrier in BarrierList) {
			barrier.Destroy();
		}

    foreach (var aiPlayer in AiPlayers) {
      aiPlayer.Destroy();
    }

    DestroyPlayerData();
		DestroyAiPlayers();

		NodeList.Clear();
		CityList.Clear();
    BarrierList.Clear();
	  ConnectionList.Clear();
    Initialized = false;
	}

  /// <summary>
  /// Reads fields in exactly the order SaveLevel writes them: the header, the camera, then the
  /// cities and barriers. Any change to one method must be mirrored in the other.
  /// </summary>
  public void LoadLevel(string _path) {

  	var reader = ES2Reader.Create(_path, new ES2Settings(ES2Settings.SaveLocation.Resources));
    // level specification
    LevelName = reader.Read<string>();
	  ConquerNeutrals = reader.Read<bool>();
	  Tutorial = reader.Read<bool>();
	  NumEnemies = reader.Read<int>();
	  int terrain = reader.Read<int>();
	  float terrainRot = reader.Read<float>();
	  int color = reader.Read<int>();
		// SetTerrain only takes effect if no nodes exist yet, so loading into a populated
		// playfield keeps the old terrain.
		SetTerrain(terrain, color, terrainRot);

		float camDist = reader.Read<float>();
	  // The stored transform is read straight into the main camera, and the camera offset is then
	  // taken from its new x and y.
	  reader.Read<Transform>(Camera.main.transform);
		var gameCamera = Camera.main.GetComponent<GameCamera>();

	  gameCamera.Offset = new Vector3(Camera.main.transform.position.x, Camera.main.transform.position.y);
	  gameCamera.InitCamDistance(camDist);

		// Staggers the intro animation. Each non-neutral city adds a random 0.1 to 0.25 seconds
		// for the following cities, while neutral cities leave it unchanged. For example, the
		// second owned city starts between 0.1 and 0.25 seconds after the first.
		float delay = 0f;
	  int cityCount = reader.Read<int>();

	  for (var i = 0; i < cityCount; i++) {
	    var ownerId = reader.Read<int>();
	    // A player is created the first time its id appears as a city owner.
	    var owner = PlayerList.ContainsKey(ownerId) ? PlayerList[ownerId] : CreatePlayerData(ownerId);

	    var node = SpawnNode(typeof(City)) as City;
	    if (node == null) {
	      throw new ApplicationException("city node could not be created!");
	    }

	    AddNode(node);

	    var nodePos = reader.Read<Vector3>();
	    var virusCount = reader.Read<float>();

	    node.Init(owner, virusCount, nodePos, delay, true);
      // The city's own data block sits between the virus count and the card names, matching
      // city.Data.Save.
      node.Data.Load(reader);
			// Three card names follow in the order upgrade, booster, debuff, and "none" marks an
			// empty slot.
			var card = reader.Read<string>();
			if (card != "none") {
				node.CardsAfterLanding[City.CARD_UPGRADE] = GachaManager.Instance.GetCardFromPool(card);
			}
			card = reader.Read<string>();
			if (card != "none") {
				node.CardsAfterLanding[City.CARD_BOOSTER] = GachaManager.Instance.GetCardFromPool(card);
			}
			card = reader.Read<string>();
			if (card != "none") {
				node.CardsAfterLanding[City.CARD_DEBUFF] = GachaManager.Instance.GetCardFromPool(card);
			}
	    node.Container.VirusCount = virusCount;
			if (!node.Owner.IsNeutral()) {
				delay += UnityEngine.Random.Range(0.1f, 0.25f);
			}
	  }

	  int barrierCount = reader.Read<int>();

	  for (var i = 0; i < barrierCount; i++) {
	    var node = SpawnNode(typeof(Barrier)) as Barrier;
	    if (node == null) {
	      throw new ApplicationException("barrier node could not be created!");
	    }
	    // Barrier records hold position, dynamic flag, change time and start time, in that order.
	    var nodePos = reader.Read<Vector3>();

	    var dyn = reader.Read<bool>();
	    var changeTime = reader.Read<float>();
	    var startTime = reader.Read<float>();

	    AddNode(node);

	    node.Init(nodePos, dyn, changeTime, startTime);
	  }

	  // Ensures a neutral player, and so NeutralPlayer, exists even when no city starts neutral.
	  if (!PlayerList.ContainsKey(PlayerData.NEUTRAL_PLAYER_ID)) {
	    CreatePlayerData(PlayerData.NEUTRAL_PLAYER_ID);
	  }

	  // Computed after every node is added, since it encapsulates each node's collider.
	  BoundingBox = GetBoundingBox();

		reader.Dispose();
  }

	/// <summary>
	/// Serializes into memory first, then copies the bytes to a file at _path with File.Create,
	/// which replaces any existing file.
	/// </summary>
	public void SaveLevel(string _path) {
		ES2Writer writer = ES2Writer.Create(_path, new ES2Settings(ES2Settings.SaveLocation.Memory));

		writer.Write(LevelName);
		writer.Write(ConquerNeutrals);
		writer.Write(Tutorial);
		writer.Write(NumEnemies);
		writer.Write(m_terrainId);
		writer.Write(TerrainRotation);
		writer.Write(TerrainColorId);

		var gameCamera = Camera.main.GetComponent<GameCamera>();

		writer.Write(gameCamera.CameraDistance);
		// For the save only, the camera is moved to the offset's x and y at its current z, so the
		// stored transform reflects the offset. The real position is restored right after.
		var offset = gameCamera.Offset;
		var cameraPos = Camera.main.transform.position;
		offset.z = cameraPos.z;
		Camera.main.transform.position = offset;
	  writer.Write(Camera.main.transform);
		Camera.main.transform.position = cameraPos;

		writer.Write(CityList.Count);
		foreach (var city in CityList) {
	    writer.Write(city.Owner.Id);
	    writer.Write(city.transform.position);
	    writer.Write(city.Container.VirusCount);
	    city.Data.Save(writer);
			// Missing cards are written as "none", the value LoadLevel treats as an empty slot.
			writer.Write(city.Data.CardUpgrade != null ? city.Data.CardUpgrade.Name : "none");
			writer.Write(city.Data.CardBooster != null ? city.Data.CardBooster.Name : "none");
			writer.Write(city.Data.CardDebuff != null ? city.Data.CardDebuff.Name : "none");
		}

		writer.Write(BarrierList.Count);
		foreach (var node in BarrierList) {
			writer.Write(node.transform.position);
			writer.Write(node.Data.DynamicBarrier);
			writer.Write(node.Data.ChangeTime);
			writer.Write(node.Data.StartTime);
		}

		writer.Save();
		var bytes = writer.stream.ReadAllBytes();
    var file = File.Create(_path);
    file.Write(bytes, 0, bytes.Length);
    file.Close();
    file.Dispose();
		writer.Dispose();
	}

	/// <summary>
	/// Spaces are stripped from the planet name to form the resource path, so "Red Giant" becomes
	/// "Levels/RedGiant.bytes". Only the header fields up to NumEnemies are read.
	/// </summary>
	public int NumLevelEnemies(string _planet) {
		var path = "Levels/" + _planet.Replace(" ", string.Empty) + ".bytes";

		var reader = ES2Reader.Create(path, new ES2Settings(ES2Settings.SaveLocation.Resources));
		// level specification
		reader.Read<string>();									// Levelname
		reader.Read<bool>();										// ConquerNeutrals
		reader.Read<bool>();										// Tutorial
		int numEnemies = reader.Read<int>();		// NumEnemies
		reader.Dispose();
		return numEnemies;
	}

	public bool IsSelectedPlanetTutorial(string _planet) {
		var path = "Levels/" + _planet.Replace(" ", string.Empty) + ".bytes";

		var reader = ES2Reader.Create(path, new ES2Settings(ES2Settings.SaveLocation.Resources));
		// level specification
		reader.Read<string>();									// Levelname
		reader.Read<bool>();										// ConquerNeutrals
		bool tutorial = reader.Read<bool>();		// Tutorial
		reader.Dispose();
		return tutorial;
	}

	/// <summary>
	/// Skips the first six header fields to reach the color index, the seventh field in LoadLevel's
	/// order.
	/// </summary>
	public int PlanetColor(string _planet) {
		var path = "Levels/" + _planet.Replace(" ", string.Empty) + ".bytes";
		var reader = ES2Reader.Create(path, new ES2Settings(ES2Settings.SaveLocation.Resources));

		reader.Read<string>();									// Levelname
		reader.Read<bool>();										// ConquerNeutrals
		reader.Read<bool>();										// Tutorial
		reader.Read<int>();											// NumEnemies
		reader.Read<int>();											// terrain
		reader.Read<float>();										// terrainRot
		int color = reader.Read<int>();					// color
		reader.Dispose();
		return color;
	}

	/// <summary>
	/// Recreates player ids 0 to 4 for editing: 0 is neutral, 1 is human, and 2 to 4 are AI.
	/// </summary>
	public void InitForLevelEditor(string _name, bool _conquerNeutral, bool _tutorial) {
		LevelName = _name;
		ConquerNeutrals = _conquerNeutral;
		Tutorial = _tutorial;
		DestroyPlayerData();
		for (int i = 0; i < MAX_PLAYERS; ++i) {
			CreatePlayerData(i);
		}
	}

  /// <summary>
  /// During play, every drop is treated as a card. In the level editor, card objects still apply
  /// their effect, while any other dragged object is placed as a node at the mouse position and
  /// flagged as delivered.
  /// </summary>
  public void OnDroppedTrigger(GameObject _gameObject) {
	  if (Game.Instance.IsPlaying()) {
      ExecuteCardEffect(_gameObject);
	  }
    else if (Game.Instance.GameFsm.GetState() == Game.STATE_LEVEL_EDIT){
			var cardHandler = _gameObject.GetComponent<UI.PlayCardHandler>();
			if (cardHandler) {
				ExecuteCardEffect(_gameObject);
			}
			else {
				var levelEditor = UI.GameUI.Instance.LevelEditPanel.GetComponent<UI.LevelEditor>();
				levelEditor.PlaceNode(Input.mousePosition, _gameObject);
				var dragHandler = _gameObject.GetComponent<UI.DragHandler>();
				dragHandler.MessageDelivered = true;
			}
    }
  }

  /// <summary>
  /// Temporarily disables the first collider under the playfield and both cities' colliders so the
  /// ray cannot hit its own endpoints or that collider. It then casts between points raised one
  /// unit above each city, over exactly their distance, and returns true when nothing lies in
  /// between.
  /// </summary>
  public static bool LineOfSightCheck(City _startCity, City _endCity) {
    Game.Instance.Playfield.gameObject.GetComponentInChildren<Collider>().enabled = false;
    _startCity.GetComponent<Collider>().enabled = false;
    _endCity.GetComponent<Collider>().enabled = false;
		Vector3 s = _startCity.Position;
		s.y += 1f;
		Vector3 e = _endCity.Position;
		e.y += 1f;
    var dir = Vector3.Normalize(e - s);
    var noHit = !Physics.Raycast(s, dir, Vector3.Distance(e, s));
    _startCity.GetComponent<Collider>().enabled = true;
    _endCity.GetComponent<Collider>().enabled = true;
    Game.Instance.Playfield.gameObject.GetComponentInChildren<Collider>().enabled = true;
    return noHit;
  }

	/// <summary>
	/// Debug builds can force a win with W or a loss with L.
	/// </summary>
	public void Update () {
	  if (!Game.Instance.IsPlaying()) {
	    return;
	  }

	  if (GameStatus != GAMESTATUS_PLAYING) {
	    return;
	  }

	  UpdateGameStatus();

	  if (Debug.isDebugBuild) {
	    if (Input.GetKeyUp(KeyCode.W)) {
	      GameStatus = GAMESTATUS_WON;
	    }
	    else if (Input.GetKeyUp(KeyCode.L)) {
	      GameStatus = GAMESTATUS_LOST;
	    }
	  }
	}

	/// <summary>
	/// Any node that is not exactly a City is filed as a Barrier.
	/// </summary>
	public void AddNode(Node _node) {
	  _node.transform.SetParent(transform);
	  NodeList.Add(_node);

	  if (_node.GetType() == typeof(City)) {
	    CityList.Add(_node as City);
	  }
	  else {
	    BarrierList.Add(_node as Barrier);
	  }
	}

	public void RemoveNode(Node _node) {
	  if (_node.GetType() == typeof(City)) {
	    CityList.Remove(_node as City);
	  }
	  else {
	    BarrierList.Remove(_node as Barrier);
	  }
	  NodeList.Remove(_node);
	}

	/// <summary>
	/// Rebuilds one AI controller per AI player. Gear comes from a tutorial set keyed by difficulty
	/// and level name, or from a gacha draw when that lookup yields null. The AI's difficulty
	/// setting comes from AI_DIFF indexed by the current planet.
	/// </summary>
	public void ActivatePlayerAis() {
		DestroyAiPlayers();

		foreach (var player in PlayerList) {
			if (!player.Value.IsAi()) {
				continue;
			}
			var aiPlayer = Utils.InstantiateFromResource<PlayerAi>(AI_VARIATIONS[player.Value.Id - 2], transform, "Ai" + AiPlayers.Count);
			var gear = GachaManager.Instance.GetTutorialGear("Ai" + Game.Instance.Difficulty + LevelName)
						    ?? GachaManager.Instance.DrawGacha(0, Game.Instance.Difficulty);
			aiPlayer.Init(player.Value, PlayerAi.AI_DIFF[Game.Instance.Planet], gear);
			AiPlayers.Add(aiPlayer);
		}
	}

  #region private methods
  /// <summary>
  /// Drops already handled are ignored. Cards targeting a barrier, player node or enemy node are
  /// sent back to their slot here, as are cards played during cooldown. Only a successful effect
  /// consumes the card.
  /// </summary>
  private void ExecuteCardEffect(GameObject _playCardHandlerObject) {
    var dragHandler = _playCardHandlerObject.GetComponent<UI.DragHandler>();
    if (dragHandler.MessageDelivered) {
      return;
    }
    if (!Game.Instance.IsPlaying()) {
      dragHandler.ResetPosition(true);
      return;
    }

    var playCardHandler = _playCardHandlerObject.GetComponent<UI.PlayCardHandler>();
    var data = playCardHandler.CardData;
    if (data == null) {
      throw new ApplicationException("card data not found in game object");
    }

	  var isTargetValid = true;
		switch (data.Target) {
			case CardData.TargetEnum.BARRIER:
			case CardData.TargetEnum.PLAYER_NODE:
			case CardData.TargetEnum.ENEMY_NODE:
				isTargetValid = false;
				break;
		}
	  if (!Game.Instance.Player.Data.IsAllowedToUseCard() || !isTargetValid) {
      dragHandler.ResetPosition(true);
      return;
    }

    if (ApplyCardEffect(data, Game.Instance.Player.Data.Id)) {
      dragHandler.MessageDelivered = true;
      Game.Instance.Player.ConsumeCard(playCardHandler);
    }
    else {
      dragHandler.ResetPosition(true);
    }
  }

  /// <summary>
  /// Barrier destruction explodes every barrier 0.5 seconds apart, so the third explodes after a
  /// 1.0 second delay, and it succeeds if at least one barrier exists. Any other card is offered to
  /// every city, not just until the first success, and it succeeds if any city's Boost returns
  /// true.
  /// </summary>
  private bool ApplyCardEffect(CardData _cardData, Int32 _playerId) {
    bool success = false;
    if (_cardData.Effect == CardData.EffectEnum.BARRIER_DESTRUCTION) {
			int i = 0;
      foreach (var b in BarrierList) {
				b.Explode(2.5f, 0.5f * i);
        success = true;
				++i;
      }
    }
    else {
      foreach (var c in CityList) {
        if (c.Boost(_cardData, _playerId)) {
          success = true;
        }
      }
    }
    return success;
  }

  /// <summary>
  /// Adding a second player with the same id makes Dictionary.Add throw. Human players are also
  /// recorded in HumanPlayers, and the neutral player in NeutralPlayer.
  /// </summary>
  private PlayerData CreatePlayerData(Int32 _id) {
    if (HumanPlayers == null) {
      HumanPlayers = new List<PlayerData>();
    }
    var player = Utils.InstantiateFromResource<PlayerData>("Playfield/Data/PlayerData", transform, "PlayerData" + _id);
    player.SetId(_id);

    if (player.IsHuman()) {
      HumanPlayers.Add(player);
    }
    else if (player.IsNeutral()) {
      NeutralPlayer = player;
    }

    player.Killed = false;

    PlayerList.Add(_id, player);

    return player;
  }

  private void DestroyPlayerData() {
    foreach (var data in PlayerList) {
      Destroy(data.Value.gameObject);
    }
    PlayerList.Clear();
    HumanPlayers.Clear();
    NeutralPlayer = null;
  }

	private void DestroyAiPlayers() {
		foreach (var aiPlayer in AiPlayers) {
			Destroy(aiPlayer.gameObject);
		}
		AiPlayers.Clear();
	}

  /// <summary>
  /// A loss is checked before a win, so losing every human city ends the game even when another
  /// player would otherwise qualify as winner. A null winner keeps playing, an AI winner means a
  /// loss, and any other winner counts as a win.
  /// </summary>
  private void UpdateGameStatus() {
    m_gameStatusTimer -= Time.deltaTime;
    if (m_gameStatusTimer > 0) {
      return;
    }
    m_gameStatusTimer = GAMESTATUS_UPDATE_TIME;

	  if (AllHumanPlayersKilled()) {
	    GameStatus = GAMESTATUS_LOST;
	    return;
	  }

    Winner = AllCitiesConquered();
    if (Winner == null) {
      GameStatus = GAMESTATUS_PLAYING;
    }
    else if (Winner.IsAi()) {
      GameStatus = GAMESTATUS_LOST;
    }
    else if (Winner.IsHuman()) {
      GameStatus = GAMESTATUS_WON;
    }
		else {
			GameStatus = GAMESTATUS_WON;
		}
  }

  /// <summary>
  /// The box starts as a zero-size Bounds at the world origin, so the result always includes the
  /// origin as well as every node collider.
  /// </summary>
  private Bounds GetBoundingBox() {
    Bounds bounds = new Bounds();
    foreach (Node node in NodeList) {
      bounds.Encapsulate(node.GetComponent<Collider>().bounds);
    }
    return bounds;
  }

  /// <summary>
  /// Any type other than City spawns from the "Barrier" pool entry.
  /// </summary>
  private Node SpawnNode(Type _type) {
    var pool = ObjectManager.Instance.NodePool;
    Node go;
    if (_type == typeof(City)) {
      go = pool.Spawn("City", transform).gameObject.GetComponent<City>();
    }
    else {
      go = pool.Spawn("Barrier", transform).gameObject.GetComponent<Barrier>();
    }
    return go;
  }
  #endregion
}
}
