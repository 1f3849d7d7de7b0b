// The host's part, played on the stand-ins in stubs/: loads the plug-in as the loader does, then plays
// one boss battle.  dotnet run --project example -- <region tier 0-3> [challenge]
using System;
using System.Collections.Generic;
using System.Linq;
using DaoTrinityBoss;
using DiskCardGame;
using InscryptionAPI.Regions;
using UnityEngine;

int tier = args.Length > 0 ? int.Parse(args[0]) : 0;

// The loader: the plug-in class on a GameObject, so its Awake runs.
new GameObject("BepInEx_Manager").AddComponent<Plugin>();

// The game: a run of that region tier, in challenge mode or not, with a small deck, a hand, and a
// board of four lanes.
BattleScene.Load(tier, args.Contains("challenge"));
foreach (string name in new[] { "Sparrow", "Wolf", "Bullfrog", "Raven", "Grizzly", "Squirrel" })
    RunState.Run.playerDeck.Cards.Add(CardLoader.GetCardByName(name));
new GameObject("Main Camera").AddComponent<Camera>().transform.position = new Vector3(0f, 6f, -8f);
foreach (CardInfo card in RunState.Run.playerDeck.Cards.Take(3)) PlayerHand.Instance.AddCardToHand((CardInfo)card.Clone());

// The boss that the region names (the plug-in's, once loaded), or the game's final boss at tier 3.
Opponent.Type bossType = tier < 3 ? RegionManager.BaseGameRegions[tier].bosses[0] : Opponent.Type.LeshyBoss;
EncounterData encounter = TurnManager.Instance.SetupBattle(bossType, new CardBattleNodeData { difficulty = 1 });
Opponent boss = TurnManager.Instance.Opponent;
SpecialBattleSequencer sequencer = TurnManager.Instance.SpecialSequencer;
Console.WriteLine($"== {boss.GetType().Name} ({boss.NumLives} lives), {sequencer.GetType().Name} ==");
Frames.Run(boss.IntroSequence(encounter));

for (int turn = 1; !GameFlowManager.Instance.BattleLost && boss.NumLives > 0; turn++)
{
    Console.WriteLine($"== turn {turn} ==");
    BoardManager.Instance.PlayerCardsPlayedThisRound.Clear();
    List<CardInfo> deck = RunState.Run.playerDeck.Cards;
    if (deck.Count > 0) PlayerHand.Instance.AddCardToHand((CardInfo)deck[turn % deck.Count].Clone());
    Frames.Run(sequencer.PlayerUpkeep());

    // The player plays the first card of the hand into the first free slot.
    CardSlot free = BoardManager.Instance.PlayerSlotsCopy.Find(s => s.Card == null);
    if (free != null && PlayerHand.Instance.CardsInHand.Count > 0)
    {
        PlayableCard card = PlayerHand.Instance.CardsInHand[0];
        PlayerHand.Instance.RemoveCardFromHand(card);
        Frames.Run(BoardManager.Instance.ResolveCardOnBoard(card, free));
    }
    if (sequencer.RespondsToTurnEnd(true)) Frames.Run(sequencer.OnTurnEnd(true));
    if (!GameFlowManager.Instance.BattleLost) Frames.Run(boss.PlayCardsInQueue());
    Frames.Step();
    Console.WriteLine("  boss:   " + Row(BoardManager.Instance.OpponentSlotsCopy));
    Console.WriteLine("  player: " + Row(BoardManager.Instance.PlayerSlotsCopy));

    // Every third turn the player deals the damage that takes one of the boss's lives.
    if (turn % 3 == 0 && !GameFlowManager.Instance.BattleLost) Frames.Run(boss.TakeLife());
}
Console.WriteLine(GameFlowManager.Instance.BattleLost ? "== The player lost the battle. ==" : "== The boss has no lives left: the player won. ==");

static string Row(List<CardSlot> slots) =>
    string.Join(" | ", slots.Select(s => s.Card == null ? "-" : $"{s.Card.Info.name} {s.Card.Attack}/{s.Card.Health}"));
