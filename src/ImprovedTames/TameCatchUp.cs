/*
 * Tick is called every frame from the plugin. It handles the recall key on every frame, then every
 * CheckInterval seconds runs a catch-up pass. A pass collects the local player's followers and
 * feeds each tame's distance and position to a CatchUpTracker kept per ZDOID. It teleports the
 * tames the tracker flags through TamePlacement and pauses their trackers, then prunes trackers
 * for tames it did not see. Recall teleports all followers at once behind a cooldown. Both paths
 * share the static Followers list, filling and clearing it within one call.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;
using ImprovedTames.Logic;
using UnityEngine;

namespace ImprovedTames
{
    /// <summary>
    /// Brings following tames that have been left behind, or have got stuck, to the player.
    /// </summary>
    internal static class TameCatchUp
    {
        private const float CheckInterval = 0.5f;
        private const float PauseAfterTeleport = 2f;
        private const float PauseAfterNoRoom = 3f;
        /// <summary>
        /// Recall counts a tame within 3 m as recalled without moving it.
        /// </summary>
        private const float AlreadyHereDistance = 3f;

        /// <summary>
        /// Per-tame state kept between passes so stuck time can build up, keyed by ZDOID.
        /// </summary>
        private static readonly Dictionary<ZDOID, CatchUpTracker> Trackers = new Dictionary<ZDOID, CatchUpTracker>();
        private static readonly List<Character> Followers = new List<Character>();
        /// <summary>
        /// Seen and Stale are scratch collections for pruning, reused each pass rather than
        /// reallocated.
        /// </summary>
        private static readonly HashSet<ZDOID> Seen = new HashSet<ZDOID>();
        private static readonly List<ZDOID> Stale = new List<ZDOID>();

        private static float _sinceCheck;
        /// <summary>
        /// Starts as far in the past as a float allows, so the first cooldown check sees an old
        /// recall.
        /// </summary>
        private static float _lastRecall = float.MinValue;
        private static System.Func<Player, bool> _takeInput;
        /// <summary>
        /// Set on the first lookup, so the reflection search and its warning happen once, even when
        /// TakeInput isn't found.
        /// </summary>
        private static bool _takeInputResolved;

        public static void Tick()
        {
            Player player = Player.m_localPlayer;
            if (player == null)
            {
                // With no local player, all tracker state is dropped.
                Trackers.Clear();

                return;
            }

            // Recall is handled every frame, before the interval gate, because IsDown is true only
            // on the frame the key goes down.
            HandleRecall(player);

            _sinceCheck += Time.deltaTime;
            if (_sinceCheck < CheckInterval)
            {
                return;
            }

            // Reset to zero rather than reduced by the interval, so leftover time is dropped.
            _sinceCheck = 0f;

            if (!ImprovedTamesConfig.CatchUpEnabled.Value)
            {
                Trackers.Clear();

                return;
            }

            CatchUp(player);
        }

        private static void CatchUp(Player player)
        {
            // While the player can't be caught up to, trackers are reset but kept.
            if (!CanCatchUpTo(player))
            {
                foreach (CatchUpTracker tracker in Trackers.Values)
                {
                    tracker.Reset();
                }

                return;
            }

            CollectFollowers(player, Followers);

            float now = Time.time;
            Vector3 playerPos = player.transform.position;
            CatchUpSettings settings = new CatchUpSettings(
                ImprovedTamesConfig.CatchUpDistance.Value,
                ImprovedTamesConfig.StuckDistance.Value,
                ImprovedTamesConfig.StuckSeconds.Value);

            // Counts the tames placed in this pass; it is passed to TryFindSpot as the index for
            // each new tame.
            int moved = 0;

            // Holds every ZDOID collected in this pass; PruneTrackers drops the trackers not in
            // it.
            Seen.Clear();

            foreach (Character tame in Followers)
            {
                ZDOID id = tame.GetZDOID();
                Seen.Add(id);

                CatchUpTracker tracker = GetTracker(id);

                BaseAI ai = tame.GetBaseAI();
                // A tame that has a target creature, or is inside an interior, is not moved in
                // this pass and its tracker is reset.
                if ((ai != null && ai.GetTargetCreature() != null) || tame.InInterior())
                {
                    tracker.Reset();

                    continue;
                }

                Vector3 tamePos = tame.transform.position;
                float distance = Vector3.Distance(tamePos, playerPos);

                // The tracker decides whether this tame should be moved now; false leaves it where
                // it is.
                if (!tracker.Update(now, distance, tamePos.x, tamePos.y, tamePos.z, settings))
                {
                    continue;
                }

                Vector3 spot;
                Ship ship;
                if (!TamePlacement.TryFindSpot(player, tame, moved, out spot, out ship))
                {
                    // When no spot is found, the tracker is paused for PauseAfterNoRoom seconds.
                    tracker.Pause(now, PauseAfterNoRoom);
                    LogDebug($"No room to catch up tame {id} at {tamePos}");

                    continue;
                }

                ZNetView nview = tame.GetComponent<ZNetView>();
                TamePlacement.Teleport(tame, nview, spot, ship, playerPos);
                tracker.Pause(now, PauseAfterTeleport);
                moved++;

                LogDebug($"Caught up tame {id} from {tamePos} to {spot}{(ship != null ? " on ship" : "")}");
            }

            // Cleared so the static list keeps no Character references between calls.
            Followers.Clear();
            PruneTrackers();
        }

        /// <summary>
        /// Returns false while the player is dead, teleporting, indoors or swimming, or off the
        /// ground without being attached, attached to a ship or on the local ship. A jump or a fall
        /// therefore blocks catch-up.
        /// </summary>
        private static bool CanCatchUpTo(Player player)
        {
            if (player.IsDead() || player.IsTeleporting() || player.InInterior() || player.IsSwimming())
            {
                return false;
            }

            if (!player.IsOnGround() && !player.IsAttached() && !player.IsAttachedToShip() && Ship.GetLocalShip() == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Key, player state and input focus are checked first; being indoors or on cooldown
        /// produces a message. _lastRecall is set only once at least one follower exists, so a
        /// recall that finds none doesn't start the cooldown. Example: with three followers, one 2
        /// m away and two far off with room for only one, moved is 2 and noRoom is 1. The player
        /// then sees "Recalled 2 tames" and "Couldn't find room for 1" on two lines.
        /// </summary>
        private static void HandleRecall(Player player)
        {
            KeyboardShortcut key = ImprovedTamesConfig.RecallKey.Value;
            if (!key.IsDown() || player.IsDead() || player.IsTeleporting() || !TakesInput(player))
            {
                return;
            }

            if (player.InInterior())
            {
                Message(player, "Can't recall tames here");

                return;
            }

            float now = Time.time;
            float left = TameRules.CooldownLeft(_lastRecall, now, ImprovedTamesConfig.RecallCooldown.Value);
            if (left > 0f)
            {
                // CeilToInt rounds up, so 3.2 s left shows as 4s.
                Message(player, $"Recall ready in {Mathf.CeilToInt(left)}s");

                return;
            }

            CollectFollowers(player, Followers);

            if (Followers.Count == 0)
            {
                Message(player, "No following tames nearby");

                return;
            }

            _lastRecall = now;

            Vector3 playerPos = player.transform.position;
            int moved = 0;
            int noRoom = 0;
            // Counts only real teleports, unlike moved, which also counts tames that are already
            // near.
            int spread = 0;

            foreach (Character tame in Followers)
            {
                if (Vector3.Distance(tame.transform.position, playerPos) <= AlreadyHereDistance)
                {
                    moved++;

                    continue;
                }

                Vector3 spot;
                Ship ship;
                if (!TamePlacement.TryFindSpot(player, tame, spread, out spot, out ship))
                {
                    noRoom++;
                    LogDebug($"No room to recall tame {tame.GetZDOID()}");

                    continue;
                }

                ZNetView nview = tame.GetComponent<ZNetView>();
                TamePlacement.Teleport(tame, nview, spot, ship, playerPos);

                CatchUpTracker tracker;
                // A recalled tame's tracker is reset so its catch-up timing starts over.
                if (Trackers.TryGetValue(tame.GetZDOID(), out tracker))
                {
                    tracker.Reset();
                }

                moved++;
                spread++;

                LogDebug($"Recalled tame {tame.GetZDOID()} to {spot}{(ship != null ? " on ship" : "")}");
            }

            Followers.Clear();

            // Since Followers is not empty, moved is 0 only when every follower lacked room, which
            // leaves just the no-room line.
            string message = moved > 0 ? $"Recalled {moved} {(moved == 1 ? "tame" : "tames")}" : "";
            if (noRoom > 0)
            {
                message += (message.Length > 0 ? "\n" : "") + $"Couldn't find room for {noRoom}";
            }

            Message(player, message);
        }

        /// <summary>
        /// Clears result, then adds each living non-player character that TameState treats as
        /// managed, that has no rider, and whose stored follow name FollowerRules accepts for this
        /// player's name.
        /// </summary>
        internal static void CollectFollowers(Player player, List<Character> result)
        {
            result.Clear();

            string name = player.GetPlayerName();

            foreach (Character character in Character.GetAllCharacters())
            {
                if (character == null || character.IsPlayer() || character.IsDead())
                {
                    continue;
                }

                Tameable tameable = character.GetComponent<Tameable>();
                ZNetView nview;
                if (!TameState.IsManaged(tameable, out nview) || tameable.HaveRider())
                {
                    continue;
                }

                if (FollowerRules.IsFollowing(nview.GetZDO().GetString(ZDOVars.s_follow, ""), name))
                {
                    result.Add(character);
                }
            }
        }

        private static CatchUpTracker GetTracker(ZDOID id)
        {
            CatchUpTracker tracker;
            if (!Trackers.TryGetValue(id, out tracker))
            {
                tracker = new CatchUpTracker();
                Trackers[id] = tracker;
            }

            return tracker;
        }

        /// <summary>
        /// Keys are gathered first and removed afterwards, because a Dictionary can't be changed
        /// while its keys are being enumerated.
        /// </summary>
        private static void PruneTrackers()
        {
            Stale.Clear();

            foreach (ZDOID id in Trackers.Keys)
            {
                if (!Seen.Contains(id))
                {
                    Stale.Add(id);
                }
            }

            foreach (ZDOID id in Stale)
            {
                Trackers.Remove(id);
            }
        }

        private static bool TakesInput(Player player)
        {
            if (!_takeInputResolved)
            {
                _takeInputResolved = true;

                System.Reflection.MethodInfo method = AccessTools.Method(typeof(Player), "TakeInput");
                if (method != null)
                {
                    _takeInput = AccessTools.MethodDelegate<System.Func<Player, bool>>(method);
                }
                else
                {
                    ImprovedTamesPlugin.Log.LogWarning("Player.TakeInput not found; the recall key works even in menus.");
                }
            }

            // With no delegate the result is true, so the recall key then works regardless of
            // input focus.
            return _takeInput == null || _takeInput.Invoke(player);
        }

        private static void Message(Player player, string text)
        {
            player.Message(MessageHud.MessageType.Center, text);
        }

        internal static void LogDebug(string text)
        {
            if (ImprovedTamesConfig.DebugLogging.Value)
            {
                ImprovedTamesPlugin.Log.LogInfo(text);
            }
        }
    }
}
