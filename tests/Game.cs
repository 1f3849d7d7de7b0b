using System.Collections;
using System.Collections.Generic;
using DaoTrinityBoss;
using DiskCardGame;
using UnityEngine;
using Xunit;

// The game's singletons and DaoProgress are static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DaoTrinityBoss.Tests;

/// <summary>The host's part for the tests: the plug-in is loaded once, as the loader does, and each
/// test starts a fresh run and battle table.</summary>
public static class Game
{
    static Game()
    {
        new GameObject("Main Camera").AddComponent<Camera>();
        new GameObject("BepInEx_Manager").AddComponent<Plugin>();
    }

    public static void Start(int tier = 0, bool challenge = false)
    {
        BattleScene.Load(tier, challenge);
        DaoProgress.BeginBoss(tier);
    }

    public static List<string> Shown => TextDisplayer.Instance.ShownLines;
    public static List<CardSlot> PlayerSlots => BoardManager.Instance.PlayerSlotsCopy;
    public static List<CardSlot> BossSlots => BoardManager.Instance.OpponentSlotsCopy;

    public static PlayableCard Put(CardSlot slot, string cardName) => Put(slot, CardLoader.GetCardByName(cardName));

    public static PlayableCard Put(CardSlot slot, CardInfo info)
    {
        Frames.Run(BoardManager.Instance.CreateCardInSlot(info, slot));
        return slot.Card;
    }

    public static void Run(IEnumerator routine) => Frames.Run(routine);
}
