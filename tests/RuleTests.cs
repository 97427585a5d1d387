/*
 * Checks the rules under the jobs: the state machine's calls on entering and leaving and its
 * choice of transition, then the gacha's draws by unlocked category and guaranteed rarity.
 */
using System.Collections.Generic;
using LORVIVIOLib.FSM;
using Xunit;

namespace TorvaTec.Tests
{
	// The rules the jobs rest on: the state machine, the gacha's pools and guaranteed rarities.
	public class RuleTests : Screens
	{
		[Fact]
		public void StateMachineEntersLeavesAndTakesTheFirstTransitionThatHolds()
		{
			var log = new List<string>();
			bool go = false;
			var fsm = new FSM("Test", false);
			fsm.AddState(1, _e => log.Add("A" + _e), "A");
			fsm.AddState(2, _e => log.Add("B" + _e), "B");
			fsm.AddState(3, _e => log.Add("C" + _e), "C");
			fsm.AddTransition(1, () => go, 2);
			fsm.AddTransition(1, () => true, 3);
			fsm.AddTransition(2, () => go, 1);

			// The log shows the number each callback receives: A gets 1 on SetState and 0 then 2
			// on the Update that leaves it, and the state entered gets 1; the first transition
			// added from state 1 whose condition holds wins, so C while go is false and B once it
			// is true.
			fsm.SetState(1);
			Assert.Equal(new[] { "A1" }, log);
			fsm.Update();
			Assert.Equal(3, fsm.GetState());
			Assert.Equal(new[] { "A1", "A0", "A2", "C1" }, log);

			fsm.SetState(1);
			go = true;
			log.Clear();
			fsm.Update();
			Assert.Equal(new[] { "A0", "A2", "B1" }, log);
			Assert.Equal("B", fsm.GetStateName());
			Assert.Equal(1, fsm.GetLastState());
		}

		[Fact]
		public void GachaDrawsOnlyUnlockedCategoriesAndGuaranteedRarities()
		{
			Start();
			Run("wait 0.1");
			GachaManager gacha = GachaManager.Instance;
			Data.GearCatergoriesUnlocked = 1;
			// With one category unlocked, 40 buy draws and 40 difficulty draws all land in
			// category 0.
			for (int i = 0; i < 40; i++)
			{
				Assert.Equal(0, gacha.DrawGacha(GachaManager.DRAW_GACHA_BUY).Category);
				Assert.Equal(0, gacha.DrawGacha(GachaManager.DRAW_GACHA_DIFFICULTY, 4).Category);
			}

			Data.GearCatergoriesUnlocked = 3;
			gacha.GearCategoryUnlocked();
			var categories = new HashSet<int>();
			// 200 ad draws with three categories unlocked must hit each of the three.
			for (int i = 0; i < 200; i++)
			{
				categories.Add(gacha.DrawGacha(GachaManager.DRAW_GACHA_AD).Category);
			}
			Assert.Equal(3, categories.Count);

			for (int rarity = 0; rarity < GachaManager.NUM_RARITIES; rarity++)
			{
				Assert.Equal(rarity, gacha.DrawGacha(GachaManager.DRAW_GUARANTEED_GACHA, rarity).Rarity);
			}
		}
	}
}
