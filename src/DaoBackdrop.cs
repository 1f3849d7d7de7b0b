/*
 * Shows a textured quad that fills the camera view as the battle background for some phases.
 * ShowForPhase maps a phase number to an image, and Show loads it and builds the quad with an
 * unlit material. DaoBackdropFollower then moves and rescales the quad every frame in front of
 * Camera.main. One quad at most is kept in the static field, and Show and Hide destroy the
 * previous quad together with its material and texture.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DaoTrinityBoss;

/// <summary>背景：一张竖图随相机铺满画面——相机一动背景跟着动，所以什么角度都看得到。</summary>
public static class DaoBackdrop
{
    /// <summary>
    /// The backdrop quad currently shown, or null.
    /// </summary>
    private static GameObject current;

    // 阶段 → 背景竖图。没有对应竖图的阶段保持原背景。
    private static readonly Dictionary<int, string> PhaseToImage = new Dictionary<int, string>
    {
        { 1, "art/bg/yangmei_bg.png" },
        { 2, "art/bg/yangmei_bg.png" },
        { 3, "art/bg/shichen_bg.png" },
        { 4, "art/bg/shichen_bg.png" },
        { 9, "art/bg/hongmeng_bg.png" },
    };

    /// <summary>按阶段放置主题背景；找不到背景就回落到原版背景</summary>
    public static void ShowForPhase(int phase)
    {
        // Phases without an entry, such as 5 to 8, remove any backdrop so the game's own
        // background shows instead of the previous phase's image.
        if (!PhaseToImage.TryGetValue(phase, out string path)) { Hide(); return; }
        Show(path);
    }

    public static void Show(string imagePath)
    {
        Texture2D texture = DaoArt.Load(imagePath);
        // The new texture is loaded before the old quad goes, and a failed load also removes the
        // old backdrop.
        if (texture == null) { Hide(); return; }
        Hide();

        current = GameObject.CreatePrimitive(PrimitiveType.Quad);
        current.name = "DaoBackdrop";
        // The quad survives scene loads and stays until Hide destroys it.
        Object.DontDestroyOnLoad(current);

        Material material = new Material(Shader.Find("Unlit/Texture"));
        material.mainTexture = texture;
        current.GetComponent<MeshRenderer>().sharedMaterial = material;

        // Places the quad 14 units ahead of the camera with no vertical offset, which are also the
        // follower's field defaults.
        current.AddComponent<DaoBackdropFollower>().Configure(14f, 0f);
    }

    public static void Hide()
    {
        if (current != null)
        {
            // Show made the material and its texture for this quad alone, so they go with it.
            Material material = current.GetComponent<MeshRenderer>().sharedMaterial;
            if (material != null) { Object.Destroy(material.mainTexture); Object.Destroy(material); }
            Object.Destroy(current);
        }
        current = null;
    }
}

/// <summary>贴在镜头前方，并按相机视锥铺满，不留黑边，屏幕显示比例</summary>
public sealed class DaoBackdropFollower : MonoBehaviour
{
    private float distance = 14f;
    private float offsetY;

    public void Configure(float dist, float y) { distance = dist; offsetY = y; }

    /// <summary>
    /// Running in LateUpdate places the quad after any camera movement made in Update that frame.
    /// </summary>
    private void LateUpdate()
    {
        Camera camera = Camera.main;
        if (camera == null) return;

        transform.position = camera.transform.position
                           + camera.transform.forward * distance
                           + camera.transform.up * offsetY;
        transform.rotation = camera.transform.rotation;

        // 以相机视锥的高度为准，宽度按屏幕比例换算
        float height;
        if (camera.orthographic) height = camera.orthographicSize * 2f;
        else height = 2f * distance * Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
        float width = height * camera.aspect;
        // 放大一点，把边缘盖住。
        const float Overscan = 1.06f;
        transform.localScale = new Vector3(width * Overscan, height * Overscan, 1f);
    }
}
