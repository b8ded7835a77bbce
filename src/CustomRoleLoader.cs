using System;
using System.IO;
using UnityEngine;

// Builds a PSD-made role from its folder: the model.fbx rig through the runtime FBX import, the face and body
// textures, and the VirtualArchorHandler that drives it. result is "succeed" or the error text the Menu shows.
public static class CustomRoleLoader
{
    public static GameObject loadmodel(AppMain.CustomRole role, out string result)
    {
        if (!File.Exists(role.fbx))
        {
            result = "模型文件不存在";
            return null;
        }
        Texture2D face = Texture(role.facetex), body = Texture(role.bodytex);
        if (!face || !body)
        {
            result = "贴图文件缺失或已损坏";
            return null;
        }
        GameObject model;
        try
        {
            model = FbxImporter.Load(role.fbx);
        }
        catch (Exception e)
        {
            Debug.LogError("Load fbx error:" + e.Message);
            result = "模型文件无法读取";
            return null;
        }
        var va = model.AddComponent<VirtualArchorHandler>();
        va.faceTex = face;
        va.bodyTex = body;
        result = "succeed";
        return model;
    }

    static Texture2D Texture(string path)
    {
        var t = new Texture2D(2, 2);
        return File.Exists(path) && t.LoadImage(File.ReadAllBytes(path)) ? t : null;
    }
}
