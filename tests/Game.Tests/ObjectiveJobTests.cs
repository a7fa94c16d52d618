using System;
using aldetor.config;
using aldetor.objectives;
using aldetor.transaction;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The objectives job as the Player runs it: the level registers ObjectivesManager to the game events, and kills
    // by taps on the play field advance the kill objective.
    public class ObjectiveJobTests
    {
        // The slot holding the kill objective, or null (slots are drawn at random from the configs).
        private static ObjectiveState killSlot()
        {
            for (int i = 0; i < 3; i++)
            {
                ObjectiveState state = ObjectivesManager.Instance.GetStatusForObjective(i);
                if (state != null && state.Type == ObjectiveConfig.ObjectiveType.DefeatEnemies)
                {
                    return state;
                }
            }
            return null;
        }

        [Fact]
        public void KillsByTapsAdvanceTheKillObjective()
        {
            PlayerBoot.FreshToLevel();
            ObjectiveState slot = killSlot();
            while (slot == null)
            {
                ObjectivesManager.Instance.Reset();
                slot = killSlot();
            }
            double before = slot.CurrentValue;
            ulong kills = TransactionDBManager.Instance.Statistics.kills.enemies;

            FrameLoop.RunUntil(() =>
            {
                Player.Person.Do("touch 1");
                return TransactionDBManager.Instance.Statistics.kills.enemies >= kills + 3;
            });
            Assert.Equal(before + (TransactionDBManager.Instance.Statistics.kills.enemies - kills), slot.CurrentValue);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
