using HarmonyLib;

namespace ImprovedTames
{
    /// <summary>
    /// The game's own portals: following tames go through with the local player.
    /// </summary>
    [HarmonyPatch(typeof(TeleportWorld), "Teleport")]
    internal static class PortalTeleportPatch
    {
        private static void Prefix(Player player, out bool __state)
        {
            __state = player.IsTeleporting();
        }

        private static void Postfix(Player player, bool __state)
        {
            if (!__state && player == Player.m_localPlayer && player.IsTeleporting())
            {
                ImprovedTamesPlugin.Teleporter.OnPortalEntered(player);
            }
        }
    }
}
