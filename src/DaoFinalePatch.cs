/*
 * Harmony patches that turn the game's final boss in Ascension runs into the Dao finale. The boss
 * gets three lives and the Dao defeat line. Its intro, its phase change and the player upkeep are
 * each wrapped so the original coroutine runs first and the Dao dialogue and phases follow. Each
 * prefix returns a wrapper enumerator instead of the original and calls the original through
 * reflection, using callingOriginal so that call passes through its prefix.
 */
using DiskCardGame;
using HarmonyLib;
using System.Collections;
using System.Reflection;

namespace DaoTrinityBoss;

/// <summary>
/// 挑战模式里的原版终局首领改由天道的台词与阶段接管。
/// </summary>
[HarmonyPatch]
public static class DaoFinalePatch
{
    // Invoking __originalMethod runs the patched method, so the prefixes let that one call through.
    private static bool callingOriginal;

    /// <summary>
    /// Invoking a coroutine method only creates its enumerator, and the prefix is hit during that
    /// call, so the flag can be cleared in finally right away even though the body runs later.
    /// </summary>
    private static IEnumerator CallOriginal(MethodBase original, object self, object[] args)
    {
        callingOriginal = true;
        try { return original.Invoke(self, args) as IEnumerator; }
        finally { callingOriginal = false; }
    }

    private static bool IsFinale(LeshyBossOpponent instance)
    {
        return instance != null && SaveFile.IsAscension;
    }

    [HarmonyPatch(typeof(Part1BossOpponent), "get_StartingLives")]
    [HarmonyPostfix]
    public static void StartingLives(Part1BossOpponent __instance, ref int __result)
    {
        if (__instance is LeshyBossOpponent && SaveFile.IsAscension)
            __result = 3;
    }

    [HarmonyPatch(typeof(LeshyBossOpponent), "get_DefeatedPlayerDialogue")]
    [HarmonyPostfix]
    public static void DefeatedPlayerDialogue(LeshyBossOpponent __instance, ref string __result)
    {
        if (IsFinale(__instance))
            __result = DaoDialogue.First("defeat_player");
    }

    [HarmonyPatch(typeof(LeshyBossOpponent), "IntroSequence")]
    [HarmonyPrefix]
    public static bool Intro(LeshyBossOpponent __instance, EncounterData encounter, MethodBase __originalMethod, ref IEnumerator __result)
    {
        if (callingOriginal || !IsFinale(__instance)) return true;
        // Passing NormalBossCount as the tier puts DaoProgress in the slot after the regular
        // bosses.
        DaoProgress.BeginBoss(DaoProgress.NormalBossCount);
        __result = WrapIntro(__instance, encounter, __originalMethod);
        return false;
    }

    private static IEnumerator WrapIntro(LeshyBossOpponent self, EncounterData encounter, MethodBase original)
    {
        IEnumerator inner = CallOriginal(original, self, new object[] { encounter });
        // A null result from the reflected call is tolerated, and the Dao intro still plays.
        if (inner != null) yield return inner;
        yield return DaoDialogue.Say("intro4");
        yield return DaoPhases.BeginPhase(self, DaoProgress.PhaseIndex);
    }

    [HarmonyPatch(typeof(LeshyBossOpponent), "StartNewPhaseSequence")]
    [HarmonyPrefix]
    public static bool NewPhase(LeshyBossOpponent __instance, MethodBase __originalMethod, ref IEnumerator __result)
    {
        if (callingOriginal || !IsFinale(__instance)) return true;
        __result = WrapNewPhase(__instance, __originalMethod);
        return false;
    }

    private static IEnumerator WrapNewPhase(LeshyBossOpponent self, MethodBase original)
    {
        IEnumerator inner = CallOriginal(original, self, null);
        if (inner != null) yield return inner;
        if (DaoProgress.AdvancePhase())
            yield return DaoPhases.BeginPhase(self, DaoProgress.PhaseIndex);
    }

    [HarmonyPatch(typeof(LeshyBattleSequencer), "PlayerUpkeep")]
    [HarmonyPrefix]
    public static bool PlayerUpkeep(LeshyBattleSequencer __instance, MethodBase __originalMethod, ref IEnumerator __result)
    {
        // This patch is on the sequencer, not the boss, so it is gated on DaoProgress.IsFinale
        // instead of IsFinale(instance).
        if (callingOriginal || !SaveFile.IsAscension || !DaoProgress.IsFinale) return true;
        __result = WrapUpkeep(__instance, __originalMethod);
        return false;
    }

    private static IEnumerator WrapUpkeep(LeshyBattleSequencer self, MethodBase original)
    {
        IEnumerator inner = CallOriginal(original, self, null);
        if (inner != null) yield return inner;
        // The player's turn is counted after the original upkeep, like DaoBossSequencer.OnTurnEnd,
        // so phase turn logic sees the same counter for both bosses.
        DaoProgress.TurnsInPhase++;
        yield return DaoPhases.TurnEnd(DaoProgress.PhaseIndex, DaoProgress.TurnsInPhase);
    }
}
