/*
 * Runs the plug-in end to end through the PluginTest harness and asserts on object positions, ZDO
 * values and captured console output. Each test starts the plug-in with a config text, builds
 * Alice's tames with Follower, advances time with Run or Engine.Step, and checks the result;
 * Dispose stops the plug-in between tests.
 */
using System.Text.RegularExpressions;
using BepInEx.Bootstrap;
using ImprovedTames.Logic;
using UnityEngine;
using Xunit;

namespace ImprovedTames.Tests
{
    public class PluginJobTests : PluginTest
    {
        [Fact]
        public void LoaderStartReadsTheConfigAppliesThePatchesAndDestroyRemovesThem()
        {
            // With DebugLogging on, adding a tame prints its animation probe, which shows the
            // plug-in's hooks are live.
            Start("[1 - Portal teleport]\nMaxDistance = 500\n[9 - Debug]\nDebugLogging = true\n");

            // The file says 500, but the test expects the config to hold 128.
            Assert.Equal(128f, ImprovedTamesConfig.MaxDistance.Value);
            World.AddCreature("Wolf", 5f, 0f, true);
            Assert.Contains("[AnimationProbe] Wolf parameters: forward_speed:Float, attack:Trigger", Output);

            // After the plug-in's object is destroyed, a new creature must produce no output at
            // all, so its hooks are gone.
            Stop();
            World.AddCreature("Boar", 5f, 0f, true);
            Assert.DoesNotContain("Boar", Output);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void FollowingTamesNearThePortalGoThroughWithThePlayer(bool potalMap)
        {
            // Chainloader.PluginInfos is static, so the entry is removed first to keep one theory
            // case from leaking into the next.
            Chainloader.PluginInfos.Remove(PortalMap.PortalTeleporter.Guid);
            if (potalMap)
            {
                // Registering the PotalMap GUID makes the plug-in see that mod as loaded, so the
                // portal path through its teleporter is exercised.
                Chainloader.PluginInfos[PortalMap.PortalTeleporter.Guid] = new BepInEx.PluginInfo();
            }

            // A MaxDistance of 10 puts the wolf at 5 inside portal reach and the lox at 15 outside
            // it; catch-up is off so that it cannot bring the lox later.
            Start("[1 - Portal teleport]\nMaxDistance = 10\n[2 - Catch up]\nEnabled = false\n");
            Tameable near = Follower("Wolf", 5f);
            Tameable far = Follower("Lox", 15f);

            World.EnterPortal(Alice, new Vector3(500f, 0f, 500f), potalMap);
            Run(2.5f);

            Assert.InRange(Distance(near, Alice), 0f, 4.01f);
            // The lox stays near x=15 while Alice is at (500, 0, 500), about 696 away, which falls
            // in the asserted range.
            Assert.InRange(Distance(far, Alice), 500f, 1000f);
        }

        [Fact]
        public void OwnerClaimsSetsModesAndReleasesAndOthersAreRefused()
        {
            Start();
            Player bob = World.AddPlayer("Bob", 10f, 0f);
            Tameable wolf = Follower("Wolf", 3f);
            ZDO zdo = wolf.GetComponent<ZNetView>().GetZDO();
            // Claiming with E sets the mod's owner, Follow mode and the game's follow record, all
            // to Alice.
            Assert.Equal(("Alice", TameMode.Follow, "Alice"), (TameState.GetOwner(zdo), TameState.GetMode(zdo), zdo.GetString(ZDOVars.s_follow)));

            wolf.Interact(Alice, false, false);
            // Two presses cycle Follow, then Stay, then Sit.
            wolf.Interact(Alice, false, false);
            Assert.Equal(TameMode.Sit, TameState.GetMode(zdo));
            Assert.Contains("[Alice sees] Wolf is now sitting", Output);

            World.PlayAs(bob);
            // Bob's Shift+E release on Alice's tame is refused and the owner stays Alice.
            wolf.Interact(bob, false, true);
            Assert.Equal("Alice", TameState.GetOwner(zdo));
            Assert.Contains("[Bob sees] <color=red>This tame belongs to Alice</color>", Output);

            World.PlayAs(Alice);
            wolf.Interact(Alice, false, true);
            // Alice's release clears the owner and the follow record, and the mode reads back as
            // the Wander default.
            Assert.Equal(("", TameMode.Wander, ""), (TameState.GetOwner(zdo), TameState.GetMode(zdo), zdo.GetString(ZDOVars.s_follow)));
        }

        [Fact]
        public void CatchUpBringsStuckAndFarFollowersButNotToAPlayerIndoorsOrSwimming()
        {
            Start();
            Tameable wolf = Follower("Wolf", 3f);
            // The wolf's AI is flagged as stuck, so only a catch-up can move it.
            wolf.GetComponent<MonsterAI>().m_stuck = true;

            Alice.transform.position = new Vector3(20f, 0f, 0f);
            Run(3f);
            // Alice is 17 away, so the wolf stays at x=3 until the stuck timer runs out; two more
            // seconds bring it to her.
            Assert.Equal(3f, wolf.transform.position.x);
            Run(2f);
            Assert.InRange(Distance(wolf, Alice), 0f, 4.01f);

            // Per the test's name, a height of 5000 stands for indoors; catch-up must not move the
            // wolf while Alice is there or while she swims.
            Alice.transform.position = new Vector3(100f, 5000f, 0f);
            Run(3f);
            Alice.transform.position = new Vector3(100f, 0f, 0f);
            Alice.m_swimming = true;
            Run(3f);
            // The wolf is still near x=20, where the earlier catch-up left it.
            Assert.InRange(wolf.transform.position.x, 15f, 25f);
            Alice.m_swimming = false;
            Run(1f);
            Assert.InRange(Distance(wolf, Alice), 0f, 4.01f);
        }

        [Fact]
        public void RecallKeyBringsEveryFollowerOncePerCooldown()
        {
            Start("[2 - Catch up]\nEnabled = false\n[3 - Recall]\nRecallKey = R\n");
            Engine.Press(KeyCode.R);
            Engine.Step(0.05f);
            // With no followers the recall key only reports that none are nearby.
            Assert.Contains("[Alice sees] No following tames nearby", Output);

            Follower("Wolf", 3f);
            Tameable lox = Follower("Lox", 5f);
            Alice.transform.position = new Vector3(60f, 0f, 0f);
            Engine.Press(KeyCode.R);
            Engine.Step(0.05f);
            // The second press falls within the cooldown, so it reports the time left instead of
            // recalling again.
            Engine.Press(KeyCode.R);
            Engine.Step(0.05f);

            Assert.Contains("[Alice sees] Recalled 2 tames", Output);
            Assert.Contains("[Alice sees] Recall ready in 10s", Output);
            Assert.InRange(Distance(lox, Alice), 0f, 4.01f);
        }

        [Fact]
        public void SittingTameTakesNoEnemyAndKeepsToItsSpotWhereAStayingOneFights()
        {
            Start();
            Tameable sitting = Follower("Wolf", 10f);
            Tameable staying = Follower("Lox", 12f);
            World.AddCreature("Boar", 15f, 0f, false);
            // Two presses put the wolf in Sit, and one press puts the lox in Stay; the boar is
            // added untamed as an enemy.
            sitting.Interact(Alice, false, false);
            sitting.Interact(Alice, false, false);
            staying.Interact(Alice, false, false);

            Run(3f);
            Assert.Null(sitting.GetComponent<MonsterAI>().GetTargetCreature());
            // The sitting wolf must keep within 1 of its x=10 spot.
            Assert.InRange(sitting.transform.position.x, 9f, 11f);
            Assert.NotNull(staying.GetComponent<MonsterAI>().GetTargetCreature());
        }

        [Fact]
        public void OnlyTheOwnerMayRideOrSaddleATame()
        {
            Start();
            Player bob = World.AddPlayer("Bob", 2f, 0f);
            Tameable wolf = Follower("Wolf", 3f);

            World.PlayAs(bob);
            wolf.UseItem(bob, wolf.m_saddleItem.m_itemData);
            wolf.GetComponent<Sadle>().Interact(bob, false, false);
            Assert.False(wolf.HaveRider());
            // Both the saddle attempt and the mount attempt give Bob a refusal, so two messages
            // match.
            Assert.Equal(2, Regex.Matches(Output, "Bob sees.*belongs to Alice").Count);

            World.PlayAs(Alice);
            wolf.GetComponent<Sadle>().Interact(Alice, false, false);
            Assert.True(wolf.HaveRider());
        }

        [Fact]
        public void TameFollowingSomeoneItsRecordDoesNotNameStopsFollowing()
        {
            Start();
            Player bob = World.AddPlayer("Bob", 5f, 0f);
            MonsterAI ai = Follower("Wolf", 3f).GetComponent<MonsterAI>();
            // One step lets the plug-in settle the follow target before it is changed.
            Engine.Step(0.05f);
            Assert.Equal(Alice.gameObject, ai.GetFollowTarget());

            // Bob is not the player named in the follow record, so the next step drops the target.
            ai.SetFollowTarget(bob.gameObject);
            Engine.Step(0.05f);
            Assert.Null(ai.GetFollowTarget());
        }

        [Fact]
        public void DebugLoggingProbesEachPrefabOnceAndLogsCommands()
        {
            Start("[9 - Debug]\nDebugLogging = true\n");
            Follower("Lox", 3f);
            World.AddCreature("Lox (1)", 5f, 0f, true);

            // The test expects "Lox (1)" to count as the same prefab as Lox, so the probe prints
            // only once.
            Assert.Single(Regex.Matches(Output, @"\[AnimationProbe\] Lox clips: Idle, Walk"));
            Assert.Contains("Alice claimed Lox", Output);
        }
    }
}
