/*
 * Optionally patches another plugin's TryTeleport, looked up by name through reflection so there
 * is no compile-time reference. Prepare skips the patch when that plugin isn't loaded or the
 * method can't be found. The prefix records in __state whether the local player was already
 * teleporting. The postfix calls OnPortalEntered only when the call moved the player from not
 * teleporting to teleporting.
 */
using System.Reflection;
using BepInEx.Bootstrap;
using HarmonyLib;

namespace ImprovedTames
{
    [HarmonyPatch]
    internal static class PotalMapTeleportPatch
    {
        public const string PotalMapGuid = "com.korcaptain.potalmap";

        private static MethodBase Target()
        {
            return AccessTools.Method("PortalMap.PortalTeleporter:TryTeleport");
        }

        private static bool Prepare()
        {
            if (!Chainloader.PluginInfos.ContainsKey(PotalMapGuid))
            {
                return false;
            }

            if (Target() == null)
            {
                ImprovedTamesPlugin.Log.LogWarning("PotalMap's TryTeleport was not found, so tames won't follow its teleports.");

                return false;
            }

            return true;
        }

        private static MethodBase TargetMethod()
        {
            return Target();
        }

        private static void Prefix(out bool __state)
        {
            Player player = Player.m_localPlayer;
            __state = player != null && player.IsTeleporting();
        }

        private static void Postfix(bool __state)
        {
            Player player = Player.m_localPlayer;
            if (!__state && player != null && player.IsTeleporting())
            {
                ImprovedTamesPlugin.Teleporter.OnPortalEntered(player);
            }
        }
    }
}
