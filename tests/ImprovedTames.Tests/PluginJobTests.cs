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
            Start("[1 - Portal teleport]\nMaxDistance = 500\n[9 - Debug]\nDebugLogging = true\n");

            Assert.Equal(128f, ImprovedTamesConfig.MaxDistance.Value);
            World.AddCreature("Wolf", 5f, 0f, true);
            Assert.Contains("[AnimationProbe] Wolf parameters: forward_speed:Float, attack:Trigger", Output);

            Stop();
            World.AddCreature("Boar", 5f, 0f, true);
            Assert.DoesNotContain("Boar", Output);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void FollowingTamesNearThePortalGoThroughWithThePlayer(bool potalMap)
        {
            Chainloader.PluginInfos.Remove(PortalMap.PortalTeleporter.Guid);
            if (potalMap)
            {
                Chainloader.PluginInfos[PortalMap.PortalTeleporter.Guid] = new BepInEx.PluginInfo();
            }

            Player alice = Start("[1 - Portal teleport]\nMaxDistance = 10\n[2 - Catch up]\nEnabled = false\n");
            Tameable near = World.AddCreature("Wolf", 5f, 0f, true);
            Tameable far = World.AddCreature("Lox", 15f, 0f, true);
            near.Interact(alice, false, false);
            far.Interact(alice, false, false);

            World.EnterPortal(alice, new Vector3(500f, 0f, 500f), potalMap);
            Run(2.5f);

            Assert.InRange(Vector3.Distance(near.transform.position, alice.transform.position), 0f, 4.01f);
            Assert.InRange(Vector3.Distance(far.transform.position, alice.transform.position), 500f, 1000f);
        }

        [Fact]
        public void OwnerClaimsSetsModesAndReleasesAndOthersAreRefused()
        {
            Player alice = Start();
            Player bob = World.AddPlayer("Bob", 10f, 0f);
            Tameable wolf = World.AddCreature("Wolf", 3f, 0f, true);
            ZDO zdo = wolf.GetComponent<ZNetView>().GetZDO();

            wolf.Interact(alice, false, false);
            Assert.Equal(("Alice", TameMode.Follow, "Alice"), (TameState.GetOwner(zdo), TameState.GetMode(zdo), zdo.GetString(ZDOVars.s_follow)));
            wolf.Interact(alice, false, false);
            wolf.Interact(alice, false, false);
            Assert.Equal(TameMode.Sit, TameState.GetMode(zdo));
            Assert.Contains("[Alice sees] Wolf is now sitting", Output);

            World.PlayAs(bob);
            wolf.Interact(bob, false, true);
            Assert.Equal("Alice", TameState.GetOwner(zdo));
            Assert.Contains("[Bob sees] <color=red>This tame belongs to Alice</color>", Output);

            World.PlayAs(alice);
            wolf.Interact(alice, false, true);
            Assert.Equal(("", TameMode.Wander, ""), (TameState.GetOwner(zdo), TameState.GetMode(zdo), zdo.GetString(ZDOVars.s_follow)));
        }
    }
}
