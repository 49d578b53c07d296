/*
 * Makes instanced water-lily clutter follow the tide and sinks cattail instances in deep water by
 * rewriting per-instance matrices inside InstanceRenderer. It reaches those matrices through
 * reflection on the private m_instances and m_instanceCount fields. Renderers arrive through
 * TryRegister and are sorted by material name. If the zone system or the instance data is not
 * ready yet, they wait in pending sets that Update retries. Registration snapshots the original
 * matrices, so offsets are always computed from the snapshot rather than piling up; Update
 * reapplies only the lily offsets, while cattails are offset once, at registration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Tides.Core;
using UnityEngine;

namespace Tides.Systems
{
    internal static class VegetationSystem
    {
        /// <summary>
        /// One batch per renderer; the Register methods reject a renderer that is already listed by
        /// scanning these lists.
        /// </summary>
        private static readonly List<WaterLiliesBatch> _waterLilies = new();
        private static readonly List<CattailsBatch> _cattails = new();

        /// <summary>
        /// Renderers that were seen before their data was ready; as sets, they hold each renderer
        /// at most once.
        /// </summary>
        private static readonly HashSet<InstanceRenderer> _pendingLilies = new();
        private static readonly HashSet<InstanceRenderer> _pendingCattails = new();

        /// <summary>
        /// Each lily gets a random ceiling between 0.4 and 2 m above height 30.
        /// </summary>
        private const float MinLilyMaxOffset = 0.4f;
        private const float MaxLilyMaxOffset = 2f;

        /// <summary>
        /// Lilies never sit lower than 0.2 m above the ground under them.
        /// </summary>
        private const float LilyMinGroundHeight = 0.2f;

        /// <summary>
        /// Cattails start sinking at a depth of 0.45 m and reach the full drop of 1.1 m at a depth
        /// of 1.4 m.
        /// </summary>
        private const float CattailStartDepth = 0.45f;
        private const float CattailMaxDepth = 1.4f;
        private const float CattailMaxOffset = -1.1f;

        /// <summary>
        /// These stay null if the fields are not found; every apply and readiness check then
        /// returns early.
        /// </summary>
        private static FieldInfo _instancesField;
        private static FieldInfo _instanceCountField;
        private static bool _initialized = false;

        /// <summary>
        /// Runs its lookup once; it marks itself initialized even when the lookup fails, so a
        /// failed lookup is not retried.
        /// </summary>
        internal static void Initialize()
        {
            if (_initialized) return;
            
            _instancesField = typeof(InstanceRenderer).GetField("m_instances", BindingFlags.NonPublic | BindingFlags.Instance);
            _instanceCountField = typeof(InstanceRenderer).GetField("m_instanceCount", BindingFlags.NonPublic | BindingFlags.Instance);
            
            if (_instancesField == null || _instanceCountField == null) 
                Jotunn.Logger.LogError("Tides: Could not find required fields on InstanceRenderer.");
            
            _initialized = true;
        }
        
        /// <summary>
        /// Succeeds only when the count is positive and the array holds at least that many entries.
        /// The array returned is the renderer's own array, so writing into it changes what gets
        /// drawn.
        /// </summary>
        private static bool TryGetReadyInstances(
            InstanceRenderer renderer,
            out Matrix4x4[] instances,
            out int count)
        {
            instances = null;
            count = 0;

            if (renderer == null ||
                _instancesField == null ||
                _instanceCountField == null)
                return false;

            count = (int)_instanceCountField.GetValue(renderer);
            if (count <= 0)
                return false;

            instances = (Matrix4x4[])_instancesField.GetValue(renderer);
            if (instances == null || instances.Length < count)
                return false;

            return true;
        }

        /// <summary>
        /// Retries pending renderers first, then reapplies the lily offsets from TideSystem's
        /// stored offset; cattails are not reapplied here.
        /// </summary>
        internal static void Update(float tideOffset)
        {
            Initialize();
            
            // Handle late registrations
            foreach (var renderer in _pendingLilies.ToArray())
            {
                if (TryGetReadyInstances(renderer, out _, out _))
                {
                    _pendingLilies.Remove(renderer);
                    RegisterWaterLilies(renderer);
                }
            }

            foreach (var renderer in _pendingCattails.ToArray())
            {
                if (TryGetReadyInstances(renderer, out _, out _))
                {
                    RegisterCattails(renderer);
                    _pendingCattails.Remove(renderer);
                }
            }

            foreach (var batch in _waterLilies)
            {
                if (batch.Renderer == null) continue;
                ApplyWaterLilyOffset(batch);
            }
        }

        /// <summary>
        /// Renderers whose material is named "clutter_waterlilies" become lilies, those named
        /// "vass" become cattails, and any other renderer is ignored.
        /// </summary>
        internal static void TryRegister(InstanceRenderer renderer)
        {
            Initialize();
            
            if (renderer == null)
                return;

            if (renderer.m_material == null) 
                return;
            
            if(renderer.m_material.name == "clutter_waterlilies")
                RegisterWaterLilies(renderer);
            else if (renderer.m_material.name == "vass")
                RegisterCattails(renderer);
        }

        /// <summary>
        /// Lilies need ground heights for their bounds, so registration is deferred until
        /// ZoneSystem exists and the instance data is ready.
        /// </summary>
        internal static void RegisterWaterLilies(InstanceRenderer renderer)
        {
            foreach (var b in _waterLilies)
            {
                if (b.Renderer == renderer)
                    return;
            }

            if (ZoneSystem.instance == null)
            {
                if (!_pendingLilies.Contains(renderer))
                    _pendingLilies.Add(renderer);
                return;
            }
            
            if (!TryGetReadyInstances(renderer, out var matrices, out var count))
            {
                if(Diagnostics.DebugVegetationEnabled)
                    Jotunn.Logger.LogInfo("Waterlily renderer not ready yet");
                
                if (!_pendingLilies.Contains(renderer))
                    _pendingLilies.Add(renderer);
                return;
            }
            
            if(Diagnostics.DebugVegetationEnabled)
                Jotunn.Logger.LogWarning($"Registering water lilies. Count={count}");
            
            var waterlilies = new WaterLilyInstance[count];
            
            for (int i = 0; i < count; i++)
            {
                // Column 3 of the transform matrix holds the instance position.
                var pos = (Vector3)matrices[i].GetColumn(3);

                float groundY = ZoneSystem.instance.GetGroundHeight(pos);

                // For example, ground at 28.3 gives MinY 28.5, and a random draw of 1.0 gives MaxY
                // 31; MaxY is based on 30, not on OceanBaseY.
                waterlilies[i] = new WaterLilyInstance
                {
                    OriginalMatrix = matrices[i],
                    MinY = groundY + LilyMinGroundHeight,
                    MaxY = 30f + UnityEngine.Random.Range(MinLilyMaxOffset, MaxLilyMaxOffset)
                };
            }

            var batch = new WaterLiliesBatch
            {
                Renderer = renderer,
                WaterLilies = waterlilies
            };

            _waterLilies.Add(batch);
            // Applied right away, so newly enabled lilies appear at the current tide.
            ApplyWaterLilyOffset(batch);
        }

        /// <summary>
        /// Unlike lilies, cattails do not wait for ZoneSystem here; ApplyCattailOffset falls back
        /// to the base level for the ground height.
        /// </summary>
        internal static void RegisterCattails(InstanceRenderer renderer)
        {
            foreach (var b in _cattails)
            {
                if (b.Renderer == renderer)
                    return;
            }
            
            if (!TryGetReadyInstances(renderer, out var matrices, out var count))
            {
                if(Diagnostics.DebugVegetationEnabled)
                    Jotunn.Logger.LogInfo("Cattail renderer not ready yet");
                
                if (!_pendingCattails.Contains(renderer))
                    _pendingCattails.Add(renderer);
                return;
            }
            
            if(Diagnostics.DebugVegetationEnabled)
                Jotunn.Logger.LogWarning($"Registering cattails. Count={count}");
            
            // Only the first count entries are copied, as the snapshot that offsets are added to;
            // the live array gets overwritten.
            var copy = new Matrix4x4[count];
            Array.Copy(matrices, copy, count);

            var batch = new CattailsBatch
            {
                Renderer = renderer,
                OriginalMatrices = copy
            };

            _cattails.Add(batch);
            ApplyCattailOffset(batch);
        }

        // Positive y (- depth) = horizontal; Negative y (- depth) = vertical
        private static void ApplyWaterLilyOffset(WaterLiliesBatch batch)
        {
            // Nothing happens if the renderer is gone or the reflection lookup failed.
            if (batch?.Renderer == null || _instancesField == null)
                return;

            var matrices = (Matrix4x4[])_instancesField.GetValue(batch.Renderer);
            // Skips the batch if the live array is now shorter than the snapshot.
            if (matrices == null || matrices.Length < batch.WaterLilies.Length)
                return;

            float originalY = TideSystem.OceanBaseY;
            float tideOffset = TideSystem._lastTideOffset;

            float desiredY = originalY + tideOffset;

            for (int i = 0; i < batch.WaterLilies.Length; i++)
            {
                var instance = batch.WaterLilies[i];

                // Copy original matrix (includes rotation + scale)
                var matrix = instance.OriginalMatrix;
                
                // The net effect is desiredY clamped to [MinY, MaxY], with MinY winning when the
                // ground is above the ceiling. For example, MinY 28.5 and MaxY 31 give 31 at
                // desiredY 31.4 and 28.5 at desiredY 28.
                float clampedY = Mathf.Max(instance.MinY,Mathf.Min(instance.MaxY,desiredY));

                // Element [1, 3] is the y translation; the rotation and scale from the snapshot
                // are kept.
                matrix[1, 3] = Mathf.Clamp(desiredY, instance.MinY, clampedY);
                matrices[i] = matrix;
            }
        }

        /// <summary>
        /// Depth uses the base level without the tide. Without ZoneSystem the ground is taken as
        /// the base level, which gives depth 0 and no offset.
        /// </summary>
        private static void ApplyCattailOffset(CattailsBatch batch)
        {
            if (batch?.Renderer == null || _instancesField == null)
                return;

            var matrices = (Matrix4x4[])_instancesField.GetValue(batch.Renderer);
            if (matrices == null || matrices.Length < batch.OriginalMatrices.Length)
                return;

            if(Diagnostics.DebugVegetationEnabled)
                Jotunn.Logger.LogInfo("Cattail - about to apply offset");

            for (int i = 0; i < batch.OriginalMatrices.Length; i++)
            {
                var original = batch.OriginalMatrices[i];
                var pos = (Vector3)original.GetColumn(3);

                var m = original;
                float groundY = ZoneSystem.instance != null
                    ? ZoneSystem.instance.GetGroundHeight(pos)
                    : TideSystem.OceanBaseY;

                float depth = TideSystem.OceanBaseY - groundY;
                float offset = CalculateCattailOffset(depth);

                if(Diagnostics.DebugVegetationEnabled)
                    Jotunn.Logger.LogInfo($"Cattail originally at {depth} from base, moved by {offset}");
                
                // The offset is zero or negative, so cattails only ever move down; for example,
                // depth 0.925 gives t = 0.5 and an offset of -0.55 m.
                m[1, 3] += offset; // shift downward

                matrices[i] = m;
            }
        }

        /// <summary>
        /// InverseLerp clamps to [0, 1], so any depth of 1.4 m or more gives the full -1.1 m.
        /// </summary>
        private static float CalculateCattailOffset(float depth)
        {
            if (depth <= CattailStartDepth)
                return 0f;

            float t = Mathf.InverseLerp(
                CattailStartDepth,
                CattailMaxDepth,
                depth
            );

            return Mathf.Lerp(0f, CattailMaxOffset, t);
        }

        /// <summary>
        /// Holds one lily's original matrix together with the lower and upper bounds its height is
        /// clamped to.
        /// </summary>
        private class WaterLilyInstance
        {
            public Matrix4x4 OriginalMatrix;
            public float MinY;
            public float MaxY;
        }

        private class WaterLiliesBatch
        {
            public InstanceRenderer Renderer;
            public WaterLilyInstance[] WaterLilies;
        }

        private class CattailsBatch
        {
            public InstanceRenderer Renderer;
            public Matrix4x4[] OriginalMatrices;
        }
        
        /// <summary>
        /// Debug helper that raises each ready instance of every renderer with the given material
        /// name by 2 m, directly in the live array. The change is not taken from a snapshot, so
        /// repeated calls stack up, and the next lily update overwrites it for registered lily
        /// renderers.
        /// </summary>
        internal static void TestMoveVegetation(string vegetation)
        {
            // Works only after Initialize has filled the reflection fields.
            if(_instancesField == null || _instanceCountField == null) return;
            
            foreach (var instance in InstanceRenderer.Instances)
            {
                if (instance is not InstanceRenderer renderer) continue;
                if (renderer.m_material == null) continue;
                
                if(Diagnostics.DebugVegetationEnabled)
                    Jotunn.Logger.LogInfo("Renderer found: "+renderer.m_material.name);

                if (renderer.m_material.name != vegetation) continue;
                
                if (!TryGetReadyInstances(renderer, out var instances, out int count))
                    continue;
                
                if(Diagnostics.DebugVegetationEnabled)
                    Jotunn.Logger.LogInfo($"{vegetation}: "+count);

                for (int i = 0; i < count; i++)
                {
                    // An array element is a variable, so the indexer write below changes the
                    // stored Matrix4x4 in place rather than a copy.
                    float originalY = instances[i][1, 3];

                    if(Diagnostics.DebugVegetationEnabled)
                        Jotunn.Logger.LogInfo($"{vegetation} instance {i}: Y={originalY}");

                    // modify the matrix’s translation Y
                    instances[i][1, 3] += 2f;
                }

                if(Diagnostics.DebugVegetationEnabled)
                    Jotunn.Logger.LogInfo($"Moved {vegetation} +2");
            }
        }

    }
}
