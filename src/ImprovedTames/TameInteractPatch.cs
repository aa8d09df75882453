using HarmonyLib;
using ImprovedTames.Logic;

namespace ImprovedTames
{
    /// <summary>
    /// E on a tame claims it, or moves your own commandable tame to its next mode; Shift+E releases it.
    /// On someone else's tame the request goes all the same and its owner's client answers.
    /// </summary>
    [HarmonyPatch(typeof(Tameable), "Interact")]
    internal static class TameInteractPatch
    {
        private static bool Prefix(Tameable __instance, Humanoid user, bool hold, bool alt, ref bool __result)
        {
            Player player = Player.m_localPlayer;
            ZNetView nview;
            if (hold || user == null || user != player || !TameState.IsManaged(__instance, out nview))
            {
                return true;
            }

            string owner = TameState.GetOwner(nview.GetZDO());
            if (alt && !TameRules.IsUnowned(owner))
            {
                TameCommands.SendRelease(nview, player);
            }
            else if (!TameRules.IsOwner(owner, player.GetPlayerName()))
            {
                TameCommands.SendClaim(nview, player);
            }
            else if (__instance.m_commandable)
            {
                TameCommands.SendSetMode(nview, player, NextMode(TameState.GetMode(nview.GetZDO())));
            }
            else
            {
                return true;
            }

            __result = true;

            return false;
        }

        private static TameMode NextMode(TameMode mode)
        {
            return mode == TameMode.Follow ? TameMode.Stay : mode == TameMode.Stay ? TameMode.Sit : TameMode.Follow;
        }
    }
}
