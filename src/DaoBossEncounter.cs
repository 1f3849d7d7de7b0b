/*
 * Builds the boss's encounter blueprint once at startup and stores it in Current. The sequencer
 * and the opponent read it when they set up a battle. Eight single-card turns are added in order,
 * and DuplicateTurns(1) repeats that set.
 */
using DiskCardGame;
using InscryptionAPI.Encounters;
using UnityEngine;

namespace DaoTrinityBoss;

/// <summary>
/// 天道的对局底盘：八个回合的出牌，再整体复制一遍。
/// </summary>
public static class DaoBossEncounter
{
    public static EncounterBlueprintData Current;

    public static void Initialize()
    {
        Current = EncounterManager.New("DaoTrinityEncounter");
        Current.SetDifficulty(0, 20);

        Current.AddTurn(EncounterManager.CreateTurn("Opossum"));
        Current.AddTurn(EncounterManager.CreateTurn("Coyote"));
        Current.AddTurn(EncounterManager.CreateTurn("Sparrow"));
        Current.AddTurn(EncounterManager.CreateTurn("Wolf"));
        Current.AddTurn(EncounterManager.CreateTurn("Bullfrog"));
        Current.AddTurn(EncounterManager.CreateTurn("Bonehound"));
        Current.AddTurn(EncounterManager.CreateTurn("Raven"));
        Current.AddTurn(EncounterManager.CreateTurn("Grizzly"));

        Current.DuplicateTurns(1);
    }
}
