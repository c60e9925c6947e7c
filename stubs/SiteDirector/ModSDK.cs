// Stand-in for the SiteDirector game: the mod interface its mod loader calls.
namespace SiteDirector.ModSDK;

/// <summary>A mod the game loads: created by the mod loader, which then calls OnLoad.</summary>
public interface IMod
{
    string ModId { get; }

    void OnLoad(ModContext ctx);

    void OnUnload();
}

/// <summary>What the game tells a mod when it loads it.</summary>
public sealed class ModContext
{
    public string GameVersion { get; init; } = "";

    public int ApiVersion { get; init; }

    /// <summary>The mod's folder.</summary>
    public string ModRootPath { get; init; } = "";
}
