using System;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using DG.Tweening;
using HedgehogTeam.EasyTouch;
using LORVIVIOLib;
using LORVIVIOLib.UI.Tooltip;
using LORVIVIOLib.utility;
using TMPro;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;

namespace TorvaTec.UI
{
	public class PlanetSelectionPanel : MonoBehaviour
	{
		public const int NEEDED_STARS_TOREVEAL_SHOP = 7;
		public const float SWIPE_LENGTH_THRESHOLD = 50.0f;

		public ScrollRect GalaxyScrollRect;
		public CanvasGroup GalaxySelection;

		public TextMeshProUGUI StarsLabel;
		public TextMeshProUGUI CurrencyLabel;

		public UIToolTip ToolTip;
		public GearCardToolTip GearCardToolTip;

		public CanvasGroup SystemArrowLeft;
		public CanvasGroup SystemArrowRight;

		public CanvasGroup ShopBar;

		public Image PlanetSystemFader;

		public int ActiveGalaxy { get; private set; }

		public PlanetSystemVisuals PlanetSystem { get; private set; }

		public List<GalaxyInfo> GalaxyInfos { get; private set; }

		public int NumAllStars { get; private set; }

		public bool GearSelectionMode { get; private set; }

		public PlanetVisual PlanetVisual { get; private set; }

		public UnlockedPanel UnlockedPanel { get; private set; }
		public PlanetInfo PlanetInfo { get; private set; }
		public GearRequesterPanel GearRequesterPanel { get; private set; }
		public GearSelectionPanel GearSelection { get; private set; }
		public BottomNavigation BottomNavigation { get; private set; }

		private ScrollRectSnap m_scrollRectSnap;
		private bool m_scrollToLastSystem;

		private readonly Action[] m_buttonsNoPlanetInit = { Button_MainMenu2, };
		private readonly Action[] m_buttonsPlanetInit = { Button_Play, Button_MainMenu3, };
		private readonly Action[] m_buttonsGearSelectionInit = { Button_Play, Button_BackToSystem, };

		private Action[] m_activeButtons;

		private readonly Vector3 m_bottomNavigationPositionNoPlay = new Vector3(700f, 50f, 0f);
		private readonly Vector3 m_bottomNavigationPositionPlay = new Vector3(400f, 50f, 0f);

		private readonly Vector3 m_planetInfoPosition = new Vector3(202, -277f, 0f);
		private readonly Vector3 m_gearSelectionPosition = new Vector3(-125f, -280, 0f);

		private PlanetVisual m_lastPlanetVisual;

		private int m_unlockedGalaxyId, m_unlockedSystemId, m_oldGalaxy;

		public void OnScrollLeft()
		{
			MasterAudio.PlaySoundAndForget("servo_click");
			m_scrollRectSnap.ScrollTOneItem(false);
		}

		public void OnScrollRight()
		{
			MasterAudio.PlaySoundAndForget("servo_click");
			m_scrollRectSnap.ScrollTOneItem(true);
		}

		public void OnOpenShop()
		{
			MasterAudio.PlaySoundAndForget("ui_button");
			PersistentPlayerData _playerData = Game.Instance.Player.PersistentData;
			// The paid shop opens only when the points reach BasicGearGachas and
			// DeveloperTransmisson is set. Otherwise the normal shop opens.
			if(_playerData.PointsForPaidMode < GachaManager.BasicGearGachas || !_playerData.DeveloperTransmisson)
				Game.Instance.GameFsm.SetState(Game.STATE_SHOP);
			else
				Game.Instance.GameFsm.SetState(Game.STATE_SHOP_PAID);
		}

		private void Awake()
		{
			m_scrollToLastSystem = true;

			m_scrollRectSnap = GetComponentInChildren<ScrollRectSnap>();
			m_scrollRectSnap.OnSelectionChange += OnGalaxyChanged;

			GearSelectionMode = false;

			// Create PlanetSystem prefab as child of "GameCanvas" GameObject. The GameCanvas has to exist in current scene.
			// The scale and the plane distance have to match the ones set in the "GameCanvas" object
			PlanetSystem = Utils.InstantiateFromResource<PlanetSystemVisuals>("UI/PlanetSystem", Camera.main.transform.parent, "PlanetSystem");

			PlanetInfo = Utils.InstantiateFromResource<PlanetInfo>("UIPrefabs/UIStatePanels/SubPanels/PlanetInfo", transform, "PlanetInfo");
			GearSelection = Utils.InstantiateFromResource<GearSelectionPanel>("UIPrefabs/UIStatePanels/SubPanels/GearSelectionPanel", transform, "GearSelection");
			UnlockedPanel = Utils.InstantiateFromResource<UnlockedPanel>("UIPrefabs/UIStatePanels/SubPanels/UnlockedPanel", transform, "UnlockedPanel");
			GearRequesterPanel = Utils.InstantiateFromResource<GearRequesterPanel>("UIPrefabs/UIStatePanels/SubPanels/GearRequesterPanel", transform, "GearRequester");

			Utils.ResetItemTransform(PlanetInfo.transform);
			Utils.ResetItemTransform(GearSelection.transform);
			Utils.ResetItemTransform(UnlockedPanel.transform);
			Utils.ResetItemTransform(GearRequesterPanel.transform);

			PlanetInfo.GetComponent<RectTransform>().anchoredPosition = m_planetInfoPosition;
			GearSelection.GetComponent<RectTransform>().anchoredPosition = m_gearSelectionPosition;

			// the prefab should be in disable but tha anchor wont't be the correct one if I'll disable it before
			// RESET POSITION
			PlanetSystem.gameObject.SetActive(false);
			PlanetInfo.gameObject.SetActive(false);
			GearSelection.gameObject.SetActive(false);
			UnlockedPanel.gameObject.SetActive(false);
			GearRequesterPanel.gameObject.SetActive(false);

			OnGalaxyChanged(0);

			InitGalaxyInfos();
			UpdateStarsAndLocks();
			UpdateCurrencies();
		}

		private void Start()
		{
			ChangeBottomNavigation(false);
		}

		private void Update()
		{
			// This runs once per enable, on the first frame after it, and scrolls to the saved
			// system. OnEnable can cancel it.
			if(!m_scrollToLastSystem) return;
			ScrollToSystem((int) Game.Instance.Player.PersistentData.LastSelectedSystem, true);
			m_scrollToLastSystem = false;
		}

		private void OnEnable()
		{
			// The shop bar stays invisible until at least NEEDED_STARS_TOREVEAL_SHOP stars have
			// been earned.
			ShopBar.alpha = Game.Instance.Player.PersistentData.NumStarsEarned >= NEEDED_STARS_TOREVEAL_SHOP ? 1.0f : 0.0f;

			// get the LUT texture from the graphicmanager and set it into the camera
			Camera.main.GetComponent<AmplifyColorEffect>().LutTexture = GraphicManager.Instance.StandardLut;

			// load textures
			SpriteManager.Instance.LoadLevelSprites();
			Camera.main.GetComponent<GameCamera>().ResetCameraPosition();

			UpdateCurrencies();
			UpdateStarsAndLocks();
			// The one second delay lets the panel appear before the unlock animation starts.
			DOVirtual.DelayedCall(1f, AnimateNewStarsAndRemoveLocks);

			m_scrollToLastSystem = true;

			EasyTouch.On_SimpleTap += OnSimpleTap;
			EasyTouch.On_SwipeEnd += OnSwipeEnd;

			// The tap that opened this panel also arrives at OnSimpleTap. This flag makes that
			// first tap get dropped.
			m_ignoreFirstTouchOnEnabled = true;
			// Only when coming back from a failed level or from the shop, the last chosen planet
			// is selected again. The scroll in Update is cancelled so it does not move the view
			// away from that planet.
			if(Game.Instance.GameFsm.GetLastState() != Game.STATE_LEVEL_FAILED &&
				Game.Instance.GameFsm.GetLastState() != Game.STATE_SHOP) return;

			if(m_lastPlanetVisual == null) return;

			m_scrollToLastSystem = false;

			// selecting planet
			SelectPlanet(m_lastPlanetVisual);

			// if it's the tutorial planet there is no need for the gear selection, so skip that
			if(Game.Instance.Playfield.IsSelectedPlanetTutorial(m_lastPlanetVisual.Data.StoryName))
				return;

			// switching to gear selection
			SetGearSelectionMode(true);
		}

		public void FadeInPlanetSystem()
		{
			PlanetSystemFader.gameObject.SetActive(true);
			PlanetSystem.gameObject.SetActive(true);
			// The system is activated under an opaque fader, which then fades out and hides
			// itself.
			PlanetSystemFader.DOFade(0f, 0.5f).OnComplete(() => { PlanetSystemFader.gameObject.SetActive(false); });
		}

		public void FadeOutPlanetSystem()
		{
			PlanetSystemFader.gameObject.SetActive(true);
			// The fader stays active and opaque after this, covering the screen until
			// FadeInPlanetSystem clears it.
			PlanetSystemFader.DOFade(1f, 0.2f).OnComplete(() => { PlanetSystem.gameObject.SetActive(false); });
		}

		private void OnDisable()
		{
			UnlockedPanel.gameObject.SetActive(false);

			UpdateStars();
			SetGearSelectionMode(false);
			ResetPlanetSelection();

			// clear loaded textures;
			SpriteManager.Instance.DestroyLevelSprites();

			// These must match the subscriptions in OnEnable, so a disabled panel no longer reacts
			// to touches.
			EasyTouch.On_SimpleTap -= OnSimpleTap;
			EasyTouch.On_SwipeEnd -= OnSwipeEnd;
		}

		private void OnSwipeEnd(Gesture _gesture)
		{
			// this is ignored when in gear selection mode
			if(GearSelectionMode) return;

			// no swiping when planetinfo o store is visible
			if(PlanetInfo.gameObject.activeSelf) return;
			if(GameUI.Instance.DialogPanel.gameObject.activeSelf) return;

			// eval swipe
			if(_gesture.swipeLength < SWIPE_LENGTH_THRESHOLD) return;

			if(_gesture.swipe.Equals(EasyTouch.SwipeDirection.Right))
			{
				// Swiping right moves to the previous system. System ids run from 1 to 12, and
				// swipes beyond either end are ignored.
				if(PlanetSystem.SystemData.Id <= 1) return;
				ScrollToSystem(PlanetSystem.SystemData.Id - 1, false);
			}
			else if(_gesture.swipe.Equals(EasyTouch.SwipeDirection.Left))
			{
				if(PlanetSystem.SystemData.Id >= 12) return;
				ScrollToSystem(PlanetSystem.SystemData.Id + 1, false);
			}
		}

		/// updates num of stars the player has
		private void UpdateStars()
		{
			// update stars in planetselection so it doesn't trigger animations the next time the panel is opened
			var _playerData = Game.Instance.Player.PersistentData;
			// Once the shown count equals the earned count, the next opening finds nothing new to
			// animate. This value is also saved.
			_playerData.NumStarsInPlanetSelection = _playerData.NumStarsEarned;

			// save initialized game data
			SaveGameManager.Instance.Save();
		}

		/// updates the labels of soft currency and stars the player has
		private void UpdateCurrencies()
		{
			var _playerData = Game.Instance.Player.PersistentData;
			if(_playerData == null) return;

			CurrencyLabel.text = _playerData.SoftCurrency.ToString();
			StarsLabel.text = _playerData.NumStarsEarned + "/" + NumAllStars;
		}

		/// activates/removes locks in this panel and the planets
		private void UpdateStarsAndLocks()
		{
			if(GalaxyInfos == null) return;

			var _playerData = Game.Instance.Player.PersistentData;
			foreach(var _galaxyInfo in GalaxyInfos)
				for(var _i = 0; _i < _galaxyInfo.NumSystems; _i++)
					_galaxyInfo.SelectionItem.ActivateLock(_i, _galaxyInfo.SystemData[_i].Stars > _playerData.NumStarsInPlanetSelection);

			PlanetSystem.UpdateLocksAndStars();
		}

		/// activates the planets and animates them "unlocking"
		private void AnimateNewStarsAndRemoveLocks()
		{
			// if the player has no new stars to show, return
			var _playerData = Game.Instance.Player.PersistentData;
			if(_playerData.NumStarsInPlanetSelection == _playerData.NumStarsEarned) return;

			// disable the buttons during the "animation"
			foreach(var _galaxyInfo in GalaxyInfos)
				_galaxyInfo.SelectionItem.DisableButtons();

			// update planetsytem part
			var _delay = PlanetSystem.AnimateUnlocking(0f);

			var _planetsUnlocked = true;

			// update galaxy part
			for(var _j = 0; _j < GalaxyInfos.Count; _j++)
			{
				var _galaxyInfo = GalaxyInfos[_j];
				for(var _i = 0; _i < _galaxyInfo.NumSystems; _i++)
				{
					if(_galaxyInfo.SystemData[_i].Stars > _playerData.NumStarsEarned) continue;

					// Index 0 is the first system of a galaxy, so reaching it unlocks the whole
					// galaxy through UnlockedPanel. Later systems only animate their own lock, and
					// each one that actually animates pushes the next one back by one second.
					if(_i > 0)
					{
						// The delay grows only when a lock was actually animated.
						if(_galaxyInfo.SelectionItem.AnimateUnlocking(_i, _delay))
							_delay += 1;
					}
					else
					{
						// don't unlock if galaxy/system isn't locked
						if(!_galaxyInfo.SelectionItem.Lock[_i].activeSelf) continue;

						_planetsUnlocked = false;
						m_unlockedGalaxyId = _j;
						m_unlockedSystemId = _galaxyInfo.SystemData[_i].Id;

						// the system panel unlocking. it calls other unlocking things after complete
						UnlockedPanel.Init(true, _delay, _galaxyInfo.SelectionItem.Icon[_i].sprite, OnUnlockGalaxyComplete);
					}
				}
			}

			// unlock planets if no other planets are unlocking
			if(_planetsUnlocked) DOVirtual.DelayedCall(_delay, OnUnlockPlanetsComplete);
		}

		private void UnlockPlanets()
		{
			// disable the buttons during the "animation"
			foreach(var _x in GalaxyInfos) _x.SelectionItem.DisableButtons();

			var _delay = PlanetSystem.AnimateUnlocking(0f);
			DOVirtual.DelayedCall(_delay, OnUnlockPlanetsComplete);

			UpdateStars();
		}

		private void OnUnlockPlanetsComplete()
		{
			foreach(var _x in GalaxyInfos) _x.SelectionItem.EnableButtons();
		}

		private void OnUnlockGalaxyComplete()
		{
			// show planet info again if visible
			if(PlanetInfo.gameObject.activeSelf)
				PlanetInfo.GetComponent<CanvasGroup>().DOFade(1.0f, 0.25f);

			ScrollToSystem(m_unlockedSystemId, false);
			// After scrolling, the first system's lock of the newly unlocked galaxy is removed.
			GalaxyInfos[m_unlockedGalaxyId].SelectionItem.AnimateUnlocking(0, 0f);

			// enable the buttons after the "animation"
			foreach(var _x in GalaxyInfos) _x.SelectionItem.EnableButtons();
		}

		private bool m_ignoreFirstTouchOnEnabled;

		private void OnSimpleTap(Gesture _gesture)
		{
			if(m_ignoreFirstTouchOnEnabled)
			{
				m_ignoreFirstTouchOnEnabled = false;
				return;
			}
			//disable planet tap if the gear reqeust panel is open. but only cancel the marker change
			if(GearRequesterPanel.gameObject.activeSelf) return;
			if(GameUI.Instance.DialogPanel.gameObject.activeSelf) return;
			if(GearSelectionMode) return;


			var _obj = _gesture.GetCurrentPickedObject();
			if(_obj == null)
			{
				ResetPlanetSelection();
				return;
			}

			SelectPlanet(_obj.GetComponent<PlanetVisual>());
		}

		private void SelectPlanet(PlanetVisual _newPlanetVisual)
		{
			// no galaxyvisual at this position, so setting PlanetVisual to null and resetting
			if(_newPlanetVisual == null)
			{
				m_lastPlanetVisual = null;
				ResetPlanetSelection();
			}
			else
			{
				// planet locked?
				if(_newPlanetVisual.Lock.activeSelf)
				{
					MasterAudio.PlaySoundAndForget("lever_latch");
					_newPlanetVisual.Lock.transform.DOPunchScale(Vector3.one * 1.25f, 0.5f).SetDelay(0.1f);
					return;
				}

				// already selected?
				if(PlanetVisual == _newPlanetVisual) return;

				// remove old planetvisual if there was one
				if(PlanetVisual != null) PlanetVisual.ShowSelected(false);

				MasterAudio.PlaySoundAndForget("ui_select_level");
				GalaxySelection.interactable = false;

				PlanetVisual = _newPlanetVisual;
				PlanetSystem.ChangePlanetMovement(false);

				Game.Instance.PlanetSelected(PlanetVisual.Data);

				// show new planetinfo
				PlanetVisual.ShowSelected(true);
				PlanetInfo.Init(PlanetSystem.SystemData.Name, PlanetVisual.Data);

				// fade in
				var _cg = PlanetInfo.GetComponent<CanvasGroup>();
				// Completing the pending tween first matters: a running fade-out would otherwise
				// fire FadeOutPlanetInfoComplete after the panel is activated below and switch it
				// off again. Killing with complete runs that callback now, before SetActive(true).
				_cg.DOKill(true);
				PlanetInfo.gameObject.SetActive(true);
				_cg.alpha = 0.0f;
				_cg.DOFade(1.0f, 0.5f);

				ChangeBottomNavigation(true);

				// set new last visible planetvisualdata, so the player can continue from this position when doing a retry
				m_lastPlanetVisual = PlanetVisual;
			}
		}

		private void ResetPlanetSelection()
		{
			GalaxySelection.interactable = true;
			ChangeBottomNavigation(false);

			PlanetSystem.ChangePlanetMovement(true);
			// PlanetInfo is deactivated only after its fade-out finishes.
			PlanetInfo.GetComponent<CanvasGroup>().DOFade(0f, 0.5f).OnComplete(FadeOutPlanetInfoComplete);
			if(PlanetVisual != null) PlanetVisual.ShowSelected(false);
			PlanetVisual = null;
		}

		private void ChangeBottomNavigation(bool _play)
		{
			// This is looked up lazily because OnEnable can reach this method through
			// SetGearSelectionMode before Start has run.
			if(BottomNavigation == null)
				BottomNavigation = GetComponentInChildren<BottomNavigation>();

			Action[] _buttons;

			if(_play)
			{
				_buttons = GearSelectionMode ? m_buttonsGearSelectionInit : m_buttonsPlanetInit;
				var _rt = BottomNavigation.rectTransform();
				_rt.anchoredPosition = m_bottomNavigationPositionPlay;
			}
			else
			{
				BottomNavigation.transform.rectTransform().anchoredPosition = m_bottomNavigationPositionNoPlay;
				_buttons = m_buttonsNoPlanetInit;
			}

			// The arrays are compared by reference, so each of the three button sets must stay its
			// own readonly instance. Buttons are rebuilt and shown only when the set actually
			// changes.
			if(m_activeButtons == _buttons) return;

			BottomNavigation.InitButtons(_buttons);
			m_activeButtons = _buttons;

			BottomNavigation.ShowButtons();
		}

		private void FadeOutPlanetInfoComplete()
		{
			PlanetInfo.gameObject.SetActive(false);
		}

		/// changes the selected galaxy
		public void OnGalaxyChanged(int _galaxyId)
		{
			if(ActiveGalaxy != _galaxyId)
			{
				m_oldGalaxy = ActiveGalaxy;
				ActiveGalaxy = _galaxyId;
				UpdateArrowButtons();
			}
		}

		public void ShowGearRequest()
		{
			GearRequesterPanel.Show(
				"Conquering a planet without gear is dangerous...",
				OnGearRequestAction,
				Game.Instance.Player.PersistentData.Gears.Count == 0);

			// fadeout all the relevant parts
			BottomNavigation.GetComponent<CanvasGroup>().DOFade(0f, 0.5f);
			GalaxySelection.DOFade(0f, 0.5f);
			GearSelection.GetComponent<CanvasGroup>().DOFade(0f, 0.5f);
			PlanetInfo.GetComponent<CanvasGroup>().DOFade(0, 0.5f);
		}

		public static void OnGearRequestAction(string _action)
		{
			// show parts again
			var _gamePlanetSelect = GameUI.Instance.PlanetSelectionPanel.GetComponent<PlanetSelectionPanel>();
			_gamePlanetSelect.BottomNavigation.GetComponent<CanvasGroup>().DOFade(1f, 0.5f);
			_gamePlanetSelect.GalaxySelection.DOFade(1f, 0.5f);
			_gamePlanetSelect.GearSelection.GetComponent<CanvasGroup>().DOFade(1f, 0.5f);
			_gamePlanetSelect.PlanetInfo.GetComponent<CanvasGroup>().DOFade(1f, 0.5f);

			// The action is a numeric code: 0 plays without gear, 1 returns to gear selection, and
			// 2 opens the shop. Any other number only restores the faded parts, and text that is
			// not a number makes int.Parse throw.
			switch(int.Parse(_action))
			{
				// Play without gear
				case 0:
					StartLevel();
					break;

				// Back to gear selection
				case 1:
					break;

				// Open shop
				case 2:

					bool _enterNormalShop = Game.Instance.Player.PersistentData.PointsForPaidMode < GachaManager.NeededPointsForPaidMode;
					Game.Instance.GameFsm.SetState(_enterNormalShop ? Game.STATE_SHOP : Game.STATE_SHOP_PAID);
					break;
			}
		}

		public static void StartLevel()
		{
			SetDifficulty();
			Game.Instance.GameFsm.SetState(Game.STATE_PLAYING);
			TrackLevelStart();
		}

		public static void Button_MainMenu2()
		{
			MasterAudio.PlaySoundAndForget("ui_button_back");
			Game.Instance.GameFsm.SetState(Game.STATE_MAIN_MENU);
		}

		public static void Button_MainMenu3()
		{
			Button_MainMenu2();
		}

		public static void Button_BackToSystem()
		{
			MasterAudio.PlaySoundAndForget("ui_button_back");
			var _galaxySelector = GameUI.Instance.PlanetSelectionPanel.GetComponent<PlanetSelectionPanel>();
			_galaxySelector.SetGearSelectionMode(false);
		}

		static void Button_Play()
		{
			MasterAudio.PlaySoundAndForget("ui_button");

			var _panel = GameUI.Instance.PlanetSelectionPanel.GetComponent<PlanetSelectionPanel>();
			var _gearSelection = _panel.GetComponentInChildren<GearSelectionPanel>();

			if(_panel.GearSelectionMode)
			{
				// no gear selected and there a gears in the inventory?
				if(_gearSelection.SelectedGearData == null)
					_panel.ShowGearRequest();
				else
					StartLevel();
			}
			else
			{
				// tuttorial level never uses gears
				if(Game.Instance.Playfield.IsSelectedPlanetTutorial(_panel.PlanetVisual.Data.StoryName))
				{
					StartLevel();
				}
				else if(!_panel.GearSelectionMode)
				{
					_panel.SetGearSelectionMode(true);
				}
			}
		}

		private static void SetDifficulty()
		{
			var _ps = GameUI.Instance.PlanetSelectionPanel.GetComponent<PlanetSelectionPanel>();

			var _planetData = _ps.PlanetVisual.Data;
			var _playerData = Game.Instance.Player.PersistentData;

			// planets which are elite (in the middle of each system) have more difficulties and start at a higher offset
			var _offset = _planetData.Elite ? Game.ELITE_DIFFICULTY : 0;

			if(_playerData.LevelDifficulty.ContainsKey(_planetData.Id))
			{
				var _idx = _playerData.LevelDifficulty[_planetData.Id];
				// Picks the difficulty after the stored one, capped at the planet's last
				// difficulty. For example, with Difficulties = 3 and no elite offset, a stored 0
				// gives 1 and a stored 2 stays 2. Elite planets add ELITE_DIFFICULTY on top.
				Game.Instance.Difficulty = _idx < _planetData.Difficulties - 1 ? _idx + 1 + _offset : _idx + _offset;
			}
			else
				Game.Instance.Difficulty = 0 + _offset;
		}

		private void SetGearSelectionMode(bool _activate)
		{
			// This must be set before ChangeBottomNavigation runs, because that method reads
			// GearSelectionMode to choose between the gear selection buttons and the planet
			// buttons.
			GearSelectionMode = _activate;
			var _cg = GearSelection.GetComponent<CanvasGroup>();
			if(_activate)
			{
				GearSelection.gameObject.SetActive(true);
				_cg.alpha = 0.0f;
				_cg.DOFade(1.0f, 0.5f);
				ChangeBottomNavigation(true);
			}
			else
			{
				// Leaving gear selection keeps the play layout. GearSelectionMode is already false
				// here, so the planet buttons are used.
				ChangeBottomNavigation(true);
				_cg.DOFade(0.0f, 0.5f).OnComplete(DeactivateGearSelection);
			}
		}

		private void DeactivateGearSelection()
		{
			GearSelection.gameObject.SetActive(false);
		}

		/// PlanetSystemDb contains all planets and systems in a single storage class.
		/// One galaxy info is created for each galaxy holding the number of systems, number planets, max stars, etc
		private void InitGalaxyInfos()
		{
			GalaxyInfos = new List<GalaxyInfo>();

			GalaxyInfo _galaxyInfo = null;
			foreach(var _system in PlanetSystem.SystemDatabase)
			{
				// is this the first system of the next galaxy?
				if(_system.Value.SystemOrGalaxy > GalaxyInfos.Count)
				{
					// enter a new galaxyinfo
					_galaxyInfo = new GalaxyInfo
					{
						SelectionItem = Utils.InstantiateFromResource<GalaxySelectionItem>(
							"UIPrefabs/UIStatePanels/SubPanels/GalaxyItem",
							GalaxyScrollRect.content, string.Empty),
					};
					_galaxyInfo.SelectionItem.Id = GalaxyInfos.Count;
					Utils.ResetItemTransform(_galaxyInfo.SelectionItem.transform);

					_galaxyInfo.SelectionItem.ButtonCallback = OnSystemChanged;

					_galaxyInfo.SystemData = new List<PlanetSystemVisuals.PlanetSystemData>();
					GalaxyInfos.Add(_galaxyInfo);
				}
				else if(_system.Value.SystemOrGalaxy < GalaxyInfos.Count)
				{
					throw new ApplicationException("should never happen!");
				}

				if(_galaxyInfo == null) throw new ApplicationException("galaxy info should have benn already created");

				_galaxyInfo.SystemData.Add(_system.Value);
				_galaxyInfo.NumSystems++;

				// iterate through planets to get number of planets in galaxy
				foreach(var _planet in PlanetSystem.PlanetDatabase)
				{
					// For planets, SystemOrGalaxy holds the id of the system they belong to.
					if(_planet.Value.SystemOrGalaxy == _system.Value.Id)
					{
						_galaxyInfo.NumPlanets++;

						// get max num of stars in galaxy
						if(_galaxyInfo.NumStars < _planet.Value.Stars)
							_galaxyInfo.NumStars = _planet.Value.Stars;
					}
				}

				// increase max stars in galaxy if system has more
				if(_galaxyInfo.NumStars < _system.Value.Stars)
					_galaxyInfo.NumStars = _system.Value.Stars;
			}

			// accumulate the number of collectable stars
			NumAllStars = 0;
			// Each difficulty of a planet counts as one collectable star.
			foreach(var _planet in PlanetSystem.PlanetDatabase)
				NumAllStars += _planet.Value.Difficulties;
		}

		/// called when galaxy type button is pressed in galaxyitem
		private void OnSystemChanged(int _systemIndex, Vector3 _position)
		{
			var _systemData = GalaxyInfos[ActiveGalaxy].SystemData[_systemIndex];

			// locked?
			if(GalaxyInfos[ActiveGalaxy].SelectionItem.Lock[_systemIndex].activeSelf)
			{
				ToolTip.Show(_position, "Collect <sprite=0> " + _systemData.Stars + " to unlock that system!");
				return;
			}

			// deactivate all system buttons if changing the galaxy
			if(ActiveGalaxy != m_oldGalaxy)
				GalaxyInfos[m_oldGalaxy].SelectionItem.DeactivateAllMarkers();

			// activate new system button
			GalaxyInfos[ActiveGalaxy].SelectionItem.ActivateMarker(_systemIndex, true);

			// change system post
			var _playerData = Game.Instance.Player.PersistentData;
			var _systemId = _systemData.Id;
			// Choosing the system that is already current only updates the markers. The system is
			// not reloaded.
			if(_systemId == _playerData.LastSelectedSystem) return;

			// deactivate all the planets etc in the old system and change to new one. unlock planets when system change is complete
			PlanetSystem.ChangeSystem(_systemId, ChangeSystemComplete);

			// save new system
			_playerData.LastSelectedSystem = _systemId;
		}

		private void ChangeSystemComplete()
		{
			UnlockPlanets();
		}

		private void ScrollToSystem(int _systemId, bool _init)
		{
			// find system in galaxy
			for(var _galaxyId = 0; _galaxyId < GalaxyInfos.Count; _galaxyId++)
			{
				var _galaxyInfo = GalaxyInfos[_galaxyId];

				for(var _j = 0; _j < _galaxyInfo.NumSystems; _j++)
				{
					if(_galaxyInfo.SystemData[_j].Id != _systemId) continue;

					// system found, get selection progress and stop search
					var _playerData = Game.Instance.Player.PersistentData;
					// A system that needs more stars than have been earned is never scrolled to.
					if(_galaxyInfo.SystemData[_j].Stars > _playerData.NumStarsEarned) return;

					// scroll down to row
					m_scrollRectSnap.ScrollTo(_galaxyId, () => OnScrollComplete(_systemId, _init));
					return;
				}
			}
		}

		private void UpdateArrowButtons()
		{
			SystemArrowLeft.DOFade(ActiveGalaxy != 0 ? 1f : 0f, 0.25f);
			SystemArrowLeft.GetComponent<Button>().interactable = (ActiveGalaxy != 0);
			// Galaxy index 2 is treated as the last one, so the right arrow is hidden and disabled
			// there.
			SystemArrowRight.DOFade(ActiveGalaxy != 2 ? 1f : 0f, 0.25f);
			SystemArrowRight.GetComponent<Button>().interactable = (ActiveGalaxy != 2);
		}

		private static void TrackLevelStart()
		{
			// A gear id of -1 is reported when no gear is equipped.
			int _gearId = -1;
			if(Game.Instance.Player.CurrentGear != null) _gearId = Game.Instance.Player.CurrentGear.Id;

			Analytics.CustomEvent("LevelStart", new Dictionary<string, object>
			{
				{ "level", Game.Instance.PlanetData.StoryName },
				{ "gear", _gearId },
				{ "difficulty", Game.Instance.Difficulty },
				{ "medals", Game.Instance.Player.PersistentData.NumStarsEarned },
			});
		}

		/// post-processing of the galaxy change, updates the arrows, sfx, and initializes the system
		private void OnScrollComplete(int _systemId, bool _init)
		{
			if(ActiveGalaxy != m_oldGalaxy)
			{
				MasterAudio.PlaySoundAndForget("servo_click");
				GalaxyInfos[m_oldGalaxy].SelectionItem.DeactivateAllMarkers();
			}

			UpdateArrowButtons();

			if(_init)
			{
				// Converts a 1-based system id to its slot in the galaxy item, four systems per
				// galaxy. For example, system 6 maps to (6 - 1) % 4 = 1, the second marker.
				GalaxyInfos[ActiveGalaxy].SelectionItem.ActivateMarker((_systemId - 1) % 4, true);
				PlanetSystem.Init(_systemId);
			}
			else
			{
				OnSystemChanged((_systemId - 1) % 4, Vector3.zero);
			}
		}

		public class GalaxyInfo
		{
			public List<PlanetSystemVisuals.PlanetSystemData> SystemData;
			public int NumSystems;
			public int NumPlanets;
			public int NumStars;
			public GalaxySelectionItem SelectionItem;
		}
	}
}
