using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace TorvaTec.Tests
{
	// The rules of play, on a level built in the editor and tested: own cities a (left top), b (right top),
	// c (left bottom); neutral n between a and b, neutral m right of a dynamic barrier (10 s) right of c. The AI's rules on
	// levels of their own, built in the editor too.
	public class PlayRuleTests : LevelPlay, IDisposable
	{
		/// <summary>
		/// The editor's test level file is guarded for the test and disposed with it.
		/// </summary>
		private readonly FileGuard m_testLevel = new FileGuard(Level("TestLevel"));

		/// <summary>
		/// Indices follow the order of placement; the barrier is not a city, so m, placed sixth, is
		/// index 4.
		/// </summary>
		private static City A { get { return Field.CityList[0]; } }
		private static City N { get { return Field.CityList[1]; } }
		private static City B { get { return Field.CityList[2]; } }
		private static City C { get { return Field.CityList[3]; } }
		private static City M { get { return Field.CityList[4]; } }

		public void Dispose()
		{
			m_testLevel.Dispose();
		}

		private void TestLevel(bool _conquerNeutrals)
		{
			ToMainMenu();
			Run("click GameUI/MainMenuPanel/BottomNavigation/Editor", "wait 1");
			foreach (string node in new[] { "Player1 220,700", "Player0 380,700", "Player1 540,700", "Player1 220,1000", "Barrier 380,1000", "Player0 540,1000" })
			{
				Run("drag " + EDITOR + "Nodes/" + node);
			}
			// The tap selects the barrier at 380,1000, so the dynamic flag and the 10 s change
			// time apply to it.
			Run("tap 380,1000", "set " + EDITOR + "DynamicBarrierButton true", "set " + EDITOR + "ChangeTimeSlider 10");
			if (_conquerNeutrals)
			{
				Run("click " + EDITOR + "ConquerNeutralsButton");
			}
			Run("click " + EDITOR + "OnTestLevel", "wait 3");
		}

		// a level built in the editor, step by step: "PlayerN x,y" places a city, "On..." clicks, others set a slider of the
		// city placed last; tested, its AI players dealt no cards, until their first decision is past
		private void AiLevel(params string[] _steps)
		{
			ToMainMenu();
			Run("click GameUI/MainMenuPanel/BottomNavigation/Editor", "wait 1");
			foreach (string step in _steps)
			{
				// Prefix "Player" drags a node, prefix "On" clicks, anything else sets a value.
				Run(step.StartsWith("Player") ? "drag " + EDITOR + "Nodes/" + step : step.StartsWith("On") ? "click " + EDITOR + step : "set " + EDITOR + step);
			}
			Run("click " + EDITOR + "OnTestLevel", "wait 0.5");
			DealAi();
			// 0.5 s to load, then 6 s so each AI's first decision (within 4 s) has passed.
			Run("wait 6");
		}

		// the AI players, in the order of their first cities, dealt the cards given ("Name:count,...") as the level deals
		// their gear; each decides within 4 s
		private static void DealAi(params string[] _cards)
		{
			List<PlayerData> players = Field.PlayerList.Values.Where(_p => _p.IsAi()).ToList();
			for (int i = 0; i < players.Count; i++)
			{
				GearData gear = new GearData();
				// The cards fill the seventh ';'-separated field; AI players beyond those given
				// get none.
				gear.ParseData(("0;Ai;;;0;0;" + (i < _cards.Length ? _cards[i] : "")).Split(';'));
				// The AI difficulty follows the planet currently chosen.
				Field.AiPlayers[i].Init(players[i], PlayerAi.AI_DIFF[Game.Instance.Planet], gear);
			}
		}

		private static bool Connectable(City _start, City _end)
		{
			return NodeConnectionHandler.Connectable(Field.CityList, Field.BarrierList, _start, _end);
		}

		private static CardData Card(string _name)
		{
			return GachaManager.Instance.GetCardFromPool(_name);
		}

		[Fact]
		public void Connections_NeedRangeSightAndAnOpenBarrier()
		{
			TestLevel(true);
			Assert.True(Connectable(A, N));
			Assert.False(Connectable(A, B));
			// A to M fails on range or sight, C to M on the closed barrier.
			Assert.False(Connectable(A, M));
			Assert.False(Connectable(C, M));

			// the barrier opens after 10 s, and closing again it cuts the link across it
			Run("wait 8");
			Assert.False(Field.BarrierList[0].Closed);
			Assert.True(Connectable(C, M));
			Run("drag " + At(C) + " " + At(M));
			Assert.True(C.ConnectionHandler.HasConnectionTo(M));
			// 10 s more and the barrier has changed back to closed.
			Run("wait 10");
			Assert.True(Field.BarrierList[0].Closed);
			Assert.False(C.ConnectionHandler.HasConnectionTo(M));

			// a cut line retracts to its end even when its city's line speed changes meanwhile
			Run("drag " + At(A) + " " + At(N), "wait 1");
			Connection line = A.ConnectionHandler.Connections.First();
			A.ConnectionHandler.CutConnection(line);
			Run("wait 0.1");
			// Overdrive changes A's line speed while the cut line is retracting.
			Assert.True(A.Boost(Card("Overdrive"), 1));
			Run("wait 5");
			Assert.Equal(Connection.STATE_KILLED, line.GetState());
		}

		[Fact]
		public void Containers_TakeOverByPointsAndLoseVirusesByDefense()
		{
			TestLevel(true);
			Virus virus = new GameObject("Virus").AddComponent<Virus>();
			virus.Health = 10f;

			// a neutral city falls to a player whose points reach half its storage, filled by half
			N.Container.TakeOver(virus, null, A);
			N.Container.TakeOver(virus, null, A);
			Assert.Equal(0.8f, N.Container.GetTakOverValue(A.Owner), 3);
			Assert.Null(N.NewOwner);
			N.Container.TakeOver(virus, null, A);
			Assert.Same(A.Owner, N.NewOwner);
			Assert.Equal(25f, N.Container.VirusCount);

			// an attack divides by the defense, which counts above 1 only while the city sends nothing
			B.Container.Attack(virus, null, M);
			// At defense 1 an attack of 10 takes 50 viruses down to 40.
			Assert.Equal(40f, B.Container.VirusCount);
			B.Boost(Card("Fortify"), 1);
			B.Container.Attack(virus, null, M);
			// At defense 2 the same attack takes only 10/2 = 5, leaving 35.
			Assert.Equal(35f, B.Container.VirusCount);
			B.ConnectionHandler.AddConnection(M);
			B.Container.Attack(virus, null, M);
			// Once B sends along a link its defense counts as 1 again, so 35 - 10 = 25.
			Assert.Equal(25f, B.Container.VirusCount);

			// at zero the city falls neutral
			virus.Health = 30f;
			// 30 is more than the 25 left; the count stops at 0.
			B.Container.Attack(virus, null, M);
			Assert.Equal(0f, B.Container.VirusCount);
			Assert.Same(Field.NeutralPlayer, B.NewOwner);
		}

		[Fact]
		public void Cards_ChangeTheCityForTheirDuration()
		{
			TestLevel(true);
			Assert.True(A.Boost(Card("Fortify"), 1));
			// Fortify raises the base defense from 1 to 2.
			Assert.Equal(2f, A.Data.Defense);

			// a debuff lowers the values until a cleanse removes it and keeps new ones off
			Assert.True(C.Boost(Card("Corrode"), 1));
			Assert.Equal(0.5f, C.Data.Attack);
			Assert.Equal(0.5f, C.Data.Defense);
			Assert.True(C.Boost(Card("Cleanse"), 1));
			Assert.Null(C.Data.CardDebuff);
			Assert.Equal(1f, C.Data.Attack);
			// Boost reports false when the cleanse keeps the debuff off.
			Assert.False(C.Boost(Card("Corrode"), 1));
			Assert.Null(C.Data.CardDebuff);

			Assert.True(B.Boost(Card("Purge"), 1));
			Assert.Equal(25f, B.Container.VirusCount);

			// the booster ends after its 20 s
			Run("wait 19");
			Assert.Equal(2f, A.Data.Defense);
			Run("wait 2");
			Assert.Null(A.Data.CardBooster);
			Assert.Equal(1f, A.Data.Defense);
		}

		[Fact]
		public void Status_WonWhenAllCitiesAreConqueredLostWhenNoneIsLeft()
		{
			// without conquering the neutral cities, holding all others wins at once (a won test pauses)
			TestLevel(false);
			Assert.Equal(Game.STATE_PAUSED, State);
			Assert.Equal(Playfield.GAMESTATUS_WON, Field.GameStatus);
			Assert.True(Field.Winner.IsHuman());

			Run("click GameUI/PausePanel/BottomNavigation/GiveUp", "wait 1", "click " + EDITOR + "ConquerNeutralsButton", "click " + EDITOR + "OnTestLevel", "wait 3");
			Assert.Equal(Game.STATE_TEST_LEVEL, State);
			N.SetNewOwner(A.Owner);
			// N alone is not enough; the game keeps running while M is still neutral.
			Run("wait 4");
			Assert.Equal(Game.STATE_TEST_LEVEL, State);
			M.SetNewOwner(A.Owner);
			Run("wait 4");
			Assert.Equal(Playfield.GAMESTATUS_WON, Field.GameStatus);

			Run("click GameUI/PausePanel/BottomNavigation/GiveUp", "wait 1", "click " + EDITOR + "OnTestLevel", "wait 3");
			A.SetToNeutralOwner();
			B.SetToNeutralOwner();
			Run("wait 1");
			// C still holds a city, so the game is not lost yet.
			Assert.Equal(Game.STATE_TEST_LEVEL, State);
			C.SetToNeutralOwner();
			Run("wait 1");
			Assert.Equal(Playfield.GAMESTATUS_LOST, Field.GameStatus);
			Assert.Equal(Game.STATE_PAUSED, State);

			// giving up while a city falls leaves the editor's cities whole
			Run("click GameUI/PausePanel/BottomNavigation/GiveUp", "wait 1", "click " + EDITOR + "OnTestLevel", "wait 3");
			A.SetToNeutralOwner();
			Run("wait 0.1", "click GameUI/PlayingPanel/Pause", "click GameUI/PausePanel/BottomNavigation/GiveUp", "wait 1");
			Assert.All(Field.CityList.Where(_c => _c.Owner.IsNeutral()), _c => Assert.True(_c.CityVisuals.NeutralStateObject.activeSelf));
		}

		[Fact]
		public void Ai_CutsAnAttackThatACounteringCityOutweighs()
		{
			// the AI's city x (19 viruses, attack 0.5, defense 2) attacks the human's h (30 viruses), which counters
			AiLevel("Player2 380,700", "ValueSlider 19", "OnBaseDataEdit", "BaseDataEdit/SliderAttack 2", "BaseDataEdit/SliderDefense 8", "Player1 540,700",
				"ValueSlider 30");
			City x = Field.CityList[0];
			City h = Field.CityList[1];
			// The link is added directly, so x is already attacking when the AI first decides.
			x.ConnectionHandler.AddConnection(h);
			Run("drag " + At(h) + " " + At(x));
			Assert.True(x.ConnectionHandler.HasConnectionTo(h));

			// x holds h's counter off without its link, and h's viruses are no support of x: the AI cuts the link
			DealAi();
			Run("wait 4.5");
			Assert.False(x.ConnectionHandler.HasConnectionTo(h));
			Assert.True(h.ConnectionHandler.HasConnectionTo(x));
		}

		[Fact]
		public void Ai_DefendsEachAttackedCity()
		{
			// the AI's city x counters h1 and h2 (its two links) and is attacked by h3 too; its city y, far off, is attacked by h4
			AiLevel("Player2 380,700", "Player1 220,700", "Player1 540,700", "Player1 380,850", "Player2 380,1300", "Player1 540,1300");
			City x = Field.CityList[0];
			City y = Field.CityList[4];
			City h4 = Field.CityList[5];
			Run("drag " + At(Field.CityList[1]) + " " + At(x), "drag " + At(Field.CityList[2]) + " " + At(x), "drag " + At(Field.CityList[3]) + " " + At(x),
				"drag " + At(h4) + " " + At(y));
			x.ConnectionHandler.AddConnection(Field.CityList[1]);
			x.ConnectionHandler.AddConnection(Field.CityList[2]);

			// x can counter no more, y still counters
			DealAi();
			Run("wait 4.5");
			Assert.True(y.ConnectionHandler.HasConnectionTo(h4));
		}

		[Fact]
		public void Ai_PlaysItsCardsOnAttackDefenseAndUpgrade()
		{
			// three AI players far apart: the aggressive one's full x beside the human's weak h, the balanced one's y attacked by
			// the human's g, the defensive one's z alone with 10 viruses
			AiLevel("Player2 150,650", "Player1 310,650", "ValueSlider 25", "Player3 770,650", "Player1 930,650", "Player4 540,1250", "ValueSlider 10");
			City h = Field.CityList[1];
			City y = Field.CityList[2];
			City g = Field.CityList[3];
			City z = Field.CityList[4];
			Run("drag " + At(g) + " " + At(y));

			// x attacks h with a debuff, y cuts g's attack by a defensive booster, z is filled once by its booster
			DealAi("Corrode:1", "Jammer:1", "Refill:1");
			Run("wait 4.5");
			Assert.Equal("Corrode", h.Data.CardDebuff?.Name);
			Assert.False(g.ConnectionHandler.HasConnectionTo(y));
			Assert.True(z.Container.VirusCount < z.Data.Space);
			// Every dealt card has been played.
			Assert.All(Field.AiPlayers, _ai => Assert.Equal(0, _ai.GetNumCards()));
		}
	}
}
