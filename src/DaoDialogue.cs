/*
 * Holds the boss's lines by key and plays them through the game's TextDisplayer. First returns a
 * key's opening line where a plain string is needed, such as the defeat text. Say walks every line
 * of a key, formatting each one when arguments are given, and SayRaw shows one line and waits for
 * player input. Unknown keys, empty arrays and empty lines are skipped without error.
 */
using DiskCardGame;
using System.Collections;
using System.Collections.Generic;

namespace DaoTrinityBoss;

/// <summary>天道的台词表，按键取出后逐句用原版文字框显示。</summary>
public static class DaoDialogue
{
    /// <summary>
    /// DaoBossOpponent builds intro keys as "intro" plus a number, so those keys must keep that
    /// pattern.
    /// </summary>
    public static readonly Dictionary<string, string[]> Lines = new Dictionary<string, string[]>
    {
        { "intro1", new[] { "凡人，抬头。", "我名扬眉。天道之下，我第一个睁眼。" } },
        { "intro2", new[] { "时间到了。", "你走的每一步，我都数过。" } },
        { "intro3", new[] { "天道无情。", "三次试炼，你在第三次才抬头看我。" } },
        { "intro4", new[] { "盘古开天，大道无形，鸿蒙七祖。", "走完这三程，你才配看见我。" } },
        { "phase1", new[] { "白眉一动，你的牌就该换主了。" } },
        { "phase2", new[] { "站得最高的，最先被风撕碎。" } },
        { "phase3", new[] { "这一手，本该在三个回合前落下。" } },
        { "phase4", new[] { "钟摆开始走了。你听。" } },
        { "phase5", new[] { "你的牌，早在我掌心里。" } },
        { "phase6", new[] { "凡有所得，皆是我赐。" } },
        { "phase7", new[] { "斧落。天地重开。" } },
        { "phase8", new[] { "大道无形，你身上的印记也该散了。" } },
        { "phase9", new[] { "我们终将会胜利。" } },
        { "word", new[] { "我", "们", "终", "将", "会", "胜", "利" } },
        { "defeat_player", new[] { "凡人，你的烛火灭了。" } },
        { "victory", new string[0] },
    };

    /// <summary>取某个键的第一句，没有就返回空串</summary>
    public static string First(string key)
    {
        string[] lines;
        if (Lines.TryGetValue(key, out lines) && lines != null && lines.Length != 0)
            return lines[0] ?? string.Empty;
        return string.Empty;
    }

    /// <summary>逐句说出某个键下的台词；有参数时先套格式</summary>
    public static IEnumerator Say(string key, params object[] args)
    {
        string[] lines;
        // An empty array, such as the one under victory, ends the coroutine without showing
        // anything.
        if (!Lines.TryGetValue(key, out lines) || lines == null || lines.Length == 0) yield break;

        for (int i = 0; i < lines.Length; i++)
        {
            if (string.IsNullOrEmpty(lines[i])) continue;
            // When arguments are passed, every line goes through string.Format, so a literal brace
            // in a line would have to be doubled.
            string text = args != null && args.Length != 0 ? string.Format(lines[i], args) : lines[i];
            yield return SayRaw(text);
        }
    }

    public static IEnumerator SayRaw(string text)
    {
        TextDisplayer td = TextDisplayer.Instance;
        if (string.IsNullOrEmpty(text) || td == null) yield break;
        yield return td.ShowUntilInput(text, 0f, 0f, Emotion.Neutral, default(TextDisplayer.LetterAnimation), default(DialogueEvent.Speaker), null, true);
    }
}
