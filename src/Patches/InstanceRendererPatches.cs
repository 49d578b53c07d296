/*
 * Hooks OnEnable on each InstanceRenderer, so every enabled renderer is offered to
 * VegetationSystem for lily or cattail registration.
 */
using HarmonyLib;
using Tides.Systems;
using UnityEngine;

namespace Tides.Patches
{
    class InstanceRendererPatches
    {
        [HarmonyPatch(typeof(InstanceRenderer), "OnEnable")]
        internal static class InstanceRendererPatch
        {
            private static void Postfix(InstanceRenderer __instance)
            {
                VegetationSystem.TryRegister(__instance);
            }
        }
    }
}
