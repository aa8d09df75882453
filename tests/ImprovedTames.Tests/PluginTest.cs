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

        protected string Output => _output.ToString();

        protected Player Start(string config = "")
        {
            Paths.ConfigPath = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(Paths.ConfigPath, "com.altalix.improvedtames.cfg"), config);
            Console.SetOut(_output);
            Player alice = World.AddPlayer("Alice", 0f, 0f);
            _plugin = new GameObject("BepInEx_Manager").AddComponent<ImprovedTamesPlugin>();

            return alice;
        }

        protected static void Run(float seconds)
        {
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
