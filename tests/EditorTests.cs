using System;
using System.IO;
using System.Linq;
using TorvaTec.Example;
using TorvaTec.UI;
using UnityEngine;
using Xunit;

namespace TorvaTec.Tests
{
	/// <summary>
	/// Derives from LevelPlay for EDITOR, Level, At and FileGuard.
	/// </summary>
	public class EditorTests : LevelPlay
	{
		[Fact]
		public void J17_LevelEditor_PlacesEditsSavesLoadsAndTestsALevel()
		{
			ToMainMenu();
			Run("click GameUI/MainMenuPanel/BottomNavigation/Editor", "wait 1");
			Assert.Equal(Game.STATE_LEVEL_EDIT, State);
			Playfield playfield = Game.Instance.Playfield;

			// terrain, rotation and colour before any node; then a city of each kind and a barrier
			Run(Clicks("OnChangeTerrain", "OnChangeTerrainRotation", "OnChangeTerrainColor"));
			// Cities are listed in drag order, so Player1, Player2, Player0, Player3 give owner
			// ids 1, 2, 0, 3.
			Run("drag " + EDITOR + "Nodes/Player1 300,960", "drag " + EDITOR + "Nodes/Player2 780,960", "drag " + EDITOR + "Nodes/Player0 540,960",
				"drag " + EDITOR + "Nodes/Player3 540,700", "drag " + EDITOR + "Nodes/Barrier 540,1250");
			Assert.Equal(new[] { 1, 2, 0, 3 }, playfield.CityList.Select(_c => _c.Owner.Id));
			Assert.Single(playfield.BarrierList);
			Assert.Equal(2, playfield.NumEnemies);

			// move the human city, delete player 3's, edit the moved city's attack and viruses, make the barrier dynamic
			Run("drag 300,960 300,1150", "tap 540,700", "click " + EDITOR + "OnDeleteNode");
			City human = playfield.CityList[0];
			Assert.Equal(new[] { 1, 2, 0 }, playfield.CityList.Select(_c => _c.Owner.Id));
			// Precision 0 compares the moved city's screen height rounded to a whole pixel.
			Assert.Equal(1150f, Camera.main.WorldToScreenPoint(human.Position).y, 0);
			// Attack slider 8 reads back as Attack 2 after loading, so the slider value is not the
			// attack itself; ValueSlider 20 reads back as 20 viruses.
			Run("tap 300,1150", "click " + EDITOR + "OnBaseDataEdit", "set " + EDITOR + "BaseDataEdit/SliderAttack 8", "set " + EDITOR + "ValueSlider 20");

			// the neutral city, without a virus slider, keeps its viruses; a barrier's base values change without an error
			Run("tap 540,960", "set " + EDITOR + "BaseDataEdit/SliderDefense 6");
			Assert.Equal(50f, playfield.CityList[2].Container.VirusCount);
			// Output is captured only around the barrier edit, so any "Exception" in the log comes
			// from that step.
			StringWriter log = new StringWriter();
			TextWriter output = Console.Out;
			Console.SetOut(log);
			Run("tap 540,1250", "set " + EDITOR + "BaseDataEdit/SliderDefense 2");
			Console.SetOut(output);
			Assert.DoesNotContain("Exception", log.ToString());
			Run("set " + EDITOR + "DynamicBarrierButton true", "set " + EDITOR + "ChangeTimeSlider 20", "set " + EDITOR + "StartTimeSlider 5");
			Run("click " + EDITOR + "TutorialButton", "click " + EDITOR + "ConquerNeutralsButton", "click " + EDITOR + "NameInput/ChangeNameButton",
				"set " + EDITOR + "NameInput/InputField J17 Test");

			// the card panel pages the editor's cards; two dropped on the cities apply and come back
			Run("click " + EDITOR + "OnCardSelectorSelection", "drag " + EDITOR + "Cards/Card1 300,1150", "click " + EDITOR + "Cards/BoosterScrollRight",
				"drag " + EDITOR + "Cards/Card3 780,960", "wait 1");
			// These are the cards after the scroll. Card1 was dropped before it, so its Fortify
			// need not be among them.
			Assert.Equal(new[] { "Jammer", "Cleanse", "Wildcard", "Corrode" }, Cards(EDITOR + "Cards"));
			// A dropped card snaps back to its slot at local zero.
			Assert.Equal(Vector3.zero, Commands.Find(EDITOR + "Cards/Card3").transform.localPosition);
			Assert.Equal("Fortify", human.Data.CardBooster.Name);
			Assert.Equal("Corrode", playfield.CityList[1].Data.CardDebuff.Name);

			// Restores these three files when the block ends, deleting any that did not exist
			// before, so saving and testing leave no trace.
			using (new FileGuard(Level("J17Test"), Level("TestLevel"), "Assets/Prefabs/Sprites/Screenshots/PI_.jpg"))
			{
				Run("click " + EDITOR + "OnSaveFileRequester", "choose J17Test", "wait 1");
				Assert.True(File.Exists(Level("J17Test")));

				// a fresh editor loads it back through the file browser
				Run("click " + EDITOR + "OnBackToMainMenu", "wait 1", "click GameUI/MainMenuPanel/BottomNavigation/Editor", "wait 1");
				// A fresh editor starts with no nodes, so what follows comes only from the file.
				Assert.Empty(playfield.NodeList);
				// The save took the bare name; the browser lists the file with its .bytes
				// extension.
				Run("click " + EDITOR + "OnOpenFileRequester", "choose J17Test.bytes", "wait 3");
				Assert.Equal("J17 Test", playfield.LevelName);
				Assert.True(playfield.Tutorial && playfield.ConquerNeutrals);
				// One click each on terrain, rotation and colour gave rotation 10, colour 1 and
				// terrain 1 active.
				Assert.Equal(10f, playfield.TerrainRotation);
				Assert.Equal(1, playfield.TerrainColorId);
				Assert.True(playfield.Terrains[1].activeSelf);
				Assert.Equal(new[] { 1, 2, 0 }, playfield.CityList.Select(_c => _c.Owner.Id));
				human = playfield.CityList[0];
				Assert.Equal(2f, human.Data.Attack);
				Assert.Equal(20f, human.Container.VirusCount);
				Barrier barrier = playfield.BarrierList.Single();
				Assert.True(barrier.Data.DynamicBarrier);
				Assert.Equal(20f, barrier.Data.ChangeTime);
				Assert.Equal(5f, barrier.Data.StartTime);
				Assert.Equal("Fortify", human.Data.CardBooster.Name);
				Assert.Equal("Corrode", playfield.CityList[1].Data.CardDebuff.Name);

				// testing: with booster cards the card list shows; a win pauses, giving up returns to the editor with the level
				Run("set " + EDITOR + "TestWithBoosterButton true", "click " + EDITOR + "OnTestLevel", "wait 3");
				Assert.Equal(Game.STATE_TEST_LEVEL, State);
				Assert.Equal(3, playfield.CityList.Count);
				Assert.Single(playfield.AiPlayers); // its gear drawn on a fresh save, before any gear category is unlocked
				Assert.True(GameUI.Instance.PlayingPanel.GetComponent<PlayingPanel>().CardsList.activeInHierarchy);
				Assert.Equal(new[] { "Jammer", "Cleanse", "Wildcard", "Corrode" }, Cards("GameUI/PlayingPanel/CardsList"));

				// a booster from the list takes effect on the own city, a debuff there is refused; both come back
				human = playfield.CityList[0];
				// Card1 is a booster and replaces Fortify. Card3 is a debuff, refused on an own
				// city, so it returns.
				Run("drag GameUI/PlayingPanel/CardsList/Card1 " + At(human), "drag GameUI/PlayingPanel/CardsList/Card3 " + At(human), "wait 1");
				Assert.Equal("Cleanse", human.Data.CardBooster.Name);
				Assert.Null(human.Data.CardDebuff);
				Assert.Equal(Vector3.zero, Commands.Find("GameUI/PlayingPanel/CardsList/Card3").transform.localPosition);
				// In a level test a win pauses instead of opening the win screen.
				Run("key W", "wait 1");
				Assert.Equal(Game.STATE_PAUSED, State);
				Run("click GameUI/PausePanel/BottomNavigation/GiveUp", "wait 1");
				Assert.Equal(Game.STATE_LEVEL_EDIT, State);
				Assert.Equal("J17 Test", playfield.LevelName);
				Assert.Equal(new[] { 1, 2, 0 }, playfield.CityList.Select(_c => _c.Owner.Id));
			}
		}

		/// <summary>
		/// Names of the cards under a list, in child order.
		/// </summary>
		private static string[] Cards(string _list)
		{
			return Commands.Find(_list).GetComponentsInChildren<PlayCardHandler>().Select(_c => _c.CardData.Name).ToArray();
		}

		/// <summary>
		/// Turns editor button names into click commands under EDITOR.
		/// </summary>
		private static string[] Clicks(params string[] _buttons)
		{
			return _buttons.Select(_b => "click " + EDITOR + _b).ToArray();
		}
	}
}
