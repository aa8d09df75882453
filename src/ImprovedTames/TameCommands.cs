/*
 * Keeps ownership and mode in the tame's ZDO: the owner's player name under TameState.OwnerKey,
 * the mode under TameState.ModeKey and the followed name under ZDOVars.s_follow. Awake registers
 * three RPCs on each valid Tameable's ZNetView, and the Send methods invoke them. Each handler
 * first checks that the sending peer owns the named player's ZDO, then acts only where CanHandle
 * holds. It reports back through messages that appear only when the player is found locally. Claim
 * sets Follow, SetMode accepts Follow, Stay or Sit, and Release clears the owner and sets Wander.
 */
using ImprovedTames.Logic;
using UnityEngine;

namespace ImprovedTames
{
    /// <summary>
    /// Per-tame ownership: a player claims an unowned tame, and only its owner can change its
    /// mode or release it. Requests are sent as RPCs and handled by the tame's owning client.
    /// </summary>
    [HarmonyLib.HarmonyPatch(typeof(Tameable), "Awake")]
    internal static class TameCommands
    {
        private const string ClaimRpc = "ImprovedTames_Claim";
        private const string SetModeRpc = "ImprovedTames_SetMode";
        private const string ReleaseRpc = "ImprovedTames_Release";

        private static void Postfix(Tameable __instance)
        {
            ZNetView nview = __instance.GetComponent<ZNetView>();
            if (nview == null || !nview.IsValid())
            {
                return;
            }

            // Claim and SetMode carry the player's ZDOID, while Release carries only a name, so
            // the sender check for Release looks the player up by name.
            nview.Register<string, ZDOID>(ClaimRpc, (sender, name, playerId) =>
            {
                if (IsSentBy(FindPlayer(playerId), sender))
                {
                    OnClaim(__instance, nview, name, playerId);
                }
            });
            nview.Register<string, ZDOID, int>(SetModeRpc, (sender, name, playerId, mode) =>
            {
                if (IsSentBy(FindPlayer(playerId), sender))
                {
                    OnSetMode(__instance, nview, name, playerId, mode);
                }
            });
            nview.Register<string>(ReleaseRpc, (sender, name) =>
            {
                if (IsSentBy(FindPlayer(name), sender))
                {
                    OnRelease(__instance, nview, name);
                }
            });
        }

        /// <summary>
        /// True only when the player was found and the owner of its ZDO is the sending peer; a
        /// request naming a player that the sender doesn't own is dropped.
        /// </summary>
        private static bool IsSentBy(Player player, long sender)
        {
            ZNetView view = player != null ? player.GetComponent<ZNetView>() : null;

            return view != null && view.IsValid() && view.GetZDO().GetOwner() == sender;
        }

        public static void SendClaim(ZNetView nview, Player player)
        {
            nview.InvokeRPC(ClaimRpc, player.GetPlayerName(), player.GetZDOID());
        }

        public static void SendSetMode(ZNetView nview, Player player, TameMode mode)
        {
            nview.InvokeRPC(SetModeRpc, player.GetPlayerName(), player.GetZDOID(), (int)mode);
        }

        public static void SendRelease(ZNetView nview, Player player)
        {
            nview.InvokeRPC(ReleaseRpc, player.GetPlayerName());
        }

        /// <summary>
        /// The rich-text color tag shows the message in red.
        /// </summary>
        public static string BelongsToMessage(string owner)
        {
            return "<color=red>This tame belongs to " + owner + "</color>";
        }

        private static void OnClaim(Tameable tame, ZNetView nview, string requestedName, ZDOID playerId)
        {
            if (!CanHandle(tame, nview))
            {
                return;
            }

            Player player = FindPlayer(playerId);
            // The found player's name takes precedence over the one in the request, and an empty
            // result ends the claim.
            string name = NameOf(player, requestedName);
            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            ZDO zdo = nview.GetZDO();
            string owner = TameState.GetOwner(zdo);
            // An owned tame is left as it is: its owner claiming it again gets no message, and
            // anyone else gets the owner message.
            if (!TameRules.IsUnowned(owner))
            {
                if (!TameRules.IsOwner(owner, name))
                {
                    Message(player, BelongsToMessage(owner));
                }

                return;
            }

            zdo.Set(TameState.OwnerKey, name);

            // Only commandable tames are switched to Follow on claim.
            if (tame.m_commandable)
            {
                ApplyMode(tame, nview, TameMode.Follow, player, name);
            }

            Message(player, "You claimed " + tame.GetHoverName());
            LogDebug($"{name} claimed {tame.GetHoverName()} ({zdo.m_uid})");
        }

        private static void OnSetMode(Tameable tame, ZNetView nview, string requestedName, ZDOID playerId, int mode)
        {
            // Wander isn't accepted here; only release sets it.
            if (!CanHandle(tame, nview) || !tame.m_commandable || mode != (int)TameMode.Follow && mode != (int)TameMode.Stay && mode != (int)TameMode.Sit)
            {
                return;
            }

            Player player = FindPlayer(playerId);
            string name = NameOf(player, requestedName);
            string owner = TameState.GetOwner(nview.GetZDO());
            // Only the owner may change the mode. On an unowned tame the request is ignored
            // without a message, so the tame must be claimed first.
            if (!TameRules.IsOwner(owner, name))
            {
                if (!TameRules.IsUnowned(owner))
                {
                    Message(player, BelongsToMessage(owner));
                }

                return;
            }

            ApplyMode(tame, nview, (TameMode)mode, player, name);
            Message(player, tame.GetHoverName() + " is now " + TameRules.ModeLabel((TameMode)mode));
            LogDebug($"{name} set {tame.GetHoverName()} ({nview.GetZDO().m_uid}) to {(TameMode)mode}");
        }

        private static void OnRelease(Tameable tame, ZNetView nview, string name)
        {
            if (!CanHandle(tame, nview))
            {
                return;
            }

            // The player is looked up by name again; Message ignores a null player.
            Player player = FindPlayer(name);
            ZDO zdo = nview.GetZDO();
            string owner = TameState.GetOwner(zdo);
            if (!TameRules.IsOwner(owner, name))
            {
                if (!TameRules.IsUnowned(owner))
                {
                    Message(player, BelongsToMessage(owner));
                }

                return;
            }

            zdo.Set(TameState.OwnerKey, "");

            if (tame.m_commandable)
            {
                ApplyMode(tame, nview, TameMode.Wander, null, "");
            }

            Message(player, "You released " + tame.GetHoverName());
            LogDebug($"{name} released {tame.GetHoverName()} ({zdo.m_uid})");
        }

        private static bool CanHandle(Tameable tame, ZNetView nview)
        {
            ZNetView ignored;
            // Only the client that owns the tame's ZNetView writes to its ZDO, and only managed
            // tames are handled.
            return tame != null && nview.IsValid() && nview.IsOwner() && TameState.IsManaged(tame, out ignored);
        }

        /// <summary>
        /// Follow resets the patrol point and sets both the follow target and the stored name.
        /// Every other mode clears both and sets a patrol point, which is the spot
        /// SitIdleMovementPatch walks back to. The mode value is written last. On release, player
        /// is null and name is empty, so following is cleared.
        /// </summary>
        private static void ApplyMode(Tameable tame, ZNetView nview, TameMode mode, Player player, string name)
        {
            ZDO zdo = nview.GetZDO();
            MonsterAI monsterAI = tame.GetComponent<MonsterAI>();

            if (mode == TameMode.Follow)
            {
                if (monsterAI != null)
                {
                    monsterAI.ResetPatrolPoint();
                    // With no player, the AI gets no follow target, though the name is still
                    // stored.
                    monsterAI.SetFollowTarget(player != null ? player.gameObject : null);
                }

                zdo.Set(ZDOVars.s_follow, name);
            }
            else
            {
                if (monsterAI != null)
                {
                    monsterAI.SetFollowTarget(null);
                    monsterAI.SetPatrolPoint();
                }

                zdo.Set(ZDOVars.s_follow, "");
            }

            zdo.Set(TameState.ModeKey, (int)mode, false);
        }

        private static Player FindPlayer(ZDOID playerId)
        {
            // Null when there is no ZNetScene or no instance with that ZDOID.
            GameObject playerObject = ZNetScene.instance != null ? ZNetScene.instance.FindInstance(playerId) : null;

            return playerObject != null ? playerObject.GetComponent<Player>() : null;
        }

        /// <summary>
        /// Linear search over all loaded players; the first one with a matching name is returned.
        /// </summary>
        private static Player FindPlayer(string name)
        {
            foreach (Player player in Player.GetAllPlayers())
            {
                if (player.GetPlayerName() == name)
                {
                    return player;
                }
            }

            return null;
        }

        private static string NameOf(Player player, string requestedName)
        {
            return player != null ? player.GetPlayerName() : requestedName;
        }

        private static void Message(Player player, string text)
        {
            // Null-safe, because the handlers may not find the requesting player.
            if (player != null)
            {
                player.Message(MessageHud.MessageType.Center, text);
            }
        }

        private static void LogDebug(string text)
        {
            if (ImprovedTamesConfig.DebugLogging.Value)
            {
                ImprovedTamesPlugin.Log.LogInfo(text);
            }
        }
    }
}
