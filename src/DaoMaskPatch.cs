/*
 * Harmony postfix on LeshyMaskOrbiter.SpawnMasks that puts a 3D model in each spawned mask slot
 * during Ascension runs. It reads the private maskParents list, hides each slot's sprites, and
 * adds a child with the loaded mesh and materials built by DaoMaterials. The child's scale gives
 * every model the same world height. Slots whose model fails to load keep their sprites.
 */
using DiskCardGame;
using HarmonyLib;
using System.Collections.Generic;
using UnityEngine;

namespace DaoTrinityBoss;

/// <summary>
/// 把 LeshyMaskOrbiter 转出来的那排面具换成 3D 模型，
/// 按父物体的 lossyScale.y 换算，统一缩到同一高度。
/// </summary>
[HarmonyPatch]
public static class DaoMaskPatch
{
    private static readonly string[] ModelFiles =
    {
        "art/models/mask_pangu_fitted.obj",
        "art/models/mask_dadao_fitted.obj",
        "art/models/mask_hongmeng.obj",
    };

    /// <summary>
    /// Both prefix arrays share the model index with ModelFiles and must stay the same length.
    /// </summary>
    private static readonly string[] FrontPrefix = { "pangu", "dadao", "hongmeng" };
    private static readonly string[] BodyPrefix = { "pangu", "dadao", "tiandao" };

    [HarmonyPatch(typeof(LeshyMaskOrbiter), "SpawnMasks")]
    [HarmonyPostfix]
    public static void SpawnMasks(LeshyMaskOrbiter __instance)
    {
        if (!SaveFile.IsAscension) return;

        // Traverse reads the private field by name. A null or empty list ends the patch with a
        // warning.
        List<Transform> parents = Traverse.Create(__instance).Field("maskParents").GetValue<List<Transform>>();
        if (parents == null || parents.Count == 0)
        {
            Plugin.Log.LogWarning("[天道] 没拿到面具列表，跳过替换");
            return;
        }

        float target = DaoMasks.ReferenceHeight;

        for (int i = 0; i < parents.Count; i++)
        {
            // Models repeat in order: with five slots, slots 3 and 4 get models 0 and 1.
            int modelIndex = i % ModelFiles.Length;
            Transform parent = parents[i];
            if (parent == null) continue;

            DaoModel model = DaoObj.LoadModel(ModelFiles[modelIndex]);
            if (model == null) continue;

            // 把旧面具的 SpriteRenderer 藏起来，再挂上 3D 面具。
            foreach (SpriteRenderer sr in parent.GetComponentsInChildren<SpriteRenderer>(true))
                sr.enabled = false;

            GameObject slot = new GameObject("DaoMask3D");
            slot.transform.SetParent(parent, false);
            slot.transform.localPosition = Vector3.zero;
            slot.transform.localRotation = Quaternion.identity;

            // 按父物体的世界缩放换算出统一高度
            float parentScale = parent.lossyScale.y;
            // A near-zero scale is treated as 1 so the division stays finite.
            if (parentScale < 0.0001f) parentScale = 1f;
            slot.transform.localScale = Vector3.one * (target / parentScale);

            slot.AddComponent<MeshFilter>().sharedMesh = model.Mesh;
            MeshRenderer mr = slot.AddComponent<MeshRenderer>();
            mr.sharedMaterials = DaoMaterials.Build(FrontPrefix[modelIndex], BodyPrefix[modelIndex], model.MaterialNames);

            Plugin.Log.LogInfo("[天道] 决战面具 " + i + " 已换成 3D 模型");
        }
    }
}
