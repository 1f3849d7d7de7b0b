/*
 * Creates the boss's card with 0 attack and 10 health, registers it at startup and keeps it in
 * Clock. The empty meta-category list keeps it out of the ordinary card pools.
 */
using DiskCardGame;
using InscryptionAPI.Card;
using System.Collections.Generic;

namespace DaoTrinityBoss;

/// <summary>天道自己的牌。</summary>
public static class DaoCards
{
    public static CardInfo Clock;

    public static void Initialize()
    {
        Clock = CardManager.New("DaoTrinityBoss", "DaoTrinity_Clock", "时间舟", 0, 10, "每回合吞噬它对面场上的造物；每吞噬一次，它的攻击 +2。");
        var portrait = DaoArt.Load(System.IO.Path.Combine("art", "Card_Clock.png"));
        if (portrait != null) Clock.SetPortrait(portrait);
        Clock.metaCategories = new List<CardMetaCategory>();
        CardManager.Add("DaoTrinityBoss", Clock);
    }
}
