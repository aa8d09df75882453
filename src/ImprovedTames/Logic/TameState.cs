namespace ImprovedTames.Logic
{
    /// <summary>
    /// The owner and mode that the mod keeps in a tame's ZDO.
    /// </summary>
    internal static class TameState
    {
        public const string OwnerKey = "ImprovedTames_Owner";
        public const string ModeKey = "ImprovedTames_Mode";

        /// <summary>
        /// The mod manages tamed creatures that are not summoned and have a valid ZNetView.
        /// </summary>
        public static bool IsManaged(Tameable tame, out ZNetView nview)
        {
            nview = tame != null ? tame.GetComponent<ZNetView>() : null;

            return nview != null && nview.IsValid() && tame.IsTamed() && tame.m_unsummonDistance <= 0f && tame.m_unsummonOnOwnerLogoutSeconds <= 0f;
        }

        public static string GetOwner(ZDO zdo)
        {
            return zdo.GetString(OwnerKey, "");
        }

        public static TameMode GetMode(ZDO zdo)
        {
            return (TameMode)zdo.GetInt(ModeKey, (int)TameMode.Wander);
        }
    }
}
