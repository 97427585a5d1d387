using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace TorvaTec.Tests
{
	// The rules of play, on a level built in the editor and tested: own cities a (left top), b (right top),
	// c (left bottom); neutral n between a and b, neutral m right of a dynamic barrier (10 s) right of c.
	public class PlayRuleTests : LevelPlay, IDisposable
	{
		private readonly FileGuard m_testLevel = new FileGuard(Level("TestLevel"));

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
			Run("tap 380,1000", "set " + EDITOR + "DynamicBarrierButton true", "set " + EDITOR + "ChangeTimeSlider 10");
			if (_conquerNeutrals)
			{
				Run("click " + EDITOR + "ConquerNeutralsButton");
			}
			Run("click " + EDITOR + "OnTestLevel", "wait 3");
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
			Assert.False(Connectable(A, M));
			Assert.False(Connectable(C, M));

			// the barrier opens after 10 s, and closing again it cuts the link across it
			Run("wait 8");
			Assert.False(Field.BarrierList[0].Closed);
			Assert.True(Connectable(C, M));
			Run("drag " + At(C) + " " + At(M));
			Assert.True(C.ConnectionHandler.HasConnectionTo(M));
			Run("wait 10");
			Assert.True(Field.BarrierList[0].Closed);
			Assert.False(C.ConnectionHandler.HasConnectionTo(M));

			// a cut line retracts to its end even when its city's line speed changes meanwhile
			Run("drag " + At(A) + " " + At(N), "wait 1");
			Connection line = A.ConnectionHandler.Connections.First();
			A.ConnectionHandler.CutConnection(line);
			Run("wait 0.1");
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
			Assert.Equal(40f, B.Container.VirusCount);
			B.Boost(Card("Fortify"), 1);
			B.Container.Attack(virus, null, M);
			Assert.Equal(35f, B.Container.VirusCount);
			B.ConnectionHandler.AddConnection(M);
			B.Container.Attack(virus, null, M);
			Assert.Equal(25f, B.Container.VirusCount);

			// at zero the city falls neutral
			virus.Health = 30f;
			B.Container.Attack(virus, null, M);
			Assert.Equal(0f, B.Container.VirusCount);
			Assert.Same(Field.NeutralPlayer, B.NewOwner);
		}

		[Fact]
		public void Cards_ChangeTheCityForTheirDuration()
		{
			TestLevel(true);
			Assert.True(A.Boost(Card("Fortify"), 1));
			Assert.Equal(2f, A.Data.Defense);

			// a debuff lowers the values until a cleanse removes it and keeps new ones off
			Assert.True(C.Boost(Card("Corrode"), 1));
			Assert.Equal(0.5f, C.Data.Attack);
			Assert.Equal(0.5f, C.Data.Defense);
			Assert.True(C.Boost(Card("Cleanse"), 1));
			Assert.Null(C.Data.CardDebuff);
			Assert.Equal(1f, C.Data.Attack);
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
			Run("wait 4");
			Assert.Equal(Game.STATE_TEST_LEVEL, State);
			M.SetNewOwner(A.Owner);
			Run("wait 4");
			Assert.Equal(Playfield.GAMESTATUS_WON, Field.GameStatus);

			Run("click GameUI/PausePanel/BottomNavigation/GiveUp", "wait 1", "click " + EDITOR + "OnTestLevel", "wait 3");
			A.SetToNeutralOwner();
			B.SetToNeutralOwner();
			Run("wait 1");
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
	}
}
