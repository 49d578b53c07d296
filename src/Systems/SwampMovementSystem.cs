/*
 * Works out a slower walking speed for characters in the swamp biome wherever the ground lies
 * below a fixed swamp water line. The ApplyLiquidResistance patch calls it with the speed as it
 * was before the vanilla change.
 */
using HarmonyLib;
using Tides.Core;
using UnityEngine;

namespace Tides.Systems
{
    internal class SwampMovementSystem
    {
        /// <summary>
        /// Tracks the configured base level, 0.1 m below it, but ignores the tide offset.
        /// </summary>
        private static float BaseWaterLevel => TideSystem.OceanBaseY - 0.1f;

        internal static float ComputeSwampSpeed(Character c, float baseSpeed)
        {
            var worldPos = c.transform.position;

            // only in swamp
            var biome = WorldGenerator.instance.GetBiome(worldPos);
            if (biome != Heightmap.Biome.Swamp) // Heightmap.Biome.Swamp
                return baseSpeed;

            // ground height
            var groundY = ZoneSystem.instance.GetGroundHeight(worldPos);

            // depth of swamp water under feet
            var waterDepth = BaseWaterLevel - groundY;
            if (waterDepth <= 0f) // no actual water
                return baseSpeed;

            // depth factor relative to a third of the collider height
            var thirdHeight = c.m_collider.height / 3f;
            // At a depth of one third of the collider height or more, the factor reaches 1.
            var depthFactor = Mathf.Clamp01(waterDepth / thirdHeight);
            
            var speed = baseSpeed;
            // The slowdown grows with the square of the speed; for example, baseSpeed 4 at full
            // depth gives 4 - 16 × 0.05 = 3.2.
            speed -= speed * speed * depthFactor * 0.05f;
            
            if (Diagnostics.DebugSwampMovementEnabled)
                Jotunn.Logger.LogInfo(
                    $"SWAMP: " +
                    $"Biome={biome}, " +
                    $"GroundY={groundY}, " +
                    $"Depth={waterDepth}, " +
                    $"DepthFactor={depthFactor}, " +
                    $"BaseSpeed={baseSpeed}, " +
                    $"ResultSpeed={speed}");
            return speed;
        }
    }
}
