/*
 * The four console commands: info prints the tide's state, diag switches the debug logs, and the
 * two debug commands raise the lily or cattail instances by 2 m. Their texts come from the
 * localizations that TidesConfig.SetupLocalizations adds.
 */
using Jotunn.Entities;
using Tides.Compatibility;
using Tides.Core;
using Tides.Systems;

namespace Tides.Commands
{
    /// <summary>
    /// Logs a single line from the "$tides_info_state" template, and the arguments must keep its
    /// order: {0} period, {1} amplitude, {2} base, {3} last offset, {4} base plus offset, then the
    /// Seasons and Seasonality words. With base 30 and offset 3, {4} prints 33.
    /// </summary>
    internal class TidesInfoCommand : ConsoleCommand
    {
        public override string Name => "tides_info";
        public override string Help => Tides.Localization.TryTranslate("$tides_info_help");

        /// <summary>
        /// The arguments are ignored, so "tides_info anything" prints the same line.
        /// </summary>
        public override void Run(string[] args)
        {
            Jotunn.Logger.LogInfo(string.Format(Tides.Localization.TryTranslate("$tides_info_state"),
                TideSystem.TidePeriodDays, TideSystem.TideAmplitude, TideSystem.OceanBaseY,
                TideSystem._lastTideOffset, TideSystem.OceanBaseY + TideSystem._lastTideOffset,
                Found(SeasonsCompat.IsEnabled), Found(SeasonalityCompat.IsEnabled)));
        }

        /// <summary>
        /// Turns a compat flag into the translated word "found" or "not found" for the last two
        /// placeholders.
        /// </summary>
        private static string Found(bool enabled) =>
            Tides.Localization.TryTranslate(enabled ? "$tides_found" : "$tides_not_found");
    }

    internal class TidesDiagCommand : ConsoleCommand
    {
        public override string Name => "tides_diag";
        public override string Help => Tides.Localization.TryTranslate("$tides_diag_help");

        public override void Run(string[] args)
        {
            // Only a line with exactly one argument picks a case; no argument or several give
            // null, which falls to default. The match is case-sensitive.
            switch (args.Length == 1 ? args[0] : null)
            {
                case "tides":
                    Diagnostics.DebugTidesEnabled = !Diagnostics.DebugTidesEnabled;
                    // TideSystem keeps a flag of its own, so it is given the new value together
                    // with the Diagnostics one.
                    TideSystem._debugTidesEnabled = Diagnostics.DebugTidesEnabled;
                    break;
                case "vegetation":
                    Diagnostics.DebugVegetationEnabled = !Diagnostics.DebugVegetationEnabled;
                    break;
                case "swamp":
                    Diagnostics.DebugSwampMovementEnabled = !Diagnostics.DebugSwampMovementEnabled;
                    break;
                case "off":
                    // The tests expect all three Diagnostics flags to be false after this.
                    Diagnostics.MasterSwitchOff();
                    break;
                default:
                    Jotunn.Logger.LogInfo(Tides.Localization.TryTranslate("$tides_diag_usage"));
                    // A wrong or missing argument prints the usage and returns before the state
                    // line, so no flag changes.
                    return;
            }

            // Runs after every valid case, "off" included, and shows all three flags as they now
            // are.
            Jotunn.Logger.LogInfo(string.Format(Tides.Localization.TryTranslate("$tides_diag_state"),
                Diagnostics.DebugTidesEnabled, Diagnostics.DebugVegetationEnabled, Diagnostics.DebugSwampMovementEnabled));
        }
    }

    internal class TidesDebugLilyCommand : ConsoleCommand
    {
        public override string Name => "tides_debug_lily";
        public override string Help => Tides.Localization.TryTranslate("$tides_debug_lily_help");

        /// <summary>
        /// "clutter_waterlilies" is the material name that the lily renderers carry; the help text
        /// says the raise holds only until the lilies' next update.
        /// </summary>
        public override void Run(string[] args) => VegetationSystem.TestMoveVegetation("clutter_waterlilies");
    }

    internal class TidesDebugCattailCommand : ConsoleCommand
    {
        public override string Name => "tides_debug_cattail";
        public override string Help => Tides.Localization.TryTranslate("$tides_debug_cattail_help");

        /// <summary>
        /// "vass" is the material name of the cattail renderer.
        /// </summary>
        public override void Run(string[] args) => VegetationSystem.TestMoveVegetation("vass");
    }
}
