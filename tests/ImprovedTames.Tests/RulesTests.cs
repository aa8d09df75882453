/*
 * Checks the pure rules in TameRules and FollowerRules, and the CatchUpTracker state machine, each
 * with worked values.
 */
using ImprovedTames.Logic;
using Xunit;

namespace ImprovedTames.Tests
{
    public class RulesTests
    {
        [Theory]
        [InlineData("", "Alice", true, false, true)]
        [InlineData("Alice", "Alice", false, true, true)]
        [InlineData("Alice", "Bob", false, false, false)]
        public void OwnerDecidesWhoMayUseATame(string owner, string name, bool unowned, bool isOwner, bool mayUse)
        {
            Assert.Equal(unowned, TameRules.IsUnowned(owner));
            Assert.Equal(isOwner, TameRules.IsOwner(owner, name));
            Assert.Equal(mayUse, TameRules.MayUse(owner, name));
        }

        [Fact]
        public void CooldownCountsDownFromTheLastUse()
        {
            // With float.MinValue as the last use, the sum stays hugely negative and clamps to 0.
            Assert.Equal(0f, TameRules.CooldownLeft(float.MinValue, 5f, 10f));
            // 5 + 10 - 8 leaves 7; at 16 the result of -1 clamps to 0.
            Assert.Equal(7f, TameRules.CooldownLeft(5f, 8f, 10f));
            Assert.Equal(0f, TameRules.CooldownLeft(5f, 16f, 10f));
        }

        [Theory]
        [InlineData("Alice", "Alice", true)]
        [InlineData("Alice", "Bob", false)]
        [InlineData("", "", false)]
        public void TameFollowsThePlayerItsRecordNames(string follow, string player, bool following)
        {
            Assert.Equal(following, FollowerRules.IsFollowing(follow, player));
        }

        [Fact]
        public void TrackerCatchesUpFarOrStuckTamesUnlessTheyMoveComeCloseOrArePaused()
        {
            // Catch-up beyond 30, stuck checks beyond 8, stuck after 4 seconds.
            CatchUpSettings settings = new CatchUpSettings(30f, 8f, 4f);
            CatchUpTracker tracker = new CatchUpTracker();

            Assert.True(tracker.Update(0f, 31f, 0f, 0f, 0f, settings));

            // At 10 the tracker starts watching from the origin at t=0; a 0.5 move is under the
            // 1-unit progress, so at t=4 it reports stuck.
            Assert.False(tracker.Update(0f, 10f, 0f, 0f, 0f, settings));
            Assert.False(tracker.Update(3f, 10f, 0f, 0f, 0.5f, settings));
            Assert.True(tracker.Update(4f, 10f, 0f, 0f, 0.5f, settings));

            // A 1.5 move from the watched point restarts the watch at t=5, so the tame is stuck
            // again at t=9.
            Assert.False(tracker.Update(5f, 10f, 0f, 0f, 2f, settings));
            Assert.False(tracker.Update(8f, 10f, 0f, 0f, 2f, settings));
            Assert.True(tracker.Update(9f, 10f, 0f, 0f, 2f, settings));

            // Coming within 8 resets the watch, so the count restarts at t=11.
            tracker.Update(10f, 5f, 0f, 0f, 2f, settings);
            Assert.False(tracker.Update(11f, 10f, 0f, 0f, 2f, settings));
            Assert.False(tracker.Update(14f, 10f, 0f, 0f, 2f, settings));

            tracker.Pause(14f, 2f);
            // The pause runs until t=16; at t=15 even a distance of 50 returns false, and at t=16
            // it no longer holds.
            Assert.False(tracker.Update(15f, 50f, 0f, 0f, 2f, settings));
            Assert.True(tracker.Update(16f, 50f, 0f, 0f, 2f, settings));
        }
    }
}
