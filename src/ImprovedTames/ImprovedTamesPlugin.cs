/*
 * BepInEx entry point. Awake sets the shared logger, binds the configuration and creates the
 * shared TameTeleporter before applying every Harmony patch in the assembly, because patch code
 * such as Prepare methods and postfixes reads Log and the config entries. Update drives catch-up
 * and recall each frame, and OnDestroy removes this instance's patches.
 */
using BepInEx;
using HarmonyLib;
using Jotunn.Utils;

namespace ImprovedTames
{
    [BepInPlugin("com.altalix.improvedtames", "ImprovedTames", "0.2.0")]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [BepInDependency(PotalMapTeleportPatch.PotalMapGuid, BepInDependency.DependencyFlags.SoftDependency)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    public class ImprovedTamesPlugin : BaseUnityPlugin
    {
        internal static BepInEx.Logging.ManualLogSource Log;
        internal static TameTeleporter Teleporter;

        private Harmony _harmony;

        private void Awake()
        {
            Log = Logger;
            ImprovedTamesConfig.Bind(Config);

            Teleporter = new TameTeleporter(this);
            _harmony = new Harmony("com.altalix.improvedtames");
            _harmony.PatchAll(typeof(ImprovedTamesPlugin).Assembly);
        }

        private void Update()
        {
            TameCatchUp.Tick();
        }

        private void OnDestroy()
        {
            _harmony?.UnpatchAll(_harmony.Id);
        }
    }
}
