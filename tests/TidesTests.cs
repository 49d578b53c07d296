/*
 * One world for every test, as the example builds it: the plugin loaded by the stand-in loader
 * together with both seasonal stand-ins, from a config file that sets TideAmplitude to 10. Each
 * test puts back what it changes, and the tests run one at a time.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using Example;
using HarmonyLib;
using Jotunn.Managers;
using SeasonalMods;
using Tides.Compatibility;
using Tides.Core;
using Tides.Systems;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TidesTests
{
    public class TidesTests
    {
        private static readonly World World;

        static TidesTests()
        {
            var dir = Directory.CreateTempSubdirectory("tides").FullName;
            // The file is named after the plugin's GUID, as the loader looks for it, so
            // TideAmplitude binds as 10 rather than its default 1.4.
            File.WriteAllText(Path.Combine(dir, "com.bridanor.Tides.cfg"), "[Tides]\nTideAmplitude = 10\n");
            World = new World(dir, typeof(Tides.Tides).Assembly.GetTypes().Append(typeof(Seasons)).Append(typeof(Seasonality)));
            World.ZNet.Start();
        }

        /// <summary>One ZNet.Update frame that ends at the given share of the tide's period.</summary>
        private static void FrameAt(float cycles)
        {
            // Sets the time one frame short of the target, so that Update adds m_frameSeconds and
            // ends exactly on it. With a period of 0.5175 days and 1800 s days, one period is
            // 931.5 s; 0.25 gives 232.875 s, set as 231.875.
            World.ZNet.m_netTime = cycles * TideSystem.TidePeriodDays * World.EnvMan.m_dayLengthSec - World.ZNet.m_frameSeconds;
            World.ZNet.Update();
        }

        private static float Plane => World.WaterPlane.transform.position.y;

        private static float[] Lilies => World.Lilies.Concat(World.LateLilies).Select(m => m[1, 3]).ToArray();

        private static float[] Cattails => World.Cattails.Select(m => m[1, 3]).ToArray();

        private static string Console(string line)
        {
            var output = new StringWriter();
            var standard = System.Console.Out;
            System.Console.SetOut(output);
            // Fails the test if the line names no registered command.
            Assert.True(CommandManager.Instance.RunCommand(line));
            System.Console.SetOut(standard);
            return output.ToString();
        }

        [Fact]
        public void LoadingPatchesTheGameAndRegistersLocalizedCommands()
        {
            // Each of these six methods must carry a patch whose owner is the plugin's Harmony id.
            foreach (var method in new[] { AccessTools.Method(typeof(ZNet), "Start"), AccessTools.Method(typeof(ZNet), "Update"),
                         AccessTools.Method(typeof(ZNet), "OnDestroy"), AccessTools.Method(typeof(Character), "ApplyLiquidResistance"),
                         AccessTools.Method(typeof(InstanceRenderer), "OnEnable"), AccessTools.Method(typeof(Seasonality), "SetWaterFrozen") })
                Assert.Contains("com.bridanor.Tides", Harmony.GetPatchInfo(method).Owners);
            var commands = CommandManager.Instance.CustomCommands;
            // Compares in order, so the commands must be registered in exactly this sequence.
            Assert.Equal(new[] { "tides_info", "tides_diag", "tides_debug_lily", "tides_debug_cattail" }, commands.Select(c => c.Name));
            // Every help text must be translated, with no "$" token left.
            Assert.All(commands, c => Assert.DoesNotContain("$", c.Help));
        }

        [Fact]
        public void TideMovesTheOceanOnlyWhileTheWorldRuns()
        {
            // At a quarter period the tide is at its peak: base 30 plus the amplitude, 10 clamped
            // to 3, gives 33 for the plane, the ocean volume and its surface. The lake volume,
            // whose surface material has another name, keeps 40.
            FrameAt(0.25f);
            Assert.Equal(33f, Plane, 0.001f);
            Assert.Equal(33f, World.Ocean.transform.position.y, 0.001f);
            Assert.Equal(33f, World.Ocean.m_waterSurface.transform.position.y, 0.001f);
            Assert.Equal(40f, World.Lake.transform.position.y);

            World.ZNet.OnDestroy();
            // After OnDestroy, a frame at three quarters, where the tide would be 27, leaves the
            // plane at 33.
            FrameAt(0.75f);
            Assert.Equal(33f, Plane, 0.001f);

            World.ZNet.Start();
            FrameAt(0.75f);
            // Once started again, the trough gives 30 − 3 = 27.
            Assert.Equal(27f, Plane, 0.001f);
        }

        [Fact]
        public void ConfigIsClampedAndChangesApplyAtOnce()
        {
            Assert.Equal(3f, TideSystem.TideAmplitude);

            TidesConfig.TideSpeedMultiplier.Value = 10f;
            // A speed of 10 is clamped to 5, so the period becomes 0.5175 / 5 = 0.1035 days.
            Assert.Equal(0.1035f, TideSystem.TidePeriodDays, 0.0001f);
            TidesConfig.TideSpeedMultiplier.Value = 1f;
            Assert.Equal(0.5175f, TideSystem.TidePeriodDays);

            TidesConfig.BaseWaterLevel.Value = 20f;
            // A base of 20 is clamped up to 26, and at cycle 0 the offset is 0, so the plane
            // stands at 26.
            FrameAt(0f);
            Assert.Equal(26f, Plane, 0.001f);
            TidesConfig.BaseWaterLevel.Value = 30f;
        }

        [Fact]
        public void SeasonalFreezeDampsOrStopsTheTide()
        {
            TidesConfig.BaseWaterLevel.Value = 32f;
            Seasons.WaterFreezeStatus = 0.5f;
            FrameAt(0.25f);
            // Seasons at half frozen: the expected value is written as a 31 m base plus half of
            // the 3 m swing.
            Assert.Equal(31f + 1.5f, Plane, 0.001f);

            var seasonality = (Seasonality)Chainloader.PluginInfos["RustyMods.Seasonality"].Instance;
            seasonality.SetWaterFrozen(true);
            FrameAt(0.25f);
            Assert.Equal(30f, Plane, 0.001f);
            TidesConfig.BaseWaterLevel.Value = 30f;

            var seasons = Chainloader.PluginInfos["shudnal.Seasons"];
            Chainloader.PluginInfos.Remove("shudnal.Seasons");
            Chainloader.PluginInfos.Remove("RustyMods.Seasonality");
            // With both GUIDs gone, rechecking turns both bridges off. The 0.5 freeze and the
            // frozen flag still stand, yet the full peak of 30 + 3 returns.
            SeasonsCompat.CheckForCompatibility();
            SeasonalityCompat.CheckForCompatibility();
            FrameAt(0.25f);
            Assert.Equal(33f, Plane, 0.001f);

            Chainloader.PluginInfos["shudnal.Seasons"] = seasons;
            // Seasonality goes back under a new PluginInfo with the same instance. Because the
            // postfix is still on its SetWaterFrozen, the call below clears IsWaterFrozen again.
            Chainloader.PluginInfos["RustyMods.Seasonality"] = new BepInEx.PluginInfo { Instance = seasonality };
            SeasonsCompat.CheckForCompatibility();
            SeasonalityCompat.CheckForCompatibility();
            seasonality.SetWaterFrozen(false);
            Seasons.WaterFreezeStatus = 0f;
        }

        [Fact]
        public void LiliesFollowTheTideBetweenGroundAndCeiling()
        {
            FrameAt(0.75f);
            // Water is at 27 here. The lily over ground 26 stands at 27; the others stand at their
            // ground plus 0.2: 28.3, 29.5 and the late lily's 27. The late lily shows that the
            // renderer enabled before its data was placed too.
            Assert.Equal(new[] { 27f, 28.5f, 29.7f, 27.2f }, Lilies.Select(y => MathF.Round(y, 3)));

            FrameAt(0.25f);
            // With the water at 33, every lily stays between 30.4 and 32.
            Assert.All(Lilies, y => Assert.InRange(y, 30.4f, 32f));

            // Data that is ready before ZoneSystem exists waits for it, rather than being dropped.
            var zones = ZoneSystem.instance;
            ZoneSystem.instance = null;
            var late = new[] { Matrix4x4.Translate(new Vector3(27f, 27f, -5f)) };
            var renderer = new InstanceRenderer { m_material = new Material("clutter_waterlilies") };
            renderer.OnEnable();
            // late is the same array the renderer holds, so the mod's writes show up in late[0].
            renderer.SetInstances(late);
            // This frame runs with no ZoneSystem; the next one, after it is back, places the
            // waiting data.
            FrameAt(0.25f);
            ZoneSystem.instance = zones;
            FrameAt(0.25f);
            Assert.InRange(late[0][1, 3], 30.4f, 32f);
        }

        [Fact]
        public void CattailsSinkOnceByDepth()
        {
            FrameAt(0.25f);
            // After a peak and then a trough, each cattail has been lowered only once: the one at
            // 29.8 not at all, the one at 29.075 by 0.55 m and the one at 28 by 1.1 m.
            FrameAt(0.75f);
            Assert.Equal(new[] { 29.8f, 28.525f, 26.9f }, Cattails.Select(y => MathF.Round(y, 3)));
        }

        [Fact]
        public void SwampWaterSlowsWalkingButNeverSpeedsItUp()
        {
            // In swamp at z 10, the game's factor of 0.9 alone would give 3.6, so the expected 3.2
            // is the mod's extra slowing.
            Assert.Equal(3.2f, World.SwampSpeed(), 0.001f);

            World.Character.transform.position = new UnityEngine.Vector3(28f, 28f, -10f);
            // At z −10 the ground is meadow, and at x 30 the ground stands at 30; in both places
            // only the game's 4 × 0.9 = 3.6 is expected.
            Assert.Equal(3.6f, World.SwampSpeed(), 0.001f);
            World.Character.transform.position = new UnityEngine.Vector3(30f, 30f, 10f);
            Assert.Equal(3.6f, World.SwampSpeed(), 0.001f);
            World.Character.transform.position = new UnityEngine.Vector3(28f, 28f, 10f);

            World.Character.m_liquidSpeedFactor = 0.5f;
            // With the game's own factor at 0.5, speed is 4 × 0.5 = 2; the mod does not lift it
            // back up.
            Assert.Equal(2f, World.SwampSpeed(), 0.001f);
            World.Character.m_liquidSpeedFactor = 0.9f;
        }

        [Fact]
        public void InfoPrintsTheTidesState()
        {
            FrameAt(0.25f);
            var output = Console("tides_info");
            // Period 0.5175 with the speed at 1, amplitude clamped to 3, and at the quarter-period
            // peak an offset of 3 over a base of 30.
            Assert.Contains("period 0.5175 days, amplitude 3 m, base 30 m, offset 3 m, water at 33 m", output);
            Assert.Contains("Seasons found, Seasonality found", output);
        }

        [Fact]
        public void DiagSwitchesTheLogsAndExplainsAWrongArgument()
        {
            // Each flag starts off, so one switch each turns all three on.
            Console("tides_diag tides");
            Console("tides_diag vegetation");
            Console("tides_diag swamp");
            Assert.True(Diagnostics.DebugTidesEnabled && TideSystem._debugTidesEnabled);
            Assert.True(Diagnostics.DebugVegetationEnabled && Diagnostics.DebugSwampMovementEnabled);

            World.ZNet.m_netTime = 0;
            // One frame at time 0 is expected to leave TideSystem's own flag off again, while the
            // Diagnostics flag is not checked.
            World.ZNet.Update();
            Assert.False(TideSystem._debugTidesEnabled);

            Console("tides_diag off");
            Assert.False(Diagnostics.DebugTidesEnabled || Diagnostics.DebugVegetationEnabled || Diagnostics.DebugSwampMovementEnabled);

            // Both no argument and an unknown one print the usage and leave every flag off.
            Assert.Contains("Usage", Console("tides_diag"));
            Assert.Contains("Usage", Console("tides_diag everything"));
            Assert.False(Diagnostics.DebugTidesEnabled || Diagnostics.DebugVegetationEnabled || Diagnostics.DebugSwampMovementEnabled);
        }

        [Fact]
        public void DebugCommandsRaiseLiliesAndCattails()
        {
            FrameAt(0.75f);
            var lilies = Lilies;
            var cattails = Cattails;

            Console("tides_debug_lily");
            Console("tides_debug_cattail");
            Assert.Equal(lilies.Select(y => y + 2f), Lilies);
            // Each debug command adds exactly 2 m to every instance of its kind.
            Assert.Equal(cattails.Select(y => y + 2f), Cattails);

            FrameAt(0.75f);
            // The next frame puts the lilies back where the tide places them, but the cattails
            // keep the raise, so the loop below takes the 2 m off by hand.
            Assert.Equal(lilies, Lilies);
            for (int i = 0; i < World.Cattails.Length; i++)
                World.Cattails[i][1, 3] -= 2f;
        }
    }
}
