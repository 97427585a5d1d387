/*
 * Runs the in-game level editor. EasyTouch gestures pick, drag and drop nodes on the playfield,
 * buttons and sliders edit the selected node and the level settings, and a file browser loads and
 * saves levels. OnEnable subscribes the touch handlers and OnDisable removes them. OnTouchBegin
 * selects a node through SetCurrentNode and stores it as the drag target, OnTouchMoved moves it
 * over the terrain under the finger, and OnTouchEnded drops it or puts it back. SetCurrentNode
 * sets up the controls for the selected node, and the slider callbacks write their values back
 * into that node's data.
 */
namespace TorvaTec.UI
{
  using System;
  using System.Collections.Generic;

  using UnityEngine;
  using UnityEngine.UI;

  using TMPro;

  using HedgehogTeam.EasyTouch;

  using LORVIVIOLib;
  using SkywardRay.FileBrowser;

  public class LevelEditor : MonoBehaviour
  {
    private const float CAMERA_DISTANCE_MAX = 220f;
    private const float CAMERA_DISTANCE_MIN = 50f;
    private const float SCROLL_SPEED = 20f;
    /// <summary>
    /// Number of terrain color ids that OnChangeTerrainColor cycles through; ids wrap within 0 to
    /// 4.
    /// </summary>
    private const int MAX_TERRAIN_COLOR = 5;

    /// <summary>
    /// Start tints entry i-1 with player color i for i from 1 to MAX_PLAYERS-1, so the array needs
    /// at least MAX_PLAYERS-1 entries.
    /// </summary>
    public MeshRenderer[] ContainerRenderers;
    /// <summary>
    /// Entries are tinted in groups of four: entry i gets player color i/4+1, so entries 0-3 use
    /// color 1 and entries 4-7 use color 2.
    /// </summary>
    public MeshRenderer[] NodeRenderers;

    public GameObject Nodes;
    public GameObject Cards;
    public GameObject NameInput;
    public InputField InputField; // Input Field that edits the level name
    public TextMeshProUGUI LevelNameLabel;

    public GameObject BaseDataEdit;
    public Button ChangeNameButton;
    public Toggle DynamicBarrierButton;
    public Toggle ConquerNeutralsButton;
    public Toggle TutorialButton;
    public Toggle TestWithBoosterButton;
    public Button BoosterScrollRight;
    public Button BoosterScrollLeft;
    public Slider ChangeTimeSlider;
    public Slider StartTimeSlider;
    public TextMeshProUGUI ChangeTimeSliderText;
    public TextMeshProUGUI StartTimeSliderText;
    /// <summary>
    /// Order is production, attack, speed, storage, defense, as indexed by OnSliderValueChange and
    /// UpdateBaseData; a slider value of 4 maps to the standard node value (100%).
    /// </summary>
    public Slider[] BaseValueSliders;
    /// <summary>
    /// Virus count of the selected non-neutral city, ranging from 0 to that city's Space.
    /// </summary>
    public Slider ValueSlider;
    public TextMeshProUGUI ValueSliderText;

    public bool TestWithBooster = false;
    public bool BaseDataEditFlag = false;

    /// <summary>
    /// Lower bound of ChangeTimeSlider; StartTimeSlider starts at 0.
    /// </summary>
    public int MinBarrierTime = 10;
    /// <summary>
    /// Upper bound of both barrier time sliders.
    /// </summary>
    public int MaxBarrierTime = 40;

    /// <summary>
    /// Transform being dragged; it is non-null from a touch start until a drop or cancel, and while
    /// set no new node can be picked.
    /// </summary>
    private Transform m_dragNode;
    private Camera m_camera;
    /// <summary>
    /// Position restored by OnTouchEnded when the drop fails.
    /// </summary>
    private Vector3 m_oldNodePosition;

    /// <summary>
    /// Node whose data the sliders and toggles edit; null when nothing is selected.
    /// </summary>
    private Node m_currentNode;
    private Node m_oldNode;

    /// <summary>
    /// Reference point for the 10-pixel threshold in OnTouchMoved.
    /// </summary>
    private Vector2 m_startTouchPos;
    /// <summary>
    /// Zero-based page of EditorCardPool shown in the card slots.
    /// </summary>
    private int m_cardPage;

    private SkywardFileBrowser m_fileBrowser;
    readonly string[] m_fileRequesterExtensions = { "bytes" };

    public void Init()
    {
      // Starts a fresh editor level named "unnamed", then hides the card, base-data and per-node
      // controls until a node is selected.
      Game.Instance.Playfield.InitForLevelEditor("unnamed", false, false);
      BaseDataEdit.SetActive(false);
      Cards.SetActive(false);
      ValueSlider.gameObject.SetActive(false);
      DynamicBarrierButton.gameObject.SetActive(false);
      BaseDataEditFlag = false;
      TestWithBooster = TestWithBoosterButton.isOn;
    }

    /// <summary>
    /// Places the node.
    /// </summary>
    /// <param name="_touchPos">Touch position.</param>
    /// <param name="_node">Node.</param>
    public void PlaceNode(Vector2 _touchPos, GameObject _node)
    {
      Vector3 placementPosition;
      // The dragged template's own collider is turned off during the raycast and the overlap test,
      // so neither one hits the template itself.
      var collider = _node.GetComponentInChildren<SphereCollider>();
      collider.enabled = false;
      bool canPlace = this.GetPosition(_touchPos, out placementPosition);
      if(canPlace)
      {
        canPlace = !CheckNodeCollision(_node, placementPosition);
      }
      collider.enabled = true;
      if(!canPlace)
      {
        // The template is reset with true when placement fails and with false after a successful
        // placement.
        _node.GetComponentInChildren<DragHandler>().ResetPosition(true);
        return;
      }

      Node node;
      string nodeName = _node.name;
      if(nodeName.Contains("Player"))
      {
        // The first run of digits in the template name is the player index; for example "Player2"
        // gives PlayerList[2] as the owner of the new city.
        var match = System.Text.RegularExpressions.Regex.Match(nodeName, @"\d+");
        var playerId = int.Parse(match.Value);
        node = ObjectManager.Instance.NodePool.Spawn("City").GetComponent<City>();
        (node as City).Init(Game.Instance.Playfield.PlayerList[playerId], 50.0f, placementPosition, 0.0f, true);
      }
      else
      {
        node = ObjectManager.Instance.NodePool.Spawn("Barrier").GetComponent<Barrier>();
        (node as Barrier).Init(placementPosition, false, 0.0f, 0.0f);
      }

      Game.Instance.Playfield.AddNode(node);
      // Enemy count is recomputed because the new city may add a new computer owner.
      this.UpdateNumberOfEnemies();
      // Selecting the new node shows its sliders at once.
      this.SetCurrentNode(node);
      _node.GetComponentInChildren<DragHandler>().ResetPosition(false);
    }

    public bool DropNode(Vector2 _touchPos, GameObject _node)
    {
      // Uses the same terrain and overlap checks as PlaceNode, but moves the already existing
      // dragged node instead of spawning one.
      Vector3 placementPosition;
      var collider = _node.GetComponentInChildren<SphereCollider>();
      collider.enabled = false;
      bool canPlace = this.GetPosition(_touchPos, out placementPosition);
      if(canPlace)
      {
        canPlace = !this.CheckNodeCollision(_node, placementPosition);
      }
      collider.enabled = true;
      if(!canPlace)
      {
        // On failure m_dragNode stays set, so OnTouchEnded can restore it through
        // SetNewNodePosition(m_oldNodePosition).
        return false;
      }

      // Moves m_dragNode rather than _node; OnTouchEnded passes the dragged object, so both refer
      // to the same node.
      this.SetNewNodePosition(placementPosition);
      return true;
    }

    /// <summary>
    /// Deletes the node.
    /// </summary>
    public void OnDeleteNode()
    {
      if(m_currentNode == null)
      {
        return;
      }

      // The node is deselected and removed from the playfield before the recount, so a deleted
      // city no longer counts as an enemy.
      this.m_currentNode.Select(false);
      Game.Instance.Playfield.RemoveNode(m_currentNode);
      this.UpdateNumberOfEnemies();
      m_currentNode.Destroy();
      // Clearing the field first stops SetCurrentNode from deselecting the destroyed node again;
      // the call still hides the per-node controls and the base-data panel.
      m_currentNode = null;
      this.SetCurrentNode(null);
    }

    /// <summary>
    /// Opens the file requester.
    /// </summary>
    public void OnOpenFileRequester()
    {
      // A second browser window is not opened while one is showing.
      if(m_fileBrowser.IsWindowOpen)
      {
        return;
      }

      // The chosen path is handed to FileRequesterLoadAction.
      m_fileBrowser.OpenFile("Assets/Prefabs/Resources/Levels/", FileRequesterLoadAction, null, m_fileRequesterExtensions);

    }

    /// <summary>
    /// Saves the file requester. 
    /// </summary>
    public void OnSaveFileRequester()
    {
      if(m_fileBrowser.IsWindowOpen)
      {
        return;
      }

      // The chosen path, without extension, is handed to FileRequesterSaveAction.
      m_fileBrowser.SaveFile("Assets/Prefabs/Resources/Levels/", FileRequesterSaveAction, null, m_fileRequesterExtensions);
    }

    /// <summary>
    /// Wird aus dem InputField aufgerufen,
    /// nachdem das Level-Namen geändert wurde
    /// </summary>
    public void OnNameChanged()
    {
      // Also called by FileRequesterLoadAction after it fills InputField, which pushes the loaded
      // name back into the playfield and the button label.
      Game.Instance.Playfield.LevelName = InputField.text;
      ChangeNameButton.GetComponentInChildren<TextMeshProUGUI>(true).text = InputField.text;
      InputField.gameObject.SetActive(false);
      ChangeNameButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// Wird aus dem Name-Button aufgerufen,
    /// der den Namen des Levels anzeigt
    /// </summary>
    public void OnChangeName()
    {
      InputField.gameObject.SetActive(true);
      ChangeNameButton.gameObject.SetActive(false);
    }

    public void OnTestLevel()
    {
      // The current layout is written to a fixed TestLevel.bytes path before the state switch.
      Game.Instance.Playfield.SaveLevel("Assets/Prefabs/Resources/Levels/TestLevel.bytes");
      Game.Instance.GameFsm.SetState(Game.STATE_TEST_LEVEL);  
    }

    public void OnDynamicBarrier()
    {
      // Expects a selected barrier; any other node type throws.
      if(this.m_currentNode.GetType() != typeof(Barrier))
      {
        throw new System.ApplicationException("no barrier node selected!");
      }
      ((Barrier)m_currentNode).SetDynamic(this.DynamicBarrierButton.isOn);
      ValueSlider.gameObject.SetActive(false);
      // The time sliders are visible only while the barrier is dynamic.
      StartTimeSlider.gameObject.SetActive(DynamicBarrierButton.isOn);
      ChangeTimeSlider.gameObject.SetActive(DynamicBarrierButton.isOn);
      // Writes the current slider times into the barrier right away.
      this.ChangeBarrierSliders();
    }

    public void OnBackToMainMenu()
    {
      Game.Instance.GameFsm.SetState(Game.STATE_MAIN_MENU);
    }

    public void OnChangeTerrain()
    {
      // Rotation is reset to 0 before the next terrain is chosen, so the new terrain starts
      // unrotated.
      Game.Instance.Playfield.SetTerrainRotation(0.0f);
      Game.Instance.Playfield.SetNextTerrain();
    }

    public void OnChangeTerrainRotation()
    {
      float rotation = Game.Instance.Playfield.TerrainRotation;
      // Steps of 10 degrees that wrap around; 350 becomes 360 % 360 = 0.
      rotation += 10.0f;
      rotation %= 360.0f;
      Game.Instance.Playfield.SetTerrainRotation(rotation);
    }

    public void OnChangeTerrainColor()
    {
      int color = Game.Instance.Playfield.TerrainColorId;
      // Wraps after the last id; 4 becomes 5 % 5 = 0.
      ++color;
      color %= MAX_TERRAIN_COLOR;
      Game.Instance.Playfield.SetTerrainColor(color);
    }

    public void OnTestWithBooster()
    {
      TestWithBooster = this.TestWithBoosterButton.isOn;
    }

    public void OnCardSelectorSelection()
    {
      // NameInput takes the old active state of Cards, so opening the card list hides the name
      // input and closing it shows the input again.
      this.NameInput.SetActive(this.Cards.activeSelf);
      this.Cards.SetActive(!this.Cards.activeSelf);
      if(Cards.activeSelf)
      {
        // The card list and the base-data panel are never shown together.
        BaseDataEdit.SetActive(false);
        this.ShowCards(Cards);
      }
    }

    public void OnBoosterScrollLeft()
    {
      this.ScrollCards(-1);
    }

    public void OnBoosterScrollRight()
    {
      this.ScrollCards(1);
    }

    /// <summary>
    /// Fills the card slots below the list with the current page of the editor's cards
    /// </summary>
    /// <param name="_list">Cards of the editor or the test level's card list</param>
    public void ShowCards(GameObject _list)
    {
      // Cards are taken in the enumeration order of EditorCardPool.Values.
      var cards = new List<CardData>(GachaManager.Instance.EditorCardPool.Values);
      PlayCardHandler[] slots = _list.GetComponentsInChildren<PlayCardHandler>(true);
      for(int i = 0; i < slots.Length; i++)
      {
        // Slot i shows card page*slots+i; with 4 slots, page 2 shows cards 8 to 11.
        int index = m_cardPage * slots.Length + i;
        // Slots past the end of the pool are hidden and given null.
        slots[i].gameObject.SetActive(index < cards.Count);
        slots[i].SetNextCard(index < cards.Count ? cards[index] : null);
      }
    }

    public void OnBaseDataEdit()
    {
      // The panel can only be toggled while a node is selected.
      if(m_currentNode == null)
      {
        return;
      }

      BaseDataEditFlag = !BaseDataEditFlag;
      BaseDataEdit.SetActive(BaseDataEditFlag);
      if(!BaseDataEdit.activeSelf)
      {
        return;
      }

      // Opening the panel closes the card list and loads the sliders from the selected node.
      this.Cards.SetActive(false);
      this.UpdateBaseData();
    }

    /// <summary>
    /// Wird aus den Slidern des Level-Editors aufgerufen,
    /// z.B. dem Slider, der die Anzahl der Viren im Node einstellt
    /// </summary>
    /// <param name="_sliderName">Slider name.</param>
    public void OnSliderValueChange(string _sliderName)
    {
      // The virus-count and change-time sliders are handled by their own helpers and skip the
      // base-data recalculation below.
      if(_sliderName == "SliderVirusCount")
      {
        this.ChangeVirusSlider();
        return;
      }

      if(_sliderName == "SliderChangeTime")
      {
        this.ChangeBarrierSliders();
        return;
      }

      switch(_sliderName)
      {
        case "SliderProduction":
        // Each base value uses the factor max(v/4, 0.1), where v is the slider value. Production
        // divides the standard speed by this factor, so a higher slider gives a lower stored
        // value. With v=6 the factor is 1.5 and the label reads PRD:150%. With v=0 the factor is
        // 0.1 and the label reads PRD:10%.
        m_currentNode.Data.OrigProdSpeed = 
          ObjectManager.Instance.StandardNodeData.ProdSpeed / Mathf.Max((this.BaseValueSliders[0].value / 4.0f), 0.1f);
        BaseValueSliders[0].GetComponentInChildren<TextMeshProUGUI>(true).text =
          "PRD:" + (int)Math.Round(ObjectManager.Instance.StandardNodeData.ProdSpeed / m_currentNode.Data.OrigProdSpeed * 100.0f) + "%";
        break;
        case "SliderAttack":
        // With v=2 the factor is 0.5, so attack is half the standard value and the label reads
        // ATK:50%.
        m_currentNode.Data.OrigAttack =
          Mathf.Max((this.BaseValueSliders[1].value  / 4.0f), 0.1f) * ObjectManager.Instance.StandardNodeData.Attack;
        BaseValueSliders[1].GetComponentInChildren<TextMeshProUGUI>(true).text = 
          "ATK:" + (int)Math.Round(m_currentNode.Data.OrigAttack / ObjectManager.Instance.StandardNodeData.Attack * 100.0f) + "%";
        break;
        case "SliderSpeed":
        // One slider drives two values: line speed is multiplied by the factor and send speed is
        // divided by it. The label is computed from line speed only.
        m_currentNode.Data.OrigLineSpeed = 
          ObjectManager.Instance.StandardNodeData.LineSpeed * Mathf.Max((this.BaseValueSliders[2].value / 4.0f), 0.1f);
        m_currentNode.Data.OrigSendSpeed =
          ObjectManager.Instance.StandardNodeData.SendSpeed / Mathf.Max((this.BaseValueSliders[2].value / 4.0f), 0.1f);
        BaseValueSliders[2].GetComponentInChildren<TextMeshProUGUI>(true).text = 
          "SPD:" + (int)Math.Round(m_currentNode.Data.OrigLineSpeed / ObjectManager.Instance.StandardNodeData.LineSpeed * 100.0f) + "%";
        break;
        case "SliderStorage":
        // Storage is truncated to an int and the label is computed from the truncated value; for
        // example, standard Space 100 with v=5 gives 125 and STG:125%.
        m_currentNode.Data.OrigSpace =  (int)(ObjectManager.Instance.StandardNodeData.Space * Mathf.Max((this.BaseValueSliders[3].value / 4.0f), 0.1f));
        BaseValueSliders[3].GetComponentInChildren<TextMeshProUGUI>(true).text = 
          "STG:" + (int)Math.Round(((float)m_currentNode.Data.OrigSpace / (float)ObjectManager.Instance.StandardNodeData.Space) * 100.0f) + "%";
        break;
        case "SliderDefense":
        m_currentNode.Data.OrigDefense = 
          ObjectManager.Instance.StandardNodeData.Defense * Mathf.Max((this.BaseValueSliders[4].value / 4.0f), 0.1f);
        BaseValueSliders[4].GetComponentInChildren<TextMeshProUGUI>(true).text = 
          "DEF:" + (int)Math.Round(m_currentNode.Data.OrigDefense / ObjectManager.Instance.StandardNodeData.Defense * 100.0f) + "%";
        break;
      }
      // Recomputes the derived values. The virus slider maximum then follows the new Space, and
      // the count is written back to the city again.
      m_currentNode.Data.RecalulateValues();
      this.ValueSlider.maxValue = m_currentNode.Data.Space;
      this.ChangeVirusSlider();
    }

    public void OnTutorialLevel()
    {
      Game.Instance.Playfield.Tutorial = this.TutorialButton.isOn;
    }

    public void OnConquerNeutralNodes()
    {
      Game.Instance.Playfield.ConquerNeutrals = this.ConquerNeutralsButton.isOn;
    }

    #region Unity Callbacks

    void Awake()
    {
      // The file browser is looked up once here; Update and the file requester methods use it.
      m_fileBrowser = this.GetComponentInChildren<SkywardFileBrowser>();
    }

    void Update()
    {
      if(Game.Instance.GameFsm.GetState() != Game.STATE_LEVEL_EDIT)
      {
        return;
      }

      // Camera zoom is suspended while the file browser window is open.
      if(m_fileBrowser.IsWindowOpen)
      {
        return;
      }

      m_camera.GetComponent<GameCamera>().Zoom();
    }

    void OnEnable()
    {
      // Runs each time the editor is enabled, as do the handler subscriptions that follow, which
      // OnDisable removes again.
      UnityEngine.Camera.main.GetComponent<GameCamera>().SetCurrentCamDistance();

      // Points the static StatusBar of PlayCardHandler at this editor's status bar.
      PlayCardHandler.StatusBar = this.GetComponent<StatusBar>();

      EasyTouch.On_TouchStart += OnTouchBegin;
      EasyTouch.On_TouchDown += OnTouchMoved;
      EasyTouch.On_TouchUp += OnTouchEnded;
      EasyTouch.On_Cancel += OnTouchCancelled;

      // Multi-touch is off while the editor is active; OnDisable turns it back on.
      Input.multiTouchEnabled = false;
    }

    void OnDisable()
    {
      EasyTouch.On_TouchStart -= OnTouchBegin;
      EasyTouch.On_TouchDown -= OnTouchMoved;
      EasyTouch.On_TouchUp -= OnTouchEnded;
      EasyTouch.On_Cancel -= OnTouchCancelled;
      Input.multiTouchEnabled = true;

      // The camera reset is skipped when no main camera exists.
      if(Camera.main != null)
      {
        UnityEngine.Camera.main.GetComponent<GameCamera>().ResetCameraPosition();
      }
    }

    void UpdateBaseData()
    {
      if(m_currentNode == null)
      {
        return;
      }

      if(this.BaseDataEditFlag)
      {
        BaseDataEdit.SetActive(true);
      }

      // Inverse of the mappings in OnSliderValueChange: slider = ratio * 4. An attack of 1.5 times
      // standard sets slider 1 to 6. Production uses standard/orig because it is stored inversely.
      BaseValueSliders[0].value = ObjectManager.Instance.StandardNodeData.ProdSpeed / m_currentNode.Data.OrigProdSpeed * 4.0f;
      BaseValueSliders[1].value = m_currentNode.Data.OrigAttack / ObjectManager.Instance.StandardNodeData.Attack * 4.0f;
      BaseValueSliders[2].value = m_currentNode.Data.OrigLineSpeed / ObjectManager.Instance.StandardNodeData.LineSpeed * 4.0f;
      BaseValueSliders[3].value = ((float)m_currentNode.Data.OrigSpace / (float)ObjectManager.Instance.StandardNodeData.Space) * 4.0f;
      BaseValueSliders[4].value = m_currentNode.Data.OrigDefense / ObjectManager.Instance.StandardNodeData.OrigDefense * 4.0f;
    }

    void UpdateNumberOfEnemies()
    {
      // Counts distinct owners that are neither neutral nor human; cities owned by players 2, 2
      // and 3 give 2.
      var cities = Game.Instance.Playfield.CityList;
      var players = new HashSet<int>();
      foreach(var city in cities)
      {
        if(city.Owner.IsNeutral() || city.Owner.IsHuman())
        {
          continue;
        }

        players.Add(city.Owner.Id);
      }

      Game.Instance.Playfield.NumEnemies = players.Count;
    }

    void ChangeVirusSlider()
    {
      // The slider is active only for a selected non-neutral city, which makes the City cast below
      // valid.
      if(!this.ValueSlider.gameObject.activeSelf)
      {
        return;
      }

      // The label reads count/max, for example "30/50".
      this.ValueSliderText.text = "" + (int)this.ValueSlider.value + "/" + this.ValueSlider.maxValue;
      ((City)m_currentNode).Container.VirusCount = (int)this.ValueSlider.value;
    }

    void ChangeBarrierSliders()
    {
      // A selected city leaves the barrier controls untouched.
      if(this.m_currentNode.GetType() != typeof(Barrier))
      {
        return;
      }

      // Both slider values are truncated to whole seconds before they are shown and stored.
      this.ChangeTimeSliderText.text = "" + (int)this.ChangeTimeSlider.value + " Seconds";
      this.StartTimeSliderText.text = "" + (int)this.StartTimeSlider.value + " Seconds";
      ((Barrier)m_currentNode).Data.StartTime = (int)this.StartTimeSlider.value;
      ((Barrier)m_currentNode).Data.ChangeTime = (int)this.ChangeTimeSlider.value;
      ((Barrier)m_currentNode).NodeUI.BarrierProgress.MaxValue = ((Barrier)m_currentNode).Data.ChangeTime;
    }

    void ScrollCards(int _direction)
    {
      int slots = Cards.GetComponentsInChildren<PlayCardHandler>(true).Length;
      // The number of pages is the card count divided by the slot count, rounded up; 10 cards in 4
      // slots give 3 pages.
      int pages = (GachaManager.Instance.EditorCardPool.Count + slots - 1) / slots;
      // Adding pages before the modulo makes -1 from page 0 wrap to the last page, for example (0
      // - 1 + 3) % 3 = 2.
      m_cardPage = (m_cardPage + _direction + pages) % pages;
      this.ShowCards(Cards);
    }

    bool CheckNodeCollision(GameObject _node, Vector3 _pos)
    {
      Playfield playfield = Game.Instance.Playfield;
      // The first MeshCollider and BoxCollider under the playfield are turned off, so the sphere
      // test only sees other colliders, such as placed nodes.
      MeshCollider meshCollider = playfield.GetComponentInChildren<MeshCollider>();
      BoxCollider boxCollider = playfield.GetComponentInChildren<BoxCollider>();

      meshCollider.enabled = false;
      boxCollider.enabled = false;
      // Returns true if anything overlaps a sphere with the template collider's radius at the
      // target point.
      bool intersect = Physics.CheckSphere(_pos, _node.GetComponentInChildren<SphereCollider>().radius);
      meshCollider.enabled = true;
      boxCollider.enabled = true;
      return intersect;
    }

    #endregion

    #region Implementation

    public void Start()
    {
      // The cached camera is used by GetPosition, OnTouchMoved and Update.
      this.m_camera = Camera.main;

      // Node-Farbe zuweisen
      for(int i = 1; i < Playfield.MAX_PLAYERS; i++)
      {
        // Player colors start at index 1, so ContainerRenderers[0] gets PlayerColors[1].
        ContainerRenderers[i - 1].material.SetColor("_ColorA", GraphicManager.Instance.PlayerColors[i]);
      }

      for(int i = 0; i < this.NodeRenderers.Length; ++i)
      {
        NodeRenderers[i].material.SetColor("_AddColor", GraphicManager.Instance.PlayerColors[i / 4 + 1]);
      }
    }

    /// <summary>
    /// Lädt das angeklickte Level
    /// </summary>
    /// <param name="_output">File path output</param>
    private void FileRequesterLoadAction(string[] _output)
    {
      Playfield playfield = Game.Instance.Playfield;
      // The playfield is torn down and rebuilt at full screen size before the file is loaded into
      // it.
      playfield.Destroy();
      playfield.Init(0, 0, Screen.width, Screen.height, 1.0f);
      playfield.InitForLevelEditor("unnamed", false, false);

      // Dateiname extrahieren
      string levelName = _output[0].Substring(_output[0].LastIndexOf("/") + 1);
      playfield.LoadLevel("Levels/" + levelName);
      // The enemy count and the level toggles are refreshed from the loaded level.
      this.UpdateNumberOfEnemies();
      InputField.text = playfield.LevelName;
      this.LevelNameLabel.text = playfield.LevelName;
      this.TutorialButton.isOn = playfield.Tutorial;
      this.ConquerNeutralsButton.isOn = playfield.ConquerNeutrals;
      this.OnNameChanged();
    }

    private void FileRequesterSaveAction(string[] _output)
    {
      // The browser returns the path without extension, so ".bytes" is appended here.
      Game.Instance.Playfield.SaveLevel(_output[0] + ".bytes");
      // Nodes and game UI are hidden before the screenshot coroutine runs; SaveScreen shows them
      // again when it ends.
      Nodes.SetActive(false);
      GameUI.Instance.HideUI(true);
      // The screenshot is named after the level name label, not after the chosen file name.
      StartCoroutine(this.SaveScreen(this.LevelNameLabel.text));
    }

    System.Collections.IEnumerator SaveScreen(string _name)
    {
      // Waits until the frame without the hidden UI is fully rendered, so ReadPixels captures it.
      yield return new WaitForEndOfFrame();
      int width = Screen.width; 
      int height = Screen.height;
      Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);

      tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
      tex.Apply();

      float aspectRatio = (float)height / (float)width;

      // Scales the capture to a width of 256 and keeps the aspect ratio; 1920x1080 becomes
      // 256x144.
      TextureScale.Bilinear(tex, 256, (int)(256f * aspectRatio));

      byte[] jpgbytes = tex.EncodeToJPG(100);
      // Spaces are removed from the name, so "My Level" is written as PI_MyLevel.jpg.
      System.IO.File.WriteAllBytes("Assets/Prefabs/Sprites/Screenshots/PI_" + _name.Replace(" ", string.Empty) + ".jpg", jpgbytes);
      UnityEngine.Object.Destroy(tex);
      GameUI.Instance.HideUI(false);
      Nodes.SetActive(true);
    }

    private void SetNewNodePosition(Vector3 _pos)
    {
      // Places the node and ends the drag by clearing m_dragNode.
      m_dragNode.localPosition = _pos;
      m_dragNode = null;
    }

    /// <summary>
    /// Gets the position on the terrain below the touch position.
    /// </summary>
    /// <returns>true if the terrain was hit</returns>
    /// <param name="_touchPos">Touch position.</param>
    /// <param name="_pos">Position.</param>
    private bool GetPosition(Vector2 _touchPos, out Vector3 _pos)
    {
      // The ray hits any enabled collider, so callers turn off the moving node's collider first.
      Ray ray = m_camera.ScreenPointToRay(_touchPos);
      RaycastHit hitInfo = new RaycastHit();
      if(!Physics.Raycast(ray, out hitInfo))
      {
        // On a miss the out value is zero and the result is false.
        _pos = Vector3.zero;
        return false;
      }
      _pos = hitInfo.point;
      return true;
    }

    private void OnTouchBegin(Gesture _gesture)
    {
      // Touches that start over UI, or during a running drag, are ignored.
      if(EasyTouch.IsFingerOverUIElement(_gesture.fingerIndex))
      {
        return;
      }
      if(m_dragNode != null)
      {
        return;
      }

      Node node = this.PickNode(_gesture.GetCurrentPickedObject(false));
      // A touch on empty space (null node) still clears the previous selection before returning.
      if(!this.SetCurrentNode(node))
      {
        return;
      }

      // Only cities open the node-info status bar, which also hides the name input; barriers are
      // dragged without it.
      if(node.GetType() == typeof(City))
      {
        this.GetComponent<StatusBar>().SetStatusBarType(StatusBar.StatusBarType.NODE_INFO, node);
        this.GetComponent<StatusBar>().ToggleStatusBar(true);
        NameInput.SetActive(false);
      }

      // The start position and the touch point are stored for OnTouchEnded and for the drag
      // threshold.
      m_dragNode = m_currentNode.transform;
      m_oldNodePosition = m_dragNode.localPosition;
      m_startTouchPos = _gesture.position;
    }

    private void OnTouchCancelled(Gesture _gesture)
    {
      // Clears the selection and the drag state; the node keeps the position it had when the touch
      // was cancelled.
      this.SetCurrentNode(null);
      m_dragNode = null;
    }

    /// <summary>
    /// Sets the current node
    /// </summary>
    /// <returns>true if node has data that can be edited</returns>
    /// <param name="_node">Node.</param>
    private bool SetCurrentNode(Node _node)
    {
      // The previous node is deselected, and both per-type controls are hidden before the branch
      // below shows the ones that fit the new node.
      m_oldNode = m_currentNode;
      if(m_oldNode != null)
      {
        m_oldNode.Select(false);
      }
      this.ValueSlider.gameObject.SetActive(false);
      this.DynamicBarrierButton.gameObject.SetActive(false);
      m_currentNode = _node;

      if(m_currentNode == null)
      {
        // With no node selected, the base-data panel is closed as well.
        this.BaseDataEdit.SetActive(false);
        return false;
      }

      if(_node.GetType() == typeof(Barrier))
      {
        this.DynamicBarrierButton.gameObject.SetActive(true);
        this.DynamicBarrierButton.isOn = ((Barrier)_node).Data.DynamicBarrier;
        this.StartTimeSlider.gameObject.SetActive(DynamicBarrierButton.isOn);
        this.ChangeTimeSlider.gameObject.SetActive(DynamicBarrierButton.isOn);
        // Slider ranges are set before the values, because a Unity Slider clamps its value to its
        // current range.
        ChangeTimeSlider.maxValue = StartTimeSlider.maxValue = MaxBarrierTime;
        ChangeTimeSlider.minValue = MinBarrierTime;
        StartTimeSlider.minValue = 0.0f;
        float changeTime = _node.Data.ChangeTime;
        float startTime = _node.Data.StartTime;
        this.ChangeTimeSlider.value = changeTime;
        this.StartTimeSlider.value = startTime;
        // Stores the slider times in the barrier and updates their labels.
        this.OnSliderValueChange("SliderChangeTime");
      }
      else
      {
        // Every node that is not a Barrier is treated as a City.
        City city = (City)_node;
        bool neutral = city.Owner.IsNeutral();
        ValueSlider.gameObject.SetActive(!neutral);
        if(!neutral)
        {
          int virusCount = (int)city.Container.VirusCount;
          this.ValueSlider.minValue = 0.0f;
          this.ValueSlider.maxValue = city.Data.Space;
          // Set with false updates the value without firing onValueChanged; the call below then
          // updates the label and the city.
          this.ValueSlider.Set(virusCount, false);
        }
        this.OnSliderValueChange("SliderVirusCount");
        this.UpdateBaseData();
      }
      // The selected node is highlighted with the pick color.
      m_currentNode.Select(true, Game.PickSelectionColor);
      return true;
    }

    private void OnTouchMoved(Gesture _gesture)
    {
      if(m_dragNode == null)
      {
        return;
      }
      if(EasyTouch.IsFingerOverUIElement(_gesture.fingerIndex))
      {
        return;
      }
      // mindestens 10 Pixel muss der Node schon bewegt werden
      // um einfache Berührungen auszuführen!
      if(LORVIVIOLib.utility.Math.Distance(_gesture.position.x, _gesture.position.y, m_startTouchPos.x, m_startTouchPos.y) > 10.0f)
      {
        Vector3 position;
        SphereCollider touchCollider = m_dragNode.GetComponentInChildren<SphereCollider>();
        // The node's own collider is turned off so the ray hits what lies beneath the node. When
        // nothing is hit, the node follows ScreenToWorldPoint3D of the finger.
        touchCollider.enabled = false;
        m_dragNode.localPosition = GetPosition(_gesture.position, out position) ? position : m_camera.ScreenToWorldPoint3D(_gesture.position);
        touchCollider.enabled = true;
      }
    }

    private void OnTouchEnded(Gesture _gesture)
    {
      if(m_dragNode == null)
      {
        return;
      }
      // A release over a UI element is ignored, and m_dragNode stays set.
      if(EasyTouch.IsFingerOverUIElement(_gesture.fingerIndex))
      {
        return;
      }

      if(!this.DropNode(_gesture.position, m_dragNode.gameObject))
      {
        // A failed drop puts the node back at its start position and ends the drag.
        SetNewNodePosition(m_oldNodePosition);
      }
      // The status bar closes and the name input reappears after every drop, whether it succeeds
      // or fails.
      this.GetComponent<StatusBar>().ToggleStatusBar(false);
      NameInput.SetActive(true);
    }

    private Node PickNode(GameObject _pickedGameObject)
    {
      // Returns null when nothing was picked or when the picked object has no Node component.
      if(_pickedGameObject == null)
      {
        return null;
      }
      return _pickedGameObject.GetComponent<Node>();
    }

    #endregion
  }
}
