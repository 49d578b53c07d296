/*
 * The mod's three config entries in the plugin's config file, the callbacks that apply a changed
 * entry at once, and the English texts that the console commands show.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using Tides.Systems;

namespace Tides.Core
{
    internal static class TidesConfig
    {
        internal static ConfigEntry<float> TideAmplitude;
        internal static ConfigEntry<float> BaseWaterLevel;
        internal static ConfigEntry<float> TideSpeedMultiplier;

        internal static void SetupLocalizations()
        {
            // Keys are given without "$"; the commands ask for them as "$key" tokens.
            Tides.Localization.AddTranslation("English", new Dictionary<string, string>
            {
                { "tides_info_help", "Prints the tide's current state" },
                { "tides_info_state", "Tide: period {0} days, amplitude {1} m, base {2} m, offset {3} m, water at {4} m. Seasons {5}, Seasonality {6}." },
                { "tides_found", "found" },
                { "tides_not_found", "not found" },
                { "tides_diag_help", "Switches a debug log on or off: tides, vegetation or swamp; off silences all" },
                { "tides_diag_usage", "Usage: tides_diag tides|vegetation|swamp|off" },
                { "tides_diag_state", "Debug logs: tides {0}, vegetation {1}, swamp {2}" },
                { "tides_debug_lily_help", "Raises the water lilies by 2 m until their next update" },
                { "tides_debug_cattail_help", "Raises the cattails by 2 m" }
            });
        }

        internal static void CreateConfigValues(ConfigFile config)
        {
            // The ranges in the descriptions are not passed to Bind, so a file value of 10 still
            // reaches TideAmplitude.Value; the tests find TideSystem.TideAmplitude at 3 all the
            // same.
            TideAmplitude = config.Bind("Tides", "TideAmplitude", 1.4f,
                "Rise and fall of the ocean either side of its base level, in meters (0 to 3)");
            BaseWaterLevel = config.Bind("Tides", "BaseWaterLevel", 30f,
                "Height of the ocean between tides, in meters (26 to 34)");
            TideSpeedMultiplier = config.Bind("Tides", "TideSpeedMultiplier", 1f,
                "How many times faster than normal the tide turns (0.1 to 5)");
        }

        /// <summary>
        /// Must run after CreateConfigValues, because it subscribes to the entries that Bind
        /// returns. Every entry leads to the same full reapply, so one change refreshes all three
        /// values without a restart.
        /// </summary>
        internal static void RegisterChangeCallbacks()
        {
            TideAmplitude.SettingChanged += (_, _) => TideSystem.ApplyConfigModifications();
            BaseWaterLevel.SettingChanged += (_, _) => TideSystem.ApplyConfigModifications();
            TideSpeedMultiplier.SettingChanged += (_, _) => TideSystem.ApplyConfigModifications();
        }
    }
}
