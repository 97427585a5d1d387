using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TorvaTec.UI;
using UnityEngine;
using UnityEngine.Analytics;
using Xunit;

namespace TorvaTec.Tests
{
	// Level play: the shared steps of the level, editor and rule tests.
	public abstract class LevelPlay : Screens
	{
		/// <summary>
		/// Paths end in a slash so a child name can be appended directly.
		/// </summary>
		protected const string HAND = "GameUI/PlayingPanel/RightHanded/GearPanelRightHanded/";
		protected const string EDITOR = "GameUI/LevelEditPanel/";

		protected static Playfield Field
		{
			get { return Game.Instance.Playfield; }
		}

		protected static City Own
		{
			// First throws when no human city is left.
			get { return Field.CityList.First(_c => _c.Owner.IsHuman()); }
		}

		// the neutral city nearest to the own one
		protected static City Neutral
		{
			get { return Field.CityList.Where(_c => _c.Owner.IsNeutral()).OrderBy(_c => Vector3.Distance(_c.Position, Own.Position)).First(); }
		}

		protected static string Level(string _name)
		{
			// For example "J17Test" gives SAVE_LEVEL_PATH + "J17Test.bytes".
			return Game.SAVE_LEVEL_PATH + _name + ".bytes";
		}

		// the screen point of a node, as typed in commands
		protected static string At(Node _node)
		{
			Vector3 point = Camera.main.WorldToScreenPoint(_node.Position);
			// Invariant keeps the decimal separator from clashing with the comma between x and y;
			// ":0" rounds, so (300.4, 1150.6) gives "300,1151".
			return FormattableString.Invariant($"{point.x:0},{point.y:0}");
		}

		/// <summary>
		/// Polls every half second of game time and stops early once done. It never fails by
		/// itself, so callers assert afterwards; 60 seconds allow at most 120 waits.
		/// </summary>
		protected void Until(Func<bool> _done, float _seconds)
		{
			for (float t = 0f; t < _seconds && !_done(); t += 0.5f)
			{
				Run("wait 0.5");
			}
		}

		// from the main menu: the tutorial planet, whose level starts at once, its dialog told
		protected void PlayTutorial()
		{
			// Requires the main menu. The wait after the dialog lets the level start before the
			// state is checked.
			Run("click GameUI/MainMenuPanel/BottomNavigation/Start", "wait 1", "tap " + PLANETS + "0", "wait 1", "click " + MAP_NAV + "0", "wait 1");
			EndDialog();
			Run("wait 3");
			Assert.Equal(Game.STATE_PLAYING, State);
		}

		// puts back the files a test writes into src/ as they were before it
		protected sealed class FileGuard : IDisposable
		{
			private readonly Dictionary<string, byte[]> m_files = new Dictionary<string, byte[]>();

			public FileGuard(params string[] _files)
			{
				foreach (string file in _files)
				{
					m_files[file] = File.Exists(file) ? File.ReadAllBytes(file) : null;
				}
			}

			public void Dispose()
			{
				foreach (KeyValuePair<string, byte[]> file in m_files)
				{
					if (file.Value == null)
					{
						File.Delete(file.Key);
					}
					else
					{
						File.WriteAllBytes(file.Key, file.Value);
					}
				}
			}
		}
	}

	public class LevelTests : LevelPlay
	{
		private static PlanetSelectionPanel Map
		{
			// Looked up on every read, never cached.
			get { return GameUI.Instance.PlanetSelectionPanel.GetComponent<PlanetSelectionPanel>(); }
		}

		private static StatusBar Status
		{
			get { return GameUI.Instance.PlayingPanel.GetComponent<StatusBar>(); }
		}

		[Fact]
		public void J8_LevelPlay_LinksTakesOverAttacksCutsAndZooms()
		{
			ToMainMenu();
			// Captures output only while the level starts and restores it before asserting.
			TextWriter output = Console.Out;
			var log = new StringWriter();
			Console.SetOut(log);
			PlayTutorial();
			Console.SetOut(output);
			// the cities' bases land and unfold without a failing tween
			Assert.DoesNotContain("tween killed", log.ToString());
			Assert.Equal("Tutorial1", Field.LevelName);
			// Exactly one terrain may be active.
			Assert.Single(Field.Terrains, _t => _t.activeSelf);
			Assert.Single(Field.AiPlayers);
			City own = Own;
			City neutral = Neutral;
			City enemy = Field.CityList.First(_c => _c.Owner.IsAi());

			// a drag to a neutral city links it: the own viruses are sent and take it over
			Run("drag " + At(own) + " " + At(neutral));
			Assert.Equal("Take Over", Status.StatusBarHeader.text);
			Assert.True(own.ConnectionHandler.HasConnectionTo(neutral));
			// a city held at once after it shows its status until released
			Run("longtap " + At(own));
			Assert.True(Status.StatusBarPanel.gameObject.activeSelf);
			Assert.Equal("Node Status", Status.StatusBarHeader.text);
			// Waits up to 60 seconds; the assert after it reports the failure if the takeover
			// never happened.
			Until(() => neutral.Owner == own.Owner, 60f);
			Assert.Same(own.Owner, neutral.Owner);
			// Viruses were sent out, so the city sits below its capacity.
			Assert.True(own.Container.VirusCount < own.Data.Space);

			// a drag across the link cuts it, and the city produces again; back the other way supports
			Vector3 from = Camera.main.WorldToScreenPoint(own.Position);
			Vector3 to = Camera.main.WorldToScreenPoint(neutral.Position);
			Vector3 middle = (from + to) * 0.5f;
			Vector3 across = Vector3.Cross(to - from, Vector3.forward).normalized * 60f;
			Run(FormattableString.Invariant($"drag {middle.x - across.x:0},{middle.y - across.y:0} {middle.x + across.x:0},{middle.y + across.y:0}"));
			Assert.Equal(0, own.ConnectionHandler.ActiveConnections);
			float viruses = own.Container.VirusCount;
			Run("wait 3");
			// With no active link the city produces again, so its count rises within 3 seconds.
			Assert.True(own.Container.VirusCount > viruses);
			Run("drag " + At(neutral) + " " + At(own));
			Assert.Equal("Support", Status.StatusBarHeader.text);
			Assert.True(neutral.ConnectionHandler.HasConnectionTo(own));

			// against the enemy's link (the AI's move) the own link counters; a drag from the enemy to the own city cuts it
			enemy.ConnectionHandler.AddConnection(neutral);
			Run("drag " + At(neutral) + " " + At(enemy));
			Assert.Equal("Counter Attack", Status.StatusBarHeader.text);
			Assert.True(neutral.ConnectionHandler.HasConnectionTo(enemy));
			Run("drag " + At(enemy) + " " + At(neutral));
			Assert.Equal("Cut Your Connection", Status.StatusBarHeader.text);
			Assert.False(neutral.ConnectionHandler.HasConnectionTo(enemy));

			// a pinch zooms in
			Vector3 camera = Camera.main.transform.position;
			Run("pinch 100", "wait 1");
			// Zooming in brings the camera closer to the origin.
			Assert.True(Vector3.Distance(camera, Vector3.zero) > Vector3.Distance(Camera.main.transform.position, Vector3.zero));
		}

		[Fact]
		public void J9_Cards_DealtSpentRefusedAndPlayedByTheAi()
		{
			ToMainMenu();
			PlayTutorial();
			Player player = Game.Instance.Player;
			PlayingPanel panel = GameUI.Instance.PlayingPanel.GetComponent<PlayingPanel>();
			GearPlayingPanel hand = panel.CurrentGearPanel;
			City own = Own;
			Assert.Equal(new[] { "Cannon", "Refill", "Purge" }, hand.PlayCardHandlerList.Select(_h => _h.CardData.Name));
			// Three cards in hand and four in all; spending one shows 3/4.
			Assert.Equal("4/4", hand.CardCount.text);

			// an enemy card dropped on the own city comes back
			Run("drag " + HAND + "PlayCardHandlerList2 " + At(own), "wait 1");
			Assert.Equal(new[] { "Cannon", "Refill", "Purge" }, player.ActiveCards.Select(_c => _c.Name));
			Assert.True(player.Data.IsAllowedToUseCard());

			// the upgrade card is spent on it: the next card is dealt, a cooldown covers the hand, the city is upgraded
			Run("drag " + HAND + "PlayCardHandlerList0 " + At(own), "wait 1");
			// The hand shifts left and the next card, Overdrive, is dealt at the end.
			Assert.Equal(new[] { "Refill", "Purge", "Overdrive" }, player.ActiveCards.Select(_c => _c.Name));
			Assert.Equal("Overdrive", hand.PlayCardHandlerList[0].CardData.Name);
			Assert.Equal("3/4", hand.CardCount.text);
			Assert.True(hand.CoolDownOverlayList[1].gameObject.activeSelf);
			// The upgrade applies only after a delay, hence the 3-second wait.
			Run("wait 3");
			Assert.Equal("Cannon", own.Data.CardUpgrade.Name);
			Assert.Equal(1.5f, own.Data.Attack);

			// the AI plays its card, shown in an info bar
			Until(() => Field.AiPlayers[0].GetNumCards() == 0, 20f);
			Assert.Equal(0, Field.AiPlayers[0].GetNumCards());
			Assert.Contains(panel.CardInfoPanels, _bar => _bar.InfoBarHeaderText.text == "Fortify");
		}

		[Fact]
		public void J10_Pause_StopsTheTweensResumesAndGivesUp()
		{
			ToMainMenu();
			PlayTutorial();
			City neutral = Neutral;
			Run("drag " + At(Own) + " " + At(neutral));
			// Waits until a virus is in flight so there is something whose motion can be checked.
			Until(() => UnityEngine.Object.FindObjectOfType<Virus>() != null, 15f);
			Virus virus = UnityEngine.Object.FindObjectOfType<Virus>();
			Run("click GameUI/PlayingPanel/Pause");
			// The position is taken after the pause click, so it must not change while paused.
			Vector3 position = virus.transform.position;
			Run("wait 2");
			Assert.Equal(Game.STATE_PAUSED, State);
			Assert.Equal(position, virus.transform.position);
			Run("click GameUI/PausePanel/BottomNavigation/Resume", "wait 0.5");
			Assert.Equal(Game.STATE_PLAYING, State);
			// Half a second after resuming the virus has moved.
			Assert.NotEqual(position, virus.transform.position);

			Run("key Escape", "wait 0.5");
			Assert.Equal(Game.STATE_PAUSED, State);
			Run("click GameUI/PausePanel/BottomNavigation/GiveUp", "wait 1");
			Assert.Equal(Game.STATE_PLANET_SELECTION, State);
			// Giving up clears the cities.
			Assert.Empty(Field.CityList);
		}

		[Fact]
		public void J11_Win_RaisesTheRecordAndRewards()
		{
			ToMainMenu();
			PlayTutorial();
			Run("key W", "wait 1");
			Assert.Equal(Game.STATE_LEVEL_SUCCEEDED, State);
			Assert.Equal(0, (int)Data.LevelDifficulty[1]);
			Assert.Equal(1, (int)Data.NumStarsEarned);
			// Coins equal the first win's reward, so that win is their only source here.
			Assert.Equal((int)GachaManager.Instance.CoinRewardsWon[0], (int)Data.SoftCurrency);
			WinPanel win = GameUI.Instance.LevelSuceededPanel.GetComponent<WinPanel>();
			Assert.Equal("+" + GachaManager.Instance.CoinRewardsWon[0], win.CoinRewardText.text);
			Assert.True(win.Stars[0].gameObject.activeSelf);
			Run("click GameUI/LevelSuceededPanel/BottomNavigation/Next", "wait 3");
			Assert.Equal(Game.STATE_PLANET_SELECTION, State);

			// a planet that is no tutorial rewards gear draws or coins
			OpenGearSelection();
			Run("click " + MAP_NAV + "0", "wait 1", "click " + MAP + "GearRequester/Continue", "wait 1");
			EndDialog();
			Run("wait 3", "key W", "wait 1");
			Assert.Equal(Game.STATE_LEVEL_SUCCEEDED, State);
			Assert.Equal(2, (int)Data.NumStarsEarned);
			// The second win rewards either gear draws or coins beyond the first reward.
			Assert.True(Data.GachaDraws.Values.Sum(_d => _d) > 0 || Data.SoftCurrency > GachaManager.Instance.CoinRewardsWon[0]);
		}

		[Fact]
		public void J12_Lose_RecoversTheGearByAdOrCoinsAndRetries()
		{
			ToMainMenu();
			WinTutorial();
			OpenGearSelection();
			LosePanel lose = GameUI.Instance.LevelFailedPanel.GetComponent<LosePanel>();
			string panel = "GameUI/LevelFailedPanel/";

			// free mode: the lost gear is shown and comes back by an ad, then the level is retried
			LoseAres("set " + MAP + "GearSelection/GearRarities0 true");
			Assert.Equal("Difficulty lost: " + Game.Instance.GetDifficultyText(0), lose.Difficulty.text);
			Assert.True(lose.Stars[0].gameObject.activeSelf);
			Assert.True(lose.GearObject.activeSelf);
			// Retry stays hidden until the gear is recovered.
			Assert.False(Active(panel + "BottomNavigation/Retry"));
			// The gear in play is gone from the owned gears while lost.
			Assert.False(Data.Gears.ContainsKey(1));
			Run("click " + panel + "ShowAd", "wait 0.5");
			Assert.True(Game.Instance.Player.GearRecovered);
			Assert.True(Active(panel + "BottomNavigation/Retry"));
			Run("click " + panel + "BottomNavigation/Retry", "wait 1");
			Assert.Equal(Game.STATE_PLAYING, State);

			// paid mode: retron coins get it back, then back to the gear selection
			Data.PointsForPaidMode = GachaManager.NeededPointsForPaidMode;
			Data.DeveloperTransmisson = true;
			Data.SoftCurrency = GachaManager.RecoverGearPricePaid;
			// Retry left the level playing, so LoseAres skips the selection and only loses.
			LoseAres();
			Assert.False(lose.ShowAd.gameObject.activeSelf);
			Run("click " + panel + "RecoverGearButton", "wait 0.5");
			Assert.Equal(0, (int)Data.SoftCurrency);
			Assert.True(Active(panel + "BottomNavigation/Retry"));
			Run("click " + panel + "BottomNavigation/GearSelection", "wait 1");
			Assert.True(Map.GearSelectionMode);
			Assert.True(Data.Gears.ContainsKey(1));

			// the ad's points that reach paid mode open the developer transmission
			Data.PointsForPaidMode = GachaManager.NeededPointsForPaidMode - GachaManager.PointsForWatchingAd;
			Data.DeveloperTransmisson = false;
			LoseAres("set " + MAP + "GearSelection/GearRarities0 true");
			Run("click " + panel + "ShowAd", "wait 1");
			Assert.Equal(Game.STATE_DEVELOPER_TRANSMISSION, State);
		}

		// from the gear selection: Ares played (after the commands) and lost
		private void LoseAres(params string[] _commands)
		{
			if (State != Game.STATE_PLAYING)
			{
				Run(_commands);
				Run("click " + MAP_NAV + "0", "wait 1");
				EndDialog();
			}
			Run("wait 3", "key L", "wait 1");
			EndDialog();
			Assert.Equal(Game.STATE_LEVEL_FAILED, State);
		}

		[Fact]
		public void J21_DebugKeys_ScreenshotCameraUiWinAndLose()
		{
			ToMainMenu();
			PlayTutorial();
			Run("key Space");
			Assert.NotEmpty(Directory.GetFiles(m_saveFolder, "Screenshot*.png"));
			Vector3 camera = Camera.main.transform.position;
			float x = GameCamera.Instance.Offset.x;
			// Alpha3 sets camera distance 25 and RightArrow moves the offset right and the camera
			// down; Tab toggles the panel's alpha between 0 and 1.
			Run("key Alpha3", "key RightArrow");
			Assert.Equal(25f, GameCamera.Instance.CameraDistance);
			Assert.True(GameCamera.Instance.Offset.x > x);
			Assert.True(Camera.main.transform.position.y < camera.y);
			Run("key Tab");
			Assert.Equal(0f, GameUI.Instance.CurrentPanel.alpha);
			Run("key Tab");
			Assert.Equal(1f, GameUI.Instance.CurrentPanel.alpha);

			Run("key L", "wait 1");
			Assert.Equal(Game.STATE_LEVEL_FAILED, State);
			EndDialog();
			Run("click GameUI/LevelFailedPanel/BottomNavigation/GearSelection", "wait 2", "click " + MAP_NAV + "0", "wait 1");
			EndDialog();
			Run("wait 3", "key W", "wait 1");
			Assert.Equal(Game.STATE_LEVEL_SUCCEEDED, State);
		}

		[Fact]
		public void J22_Analytics_LevelStartAndLostLevel()
		{
			ToMainMenu();
			PlayTutorial();
			Run("key L", "wait 1");
			var events = Analytics.SentEvents;
			// Single throws unless each event was sent exactly once.
			Dictionary<string, object> start = events.Single(_e => _e.Key == "LevelStart").Value;
			Dictionary<string, object> lost = events.Single(_e => _e.Key == "LostLevel").Value;
			// Level, gear, difficulty and medals joined by spaces must match for start and loss
			// alike.
			Assert.Equal("Tutorial1 100 0 0", string.Join(" ", start["level"], start["gear"], start["difficulty"], start["medals"]));
			Assert.Equal("Tutorial1 100 0 0", string.Join(" ", lost["level"], lost["gear"], lost["difficulty"], lost["medals"]));
		}

		[Fact]
		public void J23_HelperComponents_RunWhereTheSceneUsesThem()
		{
			// UITransitions moves the settings header in from the top (ElementMoveTransition)
			ToMainMenu();
			RectTransform header = (RectTransform)TorvaTec.Example.Commands.Find("GameUI/SettingsPanel/SettingsHeader").transform;
			Run("click GameUI/MainMenuPanel/BottomNavigation/Settings");
			// The header starts above half the screen height and a second later rests at 0,
			// checked to one decimal place.
			Assert.True(header.anchoredPosition.y > Screen.height * 0.5f);
			Run("wait 1");
			Assert.Equal(0f, header.anchoredPosition.y, 1);
			Run("click GameUI/SettingsPanel/BottomNavigation/Back", "wait 1");

			// the editor's barrier preview is a temporal barrier, shown open (barrier_test_script)
			Run("click GameUI/MainMenuPanel/BottomNavigation/Editor", "wait 1");
			BarrierAnimationController preview = TorvaTec.Example.Commands.Find(EDITOR + "Nodes/Barrier/Preview").GetComponent<BarrierAnimationController>();
			Assert.Equal(BarrierType.TEMPORAL, preview.BarrierType);
			Assert.Equal(BarrierAnimationState.NOT_ACTIVE, preview.BarrierAnimationState);
			Run("click " + EDITOR + "OnBackToMainMenu", "wait 1");

			// in a level: the city labels face the camera (Billboard), the playing panel tilts after the finger
			// (TiltUI), the neutral cities' beams pulse (NeutralNodeCrackAnimationController), an explosion's flash
			// shows one frame (DisableAfterRender)
			PlayTutorial();
			Run("drag " + At(Own) + " " + At(Neutral), "wait 1");
			Transform label = Own.NodeUI.transform;
			// A dot product above 0.999 keeps the label within about 2.6 degrees of facing the
			// camera.
			Assert.True(Vector3.Dot(label.forward, (Camera.main.transform.position - label.position).normalized) > 0.999f);
			Assert.NotEqual(Quaternion.identity, GameUI.Instance.PlayingPanel.transform.localRotation);
			Transform beams = Neutral.CityVisuals.NeutralStateObject.GetComponent<NeutralNodeCrackAnimationController>().Energybeams.transform;
			// The beam's depth scale must change within half a second.
			float beam = beams.localScale.z;
			Run("wait 0.5");
			Assert.NotEqual(beam, beams.localScale.z);
			City enemy = Field.CityList.First(_c => _c.Owner.IsAi());
			// Turning the enemy neutral sets off its explosion. After 0.3 seconds the explosion is
			// still active but its flash is already hidden.
			enemy.SetToNeutralOwner();
			Run("wait 0.3");
			Assert.True(enemy.ExplosionEffect.Explosion.activeSelf);
			Assert.False(enemy.ExplosionEffect.Explosion.transform.Find("Flash").gameObject.activeSelf);
			Run("key W", "wait 1", "click GameUI/LevelSuceededPanel/BottomNavigation/Next", "wait 3");

			// a gear category chosen wobbles (IconWobble)
			OpenGearSelection();
			Run("click " + MAP + "GearSelection/GearCategories0");
			// A click toggles, so if the category was already on the first click turned it off;
			// the second click turns it back on.
			if (!Map.GearSelection.GearCategories[0].GetComponent<UnityEngine.UI.Toggle>().isOn)
			{
				Run("click " + MAP + "GearSelection/GearCategories0");
			}
			Assert.True(Map.GearSelection.GearCategories[0].transform.localScale.x > 1f);

			// the developer transmission imports its signal bars (PanelImport), which scale (AnimateBar)
			Data.PointsForPaidMode = GachaManager.NeededPointsForPaidMode;
			Run("click " + MAP + "GearSelection/Shop");
			Until(() => State == Game.STATE_DEVELOPER_TRANSMISSION, 5f);
			Run("wait 0.5");
			Transform bars = GameUI.Instance.DeveloperTransmissionPanel.GetComponent<PanelImport>().Target.transform;
			// The imported bars are reparented directly under the transmission panel.
			Assert.Equal(GameUI.Instance.DeveloperTransmissionPanel.transform, bars.parent);
			Transform first = bars.Find("Bar0");
			float bar = first.localScale.x;
			Run("wait 0.3");
			Assert.NotEqual(bar, first.localScale.x);
		}
	}
}
