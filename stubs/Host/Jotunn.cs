/*
 * Stand-in for the Jotunn modding library: its GUID, a logger that writes to standard output,
 * console commands (CommandManager.RunCommand plays the game console's part and runs a typed
 * line), English localizations and the network-compatibility attribute, which is only recorded.
 */
using System;
using System.Collections.Generic;

namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }

    public static class Logger
    {
        public static void LogInfo(object data) => Console.WriteLine("[Info   : Tides] " + data);
        public static void LogWarning(object data) => Console.WriteLine("[Warning: Tides] " + data);
        public static void LogError(object data) => Console.WriteLine("[Error  : Tides] " + data);
    }
}

namespace Jotunn.Entities
{
    public abstract class ConsoleCommand
    {
        public abstract string Name { get; }
        public abstract string Help { get; }
        public abstract void Run(string[] args);
    }

    /// <summary>Texts by language and key; the game runs in English here.</summary>
    public class CustomLocalization
    {
        private readonly Dictionary<string, Dictionary<string, string>> _texts = new();

        public void AddTranslation(string language, Dictionary<string, string> texts)
        {
            if (!_texts.TryGetValue(language, out var known))
                _texts[language] = known = new Dictionary<string, string>();
            foreach (var text in texts)
                known[text.Key] = text.Value;
        }

        /// <summary>The English text of a "$key" token, or the token itself when there is none.</summary>
        public string TryTranslate(string word) =>
            _texts.TryGetValue("English", out var texts) && texts.TryGetValue(word.TrimStart('$'), out var text) ? text : word;
    }
}

namespace Jotunn.Managers
{
    using Jotunn.Entities;

    public class CommandManager
    {
        public static CommandManager Instance { get; } = new();

        public List<ConsoleCommand> CustomCommands { get; } = new();

        public void AddConsoleCommand(ConsoleCommand command) => CustomCommands.Add(command);

        /// <summary>Runs the command named by the line's first word with the rest as arguments; false when none has that name.</summary>
        public bool RunCommand(string line)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var command = CustomCommands.Find(c => words.Length > 0 && c.Name == words[0]);
            command?.Run(words[1..]);
            return command != null;
        }
    }

    public class LocalizationManager
    {
        public static LocalizationManager Instance { get; } = new();

        public CustomLocalization GetLocalization() => new();
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel { EveryoneMustHaveMod }

    public enum VersionStrictness { Minor }

    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibility : Attribute
    {
        public NetworkCompatibility(CompatibilityLevel level, VersionStrictness version)
        {
        }
    }
}

// The mod imports these two namespaces but calls nothing from them; each holds one empty type so
// that the imports resolve.
namespace Jotunn.Configs
{
    internal static class Namespace
    {
    }
}

namespace Jotunn.Extensions
{
    internal static class Namespace
    {
    }
}
