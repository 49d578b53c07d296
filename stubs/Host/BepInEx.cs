/*
 * Stand-in for the BepInEx plugin loader: plugin attributes, a plain config file on disk for each
 * plugin, and the chainloader that finds [BepInPlugin] classes, loads them after the plugins they
 * depend on, gives each its ConfigFile, calls Awake on each and then Start, as Unity would.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    public class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }

        /// <summary>
        /// Name and Version are dropped here, whereas BepInEx's BepInPlugin keeps them as
        /// properties.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version) => this.GUID = GUID;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        public string DependencyGUID { get; }

        /// <summary>
        /// Flags is ignored, and Load below skips a dependency that is not among the types without
        /// failing; BepInEx does not load a plugin whose hard dependency is missing.
        /// </summary>
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) =>
            this.DependencyGUID = DependencyGUID;
    }

    public class PluginInfo
    {
        public BaseUnityPlugin Instance { get; set; }
    }
}

namespace BepInEx.Configuration
{
    /// <summary>
    /// "[Section]" lines and "Key = Value" lines, with "# description" comments; a value found in
    /// the file when an entry is bound wins over its default, and the file is written again on each
    /// bind and change.
    /// </summary>
    public class ConfigFile
    {
        private readonly string _path;
        private readonly Dictionary<string, string> _fromDisk = new();
        private readonly List<(string Section, string Key, string Description, Func<object> Value)> _entries = new();

        public ConfigFile(string path)
        {
            _path = path;
            var section = "";
            foreach (var line in File.Exists(path) ? File.ReadAllLines(path) : Array.Empty<string>())
            {
                var text = line.Trim();
                var equals = text.IndexOf('=');
                if (text.StartsWith("["))
                    section = text.Trim('[', ']');
                else if (equals > 0 && !text.StartsWith("#"))
                    _fromDisk[section + "." + text[..equals].Trim()] = text[(equals + 1)..].Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T>(this, _fromDisk.TryGetValue(section + "." + key, out var text)
                ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture)
                : defaultValue);
            _entries.Add((section, key, description, () => entry.Value));
            Save();
            return entry;
        }

        internal void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
            File.WriteAllLines(_path, _entries.GroupBy(e => e.Section).SelectMany(g => g
                .SelectMany(e => new[] { "", "# " + e.Description,
                    $"{e.Key} = {Convert.ToString(e.Value(), CultureInfo.InvariantCulture)}" })
                .Prepend($"[{g.Key}]")));
        }
    }

    public class ConfigEntry<T>
    {
        private readonly ConfigFile _file;
        private T _value;

        internal ConfigEntry(ConfigFile file, T value)
        {
            _file = file;
            _value = value;
        }

        public event EventHandler SettingChanged;

        public T Value
        {
            get => _value;
            set
            {
                if (Equals(_value, value)) return;
                _value = value;
                _file.Save();
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new();

        /// <summary>Loads the [BepInPlugin] classes among types, with their configs in configDir.</summary>
        public static void Load(string configDir, IEnumerable<Type> types)
        {
            var plugins = types.Where(t => t.GetCustomAttribute<BepInPlugin>() != null)
                .ToDictionary(t => t.GetCustomAttribute<BepInPlugin>().GUID);
            var loaded = new List<BaseUnityPlugin>();
            foreach (var guid in plugins.Keys)
                Load(guid, plugins, configDir, loaded);
            foreach (var plugin in loaded)
                Call(plugin, "Start");
        }

        private static void Load(string guid, Dictionary<string, Type> plugins, string configDir, List<BaseUnityPlugin> loaded)
        {
            if (PluginInfos.ContainsKey(guid) || !plugins.TryGetValue(guid, out var type)) return;
            foreach (var dependency in type.GetCustomAttributes<BepInDependency>())
                Load(dependency.DependencyGUID, plugins, configDir, loaded);
            // The plugin is made with Activator rather than added as a component, and Config is
            // set only after its constructor has run; in BepInEx the BaseUnityPlugin constructor
            // creates Config itself.
            var plugin = (BaseUnityPlugin)Activator.CreateInstance(type, true);
            plugin.Config = new ConfigFile(Path.Combine(configDir, guid + ".cfg"));
            PluginInfos[guid] = new PluginInfo { Instance = plugin };
            loaded.Add(plugin);
            Call(plugin, "Awake");
        }

        private static void Call(BaseUnityPlugin plugin, string method) =>
            plugin.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(plugin, null);
    }
}
