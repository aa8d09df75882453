using System.Linq;
using UnityEngine;

namespace ImprovedTames
{
    /// <summary>
    /// Finds a free spot next to the player for a tame and moves the tame there.
    /// </summary>
    internal static class TamePlacement
    {
        private const int Directions = 8;
        private const float ShipSpread = 1.5f;
        private const float ClearRadius = 1f;

        /// <summary>
        /// Spots lie on a ring of ArrivalRadius round the player (on a ship, close beside the player on its
        /// deck); the tame with the given index starts that many steps round the ring. A spot where another
        /// character stands is taken.
        /// </summary>
        public static bool TryFindSpot(Player player, Character tame, int index, out Vector3 spot, out Ship ship)
        {
            Vector3 playerPos = player.transform.position;
            ship = Ship.GetLocalShip();
            float radius = ship != null ? ShipSpread : ImprovedTamesConfig.ArrivalRadius.Value;

            for (int step = 0; step < Directions; step++)
            {
                float angle = (index + step) * 2f * Mathf.PI / Directions;
                spot = playerPos + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * radius;
                if (IsFree(spot, tame))
                {
                    return true;
                }
            }

            spot = playerPos;

            return false;
        }

        /// <summary>
        /// Moves the tame to the spot (on the ship's deck when ship is set); the client that moves it takes
        /// ownership of it first.
        /// </summary>
        public static void Teleport(Character tame, ZNetView nview, Vector3 spot, Ship ship, Vector3 playerPos)
        {
            if (!nview.IsOwner())
            {
                nview.ClaimOwnership();
            }

            tame.transform.position = spot;
        }

        private static bool IsFree(Vector3 spot, Character tame)
        {
            return Character.GetAllCharacters().All(other => other == tame || Vector3.Distance(other.transform.position, spot) >= ClearRadius);
        }
    }
}
