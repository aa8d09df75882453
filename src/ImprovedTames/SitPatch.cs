/*
 * Two BaseAI prefixes act only while SitRules reports the tame as sitting, and otherwise let the
 * original method run. FindEnemy returns null, so a sitting tame picks no enemy. IdleMovement is
 * replaced: the tame walks back to its patrol point when it is more than ReturnDistance away, and
 * stops otherwise.
 */
using HarmonyLib;
using UnityEngine;

namespace ImprovedTames
{
    [HarmonyPatch(typeof(BaseAI), "FindEnemy")]
    internal static class SitFindEnemyPatch
    {
        private static bool Prefix(Tameable ___m_tamable, ZNetView ___m_nview, ref Character __result)
        {
            if (!SitRules.IsSitting(___m_tamable, ___m_nview))
            {
                return true;
            }

            __result = null;

            return false;
        }
    }

    [HarmonyPatch(typeof(BaseAI), "IdleMovement")]
    internal static class SitIdleMovementPatch
    {
        /// <summary>
        /// Movement starts beyond 1 m but aims for 0.5 m, so a tame that has just arrived isn't
        /// sent off again at once. For example, a tame 3 m away walks, one 12 m away runs, and one
        /// 0.8 m away stops.
        /// </summary>
        private const float ReturnDistance = 1f;
        private const float StopDistance = 0.5f;
        private const float RunDistance = 10f;

        private delegate bool GetPatrolPointFn(BaseAI ai, out Vector3 point);
        private delegate bool MoveToFn(BaseAI ai, float dt, Vector3 point, float dist, bool run);

        /// <summary>
        /// Private BaseAI methods are bound once as open delegates, with the instance passed as the
        /// first argument.
        /// </summary>
        private static readonly GetPatrolPointFn GetPatrolPoint = AccessTools.MethodDelegate<GetPatrolPointFn>(AccessTools.Method(typeof(BaseAI), "GetPatrolPoint"));
        private static readonly MoveToFn MoveTo = AccessTools.MethodDelegate<MoveToFn>(AccessTools.Method(typeof(BaseAI), "MoveTo"));

        private static bool Prefix(BaseAI __instance, float dt, Tameable ___m_tamable, ZNetView ___m_nview)
        {
            if (!SitRules.IsSitting(___m_tamable, ___m_nview))
            {
                return true;
            }

            Vector3 point;
            if (GetPatrolPoint(__instance, out point))
            {
                float dist = Utils.DistanceXZ(point, __instance.transform.position);
                if (dist > ReturnDistance)
                {
                    MoveTo(__instance, dt, point, StopDistance, dist > RunDistance);

                    return false;
                }
            }

            __instance.StopMoving();

            return false;
        }
    }
}
