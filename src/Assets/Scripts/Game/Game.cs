/*
 * Runs the game's top-level state machine and owns the playfield and player objects created from
 * resources in Awake. Each frame, Update advances the FSM, whose handlers react to enter, update
 * and leave events. They switch GameUI screens, load levels, give the player the chosen gear and
 * show story dialogs. Transition predicates read save data and playfield status to move between
 * intro, menu, playing and result states. A won level goes through AddPlayerRewards, which updates
 * the persistent player data and saves. Escape is mapped, per state, to that screen's back action.
 */
using System;

using UnityEngine;
using LORVIVIOLib.FSM;
using LORVIVIOLib.utility;

using TorvaTec.Story;
using TorvaTec.UI;
using static TorvaTec.UI.PlanetSystemVisuals;


namespace TorvaTec
{
	public class Game : MonoBehaviour
	{
		public enum StateEvents
		{
			ON_UPDATE,
			ON_ENTER,
			ON_LEAVE
		}
		
		/// <summary>
		/// Saving targets an editor asset folder, while loading uses a Resources-relative path;
		/// callers append the level file name and .bytes.
		/// </summary>
		public const string SAVE_LEVEL_PATH = "Assets/Prefabs/Resources/Levels/";
		public const string LOAD_LEVEL_PATH = "Levels/";
		public const float FADE_SPEED = 0.25f;
		public const int MAX_LEVELS = 30;
		
		public const int DIFFICULTY_EASY = 0;
		public const int DIFFICULTY_NORMAL = 1;
		public const int DIFFICULTY_HARD = 2;
		public const int DIFFICULTY_VERYHARD = 3;
		public const int DIFFICULTY_INSANE = 4;
		public const int NUM_DIFFICULTIES = 5;
		/// <summary>
		/// Subtracted from Difficulty on elite planets when progress is recorded, so Hard (2) on an
		/// elite planet is stored as 0.
		/// </summary>
		public const int ELITE_DIFFICULTY = 2;

		public static Color PickSelectionColor = new Color(36f / 255f, 115f / 255f, 193f / 255f);
		public static Color InvalidPickSelectionColor = new Color(255f, 0f, 0f);
		
		/// <summary>
		/// Ids come from successive library calls, and static initializers run in textual order, so
		/// reordering these lines changes the ids.
		/// </summary>
		public static readonly int STATE_INIT = LORVIVIOLib.utility.Enum.Init();
		public static readonly int STATE_INTRO = LORVIVIOLib.utility.Enum.Inc();
		public static readonly int STATE_MAIN_MENU = LORVIVIOLib.utility.Enum.Inc();
		public static readonly int STATE_PLAYING = LORVIVIOLib.utility.Enum.Inc();
		public static readonly int STATE_PLANET_SELECTION = LORVIVIOLib.utility.Enum.Inc();
		public static readonly int STATE_LEVEL_SUCCEEDED = LORVIVIOLib.utility.Enum.Inc();
		public static readonly int STATE_LEVEL_FAILED = LORVIVIOLib.utility.Enum.Inc();
		public static readonly int STATE_LEVEL_EDIT = LORVIVIOLib.utility.Enum.Inc();
		public static readonly int STATE_SETTINGS = LORVIVIOLib.utility.Enum.Inc();
		public static readonly int STATE_SHOP = LORVIVIOLib.utility.Enum.Inc();
		public static readonly int STATE_SHOP_PAID = LORVIVIOLib.utility.Enum.Inc();
		public static readonly int STATE_DEVELOPER_TRANSMISSION = LORVIVIOLib.utility.Enum.Inc();
		public static readonly int STATE_PAUSED = LORVIVIOLib.utility.Enum.Inc();
		public static readonly int STATE_TEST_LEVEL = LORVIVIOLib.utility.Enum.Inc();
		public static readonly int STATE_EXIT = LORVIVIOLib.utility.Enum.Inc();
		public static readonly int STATE_LEVEL_EDITOR = LORVIVIOLib.utility.Enum.Inc();
		public static readonly int STATE_ACHIEVEMENTS = LORVIVIOLib.utility.Enum.Inc();
		public static readonly int STATE_SAVE = LORVIVIOLib.utility.Enum.Inc();

		private static Game m_instance;
		/// <summary>
		/// Static and not persisted, so screenshot names restart from 0 each run and overwrite
		/// files with the same name.
		/// </summary>
		private static int m_screenshotCounter = 0;

		public static Game Instance
		{
			// Same lazy scene lookup as the camera; the result stays null while no Game exists.
			get { return m_instance != null ? m_instance : (m_instance = FindObjectOfType<Game>()); }
		}

		/// <summary>
		/// Indexes DifficultyNames and the per-difficulty reward arrays.
		/// </summary>
		[Range (DIFFICULTY_EASY,DIFFICULTY_INSANE)]
		public int Difficulty;
		public string[] DifficultyNames;

		public FSM GameFsm
		{
			get; set;
		}
		
		public bool ExitToMainMenu
		{
			get; set;
		}

		public bool AutoLoadTestLevel
		{
			get; set;
		}

		public Playfield Playfield
		{
			get; private set;
		}

		public Player Player
		{
			get; private set;
		}

		public int Planet
		{
			get; set;
		}

		public PlanetSystemData PlanetData
		{
			get; set;
		}


		/// <summary>
		/// Playfield and player stay inactive until a playing or editing state enables them. The
		/// FSM is built last because its init handlers read Player's persistent data.
		/// </summary>
		public void Awake()
		{
			Time.timeScale = 1.0f;

			if (SystemInfo.deviceType == DeviceType.Desktop)			// Make Unity simulate Mouse when touching the screen (used for old Input System)
				Input.simulateMouseWithTouches = true;

			Playfield = Utils.InstantiateFromResource <Playfield>("Playfield", transform, "Playfield");
			Player = Utils.InstantiateFromResource <Player>("Player", transform, "Player");
			Player.gameObject.SetActive(false);
			Playfield.gameObject.SetActive(false);

			InitStateMachine();

			// Raises DOTween's pool to 512 tweeners and 50 sequences.
			DG.Tweening.DOTween.SetTweensCapacity(512, 50);
		}



		/// <summary>
		/// An index past DifficultyNames throws. If the array has more than five names, index 5 or
		/// above returns an empty string, because no case matches.
		/// </summary>
		public string GetDifficultyText(int _difficulty)
		{
			string text = string.Empty;
			string difficultyString = DifficultyNames[_difficulty];
			switch (_difficulty)
			{
				case DIFFICULTY_EASY:
					text += "<color=green>" + difficultyString;
					break;
				case DIFFICULTY_NORMAL:
					text += "<color=yellow>" + difficultyString;
					break;
				case DIFFICULTY_HARD:
					text += "<color=orange>" + difficultyString;
					break;
				case DIFFICULTY_VERYHARD:
				case DIFFICULTY_INSANE:
					text += "<color=red>" + difficultyString;
					break;
			}
			
			return text;
		}


		/// <summary>
		/// Wipes the save and sends the FSM back to init, whose enter handler loads saved data
		/// again.
		/// </summary>
		public void OnCheatDetected()
		{
			Player.PersistentData.ResetSaveGame();
			GameFsm.SetState(STATE_INIT);
		}

			
		public void Update()
		{
			GameFsm.Update();

			// Debug builds save a numbered screenshot into the persistent data folder on Space.
			if (Debug.isDebugBuild && Input.GetKeyUp(KeyCode.Space))
			{
				Application.CaptureScreenshot(Application.persistentDataPath + "/Screenshot" + m_screenshotCounter + ".png");
				m_screenshotCounter++;
			}
			HandleAndroidBackButton();
		}


		/// <summary>
		/// PlanetData later supplies the level file name in StatePlaying and the elite flag in
		/// AddPlayerRewards.
		/// </summary>
		public void PlanetSelected(PlanetSystemData _planetData)
		{	
			Planet = _planetData.Id;
			PlanetData = _planetData;
		}


		/// <summary>
		/// Test-level play counts as playing, but not while a dialog panel is open.
		/// </summary>
		public bool IsPlaying()
		{
			return (((GameFsm.GetState() == Game.STATE_PLAYING) || (GameFsm.GetState() == Game.STATE_TEST_LEVEL)) && 
			        (!GameUI.Instance.DialogPanel.gameObject.activeSelf));
		}

		public bool IsPlayingOrPaused()
		{
			return GameFsm.GetState() == STATE_PLAYING || GameFsm.GetState() == STATE_TEST_LEVEL || GameFsm.GetState() == STATE_PAUSED;
		}



		/// <summary>
		/// Gear is used up when a non-tutorial level starts: it is removed from the save by id and
		/// saved at once; StateLevelFailed can add it back.
		/// </summary>
		public void RemovePlayerGear()
		{
            if (Playfield.Tutorial) { return; }
			if (Player.CurrentGear == null) { return; }
			
			Player.PersistentData.RemoveGear(Player.CurrentGear.Id);
			SaveGameManager.Instance.Save();
		}
		
		
		/// <summary>
		/// Best quality turns on the shadow camera component if one is present and sets 2x MSAA;
		/// otherwise both are off.
		/// </summary>
		public void UpdateQualitySettings()
		{
			// disable shadows if necessary
			LostPolygon.SwiftShadows.ShadowsCameraEvents shadowComponent = 
				Camera.main.GetComponent<LostPolygon.SwiftShadows.ShadowsCameraEvents>(); 
			if (shadowComponent)
			{
				shadowComponent.enabled = Player.PersistentData.BestQuality;
			}
			
			QualitySettings.antiAliasing = Player.PersistentData.BestQuality ? 2 : 0;
		}



		/// <summary>
		/// An open dialog takes priority and is advanced. States not listed here, such as intro,
		/// test level and level edit, ignore Escape.
		/// </summary>
		private void HandleAndroidBackButton()
		{
			if (Input.GetKeyDown(KeyCode.Escape) == false) { return; }

			if (GameUI.Instance.DialogPanel.gameObject.activeSelf)
			{
				GameUI.Instance.DialogPanel.GetComponent <DialogPanel>().AdvanceDialog();
				return;
			}

			int state = GameFsm.GetState();
			if (state == STATE_MAIN_MENU)
			{
				MainMenuPanel.QuitGame();
			}
			else if (state == STATE_PLAYING)
			{
				GameUI.Instance.PlayingPanel.GetComponent <PlayingPanel>().TogglePause();
			}
			else if (state == STATE_PLANET_SELECTION)
			{
				if (GameUI.Instance.PlanetSelectionPanel.GetComponent <PlanetSelectionPanel>().GearSelectionMode)
				{
					PlanetSelectionPanel.Button_BackToSystem();
				}
				else
				{
					PlanetSelectionPanel.Button_MainMenu2();
				}
			}
			else if (state == STATE_LEVEL_SUCCEEDED)
			{
				WinPanel.Button_Next();
			}
			else if (state == STATE_LEVEL_FAILED)
			{
				LosePanel.Button_GearSelection();
			}
			else if (state == STATE_SETTINGS)
			{
				SettingsPanel.Button_Back();
			}
			else if (state == STATE_PAUSED)
			{
				PausePanel.Button_Giveup();
			}
			else if (state == STATE_SHOP)
			{
				ShopPanel.Button_Back();
			}
			else if (state == STATE_SHOP_PAID)
			{
				ShopPanelPaid.Button_Back();
			}
			else if (state == STATE_DEVELOPER_TRANSMISSION)
			{
				GameUI.Instance.DeveloperTransmissionPanel.GetComponent<DeveloperTransmissionPanel>().OnOkButton();
			}
		}
		

		/// <summary>
		/// Tutorial levels get gear by level name. Otherwise the gear chosen in the selection panel
		/// (inactive children included) is looked up in the pool by id, giving null when there is
		/// no panel or no selection.
		/// </summary>
		private GearData GetGearData(string _levelName)
		{
            if (Playfield.Tutorial)
            {
                return GachaManager.Instance.GetTutorialGear(_levelName);
            }
            

            GearSelectionPanel gsPanel = GameUI.Instance.PlanetSelectionPanel.GetComponentInChildren <GearSelectionPanel>(true);
			if (gsPanel == null)
			{
				return null;
			}
			
			GearData gearData = gsPanel.SelectedGearData;
			if (gearData == null)
			{
				return null;
			}			
			
			return GachaManager.Instance.GearPool[gearData.Id];
		}
		
		/// <summary>
		/// Shows at most one triggered dialog, and only when none is open, so calling this every
		/// frame from ON_UPDATE handlers does not stack dialogs.
		/// </summary>
		private void CheckForDialog()
		{
			if (GameUI.Instance.DialogPanel.gameObject.activeSelf)
			{
				return;
			}
			
			DialogData dialog = StoryManager.Instance.CheckDialogTriggers();
			if (dialog == null)
			{
				return;
			}
			
			GameUI.Instance.ShowDialog(dialog);
		}
		
		
		/// <summary>
		/// Only INIT, INTRO, PLAYING and TEST_LEVEL get automatic transitions; other states change
		/// only through explicit SetState calls. A new player goes INIT → INTRO, then to planet
		/// selection once IntroDoneCallback sets IntroWatched.
		/// </summary>
		private void InitStateMachine()
		{
			GameFsm = new FSM("Game");
			GameFsm.AddState(STATE_INIT, StateInit, "INIT");
				GameFsm.AddTransition(STATE_INIT, TransitionHasSeenIntro, STATE_MAIN_MENU);
				GameFsm.AddTransition(STATE_INIT, TransitionHasNotSeenIntro, STATE_INTRO);
				
			GameFsm.AddState(STATE_INTRO, StateIntro, "INTRO");
				GameFsm.AddTransition(STATE_INTRO, TransitionHasSeenIntro, STATE_PLANET_SELECTION);

			GameFsm.AddState(STATE_MAIN_MENU, StateMainMenu, "MAIN_MENU");
			GameFsm.AddState(STATE_PLANET_SELECTION, StatePlanetSelection, "PLANET_SELECTION");
            GameFsm.AddState(STATE_SETTINGS, StateSettings, "SETTINGS");
            GameFsm.AddState(STATE_SHOP, StateShop, "SHOP");
            GameFsm.AddState(STATE_SHOP_PAID, StateShopPaid, "SHOP PAID");
            GameFsm.AddState(STATE_DEVELOPER_TRANSMISSION, StateDeveloperTransmission, "Developer Transmission");

			GameFsm.AddState(STATE_PAUSED, StatePaused, "PAUSED");

			GameFsm.AddState(STATE_PLAYING, StatePlaying, "PLAYING");
				GameFsm.AddTransition(STATE_PLAYING, TransitionLeveLFailed, STATE_LEVEL_FAILED);
				GameFsm.AddTransition(STATE_PLAYING, TransitionLevelSucceeded, STATE_LEVEL_SUCCEEDED);

			GameFsm.AddState(STATE_TEST_LEVEL, StateTestLevel, "TEST_LEVEL");
				// Test runs end in pause rather than a result screen, whether won or lost.
				GameFsm.AddTransition(STATE_TEST_LEVEL, TransitionLeveLFailed, STATE_PAUSED);
				GameFsm.AddTransition(STATE_TEST_LEVEL, TransitionLevelSucceeded, STATE_PAUSED);

			GameFsm.AddState(STATE_LEVEL_SUCCEEDED, StateLevelSucceeded, "LEVEL_SUCCEEDED");
			GameFsm.AddState(STATE_LEVEL_FAILED, StateLevelFailed, "LEVEL_FAILED");
			GameFsm.AddState(STATE_LEVEL_EDIT, StateLevelEdit, "LEVEL_EDIT");

			GameFsm.AddState(STATE_EXIT, StateExit, "EXIT");
                
			GameFsm.SetState(STATE_INIT);
		}
		

		private void StateInit(int _event)
		{
			if (_event == FSM.ON_ENTER)
			{
				SaveGameManager.Instance.Load();				
			}
			else if (_event == FSM.ON_LEAVE)
			{
				// Volumes are applied on leaving init, after the enter handler has loaded the
				// save.
				AudioSystem.Instance.SetMusicVolume(Player.PersistentData.TempMusicVolume);
				AudioSystem.Instance.SetSfxVolume(Player.PersistentData.TempSfxVolume);
			}
		}
		
		
		private void StateIntro(int _event)
		{
			if (_event == FSM.ON_ENTER)
			{
				UpdateQualitySettings();
				GameUI.Instance.Intro(_event);
				// IntroDoneCallback marks the intro as watched, which lets the INTRO transition to
				// planet selection fire.
				GameUI.Instance.IntroPanel.GetComponent <IntroPanel>().Init(StoryManager.Instance.IntroData, IntroDoneCallback);
				AudioSystem.Instance.TriggerMusicChange();
				CheckForDialog();
			}
			else if (_event == FSM.ON_LEAVE)
			{
				GameUI.Instance.Intro(_event);
			}
		}


		private void StateMainMenu(int _event)
		{
			if (_event == FSM.ON_ENTER)
			{
				UpdateQualitySettings();
				GameUI.Instance.MainMenu(_event);
				AudioSystem.Instance.TriggerMusicChange();
				CheckForDialog();
			}
			else if (_event == FSM.ON_LEAVE)
			{
				GameUI.Instance.MainMenu(_event);
			}
		}
		
		
		private void StatePlanetSelection(int _event)
		{
			if (_event == FSM.ON_ENTER)
			{
				GameUI.Instance.PlanetMap(_event);
				CheckForDialog();
			}
			else if (_event == FSM.ON_UPDATE)
			{
				CheckForDialog();
			}
			else if (_event == FSM.ON_LEAVE)
			{
				GameUI.Instance.PlanetMap(_event);
			}
		}
		
		
		private void StateSettings(int _event)
		{
			if (_event == FSM.ON_ENTER)
			{
				GameUI.Instance.Settings(_event);
			}
			else if (_event == FSM.ON_LEAVE)
			{
				GameUI.Instance.Settings(_event);
			}
		}

		private void StateShop(int _event)
		{
			if (_event == FSM.ON_ENTER)
			{
				GameUI.Instance.Shop(_event);
				CheckForDialog();
			}
			else if (_event == FSM.ON_UPDATE)
			{
				CheckForDialog();
			}
			else if (_event == FSM.ON_LEAVE)
			{
				GameUI.Instance.Shop(_event);
			}
		}

		private void StateShopPaid(int _event)
		{
			if (_event == FSM.ON_ENTER)
			{
				GameUI.Instance.ShopPaid(_event);
				CheckForDialog();
			}
			else if (_event == FSM.ON_UPDATE)
			{
				CheckForDialog();
			}
			else if (_event == FSM.ON_LEAVE)
			{
				GameUI.Instance.ShopPaid(_event);
			}
		}

		private void StateDeveloperTransmission(int _event)
		{
			if (_event == FSM.ON_ENTER)
			{
				GameUI.Instance.DeveloperTransmission(_event);
			}
			else if (_event == FSM.ON_UPDATE)
			{

			}
			else if (_event == FSM.ON_LEAVE)
			{
				GameUI.Instance.DeveloperTransmission(_event);
			}
		}

		private void StatePlaying(int _event)
		{
			if (_event == FSM.ON_ENTER)
			{
				// Re-entering PLAYING while a level is already set up skips loading, so gear is
				// not used up again.
				if (Playfield.Initialized == false)
				{
					Playfield.gameObject.SetActive(true);
					Player.gameObject.SetActive(true);

					Playfield.Init(0, 0, Screen.width, Screen.height);
					// The file is the planet's story name without spaces, e.g. "Red Moon" gives
					// Levels/RedMoon.bytes.
					Playfield.LoadLevel(Game.LOAD_LEVEL_PATH + PlanetData.StoryName.Replace(" ", string.Empty) + ".bytes");
					Playfield.ActivatePlayerAis();
					// Must follow LoadLevel: the player binds to the first human player, and
					// GetGearData reads the loaded level name.
					Player.Init(Playfield.HumanPlayers [0], GetGearData(Playfield.LevelName));

                    

                    // The extra save after RemovePlayerGear keeps the played-level record even in
                    // tutorials, where RemovePlayerGear returns before saving.
                    Player.PersistentData.AddPlayedLevel(Planet);
					RemovePlayerGear();

					SaveGameManager.Instance.Save();
				}
			
				CheckForDialog();
				GameUI.Instance.Playing(_event);
			}
			else if (_event == FSM.ON_LEAVE)
			{
				GameUI.Instance.Playing(_event);
			}
		}

		
		private void StatePaused(int _event)
		{
			if (_event == FSM.ON_ENTER)
			{
				GameUI.Instance.Pause(_event);
				// Tweens tagged "connection" and "virus" freeze while paused and resume on leave.
				DG.Tweening.DOTween.Pause("connection");
				DG.Tweening.DOTween.Pause("virus");
			}
			else if (_event == FSM.ON_LEAVE)
			{
				DG.Tweening.DOTween.Play("connection");
				DG.Tweening.DOTween.Play("virus");
				GameUI.Instance.Pause(_event);
			}
		}

        
		private void StateLevelFailed(int _event)
		{
			if (_event == FSM.ON_ENTER)
			{
				GameUI.Instance.LevelFailed(_event);
				CheckForDialog();
			}
			else if (_event == FSM.ON_LEAVE)
			{
				// Gives back the used-up gear when the player recovered it; no save happens here.
				if (Player.GearRecovered)
				{
					Player.PersistentData.AddGear(Player.CurrentGear.Id);
				}				
                GameUI.Instance.LevelFailed(_event);
			}
		}

		
		private void StateLevelSucceeded(int _event)
		{
			if (_event == FSM.ON_ENTER)
			{
				AddPlayerRewards();
				GameUI.Instance.LevelSucceeded(_event);
				CheckForDialog();
			}
			else if (_event == FSM.ON_UPDATE)
			{
			}
			else if (_event == FSM.ON_LEAVE)
			{
				GameUI.Instance.LevelSucceeded(_event);
			}
		}

		
		private void StateLevelEdit(int _event)
		{
			if (_event == FSM.ON_ENTER)
			{
				Playfield.gameObject.SetActive(true);
				Playfield.Init(0, 0, Screen.width, Screen.height);

				GameUI.Instance.LevelEdit(_event);
				GameUI.Instance.LevelEditPanel.GetComponent <LevelEditor>().Init();

				// Leaving TEST_LEVEL sets this flag, so going back to the editor reloads the test
				// level once.
				if (AutoLoadTestLevel) { Playfield.LoadLevel(Game.LOAD_LEVEL_PATH + "TestLevel.bytes"); }
				AutoLoadTestLevel = false;
				
				// While editing, the player is initialized with no gear and kept inactive.
				Player.Init(Playfield.HumanPlayers [0], null);
				Player.gameObject.SetActive(false);
			}
			else if (_event == FSM.ON_LEAVE)
			{
				GameUI.Instance.LevelEdit(_event);
				Playfield.Destroy();
			}
		}
		
		
		private void StateTestLevel(int _event)
		{
			if (_event == FSM.ON_ENTER)
			{
				GameUI.Instance.Playing(_event);
				
				// Same guard as PLAYING, but always loads the test level and does not record play
				// or use up gear.
				if (Playfield.Initialized == false)
				{
					Playfield.gameObject.SetActive(true);
					Player.gameObject.SetActive(true);

					Playfield.Init(0, 0, Screen.width, Screen.height);
					Playfield.LoadLevel(Game.LOAD_LEVEL_PATH + "TestLevel.bytes");
					Playfield.ActivatePlayerAis();
					Player.Init(Playfield.HumanPlayers [0], GetGearData(Playfield.LevelName));
				}
			}
			else if (_event == FSM.ON_LEAVE)
			{
				AutoLoadTestLevel = true;
				GameUI.Instance.Playing(_event);
			}
		}
		
		
		/// <summary>
		/// Only an improvement pays out: a first clear, or a higher effective difficulty than the
		/// stored one. For example, an elite clear at Very Hard (3) stores 1; a later elite clear
		/// at Hard (2) gives 0 and returns early. Each improvement adds one star and then either
		/// gacha draws or coins.
		/// </summary>
		private void AddPlayerRewards()
        {   
            var _persistentPlayerData = Player.PersistentData;
            int planetDifficulty = Difficulty - (PlanetData.Elite ? ELITE_DIFFICULTY : 0);      // note: can be negative for elite planets if difficulty is < elite
            bool isBetterRanking = !_persistentPlayerData.LevelDifficulty.ContainsKey(Planet) ||
            (planetDifficulty > (int)_persistentPlayerData.LevelDifficulty [Planet]);

		    if (!isBetterRanking)
            {
                return;
            }

            if (PlanetData.Elite)
            {
                Player.PersistentData.SetDifficultyForPlanet(Planet, Difficulty - ELITE_DIFFICULTY);
            }
            else
            {
                Player.PersistentData.SetDifficultyForPlanet(Planet, Difficulty);
            }
            Player.PersistentData.NumStarsEarned++;

            if (PlanetData.Elite)
            {
                // Elite draws always use the insane tier, with the count taken from the chosen
                // difficulty.
                Player.PersistentData.AddGachaDraws(Game.DIFFICULTY_INSANE, GachaManager.Instance.EliteDifficultyCount[Difficulty]);
            }
            else
            {
                if (!Playfield.Tutorial)
                {
                    // At or above the paid-mode point threshold, the paid tables apply. A draw
                    // wins when the configured chance is at least a random value in [0,1], so 0.3
                    // gives about a 30% chance of draws and otherwise coins.
                    if ((int)Player.PersistentData.PointsForPaidMode >= (int)GachaManager.NeededPointsForPaidMode)
                    {
                        if (GachaManager.Instance.PossibilityGachaCountPaid[Difficulty] >= UnityEngine.Random.Range(0f, 1f))
                        {
                            Player.PersistentData.AddGachaDraws(Difficulty, GachaManager.Instance.DifficultyGachaCountPaid[Difficulty]);
                        }
                        else
                        {
                            RewardCoins();
                        }
                    }
                    else
                    {
                        if (GachaManager.Instance.PossibilityGachaCount[Difficulty] >= UnityEngine.Random.Range(0f, 1f))
                        {
                            Player.PersistentData.AddGachaDraws(Difficulty, GachaManager.Instance.DifficultyGachaCount[Difficulty]);
                        }
                        else
                        {
                            RewardCoins();
                        }
                    }
                }
                else
                {
                    // Tutorial levels always give coins.
                    RewardCoins();
                }
               
            }


            SaveGameManager.Instance.Save();
		}

		
		private void IntroDoneCallback()
		{
			Player.PersistentData.IntroWatched = true;
		}

		private void RewardCoins()
		{
			// Uses the same paid-mode threshold as AddPlayerRewards to choose the coin table; the
			// amount is also handed to the win panel for display.
			int rewardedCoins = (int)Player.PersistentData.PointsForPaidMode < (int)GachaManager.NeededPointsForPaidMode ? GachaManager.Instance.CoinRewardsWon[Difficulty] : GachaManager.Instance.CoinRewardsWonPaid[Difficulty];
			
			PersistentPlayerData playerData = Player.PersistentData;
			playerData.SoftCurrency += rewardedCoins;

			GameUI.Instance.LevelSuceededPanel.GetComponent <WinPanel>().RewardedCoins = rewardedCoins;
		}
		private void StateExit(int _event)
		{
			// Quits on any event, including the first one received.
			Application.Quit();
		}

		
		private bool TransitionHasSeenIntro()
		{
			return Player.PersistentData.IntroWatched;
		}
		
		private bool TransitionHasNotSeenIntro()
		{
			return Player.PersistentData.IntroWatched == false;
		}
		
		private bool TransitionLeveLFailed()
		{
			// PLAYING and TEST_LEVEL poll these against the playfield status to decide where to go
			// next.
			return Playfield.GameStatus == Playfield.GAMESTATUS_LOST;
		}
		
		private bool TransitionLevelSucceeded()
		{
			return Playfield.GameStatus == Playfield.GAMESTATUS_WON;
		}
    }
}
