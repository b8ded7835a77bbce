using System;
using System.IO;
using System.Linq;
using AppMain;
using Newtonsoft.Json.Linq;
using UnityEngine;

// Live2D expression mapping: the combined expressions a Live2D model needs beside the template channels (its
// parameters are angles, eye openness and signed forms), and the auto-mapping of both to the model's parameters.
public static class Live2DBSMapperUtility
{
    const int Yaw = 100, One = 103;

    // Name, the parameter it auto-maps to, and its terms (source, weight): a source below 100 is a tracker channel,
    // 100-102 the head's yaw, pitch and roll in degrees, 103 the constant 1.
    static readonly (string name, string param, (int src, float w)[] terms)[] combis =
    {
        ("头部左右", "ParamAngleX", new[] { (100, 1f) }),
        ("头部上下", "ParamAngleY", new[] { (101, 1f) }),
        ("头部倾斜", "ParamAngleZ", new[] { (102, 1f) }),
        ("身体左右", "ParamBodyAngleX", new[] { (100, 0.3f) }),
        ("身体上下", "ParamBodyAngleY", new[] { (101, 0.3f) }),
        ("身体倾斜", "ParamBodyAngleZ", new[] { (102, 0.3f) }),
        ("左眼睁开", "ParamEyeLOpen", new[] { (One, 1f), (8, -1f), (20, 0.3f) }),
        ("右眼睁开", "ParamEyeROpen", new[] { (One, 1f), (9, -1f), (21, 0.3f) }),
        ("眼球左右", "ParamEyeBallX", new[] { (12, 0.5f), (15, 0.5f), (13, -0.5f), (14, -0.5f) }),
        ("眼球上下", "ParamEyeBallY", new[] { (16, 0.5f), (17, 0.5f), (10, -0.5f), (11, -0.5f) }),
        ("左眉上下", "ParamBrowLY", new[] { (3, 1f), (2, 0.5f), (0, -1f) }),
        ("右眉上下", "ParamBrowRY", new[] { (4, 1f), (2, 0.5f), (1, -1f) }),
        ("嘴型", "ParamMouthForm", new[] { (43, 0.5f), (44, 0.5f), (29, -0.5f), (30, -0.5f) }),
    };

    internal static (int src, float w)[] Terms(string name) =>
        combis.FirstOrDefault(c => c.name == name).terms ?? new (int, float)[0];

    internal static float Combi(string name, float[] e, float[] head) =>
        Terms(name).Sum(t => t.w * (t.src == One ? 1 : t.src >= Yaw ? head[t.src - Yaw] * Mathf.Rad2Deg : t.src < e.Length ? e[t.src] : 0));

    // Adds the combined expressions a config lacks, unmapped.
    public static void CombiExpression(RuntimeConfig cfg)
    {
        foreach (var c in combis)
            if (!cfg.expExpandList.Exists(x => x.name == c.name)) cfg.expExpandList.Add(new ExpExpand { name = c.name });
    }

    public static void AutoMapperAnimoji(Live2DRole role) => AutoMapperAnimoji(role.runtimeConfigInfo, role.json);

    // Parameters match by id; the model3.json's LipSync group also names the mouth-open parameter, and its
    // EyeBlink group the left and right eye-open ones.
    public static void AutoMapperAnimoji(RuntimeConfig cfg, string modelPath)
    {
        var groups = File.Exists(modelPath) ? JObject.Parse(File.ReadAllText(modelPath))["Groups"] as JArray : null;
        string[] Ids(string n) => groups?.FirstOrDefault(g => (string)g["Name"] == n)?["Ids"]?.ToObject<string[]>() ?? new string[0];
        string[] lip = Ids("LipSync"), blink = Ids("EyeBlink");
        AnimojiMapper.AutoMap(cfg, b => lip.Contains(cfg.bsInfo[b].bs_name) ? new[] { cfg.bsInfo[b].bs_name, "jawOpen" } : new[] { cfg.bsInfo[b].bs_name });
        foreach (var x in cfg.expExpandList)
        {
            int k = Array.FindIndex(combis, c => c.name == x.name);
            if (k < 0) continue;
            int eye = Array.IndexOf(new[] { "ParamEyeLOpen", "ParamEyeROpen" }, combis[k].param);
            int b = cfg.bsInfo.FindIndex(s => AnimojiMapper.Norm(s.bs_name) == AnimojiMapper.Norm(combis[k].param)
                || eye >= 0 && eye < blink.Length && s.bs_name == blink[eye]);
            if (b >= 0) x.map = b;
        }
    }
}
