/*
 * The host's part: loads the plugins as BepInEx does, then builds a small world on a sloping shore
 * whose ground lies at the height of its x coordinate, swamp where z > 0. It holds the water plane,
 * an ocean and a lake volume, two lily renderers (the second enabled before its data is ready),
 * a cattail renderer and a character in swamp water.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Bootstrap;
using UnityEngine;

namespace Example
{
    public class World
    {
        public readonly ZNet ZNet = new();
        public readonly EnvMan EnvMan = new();
        public readonly GameObject WaterPlane = new("WaterPlane");
        public readonly WaterVolume Ocean = Volume("Water (Instance)", 30f);
        public readonly WaterVolume Lake = Volume("WaterLake (Instance)", 40f);
        public readonly Matrix4x4[] Lilies = Instances(26f, 28.3f, 29.5f);
        public readonly Matrix4x4[] LateLilies = Instances(27f);
        public readonly Matrix4x4[] Cattails = Instances(29.8f, 29.075f, 28f);
        public readonly Character Character = new();

        public World(string configDir, IEnumerable<Type> plugins)
        {
            Chainloader.Load(configDir, plugins);
            WaterPlane.transform.position = new Vector3(0f, 30f, 0f);
            new ZoneSystem(p => p.x);
            new WorldGenerator(p => p.z > 0f ? Heightmap.Biome.Swamp : Heightmap.Biome.Meadows);
            Renderer("clutter_waterlilies", Lilies);
            // Enabled before its data is there, this one waits as pending until the next frame.
            var late = new InstanceRenderer { m_material = new Material("clutter_waterlilies") };
            late.OnEnable();
            late.SetInstances(LateLilies);
            Renderer("vass", Cattails);
            Character.transform.position = new Vector3(28f, 28f, 10f);
            Character.m_collider.height = 1.8f;
            Character.m_liquidSpeedFactor = 0.9f;
        }

        /// <summary>Runs one ZNet.Update frame after another until the given seconds have passed.</summary>
        public void Pass(int seconds)
        {
            for (int i = 0; i < seconds; i++)
                ZNet.Update();
        }

        /// <summary>A walking speed of 4 after the game's liquid resistance, as movement applies it.</summary>
        public float SwampSpeed()
        {
            float speed = 4f;
            Character.ApplyLiquidResistance(ref speed);
            return speed;
        }

        public string Report() =>
            $"day {EnvMan.GetDay() + EnvMan.GetDayFraction():0.000} | plane {WaterPlane.transform.position.y:0.00}" +
            $" | volumes {string.Join(" ", WaterVolume.Instances.Select(v => $"{v.transform.position.y:0.00}/{v.m_waterSurface.transform.position.y:0.00}"))}" +
            $" | lilies {Heights(Lilies.Concat(LateLilies))} | cattails {Heights(Cattails)} | swamp speed {SwampSpeed():0.00}";

        private static string Heights(IEnumerable<Matrix4x4> instances) => string.Join(" ", instances.Select(m => m[1, 3].ToString("0.00")));

        private static WaterVolume Volume(string material, float y)
        {
            var volume = new WaterVolume();
            volume.m_waterSurface.material = new Material(material);
            volume.transform.position = volume.m_waterSurface.transform.position = new Vector3(0f, y, 0f);
            return volume;
        }

        /// <summary>One instance over each ground height, standing on the ground.</summary>
        private static Matrix4x4[] Instances(params float[] groundHeights) =>
            groundHeights.Select(x => Matrix4x4.Translate(new Vector3(x, x, -5f))).ToArray();

        private static void Renderer(string material, Matrix4x4[] instances)
        {
            var renderer = new InstanceRenderer { m_material = new Material(material) };
            renderer.SetInstances(instances);
            renderer.OnEnable();
        }
    }
}
