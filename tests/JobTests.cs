/*
 * Checks the mod end to end after Game.Start: that loading registers its content, that the
 * regional boss runs its intro, phase change and outro, that challenge mode changes blood costs,
 * and that the final boss gets the finale phases only in challenge mode. Each test starts the game
 * again, so DaoProgress, the board and Game.Shown begin fresh. Every sequence is driven through
 * Game.Run before its effects are asserted.
 */
using System.Linq;
using DiskCardGame;
using InscryptionAPI.Masks;
using InscryptionAPI.Regions;
using UnityEngine;
using Xunit;

namespace DaoTrinityBoss.Tests;

public class JobTests
{
    [Fact]
    public void LoadingRegistersMasksClockEncounterAndRegionalBoss()
    {
        Game.Start();
        string[] masks = { "yangmei", "shichen", "hongjun", "tiandao", "pangu", "dadao", "hongmeng" };
        // Each mask must be listed under the DaoMask_ prefix and must also have a prefab lookup
        // for its model type; a name match alone does not pass.
        Assert.All(masks, m => Assert.Contains(MaskManager.CustomMasks, c => c.Name == "DaoMask_" + m && MaskManager.TypeToPrefabLookup.ContainsKey(c.ModelType)));
        // Phases 1 to 9 map through GetId to exactly seven distinct ids other than NoMask, so at
        // least two phases share an id or have no mask.
        Assert.Equal(7, Enumerable.Range(1, 9).Select(DaoMasks.GetId).Where(id => id != MaskManager.NoMask).Distinct().Count());

        CardInfo clock = CardLoader.GetCardByName("DaoTrinity_Clock");
        // The clock's name, attack 0 and health 10 are compared as one tuple.
        Assert.Equal(("时间舟", 0, 10), (clock.displayedName, clock.Attack, clock.Health));

        // The encounter has 16 turns, and the turn at index 8 opens with an Opossum.
        Assert.Equal(16, DaoBossEncounter.Current.turns.Count);
        Assert.Equal("Opossum", DaoBossEncounter.Current.turns[8][0].card.name);
        // Only the first three base regions are checked, and each must list the Dao boss as its
        // sole boss.
        Assert.All(RegionManager.BaseGameRegions.Take(3), r => Assert.Equal(new[] { DaoBossOpponent.ID }, r.bosses));
    }

    [Fact]
    public void RegionalBossRunsIntroPhasesAndOutro()
    {
        // Tier 1 is set up against region 1's boss, which starts at phase 3 with the shichen mask,
        // as asserted below.
        Game.Start(tier: 1);
        EncounterData encounter = TurnManager.Instance.SetupBattle(RegionManager.BaseGameRegions[1].bosses[0], new CardBattleNodeData { difficulty = 1 });
        var boss = Assert.IsType<DaoBossOpponent>(TurnManager.Instance.Opponent);

        Game.Run(boss.IntroSequence(encounter));
        // The first two shown lines must be the whole intro2 entry, in order.
        Assert.Equal(DaoDialogue.Lines["intro2"], Game.Shown.Take(2));
        Assert.Equal(3, DaoProgress.PhaseIndex);
        Assert.Equal("shichen", DaoMasks.CurrentName);
        Assert.NotNull(LeshyAnimationController.Instance.CurrentMask);
        // After the intro, exactly one card is queued, and it is an Opossum.
        Assert.Equal("Opossum", boss.Queue.Single().name);

        // The first life lost moves phase 3 to 4, which puts the clock on the boss side and adds a
        // backdrop.
        Game.Run(boss.TakeLife());
        Assert.Equal(4, DaoProgress.PhaseIndex);
        Assert.Contains(Game.BossSlots, s => s.Card != null && s.Card.Info.name == "DaoTrinity_Clock");
        Assert.NotNull(Object.FindObjectOfType<DaoBackdropFollower>());

        // The second life lost ends the fight: the mask is hidden rather than destroyed, while the
        // backdrop follower and the mask anchor are removed.
        Game.Run(boss.TakeLife());
        Assert.False(LeshyAnimationController.Instance.CurrentMask.activeSelf);
        Assert.Null(Object.FindObjectOfType<DaoBackdropFollower>());
        Assert.Null(Object.FindObjectOfType<DaoMaskAnchor>());
    }

    [Fact]
    public void ChallengeModeRaisesBloodCostButNotSquirrels()
    {
        Game.Start(challenge: true);
        DaoProgress.SacrificeBonus = 1;
        Assert.Equal(3, CardLoader.GetCardByName("Wolf").BloodCost);
        Assert.Equal(0, CardLoader.GetCardByName("Squirrel").BloodCost);

        SaveFile.IsAscension = false;
        Assert.Equal(2, CardLoader.GetCardByName("Wolf").BloodCost);
        SaveFile.IsAscension = true;
        DaoProgress.SacrificeBonus = 0;
        Assert.Equal(2, CardLoader.GetCardByName("Wolf").BloodCost);
    }

    [Fact]
    public void ChallengeFinalBossRunsTheFinalePhases()
    {
        Game.Start(challenge: true);
        EncounterData encounter = TurnManager.Instance.SetupBattle(Opponent.Type.LeshyBoss, new CardBattleNodeData());
        Opponent boss = TurnManager.Instance.Opponent;
        // In challenge mode the final boss has three lives, one more than outside it (see the last
        // test).
        Assert.Equal(3, boss.NumLives);

        Game.Run(boss.IntroSequence(encounter));
        // The boss's own intro still runs first and only once, and the intro4 lines follow it.
        Assert.Single(Game.Shown, "(the final boss's own intro)");
        Assert.Equal(DaoDialogue.Lines["intro4"], Game.Shown.Skip(1).Take(2));
        Assert.Equal((7, "pangu"), (DaoProgress.PhaseIndex, DaoMasks.CurrentName));

        // Phase 7 clears the player's board at its second turn.
        Game.Put(Game.PlayerSlots[0], "Wolf");
        Game.Run(TurnManager.Instance.SpecialSequencer.PlayerUpkeep());
        Assert.NotNull(Game.PlayerSlots[0].Card);
        // The first upkeep leaves the Wolf in place; only the second, with TurnsInPhase at 2,
        // clears the board.
        Game.Run(TurnManager.Instance.SpecialSequencer.PlayerUpkeep());
        Assert.Equal(2, DaoProgress.TurnsInPhase);
        Assert.Null(Game.PlayerSlots[0].Card);

        Game.Run(boss.TakeLife());
        // A lost life moves to phase 8 and resets the turn count to 0.
        Assert.Equal((8, 0), (DaoProgress.PhaseIndex, DaoProgress.TurnsInPhase));
        Game.Run(boss.TakeLife());
        Assert.Equal((9, "hongmeng"), (DaoProgress.PhaseIndex, DaoMasks.CurrentName));
    }

    [Fact]
    public void FinalBossOutsideChallengeModeIsLeftAlone()
    {
        Game.Start();
        EncounterData encounter = TurnManager.Instance.SetupBattle(Opponent.Type.LeshyBoss, new CardBattleNodeData());
        Opponent boss = TurnManager.Instance.Opponent;
        Assert.Equal(2, boss.NumLives);

        Game.Run(boss.IntroSequence(encounter));
        Game.Run(TurnManager.Instance.SpecialSequencer.PlayerUpkeep());
        // Outside challenge mode the mod shows no lines, and the phase state stays at its start
        // values (1, 0) even after an upkeep.
        Assert.Equal(new[] { "(the final boss's own intro)" }, Game.Shown);
        Assert.Equal((1, 0), (DaoProgress.PhaseIndex, DaoProgress.TurnsInPhase));
    }
}
