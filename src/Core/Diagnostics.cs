/*
 * Static switches that gate the tide, vegetation and swamp-movement debug logs; all three start
 * off, and MasterSwitchOff clears them together.
 */
namespace Tides.Core
{
    class Diagnostics
    {
        internal static bool DebugTidesEnabled = false;
        internal static bool DebugVegetationEnabled = false;
        internal static bool DebugSwampMovementEnabled = false;

        public static void MasterSwitchOff()
        {
            DebugTidesEnabled = false;
            DebugVegetationEnabled = false;
            DebugSwampMovementEnabled = false;
        }
    }
}
