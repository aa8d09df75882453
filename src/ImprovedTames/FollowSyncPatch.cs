/*
 * On the client that owns a tame, clears the AI's follow target after each Tameable update
 * whenever that target is a player whose name differs from the follow name stored in the tame's
 * ZDO. This also happens when the stored value is an empty string. Tames with unsummon settings,
 * and targets that are not players, are left alone.
 */
using HarmonyLib;

namespace ImprovedTames
{
    [HarmonyPatch(typeof(Tameable), "Update")]
    internal static class FollowSyncPatch
    {
        private static void Postfix(Tameable __instance, MonsterAI ___m_monsterAI, ZNetView ___m_nview)
        {
            if (___m_monsterAI == null || ___m_nview == null || !___m_nview.IsValid() || !___m_nview.IsOwner())
            {
                return;
            }

            UnityEngine.GameObject followTarget = ___m_monsterAI.GetFollowTarget();
            if (followTarget == null || __instance.m_unsummonDistance > 0f || __instance.m_unsummonOnOwnerLogoutSeconds > 0f)
            {
                return;
            }

            Player player = followTarget.GetComponent<Player>();
            if (player == null)
            {
                return;
            }

            if (___m_nview.GetZDO().GetString(ZDOVars.s_follow, "") != player.GetPlayerName())
            {
                ___m_monsterAI.SetFollowTarget(null);
            }
        }
    }
}
