/*
 * Runs the boss's phase mechanics. BeginPhase sets up a phase's backdrop, boss visual, dialogue
 * and turn plan. TurnEnd picks an end-of-turn effect by phase number: it swaps, destroys, copies,
 * buffs or strips cards, or it ends the battle. The effects read the board, hand and deck through
 * small query helpers. They also share counters with DaoProgress (MovesThisPhase, RandomRuleIndex,
 * SacrificeBonus, WordIndex), so these carry from turn to turn until DaoProgress resets them.
 * Phase 9 reruns the phase 1 to 6 effects each turn and then moves on through a word sequence that
 * ends in a loss.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DiskCardGame;
using InscryptionAPI.Helpers.Extensions;
using UnityEngine;

namespace DaoTrinityBoss
{
    public static class DaoPhases
    {
        /// <summary>
        /// One generator serves every random pick in this class: which cards swap, which slot gets
        /// a copy, which rule and which sigil.
        /// </summary>
        private static readonly System.Random Rng = new System.Random();
        /// <summary>
        /// Tells DestroyStrongestFromAnywhere which removal path to take for the chosen card.
        /// </summary>
        private enum CardSource { Board, Hand, Deck }
        /// <summary>
        /// A default value has Info null, which callers read as "nothing found". Card is null for
        /// deck entries, and Slot is null for hand and deck entries.
        /// </summary>
        private struct CardCandidate { public CardInfo Info; public PlayableCard Card; public CardSlot Slot; public CardSource Source; }

        /// <summary>
        /// The visuals and dialogue come before the plan is rebuilt. Phase-specific setup runs
        /// last: phase 4 starts with a clock on the board so TimeBoatTick has something to tick,
        /// and phase 9 restarts the word sequence from its first line.
        /// </summary>
        public static IEnumerator BeginPhase(Part1BossOpponent opponent, int phase)
        {
            DaoBackdrop.ShowForPhase(phase);
            DaoBossVisual.Show(phase);
            yield return DaoBossVisual.Pulse();
            yield return DaoDialogue.Say("phase" + phase);
            yield return RebuildPlan(opponent);
            if (phase == 4) yield return SpawnClock();
            if (phase == 9) DaoProgress.WordIndex = 0;
        }

        /// <summary>
        /// Only a DaoBossOpponent gets a new turn plan; any other opponent type passes through with
        /// no effect.
        /// </summary>
        private static IEnumerator RebuildPlan(Part1BossOpponent opponent)
        {
            var dao = opponent as DaoBossOpponent;
            if (dao != null) yield return dao.ApplyTurnPlan();
        }

        /// <summary>
        /// Phase numbers outside 1 to 9 fall through the switch and do nothing. The modulo tests
        /// below count turn from 1 within the phase, so "even" means turns 2, 4, 6 and so on.
        /// </summary>
        public static IEnumerator TurnEnd(int phase, int turn)
        {
            switch (phase)
            {
                case 1:
                    if (turn % 2 == 0) yield return SwapRandomCards();
                    break;
                case 2:
                    yield return DestroyStrongestFromAnywhere();
                    break;
                case 3:
                    // Runs only on the first turn of phase 3, and it shares the per-phase cap of
                    // three copies with CopyStrongestToOpponent.
                    if (turn == 1) yield return SummonStrongestToOpponent();
                    break;
                case 4:
                    // Phase 4 ticks every turn. A tick with no clock on the board spawns one
                    // instead.
                    yield return TimeBoatTick();
                    break;
                case 5:
                    if (turn % 2 == 0) yield return CopyStrongestToOpponent();
                    break;
                case 6:
                    // This turn's plays are checked against the rule announced before them, then a
                    // new rule is picked on even turns. Before the first pick the index is -1, so on
                    // turns 1 and 2 nothing is checked.
                    bool violated = DaoProgress.RandomRuleIndex >= 0 && RuleViolated();
                    if (turn % 2 == 0)
                    {
                        ChooseRule();
                        yield return DaoDialogue.SayRaw("天道降律：" + DaoProgress.RandomRules[DaoProgress.RandomRuleIndex]);
                    }
                    // Adds one on turns 3, 6, 9 and so on.
                    if (turn % 3 == 0) DaoProgress.SacrificeBonus++;
                    // The breach is announced only after the new rule, but it was measured against
                    // the old one.
                    if (violated)
                    {
                        yield return DaoDialogue.SayRaw("你违逆了天道。");
                        yield return LoseBattle();
                    }
                    break;
                case 7:
                    // From turn 2 on, the player's board is cleared first, then the opponent is
                    // buffed, then the opponent's cards are reordered. For example, turn 2 clears
                    // and swaps, and turn 3 clears, gives +3/+3 and swaps. The buff falls on turns
                    // 3, 5, 7 and so on.
                    if (turn >= 2) yield return ClearPlayerBoard();
                    if (turn >= 3 && (turn - 3) % 2 == 0) yield return BuffSide(false, 3, 3);
                    if (turn >= 2) yield return SwapHighestEnemyWithFrontEnemy();
                    break;
                case 8:
                    if (turn % 2 == 0) yield return RemoveRandomSigil();
                    // Unlike phase 6, phase 8 raises the bonus every turn, while sigils are
                    // removed only on even turns.
                    DaoProgress.SacrificeBonus++;
                    break;
                case 9:
                    yield return RunAllNormalBossSkills(turn);
                    yield return SevenAncestorsWord();
                    break;
            }
        }

        /// <summary>
        /// Both slots and both infos are taken before either card dies, and both cards die before
        /// either slot is refilled, so each slot is empty when it receives the other side's card.
        /// Nothing happens unless each side has at least one card on the board.
        /// </summary>
        private static IEnumerator SwapRandomCards()
        {
            List<PlayableCard> players = PlayerCards();
            List<PlayableCard> opponents = OpponentCards();
            if (players.Count == 0 || opponents.Count == 0) yield break;

            PlayableCard player = players[Rng.Next(players.Count)];
            PlayableCard opponent = opponents[Rng.Next(opponents.Count)];
            CardSlot playerSlot = player.Slot;
            CardSlot opponentSlot = opponent.Slot;
            if (playerSlot == null || opponentSlot == null) yield break;

            CardInfo playerInfo = (CardInfo)player.Info.Clone();
            CardInfo opponentInfo = (CardInfo)opponent.Info.Clone();
            yield return player.Die(false, null, false);
            yield return opponent.Die(false, null, false);
            yield return playerSlot.CreateCardInSlot(opponentInfo, 0.15f, true);
            yield return opponentSlot.CreateCardInSlot(playerInfo, 0.15f, true);
        }

        /// <summary>
        /// Searches the board, hand and deck for the highest-attack player card. A clone of it is
        /// logged in DaoProgress.DestroyedCards, and then the card is removed by the path its
        /// source calls for. Board cards go through a normal death. Hand cards are taken out of the
        /// hand and their object is destroyed, with no death sequence. Only a deck pick changes the
        /// run's deck itself.
        /// </summary>
        private static IEnumerator DestroyStrongestFromAnywhere()
        {
            CardCandidate target = FindStrongestPlayerCard();
            if (target.Info == null) yield break;

            DaoProgress.DestroyedCards.Add((CardInfo)target.Info.Clone());
            switch (target.Source)
            {
                case CardSource.Board:
                    if (target.Card != null) yield return target.Card.Die(false, null, false);
                    break;
                case CardSource.Hand:
                    if (target.Card != null)
                    {
                        PlayerHand.Instance.RemoveCardFromHand(target.Card);
                        UnityEngine.Object.Destroy(target.Card.gameObject);
                    }
                    break;
                case CardSource.Deck:
                    RunState.Run.playerDeck.Cards.Remove(target.Info);
                    break;
            }
        }

        /// <summary>
        /// Kept as a separate step for phase 3 and for phase 9's first turn; it spends the same
        /// three-copy budget.
        /// </summary>
        private static IEnumerator SummonStrongestToOpponent()
        {
            yield return CopyStrongestToOpponent();
        }

        /// <summary>
        /// MovesThisPhase goes up only after a copy is actually placed, so a turn with no open slot
        /// costs nothing. In phase 5 the copies on turns 2, 4 and 6 use up the budget, so the call
        /// on turn 8 returns at once. AdvancePhase resets the count.
        /// </summary>
        private static IEnumerator CopyStrongestToOpponent()
        {
            // 同一阶段内，额外复制最多 3 次。
            if (DaoProgress.MovesThisPhase >= 3) yield break;

            CardCandidate strongest = FindStrongestPlayerCard();
            List<CardSlot> slots = OpponentOpenSlots();
            if (strongest.Info == null || slots.Count == 0) yield break;

            CardInfo clone = (CardInfo)strongest.Info.Clone();
            CardSlot target = slots[Rng.Next(slots.Count)];
            yield return target.CreateCardInSlot(clone, 0.15f, true);
            DaoProgress.MovesThisPhase++;
        }

        /// <summary>
        /// Places DaoCards.Clock itself, not a clone, into a random empty opponent slot. It does
        /// nothing if there is no free slot or if the clock card was never created.
        /// </summary>
        private static IEnumerator SpawnClock()
        {
            List<CardSlot> slots = OpponentOpenSlots();
            if (slots.Count == 0 || DaoCards.Clock == null) yield break;
            CardSlot slot = slots[Rng.Next(slots.Count)];
            yield return slot.CreateCardInSlot(DaoCards.Clock, 0.2f, true);
        }

        /// <summary>
        /// Each clock kills the card directly across from it and then gains a temporary +2 attack.
        /// A clock with an empty opposing slot gains nothing. For example, two clocks that both
        /// face cards cause two deaths, and each ends at +2 for that tick.
        /// </summary>
        private static IEnumerator TimeBoatTick()
        {
            List<PlayableCard> clocks = Clocks();
            if (clocks.Count == 0)
            {
                yield return SpawnClock();
                yield break;
            }

            for (int i = 0; i < clocks.Count; i++)
            {
                PlayableCard clock = clocks[i];
                if (clock == null || clock.Slot == null) continue;

                CardSlot front = clock.Slot.opposingSlot;
                if (front == null || front.Card == null) continue;

                // 时钟固定站在本方不动；对面前排生物被逐渐吸走。
                yield return front.Card.Die(false, null, false);

                CardModificationInfo mod = new CardModificationInfo();
                mod.attackAdjustment = 2;
                clock.AddTemporaryMod(mod);
                yield return new WaitForSeconds(0.1f);
            }
        }

        /// <summary>
        /// Avoids drawing the same rule twice in a row by stepping to the next index. With four
        /// rules, a previous 2 that draws 2 becomes 3, and a previous 3 that draws 3 wraps to 0.
        /// When the previous index is -1, any draw stands.
        /// </summary>
        private static void ChooseRule()
        {
            int previous = DaoProgress.RandomRuleIndex;
            int next = Rng.Next(DaoProgress.RandomRules.Count);
            if (DaoProgress.RandomRules.Count > 1 && next == previous)
                next = (next + 1) % DaoProgress.RandomRules.Count;
            DaoProgress.RandomRuleIndex = next;
        }

        /// <summary>
        /// Each case number matches the position of a rule in DaoProgress.RandomRules. Cases 0 to 2
        /// look at the cards played this round: more than one card, any with attack above 4, or any
        /// with blood cost above 2. Case 3 instead counts the cards on the player's board when the
        /// check runs. Without a board manager, or with an unknown index, nothing counts as a
        /// breach.
        /// </summary>
        private static bool RuleViolated()
        {
            BoardManager board = BoardManager.Instance;
            if (board == null) return false;
            List<CardInfo> played = board.PlayerCardsPlayedThisRound ?? new List<CardInfo>();
            switch (DaoProgress.RandomRuleIndex)
            {
                case 0:
                    return played.Count > 1;
                case 1:
                    for (int i = 0; i < played.Count; i++) if (played[i] != null && played[i].Attack > 4) return true;
                    return false;
                case 2:
                    for (int i = 0; i < played.Count; i++) if (played[i] != null && played[i].BloodCost > 2) return true;
                    return false;
                case 3:
                    return PlayerCards().Count > 2;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Nothing happens unless both managers exist; the loss is credited to the turn manager's
        /// current opponent.
        /// </summary>
        private static IEnumerator LoseBattle()
        {
            GameFlowManager flow = GameFlowManager.Instance;
            TurnManager turn = TurnManager.Instance;
            if (flow != null && turn != null)
                yield return flow.PlayerLostBattleSequence(turn.Opponent);
        }

        /// <summary>
        /// Moves the opponent's highest-attack card into the first opponent slot and puts the front
        /// card where the strongest one stood. Both cards are cloned and killed before either slot
        /// is refilled. It stops if the opponent has fewer than two cards, if the first slot is
        /// empty, or if the strongest card is already in front.
        /// </summary>
        private static IEnumerator SwapHighestEnemyWithFrontEnemy()
        {
            List<PlayableCard> opponents = OpponentCards();
            if (opponents.Count < 2) yield break;

            BoardManager board = BoardManager.Instance;
            List<CardSlot> opponentSlots = board != null ? board.OpponentSlotsCopy : null;
            if (opponentSlots == null || opponentSlots.Count == 0) yield break;

            CardSlot frontSlot = opponentSlots[0];
            PlayableCard front = frontSlot != null ? frontSlot.Card : null;
            PlayableCard highest = Strongest(opponents);
            if (front == null || highest == null || front == highest || highest.Slot == null) yield break;

            CardInfo frontInfo = (CardInfo)front.Info.Clone();
            CardInfo highestInfo = (CardInfo)highest.Info.Clone();
            CardSlot highestSlot = highest.Slot;
            yield return front.Die(false, null, false);
            yield return highest.Die(false, null, false);
            yield return frontSlot.CreateCardInSlot(highestInfo, 0.15f, true);
            yield return highestSlot.CreateCardInSlot(frontInfo, 0.15f, true);
        }

        private static IEnumerator RemoveRandomSigil()
        {
            List<PlayableCard> cards = PlayerCards();
            List<PlayableCard> eligible = new List<PlayableCard>();
            for (int i = 0; i < cards.Count; i++)
                if (cards[i] != null && cards[i].Info != null && cards[i].Info.Abilities != null && cards[i].Info.Abilities.Count > 0)
                    eligible.Add(cards[i]);
            if (eligible.Count == 0) yield break;

            // Only player board cards with at least one ability can be picked; both the card and
            // the ability are chosen at random.
            PlayableCard target = eligible[Rng.Next(eligible.Count)];
            Ability removed = target.Info.Abilities[Rng.Next(target.Info.Abilities.Count)];
            if (target.TriggerHandler != null) target.TriggerHandler.RemoveAbility(removed);
            // The card gets its own copy of its info without the sigil, so the deck keeps it.
            CardInfo info = (CardInfo)target.Info.Clone();
            info.abilities.Remove(removed);
            target.SetInfo(info);
            yield return new WaitForSeconds(0.2f);
        }

        /// <summary>
        /// Runs the phase 1 to 6 end-of-turn effects in sequence, each with its usual turn
        /// condition, except that the swap, destroy, tick and copy steps run on every turn. On turn
        /// 1 both the summon and the copy fire, so two of the three copies in the phase's budget
        /// are used at once. A new rule is announced on even turns, but no breach check runs in
        /// this phase.
        /// </summary>
        private static IEnumerator RunAllNormalBossSkills(int turn)
        {
            yield return SwapRandomCards();
            yield return DestroyStrongestFromAnywhere();
            if (turn == 1) yield return SummonStrongestToOpponent();
            yield return TimeBoatTick();
            yield return CopyStrongestToOpponent();
            if (turn % 2 == 0)
            {
                ChooseRule();
                yield return DaoDialogue.SayRaw("天道降律：" + DaoProgress.RandomRules[DaoProgress.RandomRuleIndex]);
            }
            if (turn % 3 == 0) DaoProgress.SacrificeBonus++;
        }

        /// <summary>
        /// Speaks the line at WordIndex from the "word" dialogue entry and then advances the index.
        /// The battle is lost on the call that reaches the last line. With seven lines, indexes 0
        /// to 5 are only spoken, and index 6 is spoken and then ends the battle. If the entry is
        /// missing or empty, nothing is said and no loss follows.
        /// </summary>
        private static IEnumerator SevenAncestorsWord()
        {
            string[] words;
            if (!DaoDialogue.Lines.TryGetValue("word", out words) || words == null || words.Length == 0) yield break;
            int index = DaoProgress.WordIndex;
            if (index < words.Length) yield return DaoDialogue.SayRaw(words[index]);
            DaoProgress.WordIndex++;
            if (index >= words.Length - 1) yield return LoseBattle();
        }

        /// <summary>
        /// Gives an empty list when there is no board manager, so callers can check Count without a
        /// null test.
        /// </summary>
        private static List<PlayableCard> PlayerCards()
        {
            if (BoardManager.Instance == null) return new List<PlayableCard>();
            return BoardManager.Instance.GetPlayerCards(c => c != null);
        }

        private static List<PlayableCard> OpponentCards()
        {
            if (BoardManager.Instance == null) return new List<PlayableCard>();
            return BoardManager.Instance.GetOpponentCards(c => c != null);
        }

        /// <summary>
        /// Clocks are recognised by the card name "DaoTrinity_Clock" among the opponent's board
        /// cards.
        /// </summary>
        private static List<PlayableCard> Clocks()
        {
            List<PlayableCard> result = new List<PlayableCard>();
            List<PlayableCard> cards = OpponentCards();
            for (int i = 0; i < cards.Count; i++)
                if (cards[i] != null && cards[i].Info != null && cards[i].Info.name == "DaoTrinity_Clock")
                    result.Add(cards[i]);
            return result;
        }

        /// <summary>
        /// An open slot is one that exists and holds no card.
        /// </summary>
        private static List<CardSlot> OpponentOpenSlots()
        {
            if (BoardManager.Instance == null) return new List<CardSlot>();
            return BoardManager.Instance.GetOpponentOpenSlots(s => s != null && s.Card == null);
        }

        /// <summary>
        /// Compares by attack alone, and the strict comparison keeps the earliest card on ties.
        /// Returns null for an empty list or one with only null entries.
        /// </summary>
        private static PlayableCard Strongest(List<PlayableCard> cards)
        {
            PlayableCard best = null;
            for (int i = 0; i < cards.Count; i++)
            {
                PlayableCard card = cards[i];
                if (card == null || card.Info == null) continue;
                if (best == null || card.Info.Attack > best.Info.Attack) best = card;
            }
            return best;
        }

        /// <summary>
        /// Searches the board, then the hand, then the deck, and replaces the best only on strictly
        /// higher attack. Ties therefore go to the earlier source: board over hand over deck. For
        /// example, with 3 attack on the board, 3 in hand and 5 in the deck, the deck card wins.
        /// With only the board and hand cards, the board card wins.
        /// </summary>
        private static CardCandidate FindStrongestPlayerCard()
        {
            CardCandidate best = new CardCandidate();
            List<PlayableCard> board = PlayerCards();
            for (int i = 0; i < board.Count; i++)
            {
                PlayableCard card = board[i];
                if (card == null || card.Info == null) continue;
                if (best.Info == null || card.Info.Attack > best.Info.Attack)
                    best = new CardCandidate { Info = card.Info, Card = card, Slot = card.Slot, Source = CardSource.Board };
            }

            PlayerHand hand = PlayerHand.Instance;
            if (hand != null && hand.CardsInHand != null)
            {
                for (int i = 0; i < hand.CardsInHand.Count; i++)
                {
                    PlayableCard card = hand.CardsInHand[i];
                    if (card == null || card.Info == null) continue;
                    if (best.Info == null || card.Info.Attack > best.Info.Attack)
                        best = new CardCandidate { Info = card.Info, Card = card, Slot = null, Source = CardSource.Hand };
                }
            }

            if (RunState.Run != null && RunState.Run.playerDeck != null && RunState.Run.playerDeck.Cards != null)
            {
                List<CardInfo> deck = RunState.Run.playerDeck.Cards;
                for (int i = 0; i < deck.Count; i++)
                {
                    CardInfo info = deck[i];
                    if (info == null) continue;
                    if (best.Info == null || info.Attack > best.Info.Attack)
                        best = new CardCandidate { Info = info, Card = null, Slot = null, Source = CardSource.Deck };
                }
            }
            return best;
        }

        /// <summary>
        /// Gives every card on the chosen side a temporary attack and health mod, with a 0.1 second
        /// pause after each card.
        /// </summary>
        private static IEnumerator BuffSide(bool playerSide, int attack, int health)
        {
            List<PlayableCard> cards = playerSide ? PlayerCards() : OpponentCards();
            for (int i = 0; i < cards.Count; i++)
            {
                PlayableCard card = cards[i];
                if (card == null || card.Info == null) continue;
                CardModificationInfo mod = new CardModificationInfo();
                mod.attackAdjustment = attack;
                mod.healthAdjustment = health;
                card.AddTemporaryMod(mod);
                yield return new WaitForSeconds(0.1f);
            }
        }

        /// <summary>
        /// The list is taken once before any death, and each card dies in turn.
        /// </summary>
        private static IEnumerator ClearPlayerBoard()
        {
            List<PlayableCard> players = PlayerCards();
            for (int i = 0; i < players.Count; i++)
                if (players[i] != null)
                    yield return players[i].Die(false, null, false);
        }
    }
}
