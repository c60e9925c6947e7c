/*
 * Apply looks up three private GameState fields and four target methods by name. It patches each
 * target it finds and logs each one it misses, so a mismatch with the game turns off only that
 * single patch. The postfix reads and writes game state through FieldRefs cached in static fields,
 * so Apply must run before the first TickSupplyFleet call. A ref that stayed null just skips its
 * clamp. Apply ends by calling the patched TruckLoad once and logging whether the prefix took
 * effect.
 */
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using SiteDirector.Autoload;
using SiteDirector.Render3D;

namespace TurboLogistics;

/// <summary>
/// 运输加速。
///
/// 1. <c>GameState.TickSupplyFleet</c> 的 Postfix 每帧把发车计时器与在途时长压到上限。
/// 2. <c>LogisticsMeta.TruckLoad(kind)</c> 的 Prefix 按货物种类返回固定车载量。
/// 3. <c>GameState.DeliverLogistics</c> 中的常量 24/140 → 96/560。
/// 4. 卸车车 <c>GateTruck3D</c> 构造函数中的速度 4.2 → 12.6。
/// </summary>
internal static class Patches
{
    private const float SupplyMaxSeconds = 5f;   // 发车间隔上限
    private const float MatsMaxSeconds = 8f;     // 建材间隔上限
    private const float TripMaxSeconds = 3f;     // 在途时长上限

    /// <summary>
    /// Each stays null when TryField could not resolve its field, and every use checks for null
    /// first.
    /// </summary>
    private static AccessTools.FieldRef<GameState, float>? _supplyTimer;
    private static AccessTools.FieldRef<GameState, float>? _matsTimer;
    private static AccessTools.FieldRef<GameState, List<GameState.SupplyTrip>>? _trips;

    public static void Apply()
    {
        var harmony = new Harmony("council.turbo-logistics");

        _supplyTimer = TryField<GameState, float>("_supplyTripTimer", "发车计时器");
        _matsTimer = TryField<GameState, float>("_matsTripTimer", "建材计时器");
        _trips = TryField<GameState, List<GameState.SupplyTrip>>("_supplyTrips", "在途车列表");

        // 1) TickSupplyFleet：每帧把计时器和在途时长压到上限。
        MethodInfo? tick = AccessTools.Method(typeof(GameState), "TickSupplyFleet", new[] { typeof(float) });
        if (tick == null)
        {
            Log.Write("patch: TickSupplyFleet not found");
        }
        else
        {
            harmony.Patch(tick, postfix: new HarmonyMethod(typeof(Patches), nameof(TickSupplyFleetPostfix)));
            Log.Write($"patch ok: TickSupplyFleet (发车<={SupplyMaxSeconds}s/{MatsMaxSeconds}s, 在途<={TripMaxSeconds}s)");
        }

        // 2) TruckLoad：按货物种类取对应容量。
        MethodInfo? truckLoad = AccessTools.Method(typeof(LogisticsMeta), "TruckLoad", new[] { typeof(LogisticsKind) });
        if (truckLoad == null)
        {
            Log.Write("patch: TruckLoad not found");
        }
        else
        {
            harmony.Patch(truckLoad, prefix: new HarmonyMethod(typeof(Patches), nameof(TruckLoadPrefix)));
            Log.Write("patch ok: TruckLoad x2");
        }

        // 3) DeliverLogistics：常量 24/140 → 96/560。
        MethodInfo? deliver = AccessTools.Method(typeof(GameState), "DeliverLogistics");
        if (deliver == null)
        {
            Log.Write("patch: DeliverLogistics not found");
        }
        else
        {
            harmony.Patch(deliver,
                transpiler: new HarmonyMethod(typeof(Patches), nameof(DeliverLogisticsTranspiler)));
            Log.Write("patch ok: DeliverLogistics (24->96, 140->560)");
        }

        // 4) 卸车车场景层：4.2 m/s → 12.6 m/s（3 倍）。
        ConstructorInfo? truckCtor = AccessTools.Constructor(typeof(GateTruck3D));
        if (truckCtor == null)
        {
            Log.Write("patch: GateTruck3D ctor not found");
        }
        else
        {
            harmony.Patch(truckCtor,
                transpiler: new HarmonyMethod(typeof(Patches), nameof(TruckSpeedTranspiler)));
            Log.Write("patch ok: GateTruck3D speed 4.2->12.6");
        }

        // 自检：确认 TruckLoad 补丁生效，落进日志。
        try
        {
            // With the prefix active this returns 64, which meets the 48 threshold and logs
            // "(ok)".
            int loadMat = LogisticsMeta.TruckLoad(LogisticsKind.Materials);
            Log.Write($"selfcheck TruckLoad(Materials)={loadMat} {(loadMat >= 48 ? "(ok)" : "(patch not active!)")}");
        }
        catch (Exception ex)
        {
            Log.Write("selfcheck failed: " + ex.Message);
        }
    }

    /// <summary>
    /// Converts a failed field lookup into a logged note and a null result, so a renamed field
    /// disables only its own clamp instead of aborting Apply.
    /// </summary>
    private static AccessTools.FieldRef<T, F>? TryField<T, F>(string name, string label)
    {
        try
        {
            return AccessTools.FieldRefAccess<T, F>(name);
        }
        catch (Exception ex)
        {
            Log.Write($"note: 字段 {typeof(T).Name}.{name}（{label}）取不到：{ex.GetType().Name}");
            return null;
        }
    }

    /// <summary>
    /// Harmony passes the patched GameState as __instance. The clamps only lower values. For
    /// example, a supply timer at 12 becomes 5, while one at 3 stays 3. Errors are swallowed so the
    /// game's own tick still completes.
    /// </summary>
    private static void TickSupplyFleetPostfix(GameState __instance)
    {
        try
        {
            if (_supplyTimer != null && _supplyTimer(__instance) > SupplyMaxSeconds)
                _supplyTimer(__instance) = SupplyMaxSeconds;
            if (_matsTimer != null && _matsTimer(__instance) > MatsMaxSeconds)
                _matsTimer(__instance) = MatsMaxSeconds;

            if (_trips != null)
            {
                List<GameState.SupplyTrip>? trips = _trips(__instance);
                if (trips != null)
                {
                    for (int i = 0; i < trips.Count; i++)
                    {
                        GameState.SupplyTrip? t = trips[i];
                        // Null entries are skipped. A trip lasting 10 s becomes 3 s, and one
                        // lasting 2.5 s is left as is.
                        if (t != null && t.Duration > TripMaxSeconds)
                            t.Duration = TripMaxSeconds;
                    }
                }
            }
        }
        catch
        {
            // 压不到就算了，原生节拍照常跑。
        }
    }

    /// <summary>
    /// Returning false skips the original TruckLoad, so __result is the whole answer. For example,
    /// Materials gives 64, and any kind not listed gives 24.
    /// </summary>
    private static bool TruckLoadPrefix(LogisticsKind kind, ref int __result)
    {
        __result = kind switch
        {
            LogisticsKind.Medical => 48,
            LogisticsKind.Components => 28,
            LogisticsKind.Materials => 64,
            LogisticsKind.Rations => 44,
            _ => 24
        };
        return false;
    }

    // Ldc.I4.S 24 → Ldc.I4 96，Ldc.I4 140 → 560。
    private static IEnumerable<CodeInstruction> DeliverLogisticsTranspiler(IEnumerable<CodeInstruction> instructions)
    {
        foreach (CodeInstruction ci in instructions)
        {
            // The opcode is switched to Ldc_I4 so its boxed int operand matches the 4-byte form.
            // The continue stops the same instruction from being yielded twice.
            if (ci.opcode == OpCodes.Ldc_I4_S && ci.operand is sbyte b && b == 24)
            {
                // 把短形式改成 4 字节形式。
                ci.opcode = OpCodes.Ldc_I4;
                ci.operand = 96;
                yield return ci;
                continue;
            }
            else if (ci.opcode == OpCodes.Ldc_I4 && ci.operand is int i && i == 140)
            {
                ci.operand = 560;
            }
            yield return ci;
        }
    }

    // 速度常量 4.2 → 12.6。
    private static IEnumerable<CodeInstruction> TruckSpeedTranspiler(IEnumerable<CodeInstruction> instructions)
    {
        foreach (CodeInstruction ci in instructions)
        {
            // A tolerance is used because this compares floats. Every 4.2 literal in the
            // constructor becomes 12.6, which is three times as fast.
            if (ci.opcode == OpCodes.Ldc_R4 && ci.operand is float f && Math.Abs(f - 4.2f) < 1e-3f)
                ci.operand = 12.6f;
            yield return ci;
        }
    }
}
