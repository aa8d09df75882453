using System;
using System.IO;
using BepInEx;
using UnityEngine;
using Xunit;

namespace ImprovedTames.Tests
{
    /// <summary>
    /// Starts the plug-in as BepInEx does, in a world with Alice on this machine; prints are captured.
    /// The plug-in's state is static, so these tests run one at a time.
    /// </summary>
    [Collection("Plugin")]
    public abstract class PluginTest : IDisposable
    {
        private readonly StringWriter _output = new StringWriter();
        private ImprovedTamesPlugin _plugin;

        protected Player Alice { get; private set; }

        protected string Output => _output.ToString();

        protected void Start(string config = "")
        {
            // A new config folder per test keeps one test's settings out of the next.
            Paths.ConfigPath = Directory.CreateTempSubdirectory().FullName;
            // BepInEx names a plug-in's config file after its GUID, so this name must match it.
            File.WriteAllText(Path.Combine(Paths.ConfigPath, "com.altalix.improvedtames.cfg"), config);
            Console.SetOut(_output);
            Alice = World.AddPlayer("Alice", 0f, 0f);
            // Unity runs Awake inside AddComponent, so the config file and Alice must exist first.
            _plugin = new GameObject("BepInEx_Manager").AddComponent<ImprovedTamesPlugin>();
        }

        /// <summary>A tame that Alice claims with E, so that it follows her.</summary>
        protected Tameable Follower(string name, float x)
        {
            Tameable tame = World.AddCreature(name, x, 0f, true);
            tame.Interact(Alice, false, false);

            return tame;
        }

        protected static float Distance(Component a, Component b) => Vector3.Distance(a.transform.position, b.transform.position);

        protected static void Run(float seconds)
        {
            // Summing 0.05 in float can make the step count one off from seconds / 0.05.
            for (float time = 0f; time < seconds; time += 0.05f)
            {
                Engine.Step(0.05f);
            }
        }

        protected void Stop() => UnityEngine.Object.Destroy(_plugin.gameObject);

        public void Dispose()
        {
            Stop();
            Engine.Clear();
            ZNet.LocalId = 1;
        }
    }
}
