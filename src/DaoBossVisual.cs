/*
 * Switches the opponent's displayed mask to match a phase, and removes it at the end of the fight.
 * Show puts on the game mask chosen by DaoMasks, records its name so repeated calls are skipped,
 * and has DaoMaskView build the 3D view. Hide clears the game mask, the view, the recorded name
 * and the backdrop. Pulse briefly enlarges the current mask.
 */
using DiskCardGame;
using System.Collections;
using UnityEngine;

namespace DaoTrinityBoss;

/// <summary>把对手形象切到对应阶段的面具</summary>
public static class DaoBossVisual
{
    public static void Show(int phase)
    {
        LeshyAnimationController anim = LeshyAnimationController.Instance;
        if (anim == null) { Plugin.Log.LogWarning("[天道] LeshyAnimationController 不存在，无法戴面具"); return; }

        string maskName = DaoMasks.NameOf(phase);
        if (string.IsNullOrEmpty(maskName)) { Plugin.Log.LogWarning("[天道] 阶段 " + phase + " 没有对应面具"); return; }

        // 同一副面具无需重复 PutOnMask
        if (DaoMasks.CurrentName == maskName && anim.CurrentMask != null) return;

        LeshyAnimationController.Mask id = DaoMasks.GetId(phase);
        Plugin.Log.LogInfo("[天道] 戴面具 " + maskName + " (phase " + phase + ", id " + ((int)id) + ")");
        anim.PutOnMask(id, true);
        DaoMasks.CurrentName = maskName;

        DaoMaskView.Show(maskName);
    }

    public static void Hide()
    {
        LeshyAnimationController anim = LeshyAnimationController.Instance;
        GameObject oldMask = anim != null ? anim.CurrentMask : null;
        if (anim != null) anim.SetMaskShown(false);
        if (oldMask != null) oldMask.SetActive(false);
        DaoMaskView.Hide();
        DaoMasks.CurrentName = null;
        DaoBackdrop.Hide();
    }

    /// <summary>换阶段时那副面具闪一下</summary>
    public static IEnumerator Pulse()
    {
        LeshyAnimationController anim = LeshyAnimationController.Instance;
        GameObject mask = anim != null ? anim.CurrentMask : null;
        if (mask == null) yield break;

        Vector3 original = mask.transform.localScale;
        for (float t = 0f; t < 0.3f; t += Time.deltaTime)
        {
            if (mask == null) yield break;
            // s falls from 1 to 0 over 0.3 seconds, so the mask starts 18% larger and shrinks
            // back; at t = 0.15 the scale is 1.09 times the original.
            float s = 1f - t / 0.3f;
            mask.transform.localScale = original * (1f + 0.18f * s);
            yield return null;
        }
        // The original scale is set exactly, because the last frame of the loop stops before s
        // reaches 0.
        if (mask != null) mask.transform.localScale = original;
    }
}
