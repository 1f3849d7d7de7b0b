/*
 * Each test sets up a small board by hand, runs TurnEnd with a phase and a turn number, and then
 * checks the board, hand, deck, DaoProgress or GameFlowManager. The constructor restarts the game
 * for each test, so SacrificeBonus, DestroyedCards and the shown lines start empty. Most rules act
 * only on certain turns, so the paired calls first assert that an off turn changed nothing.
 */
using System.Linq;
using DiskCardGame;
using Xunit;

namespace DaoTrinityBoss.Tests;

/// <summary>DaoPhases.TurnEnd, one phase a test, on boards where each random pick has one candidate.</summary>
public class PhaseRuleTests
{
    public PhaseRuleTests() { Game.Start(); }

    /// <summary>
    /// Runs one phase's turn-end sequence to its end, passing the phase and turn straight through.
    /// </summary>
    private static void TurnEnd(int phase, int turn) => Game.Run(DaoPhases.TurnEnd(phase, turn));
    /// <summary>
    /// Returns null for an empty slot, so name checks on empty slots fail instead of throwing.
    /// </summary>
    private static string NameIn(CardSlot slot) => slot.Card?.Info.name;

    [Fact]
    public void Phase1SwapsAPlayerCardWithABossCardOnEvenTurns()
    {
        Game.Put(Game.PlayerSlots[0], "Wolf");
        Game.Put(Game.BossSlots[2], "Opossum");
        // Turn 1 is odd, so nothing moves; turn 2 swaps the only player card with the only boss
        // card.
        TurnEnd(1, 1);
        Assert.Equal(("Wolf", "Opossum"), (NameIn(Game.PlayerSlots[0]), NameIn(Game.BossSlots[2])));
        TurnEnd(1, 2);
        Assert.Equal(("Opossum", "Wolf"), (NameIn(Game.PlayerSlots[0]), NameIn(Game.BossSlots[2])));
    }

    [Fact]
    public void Phase2DestroysTheStrongestPlayerCardOnBoardThenDeckThenHand()
    {
        Game.Put(Game.PlayerSlots[1], "Wolf");
        PlayerHand.Instance.AddCardToHand(CardLoader.GetCardByName("Wolf"));
        RunState.Run.playerDeck.Cards.Add(CardLoader.GetCardByName("Sparrow"));

        // A board card beats a hand card of equal attack.
        TurnEnd(2, 1);
        Assert.Null(Game.PlayerSlots[1].Card);
        Assert.Single(PlayerHand.Instance.CardsInHand);

        // With the board Wolf gone, turn 2 takes the Grizzly from the deck, and turn 3 takes the
        // hand Wolf, leaving only the Sparrow.
        RunState.Run.playerDeck.Cards.Add(CardLoader.GetCardByName("Grizzly"));
        TurnEnd(2, 2);
        Assert.Equal(new[] { "Sparrow" }, RunState.Run.playerDeck.Cards.Select(c => c.name));

        TurnEnd(2, 3);
        Assert.Empty(PlayerHand.Instance.CardsInHand);
        // DestroyedCards records each destroyed card in the order it was taken.
        Assert.Equal(new[] { "Wolf", "Grizzly", "Wolf" }, DaoProgress.DestroyedCards.TakeLast(3).Select(c => c.name));
    }

    [Fact]
    public void Phase3CopiesOnItsFirstTurnAndPhase5AtMostThreeTimes()
    {
        Game.Put(Game.PlayerSlots[0], "Wolf");
        TurnEnd(3, 1);
        // A second phase 3 turn adds no further copy.
        TurnEnd(3, 2);
        Assert.Equal(1, Game.BossSlots.Count(s => NameIn(s) == "Wolf"));

        DaoProgress.BeginBoss(2);
        // Boss 2 is begun and every boss card is killed to free the slots; eight phase 5 turns
        // still yield only three Wolf copies.
        foreach (var slot in Game.BossSlots) if (slot.Card != null) Game.Run(slot.Card.Die(false));
        for (int turn = 1; turn <= 8; turn++) TurnEnd(5, turn);
        Assert.Equal(3, Game.BossSlots.Count(s => NameIn(s) == "Wolf"));
    }

    [Fact]
    public void Phase4PlacesAClockThatEatsTheCardItFaces()
    {
        for (int i = 1; i < 4; i++) Game.Put(Game.BossSlots[i], "Opossum");
        // Slots 1 to 3 are filled, leaving slot 0 as the only place for the clock.
        TurnEnd(4, 1);
        PlayableCard clock = Game.BossSlots[0].Card;
        Assert.Equal("DaoTrinity_Clock", clock.Info.name);

        Game.Put(Game.PlayerSlots[0], "Grizzly");
        Game.Put(Game.PlayerSlots[1], "Wolf");
        // The clock eats the Grizzly facing it in slot 0 but not the Wolf beside it, and its
        // attack then reads 2.
        TurnEnd(4, 2);
        Assert.Null(Game.PlayerSlots[0].Card);
        Assert.NotNull(Game.PlayerSlots[1].Card);
        Assert.Equal(2, clock.Attack);
    }

    [Fact]
    public void Phase6PicksRulesOnEvenTurnsRaisesTheBonusAndABrokenRuleLosesOnlyAfterItIsAnnounced()
    {
        // Two strong, costly cards played and three on the board break every rule.
        var strong = new CardInfo { name = "Strong", baseAttack = 5, baseHealth = 5, cost = 3 };
        for (int i = 0; i < 3; i++) Game.Put(Game.PlayerSlots[i], strong);
        BoardManager.Instance.PlayerCardsPlayedThisRound.AddRange(new[] { strong, strong });
        DaoProgress.BeginBoss(2);
        // Boss 2 advanced once is at phase 6.
        DaoProgress.AdvancePhase();

        TurnEnd(6, 1);
        // Turn 2 announces the rules but neither ends the battle nor raises the bonus. Turn 3
        // enforces them, losing the battle, and raises SacrificeBonus to 1.
        TurnEnd(6, 2);
        Assert.StartsWith("天道降律：", Game.Shown[0]);
        Assert.False(GameFlowManager.Instance.BattleLost);
        Assert.Equal(0, DaoProgress.SacrificeBonus);
        TurnEnd(6, 3);
        Assert.True(GameFlowManager.Instance.BattleLost);
        Assert.Equal(1, DaoProgress.SacrificeBonus);
    }

    [Fact]
    public void Phase7ClearsThePlayerBuffsTheBossAndPutsItsStrongestInFront()
    {
        Game.Put(Game.BossSlots[0], "Opossum");
        Game.Put(Game.BossSlots[2], "Grizzly");
        Game.Put(Game.PlayerSlots[1], "Wolf");
        // Turn 1 changes nothing on either side.
        TurnEnd(7, 1);
        Assert.NotNull(Game.PlayerSlots[1].Card);
        Assert.Equal("Opossum", NameIn(Game.BossSlots[0]));

        // Turn 2 clears the player's board and moves the strongest boss card, the Grizzly, to slot
        // 0, swapping the Opossum to slot 2; the Grizzly's attack reads 4.
        TurnEnd(7, 2);
        Assert.Null(Game.PlayerSlots[1].Card);
        Assert.Equal(("Grizzly", "Opossum"), (NameIn(Game.BossSlots[0]), NameIn(Game.BossSlots[2])));
        Assert.Equal(4, Game.BossSlots[0].Card.Attack);

        // Turn 3 buffs the front card to 7 attack and 9 health.
        TurnEnd(7, 3);
        Assert.Equal((7, 9), (Game.BossSlots[0].Card.Attack, Game.BossSlots[0].Card.Health));
    }

    [Fact]
    public void Phase8RemovesASigilOnEvenTurnsAndRaisesTheBonusEveryTurn()
    {
        PlayableCard sparrow = Game.Put(Game.PlayerSlots[0], "Sparrow");
        // The bonus rises by 1 every turn. The Flying sigil is removed only on even turn 2, and
        // from both the trigger handler and the card info.
        TurnEnd(8, 1);
        Assert.Equal((Ability.Flying, 1), (sparrow.TriggerHandler.Abilities.Single(), DaoProgress.SacrificeBonus));
        TurnEnd(8, 2);
        Assert.Equal((0, 0, 2), (sparrow.TriggerHandler.Abilities.Count, sparrow.Info.Abilities.Count, DaoProgress.SacrificeBonus));
    }

    [Fact]
    public void Phase9SaysOneWordATurnAndTheSeventhLoses()
    {
        // Turns 1 to 6 each show a one-character line and do not lose. The seventh loses, and the
        // one-character lines shown must equal the word entry.
        for (int turn = 1; turn <= 6; turn++) TurnEnd(9, turn);
        Assert.False(GameFlowManager.Instance.BattleLost);
        TurnEnd(9, 7);
        Assert.True(GameFlowManager.Instance.BattleLost);
        Assert.Equal(DaoDialogue.Lines["word"], Game.Shown.Where(l => l.Length == 1));
    }
}
