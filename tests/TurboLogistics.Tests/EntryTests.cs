using SiteDirector.Autoload;
using SiteDirector.ModSDK;
using SiteDirector.Render3D;
using Xunit;

namespace TurboLogistics.Tests;

/// <summary>Loads the mod once for the run, as the game does: patches are process-wide.</summary>
public sealed class LoadedMod
{
    public LoadedMod()
    {
        ModRoot = Directory.CreateTempSubdirectory("turbo-logistics-").FullName;
        Mod = new Entry();
        Mod.OnLoad(new ModContext { GameVersion = "test", ApiVersion = 1, ModRootPath = ModRoot });
    }

    public Entry Mod { get; }

    public string ModRoot { get; }

    public string[] LogLines() => File.ReadAllLines(Path.Combine(ModRoot, "turbo-log.txt"));
}

/// <summary>Each job of the mod, through the game's own types once the mod is loaded.</summary>
public sealed class EntryTests : IClassFixture<LoadedMod>
{
    private readonly LoadedMod _loaded;

    public EntryTests(LoadedMod loaded)
    {
        _loaded = loaded;
    }

    [Fact]
    public void LoadLogsEveryStepAndUnloadIsLogged()
    {
        string[] lines = _loaded.LogLines();
        Assert.Contains(lines, l => l.Contains("OnLoad: game=test api=1"));
        Assert.Contains(lines, l => l.EndsWith("0Harmony loaded from embedded resource"));
        Assert.Equal(4, lines.Count(l => l.Contains("patch ok: ")));
        Assert.Contains(lines, l => l.Contains("selfcheck TruckLoad(Materials)=64") && l.EndsWith("(ok)"));
        Assert.Contains(lines, l => l.EndsWith("all patches applied"));

        _loaded.Mod.OnUnload();
        Assert.EndsWith("OnUnload", _loaded.LogLines().Last());
    }

    [Fact]
    public void SupplyFleetTimersAndTripsAreCapped()
    {
        var state = new GameState();
        state.TickSupplyFleet(1f);
        Assert.Equal(5f, state.SupplyTripTimer);
        Assert.Equal(8f, state.MatsTripTimer);
        state.TickSupplyFleet(1f);
        Assert.Equal(4f, state.SupplyTripTimer);

        for (int i = 0; i < 4; i++)
            state.TickSupplyFleet(1f);
        Assert.Equal(3f, Assert.Single(state.SupplyTrips).Duration);
    }

    [Fact]
    public void TruckLoadsAreDoubled()
    {
        Assert.Equal(48, LogisticsMeta.TruckLoad(LogisticsKind.Medical));
        Assert.Equal(28, LogisticsMeta.TruckLoad(LogisticsKind.Components));
        Assert.Equal(64, LogisticsMeta.TruckLoad(LogisticsKind.Materials));
        Assert.Equal(44, LogisticsMeta.TruckLoad(LogisticsKind.Rations));
    }

    [Fact]
    public void DeliveryBringsFourTimesTheGoods()
    {
        var state = new GameState();
        state.DeliverLogistics();
        Assert.Equal(96, state.Supplies);
        Assert.Equal(560, state.Materials);
    }

    [Fact]
    public void GateTruckRunsThreeTimesAsFast()
    {
        Assert.Equal(12.6f, new GateTruck3D().Speed);
    }
}
