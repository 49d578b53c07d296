/*
 * Ties TidesManager to ZNet's lifecycle: it marks the world ready after ZNet.Start, marks it not
 * ready before ZNet.OnDestroy runs, and calls TidesManager.Update after each ZNet.Update.
 */
using HarmonyLib;
using Tides.Core;

namespace Tides.Patches
{
    class ZNetReadyPatches
    { 
        [HarmonyPatch(typeof(ZNet), nameof(ZNet.Update))]
        internal static class ZNet_Update_Patch
        {
            private static void Postfix()
            {
                TidesManager.Update();
            }
        }
        
        [HarmonyPatch(typeof(ZNet), nameof(ZNet.Start))]
        internal static class ZNet_Start_Patch
        {
            private static void Postfix()
            {
                TidesManager.SetWorldReady(true);
            }
        }

        [HarmonyPatch(typeof(ZNet), nameof(ZNet.OnDestroy))]
        internal static class ZNet_Destroy_Patch
        {
            /// <summary>
            /// A prefix, so the flag drops before ZNet is torn down.
            /// </summary>
            private static void Prefix()
            {
                TidesManager.SetWorldReady(false);
            }
        }
    }
}
