/*
 * When debug logging is on, each Tameable that wakes has its animator's parameter names and types
 * and its clip names written to the log, once per prefab name. A prefab with no animator, or with
 * no controller, gets a single no-animator line instead.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;

namespace ImprovedTames
{
    [HarmonyPatch(typeof(Tameable), "Awake")]
    internal static class AnimationProbe
    {
        private static readonly HashSet<string> Logged = new HashSet<string>();

        private static void Postfix(Tameable __instance)
        {
            if (!ImprovedTamesConfig.DebugLogging.Value)
            {
                return;
            }

            string name = Utils.GetPrefabName(__instance.gameObject);
            // Add returns false for a name already logged, so later instances of the same prefab
            // are skipped; the set is never cleared here.
            if (!Logged.Add(name))
            {
                return;
            }

            UnityEngine.Animator animator = __instance.GetComponentInChildren<UnityEngine.Animator>();
            if (animator == null || animator.runtimeAnimatorController == null)
            {
                ImprovedTamesPlugin.Log.LogInfo("[AnimationProbe] " + name + ": no animator");

                return;
            }

            string parameters = string.Join(", ", animator.parameters.Select(p => p.name + ":" + p.type));
            string clips = string.Join(", ", animator.runtimeAnimatorController.animationClips.Select(c => c.name).Distinct().OrderBy(n => n));
            ImprovedTamesPlugin.Log.LogInfo("[AnimationProbe] " + name + " parameters: " + parameters);
            ImprovedTamesPlugin.Log.LogInfo("[AnimationProbe] " + name + " clips: " + clips);
        }
    }
}
