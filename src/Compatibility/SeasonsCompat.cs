/*
 * Bridge to the optional Seasons mod. It is found among the loaded plugins by its GUID, and its
 * water-freeze level (0 to 1) is read by reflection, so the mod is never referenced at build time.
 */
using System.Reflection;
using BepInEx.Bootstrap;
using HarmonyLib;

namespace Tides.Compatibility
{
    internal static class SeasonsCompat
    {
        private const string GUID = "shudnal.Seasons";

        internal static bool IsEnabled = false;

        /// <summary>The plugin's static GetWaterFreezeStatus, when the mod is loaded.</summary>
        private static MethodInfo _getWaterFreezeStatus;

        internal static void CheckForCompatibility()
        {
            IsEnabled = Chainloader.PluginInfos.TryGetValue(GUID, out var info);
            _getWaterFreezeStatus = IsEnabled ? AccessTools.Method(info.Instance.GetType(), "GetWaterFreezeStatus") : null;
            Jotunn.Logger.LogInfo(IsEnabled ? "Seasons found: frozen water calms the tide." : "Seasons not found.");
        }

        internal static float GetWaterFreezeStatus() =>
            _getWaterFreezeStatus == null ? 0f : (float)_getWaterFreezeStatus.Invoke(null, null);
    }
}
