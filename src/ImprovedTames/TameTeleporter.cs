/*
 * When the local player enters a portal, it gathers the tames that TameCatchUp counts as following
 * that player, keeps those within MaxDistance of where the player stood on entry, and starts a
 * coroutine on the plug-in. The coroutine waits until the player's teleport has finished, then
 * places each tame on a free spot beside the player's new position. The number of tames already
 * placed sets where each one starts round the ring of spots, so they spread out instead of all
 * trying the same spot.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ImprovedTames
{
    /// <summary>
    /// Takes the following tames near a player who enters a portal through it with the player.
    /// </summary>
    internal class TameTeleporter
    {
        private readonly ImprovedTamesPlugin _plugin;

        public TameTeleporter(ImprovedTamesPlugin plugin)
        {
            _plugin = plugin;
        }

        public void OnPortalEntered(Player player)
        {
            if (!ImprovedTamesConfig.Enabled.Value)
            {
                return;
            }

            List<Character> tames = new List<Character>();
            TameCatchUp.CollectFollowers(player, tames);

            Vector3 portalPos = player.transform.position;
            // Distance is measured from the player's position at the moment of entry, before the
            // teleport moves the player.
            tames.RemoveAll(tame => Vector3.Distance(tame.transform.position, portalPos) > ImprovedTamesConfig.MaxDistance.Value);

            if (tames.Count > 0)
            {
                // A coroutine is started only when at least one tame qualifies.
                _plugin.StartCoroutine(FollowThrough(player, tames));
            }
        }

        private static IEnumerator FollowThrough(Player player, List<Character> tames)
        {
            // Yields one frame at a time, so playerPos below is read only after the teleport has
            // put the player at the destination.
            while (player.IsTeleporting())
            {
                yield return null;
            }

            Vector3 playerPos = player.transform.position;
            // Counts only tames actually placed, so a tame that is skipped does not shift the
            // starting spot of the next one.
            int moved = 0;

            foreach (Character tame in tames)
            {
                ZNetView nview = tame.GetComponent<ZNetView>();
                Vector3 spot;
                Ship ship;
                if (!nview.IsValid() || !TamePlacement.TryFindSpot(player, tame, moved, out spot, out ship))
                {
                    TameCatchUp.LogDebug($"No room to take tame {tame.GetZDOID()} through the portal");

                    continue;
                }

                TamePlacement.Teleport(tame, nview, spot, ship, playerPos);
                moved++;

                TameCatchUp.LogDebug($"Took tame {tame.GetZDOID()} through the portal to {spot}");
            }
        }
    }
}
