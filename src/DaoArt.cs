/*
 * Loads image files from the mod's folder into Unity textures. Load reads one path relative to
 * Plugin.ModDirectory, and LoadAny tries several extensions and then hands the match to Load. Both
 * return null when no file is found or decoding fails, so callers must check the result.
 */
using System.IO;
using UnityEngine;

namespace DaoTrinityBoss;

public static class DaoArt
{
    public static Texture2D Load(string relativePath)
    {
        string full = Path.Combine(Plugin.ModDirectory, relativePath);
        if (!File.Exists(full))
        {
            Plugin.Log.LogWarning("找不到贴图：" + full);
            return null;
        }
        // LoadImage resizes the 2x2 texture to the decoded image's size. Mipmaps are requested so
        // the trilinear filtering set below has levels to blend.
        Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, true);
        if (!ImageConversion.LoadImage(texture, File.ReadAllBytes(full)))
        {
            Plugin.Log.LogWarning("贴图读取失败：" + full);
            return null;
        }
        texture.filterMode = FilterMode.Trilinear;
        texture.anisoLevel = 4;
        texture.wrapMode = TextureWrapMode.Repeat;
        return texture;
    }

    public static Texture2D LoadAny(string directory, string prefix, string suffix)
    {
        // The array order sets priority: if prefix+suffix exists as both .jpg and .png, the .jpg
        // wins.
        string[] extensions = { ".jpg", ".png", ".jpeg" };
        for (int i = 0; i < extensions.Length; i++)
        {
            string relative = Path.Combine(directory, prefix + suffix + extensions[i]);
            if (File.Exists(Path.Combine(Plugin.ModDirectory, relative)))
            {
                return Load(relative);
            }
        }
        return null;
    }
}
