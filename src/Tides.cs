/*
 * Plugin entry point that wires the mod together when it loads. It registers four debug console
 * commands, checks whether two optional seasonal mods are present, and sets up localizations and
 * config entries. It then copies the config into the tide system and subscribes to config changes.
 * Finally it applies every Harmony patch in the assembly and passes the same Harmony instance to
 * the Seasonality bridge. ApplyConfigModifications reads the config entries, so it runs only after
 * CreateConfigValues has created them.
 */
using BepInEx;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace Tides
{
    /// <summary>
    /// Jotunn requires every peer to run this mod with versions matching down to the minor number.
    /// The two seasonal mods are soft dependencies: they affect load order only when they are
    /// installed.
    /// </summary>
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [BepInDependency("shudnal.Seasons", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("RustyMods.Seasonality", BepInDependency.DependencyFlags.SoftDependency)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    internal class Tides : BaseUnityPlugin
    {
        public const string PluginGUID = "com.bridanor.Tides";
        public const string PluginName = "Tides";
        public const string PluginVersion = "1.3.2";

        public static CustomLocalization Localization = LocalizationManager.Instance.GetLocalization();
        
        private void Awake()
        {
            // Jotunn comes with its own Logger class to provide a consistent Log style for all mods using it
            Jotunn.Logger.LogInfo("Tides has landed");

            // Create and register custom commands

            CommandManager.Instance.AddConsoleCommand(new Commands.TidesInfoCommand());
            CommandManager.Instance.AddConsoleCommand(new Commands.TidesDiagCommand());
            CommandManager.Instance.AddConsoleCommand(new Commands.TidesDebugLilyCommand());
            CommandManager.Instance.AddConsoleCommand(new Commands.TidesDebugCattailCommand());

            // Check if mods are enabled
            Compatibility.SeasonsCompat.CheckForCompatibility();
            Compatibility.SeasonalityCompat.CheckForCompatibility();
            
            Core.TidesConfig.SetupLocalizations();
            
            Core.TidesConfig.CreateConfigValues(Config);
            Systems.TideSystem.ApplyConfigModifications();
            Core.TidesConfig.RegisterChangeCallbacks();
            
            // The Harmony id is the plugin GUID, and PatchAll applies each [HarmonyPatch] class in
            // this assembly.
            var harmony = new Harmony(PluginGUID);
            harmony.PatchAll();
            
            // Initialize Seasonality compatibility with Harmony
            Compatibility.SeasonalityCompat.Initialize(harmony);
        }
    }
}
