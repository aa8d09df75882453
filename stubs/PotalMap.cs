// Stand-in for the PotalMap mod: its teleporter sends the player to the portal picked on the map.
using System.Runtime.CompilerServices;
using UnityEngine;

namespace PortalMap
{
    public static class PortalTeleporter
    {
        public const string Guid = "com.korcaptain.potalmap";

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryTeleport(Player player, Vector3 target)
        {
            return player.TeleportTo(target);
        }
    }
}
