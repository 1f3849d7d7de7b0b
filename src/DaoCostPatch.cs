/*
 * Harmony postfix on the CardInfo.BloodCost getter. In Ascension runs it adds
 * DaoProgress.SacrificeBonus to every card's blood cost except the card named Squirrel. For
 * example, with a bonus of 1 a two-blood card costs three.
 */
using DiskCardGame;
using HarmonyLib;

namespace DaoTrinityBoss;

/// <summary>
/// 祭祀加价：挑战模式里在 CardInfo.BloodCost 这一个属性上统一加上 DaoProgress.SacrificeBonus。
/// </summary>
[HarmonyPatch]
public static class DaoCostPatch
{
    [HarmonyPatch(typeof(CardInfo), "get_BloodCost")]
    [HarmonyPostfix]
    public static void BloodCost(CardInfo __instance, ref int __result)
    {
        if (!SaveFile.IsAscension || DaoProgress.SacrificeBonus <= 0 || __instance == null) return;
        // 松鼠的血价保持不变
        if (__instance.name == "Squirrel") return;
        __result += DaoProgress.SacrificeBonus;
    }
}
