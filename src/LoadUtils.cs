/*
 * Loads textures from image files through a path-keyed cache, saves them as PNG, copies GPU
 * textures back into readable Texture2D objects, copies folder trees and builds sprites from
 * base64 image data. saveTexture evicts the cache entry it overwrites, so later cached loads read
 * the new file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class LoadUtils
{
    private static readonly Dictionary<string, Texture2D> cache = new Dictionary<string, Texture2D>();

    // Icons that get rewritten in place (role and hotkey icons) are loaded with useCache false.
    public static Texture2D loadTexture(string path, bool useCache = true)
    {
        if (string.IsNullOrEmpty(path))
        {
            return null;
        }
        Texture2D tex;
        // Checking tex as a bool also rejects a cached texture that was destroyed, which is then
        // loaded again.
        if (useCache && cache.TryGetValue(path, out tex) && tex)
        {
            return tex;
        }
        if (!File.Exists(path))
        {
            return null;
        }
        tex = new Texture2D(2, 2);
        if (!tex.LoadImage(File.ReadAllBytes(path)))
        {
            return null;
        }
        tex.name = Path.GetFileNameWithoutExtension(path);
        // Stored even when useCache is false, so an uncached reload refreshes what cached callers
        // get next.
        cache[path] = tex;
        return tex;
    }

    public static void saveTexture(Texture2D tex, string path)
    {
        string dir = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(dir))
        {
            Directory.CreateDirectory(dir);
        }
        File.WriteAllBytes(path, tex.EncodeToPNG());
        cache.Remove(path);
    }

    private static Texture2D ReadRt(RenderTexture rt)
    {
        RenderTexture prev = RenderTexture.active;
        // ReadPixels reads from the active render texture; the previous one is restored
        // afterwards.
        RenderTexture.active = rt;
        Texture2D tex = new Texture2D(rt.width, rt.height);
        tex.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
        tex.Apply();
        RenderTexture.active = prev;
        return tex;
    }

    public static Texture2D getUnreadTexture(Texture2D source)
    {
        RenderTexture rt = RenderTexture.GetTemporary(source.width, source.height);
        // The blit goes through the GPU, so this also yields a readable copy of a texture not
        // marked readable.
        Graphics.Blit(source, rt);
        Texture2D tex = ReadRt(rt);
        RenderTexture.ReleaseTemporary(rt);
        return tex;
    }

    public static void CopyFolder(string source, string target)
    {
        Directory.CreateDirectory(target);
        foreach (string file in Directory.GetFiles(source))
        {
            // Existing files are overwritten; files found only in target stay.
            File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
        }
        foreach (string dir in Directory.GetDirectories(source))
        {
            CopyFolder(dir, Path.Combine(target, Path.GetFileName(dir)));
        }
    }

    public static void OutputRt(RenderTexture rt, string path)
    {
        saveTexture(ReadRt(rt), path);
    }

    public static Sprite LoadSpriteFromBase64(string base64)
    {
        Texture2D tex = new Texture2D(2, 2);
        tex.LoadImage(Convert.FromBase64String(base64));
        return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
    }
}
