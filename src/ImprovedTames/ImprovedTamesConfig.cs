/*
 * Binds the plugin's settings in portal teleport, catch-up, recall and debug sections, and keeps
 * the entries in static fields that other classes read. Bind must run before any entry is read,
 * because the fields stay null until then. Every entry except RecallKey and DebugLogging is marked
 * admin-only, and the numeric entries carry an allowed range.
 */
using BepInEx.Configuration;

namespace ImprovedTames
{
    internal static class ImprovedTamesConfig
    {
        public static ConfigEntry<bool> Enabled;
        public static ConfigEntry<float> MaxDistance;
        public static ConfigEntry<float> ArrivalRadius;
        public static ConfigEntry<bool> CatchUpEnabled;
        public static ConfigEntry<float> CatchUpDistance;
        public static ConfigEntry<float> StuckDistance;
        public static ConfigEntry<float> StuckSeconds;
        public static ConfigEntry<KeyboardShortcut> RecallKey;
        public static ConfigEntry<float> RecallCooldown;
        public static ConfigEntry<bool> DebugLogging;

        public static void Bind(ConfigFile config)
        {
            Enabled = config.Bind("1 - Portal teleport", "Enabled", true,
                AdminOnly("Tames following you go through portals with you."));
            MaxDistance = config.Bind("1 - Portal teleport", "MaxDistance", 50f,
                AdminOnly("How far from the portal (metres) a following tame can be and still come along.", new AcceptableValueRange<float>(5f, 128f)));
            ArrivalRadius = config.Bind("1 - Portal teleport", "ArrivalRadius", 4f,
                AdminOnly("How far from you (metres) tames appear after the teleport.", new AcceptableValueRange<float>(1f, 15f)));
            CatchUpEnabled = config.Bind("2 - Catch up", "Enabled", true,
                AdminOnly("Following tames that fall far behind or get stuck teleport next to you."));
            CatchUpDistance = config.Bind("2 - Catch up", "CatchUpDistance", 30f,
                AdminOnly("A following tame further than this (metres) teleports to you.", new AcceptableValueRange<float>(10f, 100f)));
            StuckDistance = config.Bind("2 - Catch up", "StuckDistance", 8f,
                AdminOnly("A following tame further than this (metres) that stops making progress counts as stuck.", new AcceptableValueRange<float>(4f, 30f)));
            StuckSeconds = config.Bind("2 - Catch up", "StuckSeconds", 4f,
                AdminOnly("How long (seconds) a tame must be stuck before it teleports to you.", new AcceptableValueRange<float>(2f, 20f)));
            // Defaults to an empty shortcut, so recall stays unbound until a player sets a key; it
            // is not admin-only, so each player chooses their own.
            RecallKey = config.Bind("3 - Recall", "RecallKey", KeyboardShortcut.Empty,
                "Key that teleports all your following tames to you (local; none by default).");
            // The range starts at 0, which allows recalls with no cooldown at all.
            RecallCooldown = config.Bind("3 - Recall", "RecallCooldown", 10f,
                AdminOnly("Seconds between recalls.", new AcceptableValueRange<float>(0f, 120f)));
            DebugLogging = config.Bind("9 - Debug", "DebugLogging", false,
                "Log every tame moved or commanded (local only).");
        }

        /// <summary>
        /// Wraps a description with an optional range and a ConfigurationManagerAttributes whose
        /// IsAdminOnly flag is set; a null range applies no bounds.
        /// </summary>
        private static ConfigDescription AdminOnly(string description, AcceptableValueBase range = null)
        {
            return new ConfigDescription(description, range, new ConfigurationManagerAttributes { IsAdminOnly = true });
        }
    }
}
