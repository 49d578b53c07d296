/*
 * Bridge to the optional Seasonality mod. It is found among the loaded plugins by its GUID; a
 * Harmony postfix on the plugin's SetWaterFrozen then records each freeze or thaw in IsWaterFrozen,
 * so the mod is never referenced at build time.
 */
using BepInEx.Bootstrap;
using HarmonyLib;

namespace Tides.Compatibility
{
    internal static class SeasonalityCompat
    {
        private const string GUID = "RustyMods.Seasonality";

        internal static bool IsEnabled = false;
        internal static bool IsWaterFrozen = false;

        internal static void CheckForCompatibility()
        {
            IsEnabled = Chainloader.PluginInfos.ContainsKey(GUID);
            Jotunn.Logger.LogInfo(IsEnabled ? "Seasonality found: frozen water stops the tide." : "Seasonality not found.");
        }

        internal static void Initialize(Harmony harmony)
        {
            if (!IsEnabled)
                return;

            var setWaterFrozen = AccessTools.Method(Chainloader.PluginInfos[GUID].Instance.GetType(), "SetWaterFrozen");
            if (setWaterFrozen == null)
            {
                Jotunn.Logger.LogWarning("Seasonality has no SetWaterFrozen; its frozen water is ignored.");
                return;
            }

            harmony.Patch(setWaterFrozen, postfix: new HarmonyMethod(typeof(SeasonalityCompat), nameof(SetWaterFrozenPostfix)));
        }

        private static void SetWaterFrozenPostfix(bool frozen)
        {
            IsWaterFrozen = frozen;
        }
    }
}
