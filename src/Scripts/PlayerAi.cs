/*
 * Runs a computer-controlled player. Each time a per-player countdown expires, it refills an
 * action-point budget from difficulty tables and makes one decision pass over the playfield's
 * cities. A pass sorts cities into owned, enemy, neutral and under-attack lists, then caches
 * per-city targets and a safety score. It then spends points in a fixed order: cutting
 * connections, defending, playing upgrade cards, attacking neutrals, attacking players and adding
 * support links. Making a connection, cutting one and playing a card each cost one point; each
 * phase after the cuts runs only while points remain, and the lists and scratch connection buffers
 * are shared fields rebuilt every pass.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TorvaTec {
    /// <summary>
    /// Awake needs AiData assigned before it runs, and Init must come after Awake because it clears
    /// the lists that Awake creates.
    /// </summary>
    public class PlayerAi : MonoBehaviour {
        
        /// <summary>
        /// Cities at this distance or farther are ignored by the safety scan, so only nearer owned
        /// cities become neighbours.
        /// </summary>
        public static readonly int MAX_NEIGHBOUR_DIST = 10;

        public static readonly int AI_TYPE_DEFENSIVE = LORVIVIOLib.utility.Enum.Init(0);
        public static readonly int AI_TYPE_AGGRESSIVE = LORVIVIOLib.utility.Enum.Inc();
        public static readonly int AI_TYPE_BALANCED = LORVIVIOLib.utility.Enum.Inc();

        public static readonly int[] AI_DIFF = new int[] {
            //        0  1  2  3  4  5  6  7  8  9
            /* 00 */  0, 0, 0, 0, 0, 0, 0, 0, 0, 1,
            /* 10 */  1, 1, 1, 1, 1, 1, 1, 2, 2, 2,
            /* 20 */  2, 2, 2, 2, 3, 3, 3, 3, 3, 3,
            /* 30 */  4, 4, 4, 4, 4, 4, 4, 4, 4, 4,
            /* 40 */  5, 5, 5, 5, 5, 5, 5, 5, 5, 6,
            /* 50 */  6, 6, 6, 6, 6, 6, 6, 6, 7, 7,
            /* 60 */  7, 7, 7, 7, 7, 7, 7, 7, 7, 7,
            /* 70 */  7, 7
        };

        public AiControlData AiData;

        /// <summary>
        /// Same values as the case labels ResetTimeAndActionPoints uses for the game-wide
        /// difficulty.
        /// </summary>
        public const int DIFFICULTY_VERYEASY = 0;
        public const int DIFFICULTY_EASY = 1;
        public const int DIFFICULTY_NORMAL = 2;
        public const int DIFFICULTY_HARD = 3;
        public const int DIFFICULTY_VERYHARD = 4;

        /// <summary>
        /// Each pair holds eight entries indexed by the per-AI m_difficulty, so that value must lie
        /// in 0..7. The game-wide difficulty picks the pair. Times are seconds between decision
        /// passes; points are actions allowed per pass.
        /// </summary>
        private static readonly float[] UPDATE_TIMES_VERYEASY = new float[] { 10, 8, 6, 6, 5, 5, 5, 5 };
        private static readonly int[] ACTION_POINTS_VERYEASY = new int[] { 2, 2, 3, 3, 4, 4, 4, 4 };

        private static readonly float[] UPDATE_TIMES_EASY = new float[] { 8, 7, 6, 5, 4, 4, 4, 4 };
        private static readonly int[] ACTION_POINTS_EASY = new int[] { 2, 2, 3, 3, 3, 4, 4, 5 };

        private static readonly float[] UPDATE_TIMES_NORMAL = new float[] { 5, 5, 4, 4, 3, 2, 2, 2 };
        private static readonly int[] ACTION_POINTS_NORMAL = new int[] { 3, 3, 4, 4, 5, 6, 6, 6 };

        private static readonly float[] UPDATE_TIMES_HARD = new float[] { 3, 2, 2, 2, 2, 1, 1, 1 };
        private static readonly int[] ACTION_POINTS_HARD = new int[] { 4, 5, 6, 7, 7, 7, 8, 9 };
        
        private static readonly float[] UPDATE_TIMES_VERYHARD = new float[] { 1, 1, 1, 1, 1, 1, 0.75f, 0.5f };
        private static readonly int[] ACTION_POINTS_VERYHARD = new int[] { 4, 6, 8, 9, 10, 11, 12, 13 };

        /// <summary>
        /// Card getters inspect only this many cards from the front of the hand, so a matching card
        /// further back is never chosen while the front cards remain.
        /// </summary>
        private const int MAX_USABLE_CARDS = 3;

        /// <summary>
        /// Per-neighbour weights in UpdateSafetyAndNeighbours. Owned and enemy weights are scaled
        /// by the neighbour's virus count relative to the scored city's space; enemies lower the
        /// score, owned and neutral cities raise it.
        /// </summary>
        public const float ENEMY_CITY_THREAD_VALUE = -0.25f;
        public const float OWN_CITY_SAFETY_VALUE = 0.25f;
        public const float NEUTRAL_CITY_SAFETY_VALUE = 0.1f;
        /// <summary>
        /// Buff and debuff cards are skipped while a city still has at least this much of that
        /// effect left. Debuff removal is played only at or above it.
        /// </summary>
        private const float MIN_DEBUFF_DURATION = 5;
        private const float MIN_BOOSTER_DURATION = 5;

        private Playfield m_playfield;

        private List<City> m_ownedCityList;
        private List<City> m_enemyList;
        private List<City> m_neutralList;
        private List<City> m_underAttack;

        private List<Connection> m_attackConnections;
        private List<Connection> m_defenseConnections;

        /// <summary>
        /// Row index into the eight-entry time and point tables.
        /// </summary>
        private int m_difficulty;
        private float m_updateTime;
        /// <summary>
        /// Budget for the current pass. AddConnection, CutConnection, UseCard and the direct cuts
        /// in KillConnections and Defend each take one.
        /// </summary>
        private int m_actionPoints;

        private PlayerData m_data;

        private List<CardData> m_currentCards;

        /// <summary>
        /// Rebuilt by each AttackPlayers pass: how many candidate attackers chose each enemy
        /// target, alongside the list of those candidates.
        /// </summary>
        private Dictionary<City, int> m_attackTargets;
        private List<City> m_attackCities;

        public void Awake() {
            m_neutralList = new List<City>();
            m_enemyList = new List<City>();
            m_ownedCityList = new List<City>();
            m_underAttack = new List<City>();
            m_attackCities = new List<City>();
            m_attackConnections = new List<Connection>();
            m_defenseConnections = new List<Connection>();
            m_attackTargets = new Dictionary<City, int>();

            // Cached once, so the game's playfield must already exist when this component wakes.
            m_playfield = Game.Instance.Playfield;

            // Fails at wake time rather than later, when Update and every phase would read AiData
            // thresholds.
            if (AiData == null) {
                throw new System.ApplicationException("AI data not set");
            }
        }

        public void Init(PlayerData _playerData, int _difficulty, GearData _gearData) {
            m_neutralList.Clear();
            m_enemyList.Clear();
            m_ownedCityList.Clear();
            m_underAttack.Clear();
            m_attackConnections.Clear();
            m_defenseConnections.Clear();

            m_data = _playerData;

            // The hand is a new list built from the gear, so removing played cards leaves the
            // gear's own list unchanged.
            if (_gearData != null) {
                m_currentCards = new List<CardData>(_gearData.Gear);
            } else {
                m_currentCards = new List<CardData>();
            }
            
            m_difficulty = _difficulty;

            ResetTimeAndActionPoints();
            // Overrides the table time just set, so the first pass comes 1 to 4 seconds after
            // Init; the action points from the tables stay.
            m_updateTime = UnityEngine.Random.Range(1f, 4f);
        }

        public void Destroy() {
            m_neutralList.Clear();
            m_enemyList.Clear();
            m_ownedCityList.Clear();
            m_underAttack.Clear();
            m_attackConnections.Clear();
            m_defenseConnections.Clear();
            m_currentCards.Clear();
            // With AiData null, Update returns early, so the AI stops acting.
            AiData = null;
            m_data = null;
        }

        public void Update() {
            if (!m_playfield.AllNodesReady) {
                return;
            }

            if (AiData == null) {
                return;
            }
            
            if (!Game.Instance.IsPlaying()) {
                return;
            }

            // Counts down in seconds. When it reaches zero or below, the refill sets the next wait
            // and the budget, and then one decision pass runs.
            m_updateTime -= UnityEngine.Time.deltaTime;

            if (m_updateTime > 0) {
                return;
            }

            ResetTimeAndActionPoints();
            MakeDecision();
        }

        public int GetNumCards() {
            return m_currentCards.Count;
        }

        /// <summary>
        /// Charges the player's card use, shows the play on the playing panel, drops the card from
        /// the hand and spends one point. It does nothing when the player may not play a card now.
        /// It does not apply the card; callers apply it first with Boost or Upgrade and call this
        /// only on success.
        /// </summary>
        public void UseCard(Vector3 _position, CardData _cardData) {
            
            if (!m_data.IsAllowedToUseCard()) {
                return;
            }

            m_data.UseCard();

            TorvaTec.UI.GameUI.Instance.PlayingPanel.GetComponent<TorvaTec.UI.PlayingPanel>().ShowCardInfo(_position, _cardData, m_data.Id);
            TorvaTec.UI.GameUI.Instance.PlayingPanel.GetComponent<TorvaTec.UI.PlayingPanel>().UseAiCard(_position, _cardData);

            m_currentCards.Remove(_cardData);
            m_actionPoints--;
        }

        public void ResetTimeAndActionPoints() {
            // Example: game difficulty 2 with m_difficulty 4 gives a 3-second wait and 5 action
            // points. A game difficulty outside 0..4 matches no case and leaves both values
            // unchanged.
            switch (Game.Instance.Difficulty) {
                case 0:
                    m_updateTime = UPDATE_TIMES_VERYEASY[m_difficulty];
                    m_actionPoints = ACTION_POINTS_VERYEASY[m_difficulty];
                    break;
                case 1:
                    m_updateTime = UPDATE_TIMES_EASY[m_difficulty];
                    m_actionPoints = ACTION_POINTS_EASY[m_difficulty];
                    break;
                case 2:
                    m_updateTime = UPDATE_TIMES_NORMAL[m_difficulty];
                    m_actionPoints = ACTION_POINTS_NORMAL[m_difficulty];
                    break;
                case 3:
                    m_updateTime = UPDATE_TIMES_HARD[m_difficulty];
                    m_actionPoints = ACTION_POINTS_HARD[m_difficulty];
                    break;
                case 4:
                    m_updateTime = UPDATE_TIMES_VERYHARD[m_difficulty];
                    m_actionPoints = ACTION_POINTS_VERYHARD[m_difficulty];
                    break;
            }
        }

        /// <summary>
        /// Recomputes node power for every city, enemy and neutral ones too, because later power
        /// comparisons read them. Only owned cities can enter m_underAttack. A null city list
        /// returns before clearing, so the previous partitions stay.
        /// </summary>
        public void UpdateLists() {
            List<City> cityList = m_playfield.CityList;
            if (cityList == null) {
                return;
            }

            m_neutralList.Clear();
            m_enemyList.Clear();
            m_ownedCityList.Clear();
            m_underAttack.Clear();

            foreach (City city in cityList) {
                city.AiData.CalculateNodePower(city);

                // Neutral is tested first; any other owner that isn't this player counts as an
                // enemy.
                if (city.Owner.IsNeutral()) {
                    m_neutralList.Add(city);
                } else if (city.Owner.Id != m_data.Id) {
                    m_enemyList.Add(city);
                } else {
                    m_ownedCityList.Add(city);

                    if (city.UnderAttack) {
                        m_underAttack.Add(city);
                    }
                }
            }
        }

        /// <summary>
        /// Must precede every phase: it refreshes the lists, then stores on each owned city's
        /// AiData the candidate targets and the safety score that Defend, the attack phases and the
        /// support check read.
        /// </summary>
        private void CollectData() {
            UpdateLists();

            foreach (City city in m_ownedCityList) {
                city.AiData.NearestNeutral = CityUtils.FindNearest(city, m_neutralList);
                city.AiData.MostValueableNeutral = CityUtils.FindMostValueable(city, m_neutralList);
                city.AiData.NearestEnemy = CityUtils.FindNearest(city, m_enemyList);
                city.AiData.WeakestEnemy = CityUtils.FindWeakest(city, m_enemyList);
                city.AiData.MostValueableEnemy = CityUtils.FindMostValueable(city, m_enemyList);
                city.AiData.NearestFriend = CityUtils.FindNearest(city, m_ownedCityList);
                city.AiData.WeakestFriend = CityUtils.FindWeakest(city, m_ownedCityList);
                city.AiData.StrongestFriend = CityUtils.FindStrongest(city, m_ownedCityList);
                // Besides the score, this rebuilds the city's NeighbourList, which
                // TryToFindSupportCity walks.
                city.AiData.Safety = UpdateSafetyAndNeighbours(city);
            }
        }

        /// <summary>
        /// Returns false without spending when the playfield says the pair can't connect or no
        /// points remain. Otherwise it asks the handler to connect and spends one point. With
        /// _supporter set, the end city is added to SupporterOf only if the handler then reports
        /// the connection exists.
        /// </summary>
        public bool AddConnection(City _startCity, City _endCity, bool _supporter = false) {
            if (!NodeConnectionHandler.Connectable(m_playfield.CityList, m_playfield.BarrierList, _startCity, _endCity)) {
                return false;
            }
            if (m_actionPoints <= 0) {
                return false;
            }

            _startCity.ConnectionHandler.AddConnection(_endCity);

            if (_supporter && _startCity.ConnectionHandler.HasConnectionTo(_endCity)) {
                _startCity.AiData.SupporterOf.Add(_endCity);
            }

            m_actionPoints--;

            return true;
        }

        /// <summary>
        /// Removes the first SupporterOf entry for the end city and cuts the first outgoing
        /// connection to it, then spends a point even if neither was found. Breaking right after
        /// each removal stops the enumeration from continuing over a collection that was just
        /// changed.
        /// </summary>
        public bool CutConnection(City _startCity, City _endCity) {
            if (m_actionPoints <= 0) {
                return false;
            }

            foreach (City city in _startCity.AiData.SupporterOf) {
                if (city == _endCity) {
                    _startCity.AiData.SupporterOf.Remove(city);
                    break;
                }
            }  

            foreach (Connection conn in _startCity.ConnectionHandler.Connections) {
                
                if (conn.EndCity == _endCity) {
                    _startCity.ConnectionHandler.CutConnection(conn);
                    break;
                }
            }

            m_actionPoints--;

            return true;
        }

        /// <summary>
        /// Scores every other city in line of sight and closer than MAX_NEIGHBOUR_DIST. Example:
        /// with each neighbour's virus count at half the scored city's space, one owned neighbour
        /// adds 0.125, one enemy subtracts 0.125 and one idle neutral adds 0.1, for a total of 0.1.
        /// </summary>
        private float UpdateSafetyAndNeighbours(City _city) {
            _city.AiData.NeighbourList.Clear();

            float safety = 0;

            List<City> cityList = m_playfield.CityList;
            foreach (City city in cityList) {

                if (city == _city) {
                    continue;
                }

                if (!Playfield.LineOfSightCheck(_city, city)) {
                    continue;
                }

                float dist = LORVIVIOLib.utility.Math.Distance(_city.X, _city.Z, city.X, city.Z);

                if (dist >= MAX_NEIGHBOUR_DIST) {
                    continue;
                }

                // Ownership is compared with the scored city's own owner, not with this AI's id.
                if (city.Owner.Id == _city.Owner.Id) {
                    safety += OWN_CITY_SAFETY_VALUE * (city.Container.VirusCount / _city.Data.Space);
                    _city.AiData.NeighbourList.Add(city);
                    
                } else if (!city.Owner.IsNeutral()) {
                    safety += ENEMY_CITY_THREAD_VALUE * (city.Container.VirusCount / _city.Data.Space);
                } else {
                    // A neutral that is already under attack counts as a small threat instead.
                    safety += city.UnderAttack ? -0.1f : NEUTRAL_CITY_SAFETY_VALUE;
                }
            }

            return safety;
        }

        /// <summary>
        /// The order sets priority: cleanup, then defense, then cards, then expansion, then
        /// support. KillConnections runs even with no budget; each later phase runs only while
        /// points remain.
        /// </summary>
        private void MakeDecision() {
            CollectData();

            KillConnections();

            if (m_actionPoints > 0) {
                Defend();
            }

            if (m_actionPoints > 0) {
                CheckForUpgrades();
            }

            if (m_actionPoints > 0) {
                AttackNeutrals();
            }

            if (m_actionPoints > 0) {
                AttackPlayers();
            }

            if (m_actionPoints > 0) {
                CheckSupportConnections();
            }
        }        

        /// <summary>
        /// Cuts a support link to an owned city unless that city is under attack. The cut happens
        /// when the source is both below its KeepPowerThreshold share of space and below
        /// KeepPowerSafetyThreshold safety, or when the receiver is full (virus count within
        /// tolerance of space) or already at least CutSupportSafetyThreshold safe.
        /// </summary>
        private void KilllSupportConnections(City _city, Connection _connection) {
            City endCity = _connection.EndCity;

            if (endCity.UnderAttack) {
                return;
            }

            if ((_city.Container.VirusCount < _city.Data.Space * AiData.KeepPowerThreshold && _city.AiData.Safety < AiData.KeepPowerSafetyThreshold) ||
                        (Math.Abs(endCity.Data.Space - endCity.Container.VirusCount) < LORVIVIOLib.utility.Math.TOLERANCE || endCity.AiData.Safety >= AiData.CutSupportSafetyThreshold)) {

                _city.ConnectionHandler.CutConnection(_connection);
                m_actionPoints--;
            }
        }

        /// <summary>
        /// Reviews every outgoing connection of owned cities and cuts those the current power
        /// balance does not justify, spending one point per cut. It does not check the remaining
        /// budget first.
        /// </summary>
        private void KillConnections() {
            
            foreach (City city in m_ownedCityList) {
                foreach (Connection conn in city.ConnectionHandler.Connections) {
                    City endCity = conn.EndCity;

                    if (endCity.Owner.Id == city.Owner.Id) {
                        KilllSupportConnections(city, conn);
                    } else if (endCity.Owner.IsNeutral()) {
                        // A neutral capture past the threshold is kept whatever else is pushing
                        // into it.
                        if (endCity.Container.GetTakOverValue(city.Owner) > AiData.NeutralCityTakeOverThreshold) {
                            continue;
                        }
                        float enemyPower = GetCombinedEnemyPower(endCity);
                        float alliedPower = GetCombinedAlliedPower(city, endCity, m_data.Id);

                        // Abandon the neutral when other players' attackers on it outweigh this
                        // player's attackers there plus the support reaching the source.
                        if (enemyPower > alliedPower) {
                            city.ConnectionHandler.CutConnection(conn);
                            m_actionPoints--;
                        }
                    } else {
                        // A non-null result means the enemy city is also attacking this source.
                        Connection counterConn = IsAttackedBy(endCity, city);                        
                        
                        if (counterConn) {
                            // When attacked back, the link is kept if the source's defense is
                            // below the enemy's attack or its attack is at least the enemy's.
                            // Otherwise the power check below decides.
                            if (city.Data.Defense < endCity.Data.Attack || city.Data.Attack >= endCity.Data.Attack) {
                                continue;
                            }
                        }

                        // Example: with enemy DefensePower 10 and CombinedPlayerAttackAdvantage
                        // 1.5, the link is cut unless allied power reaches 15.
                        if (GetCombinedAlliedPower(city, endCity, m_data.Id) < endCity.AiData.DefensePower * AiData.CombinedPlayerAttackAdvantage) {
                            city.ConnectionHandler.CutConnection(conn);
                            m_actionPoints--;
                        }
                    }                
                }
            }
        }

        /// <summary>
        /// Returns the enemy city's outgoing connection to the own city, or null if it has none.
        /// </summary>
        private Connection IsAttackedBy(City _enemyCity, City _ownCity) {
            HashSet<Connection> conns = _enemyCity.ConnectionHandler.Connections;

            foreach (Connection conn in conns) {
                if (conn.EndCity == _ownCity) {
                    return conn;
                }
            }
            return null;
        }

        /// <summary>
        /// Only owned cities with a free slot and virus count above KeepPowerThreshold times space
        /// send support, always to their cached weakest friend and only when that friend's safety
        /// is below SupportThreshold. AddConnection stops the links once points run out.
        /// </summary>
        private void CheckSupportConnections() {
            foreach (City city in m_ownedCityList) {

                if (!city.ConnectionHandler.HasFreeConnection()) {
                    continue;
                }

                if (city.Container.VirusCount > city.Data.Space * AiData.KeepPowerThreshold) {                    
                    City supportTarget = city.AiData.WeakestFriend;

                    if (supportTarget == null) {
                        continue;
                    }

                    if (supportTarget.AiData.Safety < AiData.SupportThreshold) {
                        AddConnection(city, supportTarget, true);
                    }
                }
            }
        }

        /// <summary>
        /// Scores modifier priorities for owned cities that are safe enough and filled past
        /// UpgradeThreshold. It then plays at most one card on the owned city whose first priority
        /// entry is highest, stopping at once if the player may not play a card. The card is
        /// charged only after Upgrade or Boost reports success.
        /// </summary>
        private void CheckForUpgrades() {
            foreach (City city in m_ownedCityList) {
                if (!m_data.IsAllowedToUseCard()) {
                    return;
                }

                city.AiData.ReadyToBoost = city.AiData.Safety >= AiData.GeneralBoostSafety;

                if (!city.AiData.ReadyToBoost) {
                    continue;
                }

                if (city.Container.VirusCount < city.Data.Space * AiData.UpgradeThreshold) {
                    continue;
                }

                CalculateModfierPriority(city);
            }

            float highestPriority = float.MinValue;
            City highestPriorityCity = null;
            foreach (City city in m_ownedCityList) {
                // Strict comparison keeps the earliest city on ties.
                float prio = city.AiData.ModfierPriorityList[0].Priority;

                if (prio > highestPriority) {
                    highestPriority = prio;
                    highestPriorityCity = city;
                }
            }

            if (highestPriorityCity == null) {
                return;
            }

            CardData cardData = FindCardWithPrioModifer(highestPriorityCity.AiData.ModfierPriorityList);

            if (cardData == null) {
                return;
            }

            switch (cardData.Type) {
                case CardData.TypeEnum.UPGRADE:
                    // A second upgrade is never stacked: a city with a base upgrade ends the
                    // phase.
                    if (highestPriorityCity.BaseUpgrade != null) {
                        return;
                    }

                    if (highestPriorityCity.Upgrade(cardData, m_data.Id)) {
                        UseCard(highestPriorityCity.Position, cardData);
                    }
                    break;
                case CardData.TypeEnum.BOOSTER:

                    // Likewise, a booster is played only when the city has no booster time left.
                    if (highestPriorityCity.Data.BoosterDuration > 0) {
                        return;
                    }

                    if (highestPriorityCity.Boost(cardData, m_data.Id)) {
                        UseCard(highestPriorityCity.Position, cardData);
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns the first of the front three hand cards that targets an enemy node with
        /// defensive or neutral usage, or null. Example: for the hand [player buff, enemy
        /// offensive, barrier, enemy defensive] it returns null, because the only match is fourth.
        /// </summary>
        private CardData GetDefensiveDebuffCard() {
            int counter = 0;

            foreach (CardData cardData in m_currentCards) {

                if (counter >= MAX_USABLE_CARDS) {
                    break;
                }

                if (cardData.Target == CardData.TargetEnum.ENEMY_NODE) {
                    if (cardData.Usage == CardData.UsageEnum.DEFENSIVE || cardData.Usage == CardData.UsageEnum.NEUTRAL) {
                        return cardData;
                    }
                }

                ++counter;
            }

            return null;
        }

        /// <summary>
        /// Same scan, for enemy-node cards with offensive or neutral usage.
        /// </summary>
        private CardData GetOffensiveDebuffCard() {
            int counter = 0;

            foreach (CardData cardData in m_currentCards) {

                if (counter >= MAX_USABLE_CARDS) {
                    break;
                }

                if (cardData.Target == CardData.TargetEnum.ENEMY_NODE) {
                    if (cardData.Usage == CardData.UsageEnum.OFFENSIVE || cardData.Usage == CardData.UsageEnum.NEUTRAL) {
                        return cardData;
                    }
                }

                ++counter;
            }

            return null;
        }

        /// <summary>
        /// Same scan, for cards that target a player node with offensive or neutral usage.
        /// </summary>
        private CardData GetOffensiveBuffCard() {
            int counter = 0;

            foreach (CardData cardData in m_currentCards) {

                if (counter >= MAX_USABLE_CARDS) {
                    break;
                }

                if (cardData.Target == CardData.TargetEnum.PLAYER_NODE) {
                    if (cardData.Usage == CardData.UsageEnum.OFFENSIVE || cardData.Usage == CardData.UsageEnum.NEUTRAL) {
                        return cardData;
                    }
                }

                ++counter;
            }

            return null;
        }

        /// <summary>
        /// Same scan, for cards that target a player node with defensive or neutral usage.
        /// </summary>
        private CardData GetDefensiveBuffCard() {
            int counter = 0;

            foreach (CardData cardData in m_currentCards) {

                if (counter >= MAX_USABLE_CARDS) {
                    break;
                }

                if (cardData.Target == CardData.TargetEnum.PLAYER_NODE) {
                    if (cardData.Usage == CardData.UsageEnum.DEFENSIVE || cardData.Usage == CardData.UsageEnum.NEUTRAL) {
                        return cardData;
                    }
                }

                ++counter;
            }

            return null;
        }

        /// <summary>
        /// Same front-three scan, matching on the remove-debuffs effect rather than on the target.
        /// </summary>
        private CardData GetDebuffRemoveCard() {
            int counter = 0;

            foreach (CardData cardData in m_currentCards) {

                if (counter >= MAX_USABLE_CARDS) {
                    break;
                }

                if (cardData.Effect == CardData.EffectEnum.REMOVE_DEBUFFS) {
                    return cardData;
                }

                ++counter;
            }

            return null;
        }

        /// <summary>
        /// Same front-three scan, returning the first card that targets a barrier.
        /// </summary>
        private CardData GetBarrierRemoveCard() {
            int counter = 0;

            foreach (CardData cardData in m_currentCards) {

                if (counter >= MAX_USABLE_CARDS) {
                    break;
                }

                if (cardData.Target == CardData.TargetEnum.BARRIER) {
                    return cardData;
                }

                ++counter;
            }

            return null;
        }

        /// <summary>
        /// Same front-three scan, returning the first card that targets the node field.
        /// </summary>
        private CardData GetPlayfieldEffectCard() {
            int counter = 0;

            foreach (CardData cardData in m_currentCards) {

                if (counter >= MAX_USABLE_CARDS) {
                    break;
                }

                if (cardData.Target == CardData.TargetEnum.NODE_FIELD) {
                    return cardData;
                }

                ++counter;
            }

            return null;
        }

        /// <summary>
        /// Walks the priority list in order and, for each modifier, returns the first of the front
        /// three cards that carries it. Enemy-node cards are passed over but still count toward the
        /// three. If no modifier matches, it falls back to the first of the front three with a
        /// random effect aimed at a player node, and returns null otherwise.
        /// </summary>
        private CardData FindCardWithPrioModifer(CityAiData.ModfierPriority[] _modfierPriorityList) {
            int counter = 0;

            for (int i = 0; i < _modfierPriorityList.Length; ++i) {

                counter = 0;

                foreach (CardData cardData in m_currentCards) {

                    if (counter >= MAX_USABLE_CARDS) {
                        break;
                    }

                    if (cardData.Target == CardData.TargetEnum.ENEMY_NODE) {
                        ++counter;
                        continue;
                    }

                    if (cardData.Modifiers.ContainsKey(_modfierPriorityList[i].Modifier)) {
                        return cardData;
                    }

                    ++counter;
                }
            }

            counter = 0;

            foreach (CardData cardData in m_currentCards) {

                if (counter >= MAX_USABLE_CARDS) {
                    break;
                }

                if (cardData.Effect == CardData.EffectEnum.RANDOM && cardData.Target == CardData.TargetEnum.PLAYER_NODE) {
                    return cardData;
                }

                ++counter;
            }

            return null;
        }

        private void CalculateModfierPriority(City _city) {
            // Refreshed first so UnderAttackRatio below is current.
            _city.ConnectionHandler.UpdateUnderAttackRatio();

            CityAiData aiData = _city.AiData;

            // Each entry is reset to zero before it is scored, so nothing carries over from the
            // last pass. Example: a ratio of 0.5, safety 0.3 and 20 viruses score defense, attack,
            // production, storage and speed at 0.5, connections at 0.3 and virus fill at -19.5.
            CityAiData.ModfierPriority modifier = _city.AiData.GetUpgradePriority(CardData.ModifierEnum.DEFENSE);
            modifier.Priority = 0;
            modifier.Priority += aiData.UnderAttackRatio;

            modifier = _city.AiData.GetUpgradePriority(CardData.ModifierEnum.ATTACK);
            modifier.Priority = 0;
            modifier.Priority += aiData.UnderAttackRatio;

            modifier = _city.AiData.GetUpgradePriority(CardData.ModifierEnum.PRODUCTION);
            modifier.Priority = 0;
            modifier.Priority += aiData.UnderAttackRatio;

            modifier = _city.AiData.GetUpgradePriority(CardData.ModifierEnum.STORAGE);
            modifier.Priority = 0;
            modifier.Priority += aiData.UnderAttackRatio;

            modifier = _city.AiData.GetUpgradePriority(CardData.ModifierEnum.SPEED);
            modifier.Priority = 0;
            modifier.Priority += aiData.UnderAttackRatio;

            modifier = _city.AiData.GetUpgradePriority(CardData.ModifierEnum.CONNECTIONS);
            modifier.Priority = 0;
            modifier.Priority += aiData.Safety;

            modifier = _city.AiData.GetUpgradePriority(CardData.ModifierEnum.VIRUS_FILL);
            modifier.Priority = 0;
            modifier.Priority += aiData.UnderAttackRatio;
            // Subtracting the raw count pushes virus fill down the list for well-filled cities.
            modifier.Priority -= _city.Container.VirusCount;
                        
            _city.AiData.SortUpgradePriorities();
        }

        /// <summary>
        /// For each owned city that is not under attack, has a free slot and is filled past
        /// AttackNeutralThreshold, it tries the preferred cached neutral, then the other cached
        /// one, then every neutral.
        /// </summary>
        private void AttackNeutrals() {
            foreach (City city in m_ownedCityList) {

                if (city.UnderAttack) {
                    continue;
                }

                if (!city.ConnectionHandler.HasFreeConnection()) {
                    continue;
                }

                if (city.Container.VirusCount < city.Data.Space * AiData.AttackNeutralThreshold) {
                    continue;
                }

                City targetCity = AiData.PreferredNeutral == AiControlData.PreferredNeutralEnum.NEAREST ? city.AiData.NearestNeutral : city.AiData.MostValueableNeutral;

                // This break and the next leave the loop over owned cities, so a success through
                // the cached targets ends the phase.
                if (AttackNeutralCity(city, targetCity)) {
                    break;
                }

                targetCity = AiData.PreferredNeutral == AiControlData.PreferredNeutralEnum.NEAREST ? city.AiData.MostValueableNeutral : city.AiData.NearestNeutral;

                if (AttackNeutralCity(city, targetCity)) {
                    break;
                }

                // Fallback: ranks every neutral by Manhattan distance from this city and tries
                // them nearest first. The distance is written onto each neutral, so the in-place
                // sort reflects only the current source city; UpdateLists rebuilds the list next
                // pass.
                foreach (City neutral in m_neutralList) {
                    neutral.AiData.CityDistance = LORVIVIOLib.utility.Math.DistanceManhatten(city.X, city.Z, neutral.X, neutral.Z);
                }

                m_neutralList.Sort(CityUtils.NEAREST_COMPARER);

                foreach (City neutral in m_neutralList) {
                    // This break only ends the inner loop, so the next owned city still gets its
                    // turn.
                    if (AttackNeutralCity(city, neutral)) {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Skips null and non-neutral targets. An untouched neutral is connected at once. One
        /// already under attack is joined only if the other players' attack power there, times the
        /// advantage, does not exceed this city's attack power. Each success plays an offensive
        /// buff on the attacker.
        /// </summary>
        private bool AttackNeutralCity(City _city, City _targetCity) {
            if (_targetCity == null) {
                return false;
            }
            
            if (!_targetCity.Owner.IsNeutral()) {
                return false;
            }

            if (!_targetCity.UnderAttack && AddConnection(_city, _targetCity, false)) {
                UseBuffCardOnCity(_city, true);
                return true;
            }

            if (GetCombinedEnemyPower(_targetCity) * AiData.CombinedPlayerAttackAdvantage <= _city.AiData.AttackPower) {
                if (AddConnection(_city, _targetCity, false)) {
                    UseBuffCardOnCity(_city, true);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sums the attack power of cities pushing into the target, leaving out this player and the
        /// target's own owner. Example: incoming links from this player (attack 4), a third player
        /// (attack 6) and the owner (attack 3) give 6.
        /// </summary>
        private float GetCombinedEnemyPower(City _targetCity) {
            HashSet<Connection> conns = _targetCity.ConnectionHandler.ForeignConnections;
            float power = 0;
            
            foreach (Connection conn in conns) {
                if (conn.StartCity.Owner.Id == m_data.Id) {
                    continue;
                }

                if (conn.StartCity.Owner.Id == _targetCity.Owner.Id) {
                    continue;
                }

                power += conn.StartCity.AiData.AttackPower;
            }

            return power;
        }

        /// <summary>
        /// Adds this player's attack power already aimed at the target to the support power this
        /// player sends into the source city.
        /// </summary>
        private float GetCombinedAlliedPower(City _ownCity, City _targetCity, int _playerId) {
            HashSet<Connection> conns = _targetCity.ConnectionHandler.ForeignConnections;
            float power = 0;

            foreach (Connection conn in conns) {
                if (conn.StartCity.Owner.Id == _playerId) {
                    power += conn.StartCity.AiData.AttackPower;
                }
            }

            conns = _ownCity.ConnectionHandler.ForeignConnections;
            foreach (Connection conn in conns) {
                if (conn.StartCity.Owner.Id == _playerId) {
                    power += conn.StartCity.AiData.SupportPower;
                }
            }

            return power;
        }

        private float GetCombinedAttackPower(List<City> _attackCities) {
            float power = 0;

            foreach (City city in _attackCities) {
                power += city.AiData.AttackPower;
            }

            return power;
        }

        /// <summary>
        /// Gathers owned cities with a free slot and virus count past AttackPlayerThreshold, and
        /// tallies which enemy each would pick under PreferredEnemy. It then looks for one focus
        /// target that the whole group could overwhelm.
        /// </summary>
        private void AttackPlayers() {
            m_attackTargets.Clear();
            m_attackCities.Clear();

            foreach (City city in m_ownedCityList) {
                
                if (!city.ConnectionHandler.HasFreeConnection()) {
                    continue;
                }

                if (city.Container.VirusCount < city.Data.Space * AiData.AttackPlayerThreshold) {
                    continue;
                }

                City targetCity = null;

                switch (AiData.PreferredEnemy) {
                    case AiControlData.PreferredEnemyEnum.MOSTVALUEABLE:
                        targetCity = city.AiData.MostValueableEnemy;
                        break;
                    case AiControlData.PreferredEnemyEnum.WEAKEST:
                        targetCity = city.AiData.WeakestEnemy;
                        break;
                    case AiControlData.PreferredEnemyEnum.NEAREST:
                        targetCity = city.AiData.NearestEnemy;
                        break;
                }

                if (targetCity == null) {
                    continue;
                }

                if (m_attackTargets.ContainsKey(targetCity)) {
                    m_attackTargets[targetCity]++;
                } else {
                    m_attackTargets.Add(targetCity, 1);
                }

                m_attackCities.Add(city);
            }

            // maxAttackers starts at 1 and the test is strict, so a focus target needs at least
            // two votes, and the whole group's attack power must beat its DefensePower times the
            // advantage. Example: with three candidates, two choosing X and one Y, X wins with 2
            // if total attack exceeds X's defense times the advantage. Ties keep the first pair
            // the enumeration yields.
            int maxAttackers = 1;
            City maxAttackCity = null;

            float fullAttackPower = GetCombinedAttackPower(m_attackCities);

            foreach(KeyValuePair<City, int> attackPair in m_attackTargets) {
                if (attackPair.Value > maxAttackers && fullAttackPower > attackPair.Key.AiData.DefensePower * AiData.CombinedPlayerAttackAdvantage) {
                    maxAttackers = attackPair.Value;
                    maxAttackCity = attackPair.Key;
                }
            }

            // Each candidate is first forced onto the focus target (a null focus just fails), then
            // tries its weakest enemy, nearest enemy and most valuable neutral, stopping at the
            // first connection made.
            foreach (City ownCity in m_attackCities) {
                if (AttackPlayerCity(ownCity, maxAttackCity, true)) {
                    continue;
                }

                if (AttackPlayerCity(ownCity, ownCity.AiData.WeakestEnemy)) {
                    continue;
                }

                if (AttackPlayerCity(ownCity, ownCity.AiData.NearestEnemy)) {
                    continue;
                }

                if (AttackPlayerCity(ownCity, ownCity.AiData.MostValueableNeutral)) {
                    continue;
                }
            }
        }

        /// <summary>
        /// Attacks when this city alone beats the target's DefensePower times the advantage, or
        /// when _force is set. Otherwise it can join a target already under attack if this player's
        /// combined power is at least the others' times the advantage. A success debuffs the target
        /// and buffs the attacker.
        /// </summary>
        private bool AttackPlayerCity(City _city, City _targetCity, bool _force = false) {
            if (_targetCity == null) {
                return false;
            }
            
            if (_targetCity.AiData.DefensePower * AiData.CombinedPlayerAttackAdvantage <= _city.AiData.AttackPower || _force) {
                if (AddConnection(_city, _targetCity, false)) {
                    UseDebuffOnCity(_targetCity, true);
                    UseBuffCardOnCity(_city, true);
                    return true;
                }
            }

            if (_targetCity.UnderAttack && GetCombinedEnemyPower(_targetCity) * AiData.CombinedPlayerAttackAdvantage <= GetCombinedAlliedPower(_city, _targetCity, _city.Owner.Id)) {
                if (AddConnection(_city, _targetCity, false)) {
                    UseDebuffOnCity(_targetCity, true);
                    UseBuffCardOnCity(_city, true);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// For each owned city under attack: debuff the attackers and counter the ones worth
        /// answering, recruit a supporter, and, if support is not enough, pull back outgoing links
        /// and play a defensive card.
        /// </summary>
        private void Defend() {            
            foreach (City city in m_underAttack) {
                UpdateAttackerConnections(city);
                UpdateDefenseConnections(city);

                foreach (Connection attackConn in m_attackConnections) {
                    // A debuff is attempted on every attacker, even those that are already
                    // countered or later skipped.
                    UseDebuffOnCity(attackConn.StartCity, false);

                    if (attackConn.CounterConnection != null) {
                        continue;
                    }

                    // No counter is opened when the city out-defends the attacker and does not
                    // out-attack it.
                    if (city.Data.Defense > attackConn.StartCity.Data.Attack && city.Data.Attack <= attackConn.StartCity.Data.Attack) {
                        continue;
                    }

                    // Stops countering once the countered outgoing links fill the city's
                    // connection limit.
                    if (m_defenseConnections.Count >= city.Data.MaxConnections) {
                        break;
                    }

                    AddConnection(city, attackConn.StartCity, false);
                    // Refreshed after each new link so the limit check above sees it.
                    UpdateDefenseConnections(city);
                    UseBuffCardOnCity(city, true);
                }

                City supporter = TryToFindSupportCity(city);

                // A supporter stronger than the city's own defense is enough, and the city keeps
                // its other links.
                if (supporter != null && supporter.AiData.SupportPower > city.AiData.DefensePower) {
                    continue;
                }

                // Cuts every outgoing link that has no counter connection, spending a point each,
                // to focus the city on defending.
                foreach (Connection conn in city.ConnectionHandler.Connections) {
                    if (conn.CounterConnection != null) {
                        continue;
                    }
                    
                    // A neutral capture is spared when this player is its only taker candidate and
                    // its takeover value is above 0.9.
                    if (conn.EndCity.Owner.IsNeutral() && conn.EndCity.Container.TakeOverCandidates.Count == 1 && conn.EndCity.Container.GetTakOverValue(city.Owner) > 0.9f) {
                        continue;
                    }
                    
                    city.ConnectionHandler.CutConnection(conn);
                    m_actionPoints--;
                }

                if (!m_data.IsAllowedToUseCard()) {
                    continue;
                }

                // Removing a long-lasting debuff is preferred; a defensive buff is played only
                // when that card isn't used.
                if (UseDebuffRemoveCard(city)) {
                    continue;
                }

                UseBuffCardOnCity(city, false);
            }
        }

        /// <summary>
        /// Plays a buff on the city unless a booster has at least MIN_BOOSTER_DURATION left. The
        /// card comes from the offensive or defensive getter, and returns whether it was played.
        /// </summary>
        private bool UseBuffCardOnCity(City _city, bool _offensive) {
            if (_city.Data.BoosterDuration >= MIN_BOOSTER_DURATION) {
                return false;
            }

            CardData cardData = _offensive ? GetOffensiveBuffCard() : GetDefensiveBuffCard();
            return TryToUseCard(_city, cardData);
        }

        /// <summary>
        /// Debuffs are played through the same Boost path as buffs, with the debuffed city as the
        /// target, and are skipped while its current debuff has at least MIN_DEBUFF_DURATION left.
        /// </summary>
        private bool UseDebuffOnCity(City _city, bool _offensive) {
            if (_city.Data.DebuffDuration >= MIN_DEBUFF_DURATION) {
                return false;
            }

            CardData cardData = _offensive ? GetOffensiveDebuffCard() : GetDefensiveDebuffCard();
            return TryToUseCard(_city, cardData);
        }

        /// <summary>
        /// Played only on a city that carries a card debuff with at least MIN_DEBUFF_DURATION left,
        /// so short debuffs are left to run out.
        /// </summary>
        private bool UseDebuffRemoveCard(City _city) {
            if (_city.Data.CardDebuff == null) {
                return false;
            }

            if (_city.Data.DebuffDuration < MIN_DEBUFF_DURATION) {
                return false;
            }

            CardData cardData = GetDebuffRemoveCard();
            return TryToUseCard(_city, cardData);
        }

        /// <summary>
        /// Shared end of every buff and debuff play. A null card or no permission returns false.
        /// The card is charged through UseCard only after Boost reports success.
        /// </summary>
        private bool TryToUseCard(City _city, CardData _cardData) {
            if (!m_data.IsAllowedToUseCard()) {
                return false;
            }

            if (_cardData == null) {
                return false;
            }

            if (_city.Boost(_cardData, m_data.Id)) {
                UseCard(_city.Position, _cardData);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Fills the shared attacker buffer with incoming connections from other owners; Defend
        /// reads it for the city it is handling.
        /// </summary>
        private void UpdateAttackerConnections(City _city) {
            m_attackConnections.Clear();
            foreach (Connection conn in _city.ConnectionHandler.ForeignConnections) {
                if (conn.StartCity.Owner.Id != _city.Owner.Id) {
                    m_attackConnections.Add(conn);
                }
            }
        }

        /// <summary>
        /// Fills the shared buffer with outgoing connections that have a counter connection; Defend
        /// compares its count with MaxConnections.
        /// </summary>
        private void UpdateDefenseConnections(City _city) {
            m_defenseConnections.Clear();
            foreach (Connection conn in _city.ConnectionHandler.Connections) {
                if (conn.CounterConnection) {
                    m_defenseConnections.Add(conn);
                }
            }
        }

        /// <summary>
        /// Tries the cached strongest friend first. Failing that, it tries only the first neighbour
        /// with a free slot, stopping after that one attempt whether or not it connects. Returns
        /// the city that now supports, or null.
        /// </summary>
        private City TryToFindSupportCity(City _city) {
            City supporter = null;

            if (_city.AiData.StrongestFriend != null && _city.AiData.StrongestFriend.ConnectionHandler.HasFreeConnection() && AddConnection(_city.AiData.StrongestFriend, _city, true)) {
                supporter = _city.AiData.StrongestFriend;
            }

            if (supporter != null) {
                return supporter;
            }

            List<City> neighbours = _city.AiData.NeighbourList;
            foreach (City neighbour in neighbours) {

                if (!neighbour.ConnectionHandler.HasFreeConnection()) {
                    continue;
                }
                if (AddConnection(neighbour, _city, true)) {
                    supporter = neighbour;
                }
                break;
                
            }
            return supporter;
        }        
    }
}
