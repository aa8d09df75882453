using HarmonyLib;
using UnityEngine;

namespace ImprovedTames
{
    /// <summary>
    /// Mounting a tame through its sadle is refused to anyone who may not use the tame.
    /// </summary>
    [HarmonyPatch(typeof(Sadle), "Interact")]
    internal static class SaddleInteractPatch
    {
        private static bool Prefix(Sadle __instance, Humanoid character, bool repeat, ref bool __result)
        {
            // Requests that vanilla would reject anyway pass through untouched: a repeated press,
            // a missing attach point, or a rider out of range. Refusal only applies to a real
            // mount attempt.
            if (repeat || character == null || __instance.m_attachPoint == null || Vector3.Distance(character.transform.position, __instance.m_attachPoint.position) >= __instance.m_maxUseRange)
            {
                return true;
            }

            if (!RidingRules.Refuse(character, __instance.GetTameable()))
            {
                return true;
            }

            // Reports failure and skips the original, so no mount happens.
            __result = false;

            return false;
        }
    }

    /// <summary>
    /// Tameable.UseItem is the vanilla path for a sadle used from the inventory.
    /// </summary>
    [HarmonyPatch(typeof(Tameable), "UseItem")]
    internal static class SaddleUsePatch
    {
        private static bool Prefix(Tameable __instance, Humanoid user, ItemDrop.ItemData item, ref bool __result)
        {
            // Only the tame's own saddle item is checked, matched by shared name. Any other item
            // goes to vanilla.
            if (item == null || __instance.m_saddleItem == null || item.m_shared.m_name != __instance.m_saddleItem.m_itemData.m_shared.m_name || !RidingRules.Refuse(user, __instance))
            {
                return true;
            }

            // Reports the item as handled and skips the original, so the saddle is not applied.
            __result = true;

            return false;
        }
    }
}
