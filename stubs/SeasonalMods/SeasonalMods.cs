/*
 * Stand-ins for the two seasonal mods that Tides can work with, each a plugin with that mod's GUID
 * holding its own water-freeze state. The host sets the state to start from before loading them.
 */
using System.Runtime.CompilerServices;
using BepInEx;

namespace SeasonalMods
{
    /// <summary>Seasons: how far the water is frozen, from 0 (open) to 1 (ice).</summary>
    [BepInPlugin("shudnal.Seasons", "Seasons", "1.0.0")]
    public class Seasons : BaseUnityPlugin
    {
        public static float WaterFreezeStatus;

        public static float GetWaterFreezeStatus() => WaterFreezeStatus;
    }

    /// <summary>Seasonality: water is frozen or not; it applies its starting state on Start.</summary>
    [BepInPlugin("RustyMods.Seasonality", "Seasonality", "1.0.0")]
    public class Seasonality : BaseUnityPlugin
    {
        public static bool StartFrozen;

        public bool WaterFrozen { get; private set; }

        private void Start() => SetWaterFrozen(StartFrozen);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetWaterFrozen(bool frozen) => WaterFrozen = frozen;
    }
}
