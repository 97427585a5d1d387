/*
 * Drives a gear picker with one row of category tabs and one row of rarity tiles, and keeps the
 * tile counts in step with the player's saved inventory. A small state machine, created in Start,
 * advanced in Update and reset to the start state on each re-enable, chooses whether to play a
 * category-unlock sequence, bring newly rewarded gear into the inventory, or just wait for picks.
 * Each pass through the start state rebuilds the per-category and per-rarity counts from the
 * persistent data before the UI is redrawn. Toggle callbacks set the current category and rarity
 * and publish SelectedGearData, and long taps on a tile show a gear info card.
 */
#region Using Statements

using CodeStage.AntiCheat.ObscuredTypes;
using DarkTonic.MasterAudio;
using DG.Tweening;
using HedgehogTeam.EasyTouch;
using LORVIVIOLib;
using LORVIVIOLib.FSM;
using System;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace TorvaTec.UI
{
    public class GearSelectionPanel : MonoBehaviour
    {
        #region Member Variables

        // Categories
        public GameObject[] GearCategories;
        /// <summary>
        /// Rarity tiles, indexed by rarity; the Gear* image and counter arrays below are read with
        /// the same index, and CategoryLocks with the category index.
        /// </summary>
        public GameObject[] GearRarities;
        public GameObject[] CategoryLocks;
        public Image[] GearCatergoryIcon;
        public Image[] GearIcon;
        public Image[] GearIconRarity;
        public Image[] GearRarityCounterBG;
        public Image[] GearRaritySelection;
        public TextMeshProUGUI[] GearCategoryCounter;
        public TextMeshProUGUI[] GearRarityCounter;
        public TextMeshProUGUI CategoryInfo;

        /// <summary>
        /// Left at its default of 0, so the start state's id is 0.
        /// </summary>
        private static readonly int STATE_START;
        private static readonly int STATE_SHOW_NEW_GEAR_ANIMATION = 1;
        private static readonly int STATE_UNLOCK_CATEGORY = 2;
        private static readonly int STATE_SELECT_GEAR = 3;

        private PersistentPlayerData m_data;
        /// <summary>
        /// Per category: the sum of owned counts, plus one for each locked entry.
        /// </summary>
        private int[] m_gearCategoryNumbers;
        /// <summary>
        /// Indexed [category][rarity]; holds the owned count, or -1 once a locked entry is seen for
        /// that slot.
        /// </summary>
        private int[][] m_gearRarityNumbers;
        private int m_currentCategory;
        private int m_currentRarity;

        private FSM m_fsm;
        private bool m_openingAnimationDone;
        private bool m_unlockedAnimationDone;

        private Vector3[] m_originalPositions;

        /// <summary>
        /// Category being unlocked, shared by StateUnlockCategory and the tween callbacks that
        /// finish the sequence.
        /// </summary>
        private int m_unlockCategory;
        /// <summary>
        /// Toggle made non-interactable by the current long tap, so OnLongTapEnd can restore it;
        /// null when there is nothing to restore.
        /// </summary>
        private Toggle m_longTapToggle;

        #endregion Member Variables

        #region Public Methods

        public GearData SelectedGearData { get; private set; }

        /// <summary>
        /// _category is the tab index as a string and must parse as an int, or int.Parse throws.
        /// Tapping a tab that is locked and on shows a tooltip with the star requirement; tapping
        /// an unlocked tab only wobbles it. Tapping the current tab again stops after that, and a
        /// new tab redraws the rarity tiles and turns all of them off.
        /// </summary>
        public void OnChangeCategory(string _category)
        {
            int _newCategory = int.Parse(_category);

            if (CategoryLocks[_newCategory].activeSelf && GearCategories[_newCategory].GetComponent<Toggle>().isOn)
            {
                GearCategoryData categoryData = GachaManager.Instance.GearCategories[_newCategory];
                GameUI.Instance.PlanetSelectionPanel.GetComponent<PlanetSelectionPanel>().ToolTip.Show(GearCategories[_newCategory].transform.position, GachaManager.Instance.GearCategories[_newCategory].Name + "<sprite=0> " + categoryData.Stars + " to unlock!");
            }
            else if (!CategoryLocks[_newCategory].activeSelf && GearCategories[_newCategory].GetComponent<Toggle>().isOn)
            {
                GameUI.Instance.PlanetSelectionPanel.GetComponent<PlanetSelectionPanel>().ToolTip.Hide();
                GearCategories[_newCategory].GetComponent<IconWobble>().Wobble(1.1f);
            }

            if (m_currentCategory == _newCategory)
            {
                return;
            }

            CategoryInfo.text = GachaManager.Instance.GearCategories[_newCategory].Name;
            MasterAudio.PlaySoundAndForget("ui_slider");
            UpdateGearRarities(_newCategory);
            // Set after UpdateGearRarities, which reads its index from the parameter and not from
            // this field.
            m_currentCategory = _newCategory;

            foreach (GameObject rarity in GearRarities)
            {
                rarity.GetComponent<Toggle>().isOn = false;
            }
        }

        /// <summary>
        /// Reads the tile's toggle state after the click: on selects the player's gear for the
        /// current category and this rarity, off clears the selection and sets the rarity to -1.
        /// </summary>
        public void OnChangeRarity(string _rarity)
        {
            MasterAudio.PlaySoundAndForget("ui_slider");
            int _newRarity = int.Parse(_rarity);

            bool active = GearRarities[_newRarity].GetComponent<Toggle>().isOn;

            if (active)
            {
                m_currentRarity = _newRarity;
                SelectedGearData = m_data.FindGear(m_currentCategory, m_currentRarity);
            }
            else
            {
                SelectedGearData = null;
                m_currentRarity = -1;
            }
        }

        public void OnOpenShop()
        {
            MasterAudio.PlaySoundAndForget("ui_button");
            Game.Instance.GameFsm.SetState(Game.STATE_SHOP);
        }

        #endregion Public Methods

        #region Unity Overrides

        private void Awake()
        {
            // Records each rarity tile's starting local position, in the same order as
            // GearRarities.
            m_originalPositions = new Vector3[GearRarities.Length];
            for (int i = 0; i < m_originalPositions.Length; i++)
            {
                m_originalPositions[i] = GearRarities[i].transform.localPosition;
            }
        }

        private void Start()
        {
            m_currentRarity = 0;
            m_currentCategory = 0;

            SelectedGearData = null;

            // The state machine is built here and not in Awake, so on the first enable OnEnable
            // still finds m_fsm null and skips the reset.
            InitStateMachine();
        }

        private void Update()
        {
            m_fsm.Update();
        }

        private void OnEnable()
        {
            // On later enables this goes back to the start state, so counts, locks and the
            // selection are reloaded from saved data each time the panel reopens.
            if (m_fsm != null)
                m_fsm.SetState(STATE_START);

            EasyTouch.On_LongTapStart += OnLongTapStart;
            EasyTouch.On_LongTapEnd += OnLongTapEnd;
        }

        private void OnDisable()
        {
            // Hides the gear info card, which otherwise stays visible after the panel closes.
            var gearCardToolTip = GameUI.Instance.PlanetSelectionPanel.GetComponent<PlanetSelectionPanel>().GearCardToolTip;
            if (gearCardToolTip)
            {
                gearCardToolTip.gameObject.SetActive(false);
            }

            // Matches the subscriptions made in OnEnable, so a hidden panel gets no long-tap
            // callbacks.
            EasyTouch.On_LongTapStart -= OnLongTapStart;
            EasyTouch.On_LongTapEnd -= OnLongTapEnd;
        }

        #endregion Unity Overrides

        #region Private Methods

        /// <summary>
        /// Gives interactivity back to the toggle that OnLongTapStart disabled.
        /// </summary>
        private void OnLongTapEnd(Gesture _gesture)
        {
            if (m_longTapToggle != null)
            {
                m_longTapToggle.interactable = true;
            }
        }

        /// <summary>
        /// Works only over UI, using the Toggle on the touched element or on its parent. The rarity
        /// comes from the first run of digits in the toggle's name; for a name like "Rarity3" that
        /// is 3. If the name has no digits, or no gear exists for the current category and that
        /// rarity, nothing happens.
        /// </summary>
        private void OnLongTapStart(Gesture _gesture)
        {
            if (!_gesture.IsOverUIElement())
                return;

            Toggle longTapToggle = _gesture.pickedUIElement.GetComponent<Toggle>();

            if (longTapToggle == null)
            {
                longTapToggle = _gesture.pickedUIElement.transform.parent.GetComponent<Toggle>();

                if (longTapToggle == null)
                    return;
            }

            string s = Regex.Match(longTapToggle.name, @"\d+").Value;

            int rarity;
            if (!Int32.TryParse(s, out rarity))
            {
                return;
            }

            var gear = GachaManager.Instance.FindGear(m_currentCategory, rarity);

            if (gear == null)
            {
                return;
            }

            MasterAudio.PlaySoundAndForget("ui_button");
            GameUI.Instance.PlanetSelectionPanel.GetComponent<PlanetSelectionPanel>().GearCardToolTip.Show(gear, longTapToggle.transform.position);

            // The toggle is made non-interactable while the card is shown, so releasing the long
            // press cannot flip it. A toggle that was already non-interactable, such as an empty
            // tile, is not recorded, so OnLongTapEnd will not re-enable it.
            m_longTapToggle = longTapToggle;
            if (m_longTapToggle.interactable)
            {
                m_longTapToggle.interactable = false;
            }
            else
            {
                m_longTapToggle = null;
            }
        }

        #region Finite State Machine

        /// <summary>
        /// The start state branches three ways: to an unlock when enough stars are earned, to the
        /// new-gear state when rewards are pending, or else to plain selection. An unlock either
        /// returns to start, where the unlock check runs again, or moves on to pending rewards.
        /// Selection moves to the new-gear state whenever rewards appear.
        /// </summary>
        private void InitStateMachine()
        {
            // Create fsm
            m_fsm = new FSM("GearSelectionPanel");

            // Add states
            m_fsm.AddState(STATE_START, StateStart, "Start");

            // Add transitions
            m_fsm.AddTransition(STATE_START, NewCategoryUnlocked, STATE_UNLOCK_CATEGORY);
            m_fsm.AddTransition(STATE_START, NewGearAvailable, STATE_SHOW_NEW_GEAR_ANIMATION);
            m_fsm.AddTransition(STATE_START, NoNewGearAvailable, STATE_SELECT_GEAR);

            m_fsm.AddState(STATE_UNLOCK_CATEGORY, StateUnlockCategory, "Start");
            m_fsm.AddTransition(STATE_UNLOCK_CATEGORY, NewGearAvailable, STATE_SHOW_NEW_GEAR_ANIMATION);
            m_fsm.AddTransition(STATE_UNLOCK_CATEGORY, UnlockedAnimationDone, STATE_START);

            m_fsm.AddState(STATE_SHOW_NEW_GEAR_ANIMATION, StateShowNewGearAnimation, "Show new gear animation");
            m_fsm.AddTransition(STATE_SHOW_NEW_GEAR_ANIMATION, OpeningAnimationDone, STATE_SELECT_GEAR);

            m_fsm.AddState(STATE_SELECT_GEAR, StateSelectGear, "Select Gear");
            m_fsm.AddTransition(STATE_SELECT_GEAR, NewGearAvailable, STATE_SHOW_NEW_GEAR_ANIMATION);

            // Start with start
            m_fsm.SetState(STATE_START);
        }

        /// <summary>
        /// On entry it reloads player data, recounts gear and redraws tabs and tiles. It then looks
        /// up the previous selection again in the player's inventory, and if that gear is gone it
        /// turns off the tile at the old rarity.
        /// </summary>
        private void StateStart(int _event)
        {
            if (_event == FSM.ON_ENTER)
            {
                // Get player data
                m_data = Game.Instance.Player.PersistentData;

                // Process gear data - collect rarities for each player owned gear
                ProcessPlayerGearData();

                // Setup UI
                UpdateGearCategories();
                UpdateGearRarities(m_currentCategory);

                if (SelectedGearData != null)
                {
                    int prevRarity = SelectedGearData.Rarity;
                    SelectedGearData = m_data.FindGear(SelectedGearData.Category, SelectedGearData.Rarity);

                    if (SelectedGearData == null)
                    {
                        GearRarities[prevRarity].GetComponent<Toggle>().isOn = false;
                    }
                }
            }
        }

        /// <summary>
        /// The arrays are allocated once, sized from the tab and tile counts, then zeroed on every
        /// call. For a saved entry whose value is 3, at category 1 and rarity 2, [1][2] and
        /// category 1 each grow by 3. For an entry whose value is 0 or less, the category grows by
        /// 1 and the slot becomes -1.
        /// </summary>
        private void ProcessPlayerGearData()
        {
            // Lazy init
            if (m_gearCategoryNumbers == null)
            {
                m_gearCategoryNumbers = new int[GearCategories.Length];
            }

            if (m_gearRarityNumbers == null)
            {
                m_gearRarityNumbers = new int[GearCategories.Length][];

                for (var n = 0; n < GearCategories.Length; n++)
                {
                    m_gearRarityNumbers[n] = new int[GearRarities.Length];
                }
            }

            // Clear gear categories and rarities
            for (var i = 0; i < GearCategories.Length; i++)
            {
                m_gearCategoryNumbers[i] = 0;

                for (var j = 0; j < GearRarities.Length; j++)
                {
                    m_gearRarityNumbers[i][j] = 0;
                }
            }

            // Parse gear data
            var gears = m_data.Gears;
            foreach (var gear in gears)
            {
                // Every saved gear id must be a key in GearPool; Category and Rarity must index
                // the arrays.
                GearData gearData = GachaManager.Instance.GearPool[gear.Key];

                if (gear.Value > 0) // not locked
                {
                    m_gearRarityNumbers[gearData.Category][gearData.Rarity] += gear.Value;
                    m_gearCategoryNumbers[gearData.Category] += gear.Value;
                }
                else
                {
                    m_gearCategoryNumbers[gearData.Category]++;
                    m_gearRarityNumbers[gearData.Category][gearData.Rarity] = -1; // Mark as locked
                }
            }
        }

        private void UpdateGearCategories()
        {
            for (var i = 0; i < GearCategories.Length; i++)
            {
                // Categories unlock in order: with GearCatergoriesUnlocked = 2, indices 0 and 1
                // are open and index 2 shows its lock at half opacity.
                var unlocked = (i + 1 <= m_data.GearCatergoriesUnlocked);

                CategoryLocks[i].gameObject.SetActive(!unlocked);
                GearCategoryCounter[i].gameObject.SetActive(unlocked);
                GearCategories[i].GetComponent<CanvasGroup>().alpha = unlocked ? 1.0f : 0.5f;

                if (unlocked)
                    GearCategoryCounter[i].text = m_gearCategoryNumbers[i] + "x";
            }

            CategoryInfo.text = GachaManager.Instance.GearCategories[m_currentCategory].Name;
        }

        private void UpdateGearRarities(int _newCategory)
        {
            GearCategoryData categoryData = GachaManager.Instance.GearCategories[_newCategory];

            for (var i = 0; i < GearRarities.Length; i++)
            {
                // A count of 0 or -1 leaves the tile non-interactable and hides its counter; the
                // icon is still drawn in that rarity's color.
                int count = m_gearRarityNumbers[_newCategory][i];

                GearRarities[i].GetComponent<Toggle>().interactable = count > 0;
                GearIcon[i].sprite = SpriteManager.Instance.GetSprite("gear_object_" + categoryData.IconName);
                GearIconRarity[i].sprite = SpriteManager.Instance.GetSprite("gear_object_" + categoryData.IconName + "_color");
                GearIconRarity[i].color = GraphicManager.Instance.RarityColors[i];

                GearRarityCounterBG[i].gameObject.SetActive(count > 0);
                GearRarityCounter[i].gameObject.SetActive(count > 0);

                GearRarityCounter[i].text = count + "x";
            }
        }

        /// <summary>
        /// On entry each rewarded id adds one to the inventory, so a repeated id adds more than
        /// one. The reward list is cleared and saved before the recount, which makes
        /// NewGearAvailable false so selection does not loop straight back here.
        /// </summary>
        private void StateShowNewGearAnimation(int _event)
        {
            if (_event == FSM.ON_ENTER)
            {
                foreach (int gearId in m_data.GearsRewarded)
                {
                    GearData gearData = GachaManager.Instance.GearPool[gearId];
                    m_data.AddGear(gearData.Id, 1);
                }
                m_data.ClearGearsRewarded();
                SaveGameManager.Instance.Save();

                ProcessPlayerGearData();
                UpdateGearCategories();
                UpdateGearRarities(m_currentCategory);

                m_openingAnimationDone = true;
            }
        }

        /// <summary>
        /// On entry it finds the category to unlock, fades the panel out over 0.25 s and opens the
        /// unlock panel with UnlockedPanelComplete as its callback. The transition guard makes sure
        /// a category exists, so the -1 branch throws.
        /// </summary>
        private void StateUnlockCategory(int _event)
        {
            if (_event == FSM.ON_ENTER)
            {
                m_unlockedAnimationDone = false;

                int category = CheckForUnlockedCategory();

                if (category == -1)
                {
                    throw new ApplicationException("should never happen, no unlocks found!");
                }

                m_unlockCategory = category;

                // Completing any running fade first stops an earlier fade-in from fighting this
                // fade-out.
                GetComponent<CanvasGroup>().DOKill(true);
                GetComponent<CanvasGroup>().DOFade(0f, 0.25f);

                // unlock gear container
                Game.Instance.Player.PersistentData.AddGear((category * 5) + 1, 1);

                GameUI.Instance.PlanetSelectionPanel.GetComponent<PlanetSelectionPanel>().UnlockedPanel.Init(false, 0.25f, GearCatergoryIcon[category].sprite, UnlockedPanelComplete);
            }
        }

        /// <summary>
        /// Fades the panel back in, then after 0.25 s shakes the unlocked tab for 1 s and calls
        /// UnlockComplete.
        /// </summary>
        void UnlockedPanelComplete()
        {
            GetComponent<CanvasGroup>().DOFade(1f, 0.25f);

            GearCategories[m_unlockCategory].transform.DOShakePosition(1f, 5f, 25, 90, false).OnComplete(UnlockComplete).SetDelay(0.25f);
        }

        /// <summary>
        /// Fades out the lock icon and then deactivates it, and raises the done flag that lets the
        /// machine return to the start state. Raising GearCatergoriesUnlocked is what stops
        /// CheckForUnlockedCategory from returning this category again, so the next start pass
        /// unlocks another category or moves on.
        /// </summary>
        void UnlockComplete()
        {
            MasterAudio.PlaySoundAndForget("planet_unlock");
            GearCategories[m_unlockCategory].GetComponent<CanvasGroup>().DOFade(1f, 0.1f);
            CategoryLocks[m_unlockCategory].GetComponent<CanvasGroup>().DOFade(0f, 0.5f).OnComplete(() =>
            {
                CategoryLocks[m_unlockCategory].SetActive(false);

            });

            m_unlockedAnimationDone = true;

            // unlock next category
            m_data.GearCatergoriesUnlocked += 1;
            SaveGameManager.Instance.Save();
            GachaManager.Instance.GearCategoryUnlocked();

            UpdateGearCategories();
        }

        /// <summary>
        /// Idle state: picks are handled by the toggle callbacks, and the only way out is newly
        /// rewarded gear.
        /// </summary>
        private void StateSelectGear(int _event)
        {
            if (_event == FSM.ON_ENTER)
            {
            }
        }

        /// <summary>
        /// Returns the Id of the first category, in the collection's enumeration order, whose star
        /// cost is met and whose key is past the unlocked count. For example, with 1 category
        /// unlocked and 30 stars, key 1 costing 20 qualifies because 1 + 1 &gt; 1.
        /// </summary>
        int CheckForUnlockedCategory()
        {
            var categoryList = GachaManager.Instance.GearCategories;
            foreach (var cat in categoryList)
            {
                if (m_data.NumStarsEarned >= cat.Value.Stars) // check if num stars is enough to unlock
                {
                    if (cat.Key + 1 > m_data.GearCatergoriesUnlocked) // check category id against what has already been unlocked
                    {
                        return cat.Value.Id;
                    }
                }
            }

            return -1; // no unlocks
        }

        private bool NewCategoryUnlocked()
        {
            return CheckForUnlockedCategory() >= 0;
        }

        /// <summary>
        /// NewGearAvailable and NoNewGearAvailable are exact opposites, so the start state always
        /// has a way out when no unlock is due.
        /// </summary>
        private bool NewGearAvailable()
        {
            return m_data.GearsRewarded.Count > 0;
        }

        private bool NoNewGearAvailable()
        {
            return m_data.GearsRewarded.Count == 0;
        }

        private bool OpeningAnimationDone()
        {
            return m_openingAnimationDone;
        }

        private bool UnlockedAnimationDone()
        {
            return m_unlockedAnimationDone;
        }

        /// <summary>
        /// Resets a transform to unit scale, the parent's origin and no rotation.
        /// </summary>
        private void ResetItemTransform(Transform _transform)
        {
            _transform.transform.localScale = Vector3.one;
            _transform.transform.localPosition = Vector3.zero;
            _transform.transform.localRotation = Quaternion.identity;
        }

        #endregion

        #endregion Private Methods
    }
}
