/*
 * Runs when the host loads the mod. It first points the logger at the mod folder, then loads the
 * embedded Harmony assembly, then applies the patches. Harmony is loaded before Patches.Apply so
 * that HarmonyLib can resolve in this load context when Apply runs. Any exception from these steps
 * is written to the log and not rethrown, so a failed patch setup never stops the game.
 */
using System.Reflection;
using System.Runtime.Loader;
using SiteDirector.ModSDK;

namespace TurboLogistics;

/// <summary>SiteDirector Mod：运输加速。</summary>
public sealed class Entry : IMod
{
    public string ModId => "turbo-logistics";

    public void OnLoad(ModContext ctx)
    {
        // This is set before the first Write so the OnLoad line already lands in the mod folder. A
        // null ctx leaves it null, and the log then goes to the temp directory.
        Log.ModRoot = ctx?.ModRootPath;
        Log.Write($"OnLoad: game={ctx?.GameVersion ?? "?"} api={ctx?.ApiVersion ?? 0} root={ctx?.ModRootPath ?? "?"}");
        try
        {
            Hook.EnsureHarmonyLoaded();
            Log.Write("0Harmony loaded from embedded resource");
            Patches.Apply();
            Log.Write("all patches applied");
        }
        catch (Exception ex)
        {
            Log.Write("FAILED: " + ex);
        }
    }

    public void OnUnload() => Log.Write("OnUnload");
}

/// <summary>把内嵌的 0Harmony.dll 推进宿主的 AssemblyLoadContext。</summary>
internal static class Hook
{
    private const string ResourceName = "TurboLogistics.0Harmony.dll";

    public static void EnsureHarmonyLoaded()
    {
        Assembly self = typeof(Entry).Assembly;
        // Uses the default context if the mod assembly reports no load context of its own.
        var alc = AssemblyLoadContext.GetLoadContext(self) ?? AssemblyLoadContext.Default;
        using Stream s = self.GetManifestResourceStream(ResourceName)
                         ?? throw new InvalidOperationException("embedded 0Harmony.dll not found");
        alc.LoadFromStream(s);
    }
}
