/*
 * Raises and lowers the ocean on a sine wave of world time. UpdateTides computes amplitude ×
 * sin(2π × days / period) and lets ApplyCompatibilityModifiers damp it when seasonal mods report
 * frozen water. It stores the result in _lastTideOffset, which the vegetation code reads. It then
 * writes base plus offset as the height of the global WaterPlane transform and of each WaterVolume
 * that uses the ocean surface material. ApplyConfigModifications copies clamped config values into
 * the static fields that UpdateTides reads.
 */
using System;
using System.Linq;
using Tides.Core;
using UnityEngine;

namespace Tides.Systems
{
    // Handles tide simulation and ocean level adjustments
    internal class TideSystem
    {
        // Default configuration values
        internal static float TidePeriodDays = 0.5175f; // Time in game days for one full tide cycle (high->low->high)
        /// <summary>
        /// At zero, UpdateTides returns early, so the water stays at the last height written.
        /// </summary>
        internal static float TideAmplitude = 1.4f;     // Maximum vertical displacement from base level in meters
        /// <summary>
        /// The swamp and vegetation systems also read this.
        /// </summary>
        internal static float OceanBaseY = 30f;         // Sea level in Valheim's coordinate system

        /// <summary>
        /// Kept once found; while it is null, each UpdateTides call searches for it again.
        /// </summary>
        private static Transform _waterPlane;
        /// <summary>
        /// The offset after freeze damping, so vegetation follows the same height as the water.
        /// </summary>
        internal static float _lastTideOffset = 0f;
        /// <summary>
        /// A second gate for tide logging alongside Diagnostics.DebugTidesEnabled; the per-volume
        /// log clears it, so that log prints at most once each time the gate is opened.
        /// </summary>
        internal static bool _debugTidesEnabled = false;
        
        // Updates water level based on current tide position in cycle
        internal static void UpdateTides()
        {
            // Don't run if the world hasn't loaded yet
            if(ZNet.instance == null)
                return;
            
            // Skip processing if tides are disabled
            if (TideAmplitude == 0f)
                return;

            // Cache global water plane if needed
            if (_waterPlane == null)
            {
                if(Diagnostics.DebugTidesEnabled && _debugTidesEnabled)
                    Jotunn.Logger.LogWarning("Waterplane is null, trying to get and cache.");
                
                CacheWaterPlane();
            }
            
            // Get current world day position
            var worldDay = EnvMan.instance.GetDay() + EnvMan.instance.GetDayFraction();
            
            // Initial wave calculation
            var tideOffset = Mathf.Sin((worldDay / TidePeriodDays) * Mathf.PI * 2f) * TideAmplitude;
            // With the defaults, worldDay ≈ 0.1294 is a quarter cycle, so the offset peaks at +1.4
            // m and finalY is 31.4 before any freeze damping.
            var baseWaterY = OceanBaseY;
            
            // Remove tide movement if ice
            ApplyCompatibilityModifiers(ref tideOffset, ref baseWaterY);
            
            _lastTideOffset = tideOffset;
            float finalY = baseWaterY + tideOffset;
            
            // Update the large water plane transform
            if (_waterPlane != null)
            {
                if(Diagnostics.DebugTidesEnabled && _debugTidesEnabled)
                    Jotunn.Logger.LogWarning("Waterplane is not null, applying transform.");
                
                // Transform.position returns a Vector3 copy, so only y is changed and the vector
                // is written back.
                var waterPlanePos = _waterPlane.position;
                waterPlanePos.y = finalY;
                _waterPlane.position = waterPlanePos;
            }
            else
            {
                if(Diagnostics.DebugTidesEnabled && _debugTidesEnabled)
                    Jotunn.Logger.LogWarning("Waterplane is null, skipping transform.");
            }
            
            foreach (var volume in WaterVolume.Instances)
            {
                if (volume == null) continue;
                
                // Check the name of the material of the WaterVolume surface
                // Skip if it is not "Water (Instance)" which is the ocean material
                var mat = volume.m_waterSurface.material;
                if (mat == null) continue;
                // Renderer.material gives a per-renderer instance, which Unity names with a "
                // (Instance)" suffix; only surfaces using that ocean material are moved.
                if (mat.name.ToLowerInvariant() != "water (instance)") continue;
                    
                // It's the ocean, update position
                var vPos = volume.transform.position;
                vPos.y = finalY;
                volume.transform.position = vPos;

                // The volume's own transform and its surface transform both get finalY; the log
                // reports them as the physical and visual positions.
                var sPos = volume.m_waterSurface.transform.position;
                sPos.y = finalY;
                volume.m_waterSurface.transform.position = sPos;
                
                if (Diagnostics.DebugTidesEnabled && _debugTidesEnabled)
                {
                    Jotunn.Logger.LogInfo($"offset={tideOffset}m, worldDay={worldDay}, Day={EnvMan.instance.GetDay()} + Frac={EnvMan.instance.GetDayFraction()} = WorldDays={EnvMan.instance.GetDay() + EnvMan.instance.GetDayFraction()}, finalY={finalY}m , physPos={volume.transform.position.y}m, visualPos={volume.m_waterSurface.transform.position.y}m");
                    _debugTidesEnabled = false;
                }
            }
        }

        // Updates configuration values from settings
        internal static void ApplyConfigModifications()
        {
            // Validate and clamp values to safe ranges
            float amplitude = Mathf.Clamp(Core.TidesConfig.TideAmplitude.Value, 0f, 3f);
            // Ranges are amplitude 0–3 m, base level 26–34 m and speed multiplier 0.1–5; for
            // example, a configured multiplier of 10 is used as 5.
            float baseWaterLevel = Mathf.Clamp(Core.TidesConfig.BaseWaterLevel.Value, 26f, 34f);
            float multiplier = Mathf.Clamp(Core.TidesConfig.TideSpeedMultiplier.Value, 0.1f, 5f);

            // Update values if changed
            if (amplitude != TideAmplitude)
            {
                if(Diagnostics.DebugTidesEnabled && _debugTidesEnabled)
                    Jotunn.Logger.LogInfo($"Tide amplitude modified from {TideAmplitude}m to {amplitude}m");
                TideAmplitude = amplitude;
            }

            if (baseWaterLevel != OceanBaseY)
            {
                if(Diagnostics.DebugTidesEnabled && _debugTidesEnabled)
                    Jotunn.Logger.LogInfo($"Base water level modified from {OceanBaseY}m to {baseWaterLevel}m");
                OceanBaseY = baseWaterLevel;
            }
            
            // Apply speed multiplier - increasing multiplier makes tides faster
            if (0.5175f / multiplier != TidePeriodDays)
            {
                if(Diagnostics.DebugTidesEnabled && _debugTidesEnabled)
                    Jotunn.Logger.LogInfo($"Tide speed multiplier modified to {multiplier}x");
                // The period shrinks as the multiplier grows: a multiplier of 2 gives 0.5175 / 2 =
                // 0.25875 days per cycle.
                TidePeriodDays = 0.5175f / multiplier; 
            }
        }
        
        /// <summary>
        /// Searches the scene for the object named "WaterPlane"; if none is found, _waterPlane
        /// stays null and UpdateTides tries again on its next call.
        /// </summary>
        internal static void CacheWaterPlane()
        {
            _waterPlane = GameObject.Find("WaterPlane")?.transform;
            
            if (Diagnostics.DebugTidesEnabled && _debugTidesEnabled)
            {
                if (_waterPlane == null)
                    Jotunn.Logger.LogWarning("Failed to find WaterPlane.");
                else
                    Jotunn.Logger.LogWarning("WaterPlane found.");
            }
        }

        /// <summary>
        /// freezer is the larger of the Seasons freeze status and 1 when Seasonality reports frozen
        /// water. The offset is scaled by 1 - freezer and the base is pulled toward 30. For
        /// example, freezer 0.5 with offset 1.0 and base 32 gives offset 0.5 and base 31; at
        /// freezer 1 the water sits flat at 30.
        /// </summary>
        internal static void ApplyCompatibilityModifiers(ref float tideOffset, ref float baseWaterY)
        {
            float freezer = 0;

            if (Compatibility.SeasonsCompat.IsEnabled)
            {
                freezer = Mathf.Max(
                    freezer,
                    Compatibility.SeasonsCompat.GetWaterFreezeStatus()
                );
            }

            if (Compatibility.SeasonalityCompat.IsEnabled)
            {
                if (Compatibility.SeasonalityCompat.IsWaterFrozen)
                    freezer = 1f;
            }

            // With no freeze, both values are left untouched.
            if (freezer <= 0f)
                return;

            tideOffset *= (1f - freezer);
            baseWaterY = Mathf.Lerp(baseWaterY, 30f, freezer);
        }
    }
}
