/*
 * Battle sequencer registered for the Dao boss. It links the boss type to a custom defeat story
 * event and gives every battle it builds the Dao blueprint. After each player turn it increments
 * the phase turn counter in DaoProgress and passes it to DaoPhases.TurnEnd.
 */
using DiskCardGame;
using InscryptionAPI.Encounters;
using InscryptionAPI.Guid;
using System.Collections;

namespace DaoTrinityBoss;

/// <summary>
/// 天道挂上去的自定义战斗序列器。
/// </summary>
public class DaoBossSequencer : Part1BossBattleSequencer
{
    /// <summary>
    /// Both values are set in static initializers, so the first read of DaoBossSequencer.ID, as in
    /// DaoBossOpponent.Initialize, performs the registration.
    /// </summary>
    public static readonly string ID = SpecialSequenceManager.Add("DaoTrinityBoss", "DaoTrinitySequencer", typeof(DaoBossSequencer)).Id;
    public static readonly StoryEvent DefeatedEvent = GuidManager.GetEnumValue<StoryEvent>("DaoTrinityBoss", "DaoTrinityBossDefeated");

    public override Opponent.Type BossType => DaoBossOpponent.ID;
    protected override StoryEvent DefeatedStoryEvent => DefeatedEvent;

    /// <summary>把对局的蓝图换成天道自己的</summary>
    public override EncounterData BuildCustomEncounter(CardBattleNodeData nodeData)
    {
        EncounterData data = base.BuildCustomEncounter(nodeData);
        data.Blueprint = DaoBossEncounter.Current;
        return data;
    }

    public override bool RespondsToTurnEnd(bool playerTurn) => playerTurn;

    public override IEnumerator OnTurnEnd(bool playerTurn)
    {
        if (!playerTurn) yield break;
        DaoProgress.TurnsInPhase++;
        yield return DaoPhases.TurnEnd(DaoProgress.PhaseIndex, DaoProgress.TurnsInPhase);
    }
}
