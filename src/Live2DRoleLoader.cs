using System.Collections.Generic;
using System.IO;
using Live2D.Cubism.Framework.Json;
using UnityEngine;

// Loads a Live2D role from its model3.json with the drive on the model; the model's textures stay loaded until
// release.
public static class Live2DRoleLoader
{
    static readonly List<Texture2D> textures = new List<Texture2D>();

    public static void release()
    {
        foreach (var t in textures) Object.DestroyImmediate(t);
        textures.Clear();
    }

    public static Transform loadModel(string model3JsonPath)
    {
        var model = CubismModel3Json.LoadAtPath(model3JsonPath).ToModel();
        foreach (var p in model.TexturePaths)
        {
            var t = new Texture2D(2, 2);
            if (File.Exists(p) && t.LoadImage(File.ReadAllBytes(p))) textures.Add(t);
            else
            {
                Object.DestroyImmediate(t);
                Debug.LogWarning("Live2D texture not loaded: " + p);
            }
        }
        model.gameObject.AddComponent<live2Ddrive>();
        return model.transform;
    }
}
