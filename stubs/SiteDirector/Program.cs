// Stand-in for the SiteDirector game: its mod loader and a short run of the supply fleet.
using System.Reflection;
using System.Runtime.Loader;
using SiteDirector.Autoload;
using SiteDirector.ModSDK;
using SiteDirector.Render3D;

namespace SiteDirector;

/// <summary>Loads the mods in a folder as the game does, plays 30 seconds of game time, unloads them.</summary>
public static class Program
{
    public static void Main(string[] args)
    {
        string modsFolder = Path.GetFullPath(args[0]);
        var mods = new List<IMod>();
        foreach (string dll in Directory.GetFiles(modsFolder, "*.dll"))
        {
            Assembly assembly = new AssemblyLoadContext(Path.GetFileName(dll)).LoadFromAssemblyPath(dll);
            foreach (Type type in assembly.GetExportedTypes())
            {
                if (!typeof(IMod).IsAssignableFrom(type) || type.IsAbstract)
                    continue;
                var mod = (IMod)Activator.CreateInstance(type)!;
                mod.OnLoad(new ModContext { GameVersion = "stand-in", ApiVersion = 1, ModRootPath = modsFolder });
                Console.WriteLine($"loaded mod {mod.ModId}");
                mods.Add(mod);
            }
        }

        var state = new GameState();
        for (int second = 1; second <= 30; second++)
        {
            int supplies = state.Supplies;
            state.TickSupplyFleet(1f);
            string trips = string.Join(", ", state.SupplyTrips.Select(t => t.Duration));
            Console.WriteLine($"t={second}s supply timer={state.SupplyTripTimer} materials timer={state.MatsTripTimer} trips=[{trips}]");
            if (state.Supplies != supplies)
                Console.WriteLine($"  delivery: supplies={state.Supplies} materials={state.Materials}");
        }

        foreach (LogisticsKind kind in Enum.GetValues<LogisticsKind>())
            Console.WriteLine($"TruckLoad({kind})={LogisticsMeta.TruckLoad(kind)}");
        Console.WriteLine($"GateTruck3D speed={new GateTruck3D().Speed}");

        foreach (IMod mod in mods)
            mod.OnUnload();
    }
}
