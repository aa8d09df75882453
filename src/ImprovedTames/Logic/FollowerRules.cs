namespace ImprovedTames.Logic
{
    internal static class FollowerRules
    {
        /// <summary>
        /// A tame follows the player that its follow record names.
        /// </summary>
        public static bool IsFollowing(string follow, string playerName)
        {
            return !string.IsNullOrEmpty(follow) && follow == playerName;
        }
    }
}
