/*
 * Mask behaviour for custom masks registered through the API. After base setup it disables every
 * renderer under the instance, inactive ones included, so this instance draws nothing itself.
 */
using InscryptionAPI.Masks;
using UnityEngine;

namespace DaoTrinityBoss;

/// <summary>自定义面具的实例：把自带的渲染器全部关掉。</summary>
public class DaoMaskBehaviour : MaskBehaviour
{
    public override void Initialize(CustomMask data)
    {
        base.Initialize(data);
        Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
        for (int i = 0; i < renderers.Length; i++)
        {
            if (renderers[i] != null) renderers[i].enabled = false;
        }
        Plugin.Log.LogInfo("[天道] 面具流程实例已创建 " + (data != null ? data.Name : "?"));
    }
}
