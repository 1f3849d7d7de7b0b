/*
 * Holds the single 3D mask view. Show destroys any previous one, asks DaoMasks to build the named
 * mask, and attaches a DaoMaskAnchor so it follows the boss skull. Hide destroys it. An empty name
 * or a failed build leaves no view shown.
 */
using UnityEngine;

namespace DaoTrinityBoss;

/// <summary>当前显示的那副面具；同一时间只保留一个。</summary>
public static class DaoMaskView
{
    private static GameObject current;

    public static void Show(string maskName)
    {
        Hide();
        if (string.IsNullOrEmpty(maskName)) return;

        current = DaoMasks.BuildVisual(maskName);
        if (current == null)
        {
            Plugin.Log.LogWarning("[天道] 面具显示对象创建失败：" + maskName);
            return;
        }
        current.AddComponent<DaoMaskAnchor>();
        current.SetActive(true);
    }

    public static void Hide()
    {
        if (current != null) Object.Destroy(current);
        current = null;
    }
}
