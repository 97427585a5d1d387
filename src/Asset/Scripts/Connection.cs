using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;
using LORVIVIOLib.FSM;
using Vectrosity;
using DarkTonic.MasterAudio;
using LORVIVIOLib.utility;

namespace TorvaTec {
  public class Connection : MonoBehaviour {

    #region Constants

    // main states
    public static readonly int STATE_INIT = 0;
    public static readonly int STATE_BEING_ESTABLISHED = 1;
    public static readonly int STATE_ESTABLISHED = 2;
    public static readonly int STATE_BEING_KILLED = 3;
    public static readonly int STATE_BEING_COUNTERED = 4;
    public static readonly int STATE_ESTABLISHED_COUNTERED = 5;
    public static readonly int STATE_KILLED = 6;    

    public static readonly Color LINE_COLOR_CUT = new Color(0.1f, 0.1f, 0.1f, 1.0f);   
    public static readonly Color LINE_COLOR_INVALID = new Color(1.0f, 0.05f, 0.05f, 1.0f);

    public static readonly string[] PLAYER_MATERIAL_NAMES = {"NEUTRAL", "PLAYER1", "PLAYER2", "PLAYER3", "PLAYER4", "PLAYER5"};

    public static readonly float NO_POWER_THRESHOLD = 2.0f;
    public static readonly float ARROW_SIZE = 10.0f;
    public static readonly float ARROW_ANGLE = 45.0f;
    public static readonly float LINE_WIDTH = 35.0f;
    public static readonly float SPEED_MULTIPLIER = 0.1f; 

    public const float LINE_ALPHA = 1.0f;
    #endregion

    #region members
    public float LightningPossiblity = 0;
    public Texture LineTexture;
    public Material LineMaterial;
    public Transform DirectionIndicator;

    #region Public properties
    public City StartCity {
      get;
      private set;
    }
    public City EndCity {
      get;
      private set;
    }
    public float ConLength {
      get;
      private set;
    }
    public bool Supported {
      get;
      set;
    }
    public Connection CounterConnection {
      get;
      private set;
    }

    public Vector3 StartPoint {
      get {
        return m_startPoint;
      }
    }

    public Vector3 EndPoint {
      get {
        return m_endPoint;
      }
    }

    public int Priority {
      get;
      set;
    }
    #endregion

    #region member variables
    bool m_beingEstablished = false;
    bool m_beingKilled = false;
    bool m_beingDestroyed = false;
    List<Virus> m_virusList;

    Vector3 m_startPoint;
    Vector3 m_endPoint;

    Vector3 m_current;
    VectorLine m_line;
    Tweener m_lineTween;
    FSM m_lineFsm;
    Vector3 m_directionVector = new Vector3(0.35f, 0.35f, 0.0f);

    float m_tweenLength;
    #endregion
    #endregion
    #region Public member functions

    public int NumVirusAlive() {
      return m_virusList.Count;
    }

    // checks whether the connection is alive, i.e. background is white
    public bool IsEstablished() {
      // Both the plain and the countered established states count as established.
      return m_lineFsm.GetState() == STATE_ESTABLISHED ||
        m_lineFsm.GetState() == STATE_ESTABLISHED_COUNTERED;
    }
    // checks whether the connection is currently being countered
    public bool IsBeingCountered() {
      return m_lineFsm.GetState() == STATE_ESTABLISHED_COUNTERED;
    }

    public int GetState() {
      return m_lineFsm.GetState();
    }    
    
    /// <summary>
    /// This only sets flags. The FSM moves to being-killed on its next Update, and killing twice
    /// throws.
    /// </summary>
    public void Kill() {
      if (m_lineFsm.GetState() == STATE_KILLED) {
        throw new System.ApplicationException("a killed connection, cannot be killed again!"); 
      }

      m_beingKilled = true;
      m_beingEstablished = false;
    }

    // preallocates all gamebojects, this is done to have a constant memory allocation
    public void Awake() {
      m_virusList = new List<Virus>();

      m_startPoint = default(Vector2);
      m_endPoint = default(Vector2);

      // deactive gameobject, first time initialization
      gameObject.SetActive(false);

      // create vectorline with two points and add it to children
      m_line = new VectorLine("con", new List<Vector3>{m_startPoint, m_endPoint}, LINE_WIDTH);
      // The line is created once here and reused for every later Init of the pooled connection.
      m_line.Draw3DAuto();
      m_line.rectTransform.SetParent(transform);

      InitStateMachine();
    }

    // Init the connection from city to city
    public void Init(City _startCity, City _endCity, Connection _counterConnection) {
      // check whether connection is still alive
      if (m_lineFsm.GetState() != STATE_KILLED) {
        // Init is only allowed on a killed (pooled) connection.
        throw new System.ApplicationException("connection is still alive!"); 
      }
      StartCity = _startCity;
      EndCity = _endCity;

      // A null counter leaves CounterConnection at the null that StateKilled set.
      if (_counterConnection) {
        CounterConnection = _counterConnection;
      }

      m_lineFsm.SetState(STATE_INIT);
    }

    // destroys the connection
    public void Destroy() {
      // The flag must be set before the state change, so that leaving the established-countered
      // state does not start a new tween toward the end city; StateKilled clears it again.
      m_beingDestroyed = true;
      m_lineFsm.SetState(STATE_KILLED);
    }

    public void Update() {
      // update fsm first
      m_lineFsm.Update();
      // The indicator's z scale follows the drawn length, and 0.35 keeps x and y visible at length
      // zero.
      DirectionIndicator.localScale = Vector3.forward * Vector3.Magnitude(m_current - m_startPoint) + m_directionVector;

      // clean up connection when the game has been reseted
      if (!Game.Instance.IsPlayingOrPaused() && m_beingKilled) {
        Destroy();
      }
    }

    public void AddCounter(Connection _counter) {
      if (CounterConnection != null) {
        throw new System.ApplicationException("counter is already set!"); 
      }
      CounterConnection = _counter;
    }

    public void RemoveCounter() {
      CounterConnection = null;
    }

    // add one virus to the connection
    public void AddVirus() {
      var virus = ObjectManager.Instance.VirusPool.Spawn("Virus").GetComponent<Virus>();

      // init the position of the virus at start point
      virus.Init(this, StartCity.Data.Attack);
      m_virusList.Add(virus);
    }

    // remove one virus from the front of the connection
    public void RemoveFrontVirus(Virus _virus) {
      // check whether list is actually empty
      if (m_virusList.Count == 0) {
        throw new System.ApplicationException("wanted to kill a virus, but the list is empty");
      }

      // remove virus from the list
      if (!m_virusList.Remove(_virus)) {
        throw new System.ApplicationException("wanted to kill a virus which is not in the list");
      }
    }

    // attacks the front most virus (closest to the target)
    public float AttackFrontVirus(float _attackVirus) {
      // if there are no virus, then the full amount
      // will be transfered to the target
      if (m_virusList.Count == 0) {
        // With no virus on the line, the whole attack passes on to the target.
        return _attackVirus;
      }

      int numOfVirus = m_virusList.Count;
      // check which virus is at the front
      var minDist = float.MaxValue;
      var frontMostVirus = m_virusList[0];

      for (int i = 0; i < numOfVirus; i++) {
        var aVirus = m_virusList[i];
        // The front virus is the one with the smallest Manhattan distance to its target. Ties keep
        // the earlier list entry.
        var dist = Math.DistanceManhatten(aVirus.transform.position, aVirus.Target);
        // for now compare position to last target, might compare with next elements latter
        if (dist < minDist) {
          minDist = dist;
          frontMostVirus = aVirus;
        }
      }

      // attack the virus
      float overheadVirus = 0.0f;

      // Example: health 3 and attack 5 kill the virus and return 2 to pass on. Health 5 and attack
      // 3 leave 2 health and return 0.
      if (frontMostVirus.Health <= _attackVirus) {
        // virus will be destroyed
        // calculate overhead and in the end pass it to the target
        overheadVirus = _attackVirus - frontMostVirus.Health;
        frontMostVirus.Kill();
      } else {
        frontMostVirus.Health -= _attackVirus;
      }
      return overheadVirus;
    }

    // apply the virus to the end or start city
    // according to the _backwards parameter
    public void ApplyToContainer(Virus _virus, bool _backwards = false) {
      // first we check the owners of the connection
      int startId = StartCity.Owner.Id;
      int endId = EndCity.Owner.Id;

      // if territory has only been lost, then the owner is also neutral
      // in this case check whether new owner is set to the same player
      // as the start city has
      if (EndCity.NewOwner != null) {
        endId = EndCity.NewOwner.Id;
      }

      // if start and end player city are same, mean increase city size
      if (startId == endId) {
        if (_backwards) {
          StartCity.Container.AddVirus(1.0f);
        } else {
          EndCity.Container.AddVirus(1.0f);
        }
      } else if (!EndCity.Owner.IsNeutral()) {
        // if we are not backwards, the virus are attacking
        // if they are backwards, they are not attacking
        if (!_backwards) {
          EndCity.Container.Attack(_virus, this, StartCity);
        }
      } else {
        // it's a neutral city, so start city could potentially take it over
        // if it also is not backwards
        if (!_backwards) {
          EndCity.Container.TakeOver(_virus, this, StartCity);
        }
      }
    }

    // attacks a virus of the given connection currently being in the countered state
    public void AttackCounterVirus(Virus _virus) {
      if (CounterConnection != null) {
        var numVirusAlive = CounterConnection.NumVirusAlive();
        // If the front virus survives, AttackFrontVirus returns 0 and the loop ends. Otherwise the
        // leftover health carries over to the next front virus.
        while (numVirusAlive > 0 && _virus.Health > 0.0f) {
          _virus.Health = CounterConnection.AttackFrontVirus(_virus.Health);
          numVirusAlive = CounterConnection.NumVirusAlive();
        }
      }
    }

    // restarts the running line tween with the current line speed
    public void ResetConnectionSpeed() {
      // With no running tween, the line is already at its end point, so there is nothing to
      // rescale.
      if (m_lineTween == null || m_lineFsm.GetState() == STATE_BEING_KILLED || IsBeingCountered()) {
        // connection is already established, being killed or holding its counter point
        return;
      }

      ResetLineTween();
      CalculatePositions();

      // caculate time with the remaning distance
      var time = m_tweenLength / (StartCity.Data.LineSpeed * SPEED_MULTIPLIER);
      // set the tween
      m_lineTween = DOTween.To(() => m_current, 
        (_value) => {m_current = _value;}, m_endPoint, time)
        .OnComplete(ConnectionEstablished)
        .OnUpdate(UpdateLines)
        .SetId("connection");
    }

    #endregion

    #region private member functions
    // init the state machine
    void InitStateMachine() {
      m_lineFsm = new FSM("Connection", false);
      m_lineFsm.AddState(STATE_INIT, StateInit, "Killed", true);
      m_lineFsm.AddTransition(
        STATE_INIT, TransitionIsBeingEstablished, STATE_BEING_ESTABLISHED);

      m_lineFsm.AddState(STATE_KILLED, StateKilled, "Killed", true);
      m_lineFsm.AddState(STATE_BEING_ESTABLISHED, StateBeingEstablished, "BeingEstablished", true);
      m_lineFsm.AddTransition(
        STATE_BEING_ESTABLISHED, TransitionIsBeingKilled, STATE_BEING_KILLED);
      m_lineFsm.AddTransition(
        STATE_BEING_ESTABLISHED, TransitionIsBeingCountered, STATE_BEING_COUNTERED);
      m_lineFsm.AddTransition(
        STATE_BEING_ESTABLISHED, TransitionIsEstablished, STATE_ESTABLISHED);

      m_lineFsm.AddState(STATE_BEING_COUNTERED, StateBeingCountered, "BeingCountered", true);
      m_lineFsm.AddTransition(
        STATE_BEING_COUNTERED, TransitionIsBeingKilled, STATE_BEING_KILLED);
      m_lineFsm.AddTransition(
        STATE_BEING_COUNTERED, TransitionIsCounterKilled, STATE_BEING_ESTABLISHED);
      m_lineFsm.AddTransition(
        STATE_BEING_COUNTERED, TransitionIsEstablished, STATE_ESTABLISHED_COUNTERED);

      m_lineFsm.AddState(STATE_ESTABLISHED_COUNTERED, StateEstablishedCountered, "EstablishedCountered", true);
      m_lineFsm.AddTransition(
        STATE_ESTABLISHED_COUNTERED, TransitionIsBeingKilled, STATE_BEING_KILLED);
      m_lineFsm.AddTransition(
        STATE_ESTABLISHED_COUNTERED, TransitionIsCounterKilled, STATE_BEING_ESTABLISHED);

      m_lineFsm.AddState(STATE_ESTABLISHED, StateEstablished, "Established", true);
      m_lineFsm.AddTransition(
        STATE_ESTABLISHED, TransitionIsBeingKilled, STATE_BEING_KILLED);
      m_lineFsm.AddTransition(
        STATE_ESTABLISHED, TransitionIsBeingCountered, STATE_BEING_COUNTERED);

      m_lineFsm.AddState(STATE_BEING_KILLED, StateBeingKilled, "BeingKilled", true);
      m_lineFsm.AddTransition(
        STATE_BEING_KILLED, TransitionIsKilled, STATE_KILLED);
      // Every connection starts killed, so the first Init passes its still-alive check.
      m_lineFsm.SetState(STATE_KILLED);
    }

    void StateInit(int _event) {
      if (_event == FSM.ON_ENTER) {
        // update positions
        m_current = m_startPoint = StartCity.Container.transform.position;

        m_line.points3[0] = m_startPoint;
        m_line.points3[1] = m_startPoint;

        gameObject.SetActive(true);
        DirectionIndicator.position = m_startPoint;
        DirectionIndicator.LookAt(EndCity.Container.transform.position);

        InitLineMaterial();
        EstablishConnection();
      } 
    }

    // put connection into killed state
    void StateKilled(int _event) {
      if (_event == FSM.ON_ENTER) {
        // The pool despawn is skipped while inactive. This covers the first SetState(STATE_KILLED)
        // from Awake, where the object has just been deactivated.
        if (gameObject.activeSelf) {
          ObjectManager.Instance.ConnectionPool.Despawn(transform);
        }

        // kill all left virus
        foreach (var virus in m_virusList) {
          virus.Destroy();
        }

        ResetLineTween();
        m_virusList.Clear();
        Supported = false;
        m_beingKilled = false;
        m_beingEstablished = false;
        m_beingDestroyed = false;

        m_line.active = false;
        StartCity = null;
        EndCity = null;

        m_startPoint = Vector3.zero;
        m_endPoint = Vector3.zero;
        m_current = Vector3.zero;
        CounterConnection = null;
        // With all points zeroed, this collapses the line to a single point.
        UpdateLines();
      }
    }

    // put line into drawing state
    void StateBeingEstablished(int _event) {
      if (_event == FSM.ON_ENTER) {
        // update positions
        m_line.active = true;
        ResetLineTween();
        CalculatePositions();

        // caculate time with the remaning distance
        var time = m_tweenLength / (StartCity.Data.LineSpeed * SPEED_MULTIPLIER);
        // set the tween
        m_lineTween = DOTween.To(() => m_current, 
          (_value) => {m_current = _value;}, m_endPoint, time)
          .OnComplete(ConnectionEstablished)
          .OnUpdate(UpdateLines)
          .SetId("connection");

        // play sound if involved player is involved
        if (StartCity.Owner.IsHuman() || EndCity.Owner.IsHuman()) {
          // Returning from a counter state is not a new connection, so no sound plays.
          if (m_lineFsm.GetLastState() != STATE_BEING_COUNTERED &&
            m_lineFsm.GetLastState() != STATE_ESTABLISHED_COUNTERED) {
            MasterAudio.PlaySoundAndForget("connection_establish");
          }
        }
      }
    }

    // put line into drawn state
    void StateEstablished(int _event) {
      if (_event == FSM.ON_ENTER) {
        ResetLineTween();
      }
    }

    // put line into counter state
    void StateBeingCountered(int _event) {
      if (_event == FSM.ON_ENTER) {
        // update positions
        ResetLineTween();
        CalculatePositions();

        // caculate time with the remaning distance
        var time = m_tweenLength / (StartCity.Data.LineSpeed * SPEED_MULTIPLIER);
        // set the tween
        m_lineTween = DOTween.To(() => m_current, 
          (_value) => {m_current = _value;}, m_endPoint, time)
          .OnComplete(ConnectionEstablished)
          .OnUpdate(UpdateLines)
          .SetId("connection");
      } 
    }

    void StateEstablishedCountered(int _event) {
      if (_event == FSM.ON_ENTER) {
        ResetLineTween();
      } else if (_event == FSM.ON_UPDATE) {
        // wait until the running tween has completed
        if (m_lineTween != null) {
          return;
        } 

        // update positions
        CalculatePositions();

        // caculate time with the remaning distance
        var time = m_tweenLength / (StartCity.Data.LineSpeed * SPEED_MULTIPLIER); 

        // move the line towards the new end point
        m_lineTween = DOTween.To(() => m_current,
          (_value) => {m_current = _value;}, m_endPoint, time)
          .OnUpdate(UpdateLines)
          .OnComplete(ResetLineTween)
          .SetRecyclable(true)
          .SetId("connection");

        if (Random.Range(0.0f, 1.0f) < LightningPossiblity) {
          GetComponent<LightningEffect>().ZapTarget(m_startPoint, m_current, StartCity.Owner.Id, StartCity.Owner.Id);
        }
      } else if (_event == FSM.ON_LEAVE && !m_beingDestroyed) {
        // update positions
        ResetLineTween();
        CalculatePositions();
        EstablishConnection();

        // caculate time with the remaning distance
        var time = m_tweenLength / (StartCity.Data.LineSpeed * SPEED_MULTIPLIER);
        // set the tween
        m_lineTween = DOTween.To(() => m_current, 
          (_value) => {m_current = _value;}, m_endPoint, time)
          .OnComplete(ConnectionEstablished)
          .OnUpdate(UpdateLines)
          .SetId("connection");
      }
    }

    // put line into kill state, line is retracing
    void StateBeingKilled(int _event) {
      if (_event == FSM.ON_ENTER) {
        foreach (var virus in m_virusList) {
          virus.PrepareKill();
        }

        // update positions
        ResetLineTween();

        // start time for tweener
        var time = ConLength / (StartCity.Data.LineSpeed * SPEED_MULTIPLIER);
        // The tween runs back to the start point. KillCompleted then clears m_beingKilled, which
        // lets TransitionIsKilled fire.
        m_lineTween = DOTween.To(() => m_current, 
          (_value) => {m_current = _value;}, m_startPoint, time)
          .OnComplete(KillCompleted)
          .OnUpdate(UpdateLines)
          .SetId("connection");

        // play sound if involved player is involved
        if (StartCity.Owner.IsHuman() || EndCity.Owner.IsHuman()) {
          MasterAudio.PlaySoundAndForget("connection_loose");
        }
      }
    }

    bool TransitionIsBeingEstablished() {
      return m_beingEstablished && !m_beingKilled;
    }

    // end establishment is only called from complete, i.e. tween finished
    bool TransitionIsEstablished() {
      // m_beingEstablished is cleared only by ConnectionEstablished when the drawing tween
      // completes.
      return !m_beingEstablished && !m_beingKilled;
    }

    bool TransitionIsBeingKilled() {
      return m_beingKilled;
    }

    bool TransitionIsKilled() {
      return !m_beingKilled;
    }

    bool TransitionIsCounterKilled() {
      return CounterConnection == null;
    }

    bool TransitionIsBeingCountered() {
      // This uses Unity's object-to-bool conversion, so a destroyed counter counts as absent.
      return (bool)CounterConnection;
    }

    void InitLineMaterial() {
      // set the material
      m_line.texture = LineTexture;
      m_line.material = LineMaterial;
      // PlayerColors is indexed by the owner's Id.
      m_line.color = GraphicManager.Instance.PlayerColors[StartCity.Owner.Id];
    }

    void CalculatePositions() {
      m_startPoint = StartCity.Container.transform.position;
      m_endPoint = EndCity.Container.transform.position;

      if (CounterConnection != null) {
        // get the virus count
        var a = StartCity.Container.VirusCount;
        var b = EndCity.Container.VirusCount;
        float total = a + b;

        var ratio = 0.5f;
        if (total > 0) {
          // Meeting point of two opposed lines, split by the virus counts and kept between 10% and
          // 90% of the way. Example: a = 30 and b = 10 give a ratio of 0.75. a = 1 and b = 99 give
          // 0.01, which is clamped to 0.1. With no virus on either side, the line meets in the
          // middle.
          ratio = Mathf.Clamp(a / total, 0.1f, 0.9f);
        }
        m_endPoint.x = m_startPoint.x + (m_endPoint.x - m_startPoint.x) * ratio;
        m_endPoint.y = m_startPoint.y + (m_endPoint.y - m_startPoint.y) * ratio;
        m_endPoint.z = m_startPoint.z + (m_endPoint.z - m_startPoint.z) * ratio;
      }

      // Lengths use only x and z, so height differences between the cities do not change the
      // timing.
      ConLength = Math.Distance(m_startPoint.x, m_startPoint.z, m_endPoint.x, m_endPoint.z);

      m_tweenLength = Math.Distance(m_current.x, m_current.z, m_endPoint.x, m_endPoint.z);
    }

    // kills the running tweener and set it to null
    void ResetLineTween() {
      if (m_lineTween != null) {
        m_lineTween.Kill();
      }
      // Always null after this call; other code tests for null to see whether a tween is running.
      m_lineTween = null;
    }

    void UpdateLines() {
      m_line.points3[0] = m_startPoint;
      m_line.points3[1] = m_current;
    }

    void KillCompleted() {
      m_beingKilled = false;
    }

    void ConnectionEstablished() {
      m_beingEstablished = false;
    }

    void EstablishConnection() {
      if (!m_beingKilled) {
        m_beingEstablished = true;
      }
    }

    #endregion
  }
}
