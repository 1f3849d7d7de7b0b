/*
 * Keeps a mask object pinned to the boss skull every frame. It looks for a BossSkull at most
 * twenty times, half a second apart. It then measures the skull's visible renderers to place the
 * mask at their centre and size it from their height, and turns it to face the main camera. A few
 * log lines record the placement, and an exception during a frame is caught and logged only once.
 */
using DiskCardGame;
using System;
using UnityEngine;

namespace DaoTrinityBoss;

/// <summary>把面具贴到首领头骨的位置，按头骨高度缩放，并始终朝向相机。</summary>
public class DaoMaskAnchor : MonoBehaviour
{
    /// <summary>
    /// Mask height is 22% of skull height, clamped to 0.45–1.1. For example, a skull 3 units tall
    /// gives 0.66, and one 6 units tall gives 1.32, which is clamped to 1.1.
    /// </summary>
    private const float SizeRatio = 0.22f;
    private const float Yaw = 0f;
    private const int MaxSearchAttempts = 20;
    private const float MinHeight = 0.45f;
    private const float MaxHeight = 1.1f;

    private BossSkull skull;
    private Bounds skullBounds;
    private bool boundsReady;
    private Camera cam;
    private float nextSearchTime;
    private int searchAttempts;
    private int diagCount;

    private void LateUpdate()
    {
        try
        {
            if (cam == null) cam = Camera.main;

            if (skull == null)
            {
                // After twenty failed searches, about ten seconds, it stops looking and the mask
                // is left where it is.
                if (searchAttempts >= MaxSearchAttempts) return;
                // Unscaled time keeps the search interval running while the game is paused or
                // slowed.
                if (Time.unscaledTime < nextSearchTime) return;
                nextSearchTime = Time.unscaledTime + 0.5f;
                searchAttempts++;
                skull = FindObjectOfType<BossSkull>();
                if (skull == null) return;
            }

            if (!boundsReady)
            {
                skullBounds = ComputeBounds(skull);
                // Bounds under 0.01 high count as not ready and are measured again next frame.
                // Until then the skull's position and a 0.7 height are used.
                if (skullBounds.size.y > 0.01f) boundsReady = true;
            }

            Vector3 center = boundsReady ? skullBounds.center : skull.transform.position;
            float height = boundsReady ? Mathf.Clamp(skullBounds.size.y * SizeRatio, MinHeight, MaxHeight) : 0.7f;
            transform.position = center;
            transform.localScale = Vector3.one * height;

            if (cam != null)
            {
                Vector3 toCamera = cam.transform.position - transform.position;
                // Rotation is skipped when the mask sits on the camera, where LookRotation would
                // receive a zero vector.
                if (toCamera.sqrMagnitude > 0.0001f)
                    transform.rotation = Quaternion.LookRotation(toCamera, Vector3.up) * Quaternion.Euler(0f, Yaw, 0f);
            }

            // Logs at most three times, starting once the half-second after the last search has
            // passed.
            if (diagCount < 3 && Time.unscaledTime > nextSearchTime)
            {
                diagCount++;
                Vector3 screen = cam != null ? cam.WorldToScreenPoint(transform.position) : Vector3.zero;
                Plugin.Log.LogInfo("[天道] 面具显示 pos=" + transform.position + " height=" + height.ToString("F3")
                                   + " 屏幕=" + screen + " 渲染器=" + CountEnabledRenderers());
            }
        }
        catch (Exception e)
        {
            if (diagCount < 1)
            {
                diagCount++;
                Plugin.Log.LogWarning("[天道] 面具显示异常: " + e.Message);
            }
        }
    }

    private int CountEnabledRenderers()
    {
        Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
        int count = 0;
        for (int i = 0; i < renderers.Length; i++)
        {
            if (renderers[i] != null && renderers[i].enabled) count++;
        }
        return count;
    }

    /// <summary>头骨上可见渲染器的合并包围盒；粒子、线条、拖尾不算</summary>
    private static Bounds ComputeBounds(BossSkull skull)
    {
        Renderer[] renderers = skull.GetComponentsInChildren<Renderer>();
        // This default box is used only when no renderer qualifies; the first qualifying renderer
        // replaces it instead of being merged with it.
        Bounds bounds = new Bounds(skull.transform.position, Vector3.one * 0.4f);
        bool first = true;
        for (int i = 0; i < renderers.Length; i++)
        {
            Renderer renderer = renderers[i];
            if (renderer == null || !renderer.enabled) continue;

            // Filtering by type name skips ParticleSystemRenderer, LineRenderer and TrailRenderer,
            // whose bounds would stretch the box away from the skull.
            string typeName = renderer.GetType().Name;
            if (typeName.IndexOf("Particle", StringComparison.Ordinal) >= 0
                || typeName.IndexOf("Line", StringComparison.Ordinal) >= 0
                || typeName.IndexOf("Trail", StringComparison.Ordinal) >= 0)
                continue;

            if (first)
            {
                bounds = renderer.bounds;
                first = false;
            }
            else
            {
                bounds.Encapsulate(renderer.bounds);
            }
        }
        return bounds;
    }
}
