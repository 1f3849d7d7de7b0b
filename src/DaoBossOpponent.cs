/*
 * Defines the boss opponent that fills the first three region boss slots. Initialize registers it
 * with its sequencer and node icons and rewrites those regions' boss lists. IntroSequence starts
 * the boss state in DaoProgress from the run's region tier, shows the mask, speaks the matching
 * intro and begins the current phase. StartNewPhaseSequence advances DaoProgress and begins the
 * next phase. ApplyTurnPlan rebuilds the opponent's queued turns from DaoBossEncounter.Current.
 */
using DiskCardGame;
using InscryptionAPI.Encounters;
using InscryptionAPI.Regions;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace DaoTrinityBoss;

/// <summary>天道首领对手。</summary>
public class DaoBossOpponent : Part1BossOpponent
{
    public static Opponent.Type ID;

    protected override string DefeatedPlayerDialogue => DaoDialogue.First("defeat_player");
    public override int StartingLives => 2;

    protected override IEnumerator StartNewPhaseSequence()
    {
        yield return base.StartNewPhaseSequence();

        // The new phase's setup runs only when AdvancePhase returns true. Otherwise only the base
        // transition plays.
        if (DaoProgress.AdvancePhase())
            yield return DaoPhases.BeginPhase(this, DaoProgress.PhaseIndex);
    }

    public static void Initialize()
    {
        string[] iconNames = { "node_yangmei.png", "node_shichen.png", "node_hongjun.png" };
        var icons = new List<Texture2D>();
        for (int i = 0; i < iconNames.Length; i++)
        {
            Texture2D icon = DaoArt.Load(Path.Combine("art", iconNames[i]));
            // Icon files that are missing are skipped, so the list can hold fewer than three
            // textures.
            if (icon != null) icons.Add(icon);
        }

        ID = OpponentManager.Add("DaoTrinityBoss", "DaoTrinity", DaoBossSequencer.ID, typeof(DaoBossOpponent), icons).Id;

        // 三个基础区域的首领都换成天道。
        for (int i = 0; i < DaoProgress.NormalBossCount && i < RegionManager.BaseGameRegions.Count; i++)
        {
            RegionData region = RegionManager.BaseGameRegions[i];
            if (region.bosses == null) region.bosses = new List<Opponent.Type>();
            region.bosses.Clear();
            region.bosses.Add(ID);
        }
    }

    public override IEnumerator IntroSequence(EncounterData encounterData)
    {
        // This must run before the steps below, because they read PhaseIndex and BossIndex.
        // Without a run the tier defaults to 0.
        DaoProgress.BeginBoss(RunState.Run != null ? RunState.Run.regionTier : 0);

        yield return base.IntroSequence(encounterData);
        DaoBossVisual.Show(DaoProgress.PhaseIndex);
        // BossIndex is zero-based, so index 0 plays the "intro1" lines.
        yield return DaoDialogue.Say("intro" + (DaoProgress.BossIndex + 1));
        yield return DaoPhases.BeginPhase(this, DaoProgress.PhaseIndex);
    }

    public override IEnumerator OutroSequence(bool wasDefeated)
    {
        // The mask, its 3D view and the backdrop are removed before the base outro plays.
        DaoBossVisual.Hide();
        yield return base.OutroSequence(wasDefeated);
    }

    /// <summary>按天道的蓝图重建出牌计划，并排上新牌</summary>
    public IEnumerator ApplyTurnPlan()
    {
        if (DaoBossEncounter.Current == null) yield break;
        Blueprint = DaoBossEncounter.Current;

        // Difficulty is the run's modifier, plus the battle node's difficulty when a node is
        // available.
        int difficulty = RunState.Run.DifficultyModifier;
        if (TurnManager.Instance != null && TurnManager.Instance.BattleNodeData != null)
            difficulty += TurnManager.Instance.BattleNodeData.difficulty;

        var plan = EncounterBuilder.BuildOpponentTurnPlan(Blueprint, difficulty, false);
        ReplaceAndAppendTurnPlan(plan);
        yield return QueueNewCards(true, true);
        yield return new WaitForSeconds(0.4f);
    }
}
