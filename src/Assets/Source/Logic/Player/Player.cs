/*
 * Turns touch and mouse input into lines drawn from cities on the playfield, and turns each
 * finished line into a command: connecting two cities, cutting connections the stroke crosses, or
 * cutting one of the player's own connections toward another city. Each finger index maps to one
 * pooled LineData in m_touchList. OnTouchBegin spawns it, OnTouchMoved updates it along with the
 * status bar, and OnTouchEnded runs ExecutePlayerCommand and despawns it. It also manages the card
 * hand: Init copies the gear's cards into a draw pile and fills the hand, and ConsumeCard draws
 * one replacement per card used. Pausing or pinching kills every line being drawn.
 */
using UnityEngine;
using System.Collections.Generic;
using HedgehogTeam.EasyTouch;
using System;
using TorvaTec.UI;
using DarkTonic.MasterAudio;
using LORVIVIOLib;

namespace TorvaTec
{
	public class Player : MonoBehaviour
    {
        public bool GearRecovered { get; set; }
        public PlayerData Data { get; private set; }
        public PersistentPlayerData PersistentData { get; private set; }
        public GearData CurrentGear { get; private set; }
        /// <summary>
        /// ActiveCards is the hand and CurrentCards is the draw pile, whose cards are always taken
        /// from index 0. Both are created only when Init receives gear data.
        /// </summary>
        public List<CardData> ActiveCards { get; private set; } 
        public List<CardData> CurrentCards { get; private set; } 

        /// <summary>
        /// Width handed to LineData.Init for every line spawned in OnTouchBegin.
        /// </summary>
        private const int LINE_WIDTH = 35;

        /// <summary>
        /// Maps a finger index to the line that finger is drawing. OnTouchBegin adds an entry only
        /// if the finger has none, so each finger holds at most one entry.
        /// </summary>
        private Dictionary<int, LineData> m_touchList;
        private Playfield m_playfield;
        private Camera m_camera;
        /// <summary>
        /// Hover state for CheckMouseHover: the city under the mouse now and the city last
        /// highlighted by hovering.
        /// </summary>
        private City m_mouseHoverCity;
        private City m_lastSelectedCity;
        private PlayingPanel m_playingPanel;
        private StatusBar m_statusBar;
        private GameCamera m_gameCamera;
        /// <summary>
        /// Status worked out by the last OnTouchMoved call. It is reset to NONE at the start of
        /// each move event, and GetLineColor reads it to choose the invalid colour.
        /// </summary>
        private StatusBar.StatusBarType m_statusBarType;

        public void Awake()
        {
            m_touchList = new Dictionary<int, LineData>();
            m_playfield = Game.Instance.Playfield;

            // Multi-touch is turned on only when the device is not a desktop.
            Input.multiTouchEnabled = !SystemInfo.deviceType.Equals(DeviceType.Desktop);
            m_camera = Camera.main;

            m_playingPanel = GameUI.Instance.PlayingPanel.GetComponent<PlayingPanel>();
            m_statusBar = m_playingPanel.GetComponent<StatusBar>();

            PersistentData = new PersistentPlayerData();
        }

        /// <summary>
        /// Resets the player's cooldown and rebuilds the hand from the gear. It then caches the
        /// game camera and drops any lines still in m_touchList. Init uses the dictionary created
        /// in Awake, so Awake must have run first.
        /// </summary>
        public void Init(PlayerData _data, GearData _gearData = null)
        {
            Data = _data;
            Data.ResetCoolDown();

            if(_gearData != null)
            {
                CurrentGear = _gearData;
                // The List constructor copies the gear's cards, so drawing from CurrentCards
                // leaves _gearData.Gear intact. ConsumeCard later reads that list's count as the
                // deck total.
                CurrentCards = new List<CardData>(_gearData.Gear);
                ActiveCards = new List<CardData>();

                InitActiveCards();
            }
            else
            {
                // Without gear the card lists are not reassigned, so they keep whatever an earlier
                // Init gave them.
                CurrentGear = null;
            }

            // Update checks this reference before zooming, because it stays unset until Init runs.
            m_gameCamera = Camera.main.GetComponent<GameCamera>();
            KillAllLines();
        }

        public void Update()
        {
            // The paused check comes before IsPlaying. While paused, lines are cleared every
            // frame, so a stroke begun before the pause cannot finish after it.
            if (Game.Instance.GameFsm.GetState() == Game.STATE_PAUSED)
            {
                KillAllLines();
                return;
            }

            if(!Game.Instance.IsPlaying())
            {
                return;
            }

            if (m_gameCamera)
            {
                m_gameCamera.Zoom();
            }
        }

        /// <summary>
        /// Highlights every city the card can be played on. The Target switch skips cities with the
        /// wrong owner, and any other target value filters nothing. Cities that are upgrading are
        /// always skipped. A booster aimed at enemies previews a debuff, any other booster previews
        /// a booster, and a non-booster card previews an upgrade.
        /// </summary>
        public void ShowSelectionForCards(CardData _cardData)
        {
            foreach (City city in m_playfield.CityList)
            {
                switch (_cardData.Target)
                {
                    case CardData.TargetEnum.PLAYER_NODE:
                        {
                            if (city.Owner.Id != Data.Id)
                                continue;
                        }
                        break;
                    case CardData.TargetEnum.ENEMY_NODE:
                        {
                            if (city.Owner.Id == Data.Id || city.Owner.IsNeutral())
                                continue;
                        }
                        break;
                    case CardData.TargetEnum.NEUTRAL_NODE:
                        {
                            if (!city.Owner.IsNeutral())
                                continue;
                        }
                        break;
                }

                if (city.IsUpgrading())
                    continue;

                city.Select(true);
                
                if (_cardData.Type == CardData.TypeEnum.BOOSTER)
                {
                    if (_cardData.Target == CardData.TargetEnum.ENEMY_NODE)
                    {
                        city.NodeUI.ShowCurrentDebuff();
                    }
                    else
                    {
                        city.NodeUI.ShowCurrentBooster();
                    }
                }
                else
                {
                    city.NodeUI.ShowCurrentUpgrade();
                }
            }
        }
        
        /// <summary>
        /// Clears selection and card previews on every city, not just the ones
        /// ShowSelectionForCards marked.
        /// </summary>
        public void HideSelectionForCards()
        {
            foreach (City city in m_playfield.CityList)
            {
                city.Select(false);
                city.NodeUI.HideCard();
            }
        }

        /// <summary>
        /// Plays a card dropped on the field. In level edit the card always returns to its slot,
        /// and in test mode it returns while the card list panel is open. Otherwise the card must
        /// be in the hand, or an exception is thrown. It is removed, Data.UseCard is called, and
        /// the next pile card fills the slot. Example: with 10 gear cards and a limit of 3, Init
        /// leaves 3 in hand and 7 in the pile. One play leaves 3 in hand and 6 in the pile, and the
        /// panel is told 9 of 10.
        /// </summary>
        public void ConsumeCard(PlayCardHandler _cardHandler)
        {
            if(Game.Instance.GameFsm.GetState() == Game.STATE_LEVEL_EDIT)
            {
                // reset
                _cardHandler.GetComponent<DragHandler>().ResetPosition(true);
                return;
            }

            if(Game.Instance.GameFsm.GetState() == Game.STATE_TEST_LEVEL)
            {
                if(GameUI.Instance.PlayingPanel.GetComponent<PlayingPanel>().CardsList.activeSelf)
                {
                    // reset
                    _cardHandler.GetComponent<DragHandler>().ResetPosition(true);
                    return;
                }
            }

            if(!ActiveCards.Contains(_cardHandler.CardData))
            {
                throw new ApplicationException("card does not exists in active cards list!");
            }

            ActiveCards.Remove(_cardHandler.CardData);

            Data.UseCard();

            // AddActiveCard returns null once the pile is empty, and that null is what the panel
            // receives as the new card.
            CardData newCardData = AddActiveCard();
            m_playingPanel.UpdateCardList(_cardHandler, newCardData, ActiveCards.Count + CurrentCards.Count, CurrentGear.Gear.Count);
        }

        /// <summary>
        /// RaycastAll returns hits in no set order, so every hit is scanned. Hits without a City
        /// component are skipped, and the nearest city is kept, or null if none was hit.
        /// </summary>
        private City FindNearstCity(RaycastHit[] _hits)
        {
            float shortestDistance = float.MaxValue;
            City result = null;

            for(int i = 0; i < _hits.Length; i++)
            {
                RaycastHit hit = _hits[i];

                City city = hit.transform.GetComponent<City>();
                if(city == null)
                {
                    continue;
                }

                if(hit.distance < shortestDistance)
                {
                    result = city;
                    shortestDistance = hit.distance;
                }
            }

            return result;
        }
        /// <summary>
        /// Casts from the screen point and returns the first collider hit, whatever it is. On a
        /// miss it returns false with a zero position.
        /// </summary>
        private bool GetTerrainPosition(Vector2 _touchPos, out Vector3 _pos)
        {
            // Get the ray from the camera
            var screenToWorldRay = m_camera.ScreenPointToRay(_touchPos);

            // Storage for the currently hit distance
            RaycastHit r;

            if (Physics.Raycast(screenToWorldRay, out r))
            {
                _pos = r.point;
                return true;
            }

            _pos = Vector3.zero;
            return false;
        }
        /// <summary>
        /// Used when the finger is not directly on a city. It looks for the nearest city along the
        /// straight segment from the start city toward the finger. Both ends are set to the start
        /// city's height plus 1, so the ray runs level. Example: a start city at y 0 and a finger
        /// over terrain at y 0.3 both become y 1, and the ray length is their horizontal distance.
        /// </summary>
        private City FindCityOnLine(LineData _lineData, Vector3 _fingerPosition)
        {
            if(_lineData.StartCity == null)
            {
                return null;
            }

            Vector3 worldPos;
            Vector3 fingerPosition3D = GetTerrainPosition(_fingerPosition, out worldPos) ? worldPos : m_camera.ScreenToWorldPoint3D(_fingerPosition);

            Vector3 cityPos = _lineData.StartCity.Position;
            cityPos.y += 1.0f;
            fingerPosition3D.y = cityPos.y;

            // The terrain and the start city's own collider are switched off only for this cast,
            // so the ray hits neither and finds the next city. Both are switched back on right
            // after it.
            Game.Instance.Playfield.SetTerrainCollider(false);
            _lineData.StartCity.GetComponent<Collider>().enabled = false;

            RaycastHit[] hits = Physics.RaycastAll(cityPos, Vector3.Normalize(fingerPosition3D - cityPos),
                Vector3.Distance(fingerPosition3D, cityPos));

            Game.Instance.Playfield.SetTerrainCollider(true);
            _lineData.StartCity.GetComponent<Collider>().enabled = true;

            return FindNearstCity(hits);
        }
        /// <summary>
        /// A picked object with a City component is returned directly, limited to own cities unless
        /// _enemyAllowed is set. Otherwise the search along the line is used, and it does not apply
        /// the owner filter.
        /// </summary>
        private City PickCity(GameObject _pickedObject, LineData _lineData, Vector3 _fingerPosition, bool _enemyAllowed)
        {
            if (!_pickedObject)
            {
                return FindCityOnLine(_lineData, _fingerPosition);
            }
            City city = _pickedObject.GetComponent<City>();
            if (city == null)
            {
                return FindCityOnLine(_lineData, _fingerPosition);
            }

            if (_enemyAllowed)
                return city;

            return city.Owner.Id != Data.Id ? null : city;
        }

    #region Register/Unregister events

        /// <summary>
        /// EasyTouch events are static, so handlers are added on enable and removed on disable to
        /// stop a disabled player from still receiving touches.
        /// </summary>
        private void OnEnable()
        {
            EasyTouch.On_TouchStart += OnTouchBegin;
            EasyTouch.On_TouchDown += OnTouchMoved;
            EasyTouch.On_TouchUp += OnTouchEnded;
            EasyTouch.On_Cancel += OnTouchCancelled;
            EasyTouch.On_Pinch += OnPinch;
        }

        private void OnDisable()
        {
            EasyTouch.On_TouchStart -= OnTouchBegin;
            EasyTouch.On_TouchDown -= OnTouchMoved;
            EasyTouch.On_TouchUp -= OnTouchEnded;
            EasyTouch.On_Cancel -= OnTouchCancelled;
            EasyTouch.On_Pinch -= OnPinch;
        }

    #endregion

        /// <summary>
        /// Moves cards from the front of the pile into the hand until the hand reaches
        /// PlayingPanel.MAX_ACTIVE_CARDS or the pile runs out.
        /// </summary>
        private void InitActiveCards()
        {
            // initial added cards
            for (int i = 0; i < PlayingPanel.MAX_ACTIVE_CARDS; i++)
            {
                if (CurrentCards.Count == 0)
                    break;

                if (ActiveCards.Count == PlayingPanel.MAX_ACTIVE_CARDS)
                    break;

                CardData cardData = CurrentCards[0];


                ActiveCards.Add(cardData);
                CurrentCards.Remove(cardData);
            }
           
        }

        /// <summary>
        /// Draws a single card into the hand. It returns null without changing anything when the
        /// pile is empty or the hand is full.
        /// </summary>
        private CardData AddActiveCard()
        {
            if (CurrentCards.Count == 0)
                return null;

            if (ActiveCards.Count == PlayingPanel.MAX_ACTIVE_CARDS)
                return null;

            CardData cardData = CurrentCards[0];
            ActiveCards.Add(cardData);
            CurrentCards.Remove(cardData);

            return cardData;
        }

        /// <summary>
        /// Runs when a finger lifts. A stroke missing either city is passed to TryToCutConnection.
        /// A stroke from a foreign city to an own city cuts the own city's connection to that
        /// start, if one exists. Any other stroke from a foreign city, or one ending on its start
        /// city, does nothing. Otherwise a connection is added, but only if
        /// NodeConnectionHandler.Connectable allows it given the cities and barriers.
        /// </summary>
        private void ExecutePlayerCommand(LineData _lineData)
        {
            if(_lineData.StartCity == null || _lineData.EndCity == null)
            {
                TryToCutConnection(_lineData);
                return;
            }

            if (_lineData.StartCity.Owner.Id != Data.Id && _lineData.EndCity.Owner.Id == Data.Id )
            {
                if(_lineData.EndCity.ConnectionHandler.HasConnectionTo(_lineData.StartCity))
                {
                    _lineData.EndCity.ConnectionHandler.CutConnectionToCity(_lineData.StartCity);
                }
                return;
            }

            if (_lineData.StartCity.Owner.Id != Data.Id)
            {
                return;
            }

            if(_lineData.StartCity == _lineData.EndCity)
            {
                return;
            }

            if (!NodeConnectionHandler.Connectable(m_playfield.CityList, m_playfield.BarrierList, _lineData.StartCity, _lineData.EndCity))
            {
                return;
            }

            _lineData.StartCity.ConnectionHandler.AddConnection(_lineData.EndCity);
        }
        /// <summary>
        /// Acts only on strokes that began off any city. Each connection of each own city is
        /// projected to screen space and tested against the stroke's Start and End points, and
        /// every connection it crosses is cut.
        /// </summary>
        private void TryToCutConnection(LineData _lineData)
        {
            if(_lineData.StartCity != null)
            {
                return;
            }

            List<City> cityList = m_playfield.CityList;
            if(cityList == null)
            {
                return;
            }
            
            foreach(City city in cityList)
            {
                if(city.Owner.Id != Data.Id)
                {
                    continue;
                }

                foreach(Connection connection in city.Container.ConnectionHandler.Connections)
                {
                      Vector3 startPoint = m_camera.WorldToScreenPoint(connection.StartPoint);
                      Vector3 endPoint = m_camera.WorldToScreenPoint(connection.EndPoint);

                    if (LORVIVIOLib.utility.Math.LineIntersect(startPoint, endPoint, _lineData.Start, _lineData.End))
                    {
                        city.Container.ConnectionHandler.CutConnection(connection);
                    }
                }
            }
        }
        
        /// <summary>
        /// Uses the cut colour when the line has no start city or starts at a foreign city. Uses
        /// the invalid colour when the last move flagged an invalid connection. Otherwise uses the
        /// player's colour, indexed by Data.Id.
        /// </summary>
        private Color GetLineColor(City _startCity,  City _endCity)
        {
            if(_startCity == null)
                return Connection.LINE_COLOR_CUT;

            if (_startCity.Owner.Id != Data.Id)
                return Connection.LINE_COLOR_CUT;

            if (m_statusBarType == StatusBar.StatusBarType.INVALID_CONNECTION1 || m_statusBarType == StatusBar.StatusBarType.INVALID_CONNECTION2)
                return Connection.LINE_COLOR_INVALID;

            return GraphicManager.Instance.PlayerColors[Data.Id];
        }

        /// <summary>
        /// True when either mouse axis reported any movement this frame.
        /// </summary>
        private bool MouseMoved()
        {
            return (Math.Abs(Input.GetAxis("Mouse X")) > 0 || Math.Abs(Input.GetAxis("Mouse Y")) > 0);
        }

    #region EasyTouch Events

        /// <summary>
        /// Spawns a pooled line under this object and picks a start city, enemies allowed. For an
        /// own start city, the reachable-city list is computed and the city is highlighted. Any
        /// start city shows its node info in the status bar.
        /// </summary>
        private void OnTouchBegin(Gesture _gesture)
        {
            if (!LineDrawAllowed(_gesture.fingerIndex))
                return;

            LineData lineData = ObjectManager.Instance.LineDataPool.Spawn("LineData", transform).gameObject.GetComponent<LineData>();

            City startCity = PickCity(_gesture.pickedObject, lineData, _gesture.position, true);
            lineData.Init(_gesture.position, startCity, LINE_WIDTH, GetLineColor(startCity, null));

            if (lineData.StartCity)
            {
                if (lineData.StartCity.Owner.Id == Data.Id)
                {
                    lineData.UpdateCityList(lineData.StartCity, lineData.EndCity, m_playfield.CityList, m_playfield.BarrierList);
                    lineData.StartCity.Select(true, Game.PickSelectionColor);
                }
                m_statusBar.SetStatusBarType(StatusBar.StatusBarType.NODE_INFO, lineData.StartCity);
                m_statusBar.ToggleStatusBar(true);
            }

            Debug.Log("OnTouchBegin");

            // If this finger already has an entry, that entry is kept and the new line is not
            // stored.
            if (!m_touchList.ContainsKey(_gesture.fingerIndex))
            {
                m_touchList.Add(_gesture.fingerIndex, lineData);
            }
        }

        /// <summary>
        /// Updates the line end and the status bar. When there is no start city the stroke is
        /// treated as a cut. For an own start city the reachable list is recomputed first, and then
        /// the end city is picked. If the end is the start city, its node info is shown instead.
        /// </summary>
        private void OnTouchMoved(Gesture _gesture)
        {
            Debug.Log("OnTouchMoved");
            m_statusBarType = StatusBar.StatusBarType.NONE;

            if (!LineDrawAllowed(_gesture.fingerIndex))
                return;

            LineData lineData;
            m_touchList.TryGetValue(_gesture.fingerIndex, out lineData);

            if (lineData == null)
                return;

            // At this point m_statusBarType is NONE, so this colour is never the invalid one. The
            // colour set after the status check further down replaces it.
            lineData.Move(_gesture.position, GetLineColor(lineData.StartCity, lineData.EndCity));

            if (!lineData.StartCity)
            {
                m_statusBarType = StatusBar.StatusBarType.CUT_CONNECTION1;
                m_statusBar.SetStatusBarType(m_statusBarType);
                m_statusBar.ToggleStatusBar(true);
                return;
            }

            if (lineData.StartCity.Owner.Id == Data.Id)
            {
                lineData.UpdateCityList(lineData.StartCity, lineData.EndCity, m_playfield.CityList, m_playfield.BarrierList);
            }

            City oldEndCity = lineData.EndCity;
            lineData.EndCity = PickCity(EasyTouch.GetCurrentPickedObject(_gesture.fingerIndex), lineData, _gesture.position, true);

            if (lineData.EndCity == lineData.StartCity)
            {
                m_statusBarType = StatusBar.StatusBarType.NODE_INFO;
                m_statusBar.SetStatusBarType(m_statusBarType, lineData.StartCity);
                m_statusBar.ToggleStatusBar(true);
                return;
            }
            

            // When the end city changes, the old end is deselected unless it is the start city. A
            // new end that is already selected gets the pick colour and a sound, and any other
            // gets the invalid colour.
            if (lineData.EndCity != oldEndCity)
            {
                if (oldEndCity != null && oldEndCity != lineData.StartCity)
                    oldEndCity.Select(false);

                if (lineData.EndCity)
                {
                    if (lineData.EndCity.IsSelected())
                    {
                        MasterAudio.PlaySoundAndForget("ui_select_node");
                        lineData.EndCity.Select(true, Game.PickSelectionColor);
                        Debug.Log("EndCity: Set selection color blue");
                    }
                    else
                    {
                        lineData.EndCity.Select(true, Game.InvalidPickSelectionColor);
                    }
                }
            }

            if (lineData.EndCity == null && lineData.StartCity.Owner.Id == Data.Id)
            {
                m_statusBarType = StatusBar.StatusBarType.MAKE_CONNECTION;
                m_statusBar.SetStatusBarType(m_statusBarType);
                m_statusBar.ToggleStatusBar(true);
                return;
            }
            
            if (lineData.EndCity == null)
            {
                return;
            }

            // From a foreign start city, only a connection from the end city back to the start
            // shows a cut hint. m_statusBarType stays NONE in that case.
            if (lineData.StartCity.Owner.Id != Data.Id)
            {
                if (lineData.EndCity.ConnectionHandler.HasConnectionTo(lineData.StartCity))
                {
                    m_statusBar.SetStatusBarType(StatusBar.StatusBarType.CUT_CONNECTION2);
                    m_statusBar.ToggleStatusBar(true);
                }
                return;
            }

            // The order of these checks matters. An existing connection is reported first, then
            // unreachability, then a same-owner support link, then a counter-attack. Example: from
            // own city A to enemy city B, where B connects to A and B is reachable, the result is
            // COUNTER_CONNECTION.
            if (lineData.StartCity.ConnectionHandler.HasConnectionTo(lineData.EndCity))
            {
                m_statusBarType = StatusBar.StatusBarType.INVALID_CONNECTION2;
            }
            else if(!lineData.IsInConnectionList(lineData.EndCity))
            {
                m_statusBarType = StatusBar.StatusBarType.INVALID_CONNECTION1;
            }
            else if(lineData.EndCity.Owner.Id == lineData.StartCity.Owner.Id)
            {
                m_statusBarType = StatusBar.StatusBarType.SUPPORT_CONNECTION;
            }
            else if (lineData.EndCity.ConnectionHandler.HasConnectionTo(lineData.StartCity))
            {
                m_statusBarType = StatusBar.StatusBarType.COUNTER_CONNECTION;
            }
            else if (lineData.EndCity.Owner.IsNeutral())
            {
                m_statusBarType = StatusBar.StatusBarType.NEUTRAL_CONNECTION;
            }
            else
            {
                m_statusBarType = StatusBar.StatusBarType.ATTACK_CONNECTION;
            }

            lineData.UpdateLineColor(GetLineColor(lineData.StartCity, lineData.EndCity));
            m_statusBar.SetStatusBarType(m_statusBarType);
            m_statusBar.ToggleStatusBar(true);
        }

        /// <summary>
        /// Fingers with no tracked line are ignored. Otherwise the command runs before the line is
        /// killed, because KillLine deselects the cities the command reads.
        /// </summary>
        private void OnTouchEnded(Gesture _gesture)
        {
            Debug.Log("OnTouchEnded");
            LineData lineData;
            m_touchList.TryGetValue(_gesture.fingerIndex, out lineData);

            if (lineData == null)
                return;

            ExecutePlayerCommand(lineData);

            KillLine(lineData, _gesture.fingerIndex);

            m_statusBar.ToggleStatusBar(false);
        }

        /// <summary>
        /// Lines may be drawn only while playing, and never by a finger that is over a UI element.
        /// </summary>
        private bool LineDrawAllowed(int _fingerIndex)
        {
            if (!Game.Instance.IsPlaying())
                return false;

            if (EasyTouch.IsFingerOverUIElement(_fingerIndex))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Cancelling drops the line without running any command.
        /// </summary>
        private void OnTouchCancelled(Gesture _gesture)
        {
            LineData lineData;
            m_touchList.TryGetValue(_gesture.fingerIndex, out lineData);

            if (lineData == null)
                return;

            KillLine(lineData, _gesture.fingerIndex);
        }

        /// <summary>
        /// Drops every line so the fingers of a pinch cannot also create or cut connections.
        /// </summary>
        private void OnPinch(Gesture _gesture)
        {
            m_statusBar.ToggleStatusBar(false);
            m_gameCamera.Pinch(_gesture.deltaPinch);
            KillAllLines();
        }

        /// <summary>
        /// Deselects both ends, kills the line and returns it to the pool. _remove is false only
        /// when the caller is iterating m_touchList, since changing a Dictionary during foreach
        /// throws.
        /// </summary>
        private void KillLine(LineData _lineData, int _fingerIndex, bool _remove = true)
        {
            if (_lineData.StartCity)
            {
                _lineData.StartCity.Select(false);
            }
            if (_lineData.EndCity)
            {
                _lineData.EndCity.Select(false);
            }

            _lineData.Kill();

            if(_remove)
                m_touchList.Remove(_fingerIndex);

            ObjectManager.Instance.LineDataPool.Despawn(_lineData.transform);
        }
        
        /// <summary>
        /// Lines are killed without removal while iterating, and the dictionary is cleared once the
        /// loop ends.
        /// </summary>
        private void KillAllLines()
        {
            foreach (var keyValue in m_touchList)
            {
                KillLine(keyValue.Value, keyValue.Key, false);
            }

            m_touchList.Clear();
        }

    #endregion

        /// <summary>
        /// Runs only when the mouse moved. The picked city is limited to own cities, because
        /// _enemyAllowed defaults to false. Moving onto a new city highlights it, deselects the
        /// previous one and plays the select sound. Moving off every city clears both hover fields.
        /// </summary>
        private void CheckMouseHover()
        {
            if (!MouseMoved())
                return;

            Vector2 vec = Input.mousePosition;
            City city = PickCity(vec);
            if (city == null)
            {
                if (m_mouseHoverCity != null)
                    m_mouseHoverCity.Select(false);

                m_mouseHoverCity = null;
                m_lastSelectedCity = null;
                return;
            }

            if (city == m_mouseHoverCity)
                return;

            m_mouseHoverCity = city;
            m_mouseHoverCity.Select(true);

            if (m_lastSelectedCity != m_mouseHoverCity)
            {
                if (m_lastSelectedCity != null)
                {
                   m_lastSelectedCity.Select(false);
                }
            }
            MasterAudio.PlaySoundAndForget("ui_select_node");
            m_lastSelectedCity = m_mouseHoverCity;
        }

        /// <summary>
        /// Tries five points in order: the centre, the max corner, the min corner, then (max x, min
        /// y) and (min x, max y). Example: for x 10..30 and y 20..40 that gives (20,30), (30,40),
        /// (10,20), (30,20), (10,40).
        /// </summary>
        private City PickCity(Rect _touchRect, bool _enemyAllowed = false)
        {
            City city = PickCity(_touchRect.center, _enemyAllowed);
            if (city)
                return city;

            city = PickCity(_touchRect.max, _enemyAllowed);
            if (city)
                return city;

            city = PickCity(_touchRect.min, _enemyAllowed);
            if (city)
                return city;

            Vector2 touch = _touchRect.min;
            touch.x += _touchRect.width;
            city = PickCity(touch, _enemyAllowed);

            if (city)
                return city;

            touch = _touchRect.max;
            touch.x -= _touchRect.width;
            return PickCity(touch, _enemyAllowed);
        }
        /// <summary>
        /// Returns null before Init has set Data. Only the first collider hit is checked, so a city
        /// behind another collider is not found.
        /// </summary>
        private City PickCity(Vector3 _pos, bool _enemyAllowed = false)
        {
                if (Data == null)
                    return null;

                RaycastHit hit;
                City city = null;
                Ray ray = m_camera.ScreenPointToRay(_pos);
                if (Physics.Raycast(ray, out hit))
                {
                    city = hit.transform.GetComponent<City>();
                }

                if (city == null)
                    return null;

                if (_enemyAllowed)
                    return city;

                return city.Owner.Id != Data.Id ? null : city;
        }
    }
}
