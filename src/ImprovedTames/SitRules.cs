using ImprovedTames.Logic;

namespace ImprovedTames
{
    /// <summary>
    /// A tame sits when it is a tamed, commandable, non-summoned creature set to Sit.
    /// </summary>
    internal static class SitRules
    {
        public static bool IsSitting(Tameable tamable, ZNetView nview)
        {
            // Summoned creatures and non-commandable tames never count as sitting.
            if (tamable == null || nview == null || !tamable.m_commandable || tamable.m_unsummonDistance > 0f || tamable.m_unsummonOnOwnerLogoutSeconds > 0f)
            {
                return false;
            }

            ZDO zdo = nview.GetZDO();
            // The stored mode is checked first, with a missing key read as Wander. Most tames
            // leave here before IsTamed and GetMode run.
            if (zdo == null || zdo.GetInt(TameState.ModeKey, (int)TameMode.Wander) != (int)TameMode.Sit)
            {
                return false;
            }

            return tamable.IsTamed() && TameState.GetMode(zdo) == TameMode.Sit;
        }
    }
}
