using Xunit;

namespace ImprovedTames.Tests
{
    public class PluginStartTests : PluginTest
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
    }
}
