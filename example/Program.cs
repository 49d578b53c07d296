/*
 * Starts the world with the Tides plugin (and, when asked, a seasonal mod's stand-in), then reads
 * lines: a line naming a console command runs it, any other line lets 120 seconds of world time
 * pass one ZNet.Update frame a second. After each line it prints the world's heights and speed.
 * Usage: Example [--seasons FREEZE_0_TO_1] [--seasonality frozen|thawed]
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Jotunn.Managers;
using SeasonalMods;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var plugins = Assembly.Load("Tides").GetTypes().ToList();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--seasons")
                {
                    Seasons.WaterFreezeStatus = float.Parse(args[i + 1], CultureInfo.InvariantCulture);
                    plugins.Add(typeof(Seasons));
                }
                else if (args[i] == "--seasonality")
                {
                    Seasonality.StartFrozen = args[i + 1] == "frozen";
                    plugins.Add(typeof(Seasonality));
                }
            }

            var world = new World("BepInEx/config", plugins);
            world.ZNet.Start();
            Console.WriteLine(world.Report());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (!CommandManager.Instance.RunCommand(line))
                    world.Pass(120);
                Console.WriteLine(world.Report());
            }

            world.ZNet.OnDestroy();
        }
    }
}
