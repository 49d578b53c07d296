/*
 * Wraps Character.ApplyLiquidResistance. The prefix saves the incoming speed in Harmony's __state.
 * The postfix computes the swamp speed from that saved value and keeps the lower of the vanilla
 * and swamp speeds, so the swamp rule can only slow a character down.
 */
using System.Linq;
using HarmonyLib;
using Tides.Core;
using Tides.Systems;
using UnityEngine;

namespace Tides.Patches
{
    internal class SwampMovementPatches
    {
        [HarmonyPatch(typeof(Character), nameof(Character.ApplyLiquidResistance))]
        public static class ApplyLiquidResistance_Patch
        {
            // PREFIX: Capture the original speed BEFORE vanilla modifications
            private static void Prefix(ref float speed, ref float __state)
            {
                __state = speed; // store original speed
                // no modification here
            }
        
            // POSTFIX
            private static void Postfix(Character __instance, ref float speed, float __state)
            {
                float vanilla = speed;
                float swamp = SwampMovementSystem.ComputeSwampSpeed(__instance, __state);

                // For example, an original speed of 4 with vanilla 3.5 and swamp 3.2 gives 3.2.
                speed = Mathf.Min(vanilla, swamp);
                
                if(Diagnostics.DebugSwampMovementEnabled)
                    Jotunn.Logger.LogInfo($"SWAMP RUN: Original={__state}, Vanilla={vanilla}, SwampPeat={swamp}, Final={speed}");
            }
        }
        
    }
}
