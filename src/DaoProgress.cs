/*
 * Holds the boss fight's shared state in static fields. These include the boss index (0 to 3), the
 * current phase, per-phase counters, the rule list and a log of destroyed cards. BeginBoss clamps
 * the index, chooses the boss's first phase and clears the counters. AdvancePhase moves one phase
 * forward within that boss's range. DaoPhases reads and writes these fields directly between
 * turns.
 */
using System.Collections.Generic;
using DiskCardGame;

namespace DaoTrinityBoss
{
    public static class DaoProgress
    {
        public const int NormalBossCount = 3;
        /// <summary>
        /// The finale counts as one more boss, so valid indexes run from 0 to NormalBossCount.
        /// </summary>
        public const int BossCount = NormalBossCount + 1;
        public const int FinalPhases = 3;

        public static int BossIndex = 0;
        public static int PhaseIndex = 1;     // 最终为 7/8/9
        public static int TurnsInPhase = 0;
        public static int MovesThisPhase = 0;
        public static int WordIndex = 0;
        public static int SacrificeBonus = 0;
        /// <summary>
        /// -1 means no rule has been chosen yet in this phase; DaoPhases skips the breach check
        /// while it holds.
        /// </summary>
        public static int RandomRuleIndex = -1;
        /// <summary>
        /// The order here must match the case numbers in DaoPhases.RuleViolated.
        /// </summary>
        public static readonly List<string> RandomRules = new List<string>
        {
            "本回合最多只能打出 1 张牌。",
            "本回合不能打出攻击大于 4 的牌。",
            "本回合不能打出献祭数大于 2 的牌。",
            "回合结束时，我方场上不能超过 2 张牌。"
        };
        /// <summary>
        /// Neither BeginBoss nor Reset clears this list, so entries pile up across bosses.
        /// </summary>
        public static readonly List<CardInfo> DestroyedCards = new List<CardInfo>();

        public static bool IsFinale { get { return BossIndex >= NormalBossCount; } }
        /// <summary>
        /// Each normal boss owns two phases: BossIndex 2 gives phases 5 to 6, and the finale gives
        /// 7 to 9.
        /// </summary>
        public static int FirstPhase { get { return IsFinale ? 7 : BossIndex * 2 + 1; } }
        public static int LastPhase { get { return IsFinale ? 9 : FirstPhase + 1; } }
        /// <summary>
        /// Any phase number outside 1 to 9 falls back to the phase 6 name.
        /// </summary>
        public static string PhaseName
        {
            get
            {
                switch (PhaseIndex)
                {
                    case 1: return "扬眉·一";
                    case 2: return "扬眉·二";
                    case 3: return "时辰·一";
                    case 4: return "时辰·二";
                    case 5: return "鸿钧·一";
                    case 6: return "天道";
                    case 7: return "盘古";
                    case 8: return "大道";
                    case 9: return "鸿蒙七祖";
                    default: return "天道";
                }
            }
        }
        /// <summary>
        /// Out-of-range input is clamped, not rejected: -1 becomes boss 0 and 7 becomes boss 3.
        /// </summary>
        public static void BeginBoss(int bossIndex)
        {
            if (bossIndex < 0) bossIndex = 0;
            if (bossIndex >= BossCount) bossIndex = BossCount - 1;
            BossIndex = bossIndex;
            PhaseIndex = FirstPhase;
            TurnsInPhase = 0;
            MovesThisPhase = 0;
            WordIndex = 0;
            SacrificeBonus = 0;
            RandomRuleIndex = -1;
        }

        /// <summary>
        /// Returns false and changes nothing once the boss's last phase is reached. WordIndex is
        /// not reset here; DaoPhases resets it when phase 9 begins.
        /// </summary>
        public static bool AdvancePhase()
        {
            if (PhaseIndex >= LastPhase) return false;
            PhaseIndex++;
            TurnsInPhase = 0;
            MovesThisPhase = 0;
            SacrificeBonus = 0;
            RandomRuleIndex = -1;
            return true;
        }

        public static void Reset()
        {
            BeginBoss(0);
        }
    }
}
