namespace ImprovedTames.Logic
{
    /// <summary>
    /// Who may use a tame, how its mode reads, and how long a cooldown has left.
    /// </summary>
    internal static class TameRules
    {
        public static bool IsUnowned(string owner)
        {
            return string.IsNullOrEmpty(owner);
        }

        public static bool IsOwner(string owner, string name)
        {
            return !IsUnowned(owner) && owner == name;
        }

        /// <summary>
        /// Anyone may use an unowned tame; an owned one only its owner.
        /// </summary>
        public static bool MayUse(string owner, string name)
        {
            return IsUnowned(owner) || IsOwner(owner, name);
        }

        /// <summary>
        /// Read as "Wolf is now following".
        /// </summary>
        public static string ModeLabel(TameMode mode)
        {
            switch (mode)
            {
                case TameMode.Follow:
                    return "following";
                case TameMode.Stay:
                    return "staying";
                case TameMode.Sit:
                    return "sitting";
                default:
                    return "wandering";
            }
        }

        public static float CooldownLeft(float last, float now, float cooldown)
        {
            return System.Math.Max(0f, last + cooldown - now);
        }
    }
}
