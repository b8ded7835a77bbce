using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using AppMain;
using UnityEngine;

// The template channels of Others/Animoji.txt, one line per tracker expression slot in slot order:
// "<id> <channel> <label> [other names of the channel...]", and what VRM and Live2D roles share in using them.
static class AnimojiMapper
{
    static string[][] channels;
    public static string[][] Channels =>
        channels ??= TxtUtility.ReadTxtLine(FilePath.AssetsPath + "Others/Animoji.txt").Select(l => l.Split(' ')).ToArray();

    // Names compare in lower case, without separators or a leading "param", with left/right as l/r.
    public static string Norm(string s) =>
        Regex.Replace(Regex.Replace(s.ToLowerInvariant().Replace("left", "l").Replace("right", "r"), @"[\s_.\-]", ""), "^param", "");

    // The slot an "A<n>_…" name gives by the drives' rule, else -1.
    static int Slot(string s)
    {
        int a = s.IndexOf('A'), u = a < 0 ? -1 : s.IndexOf('_', a);
        return u > 0 && int.TryParse(s.Substring(a + 1, u - a - 1), out var n) ? n - 1 : -1;
    }

    // Gives each channel the first blend shape one of whose names (names(b)) has its slot number, equals one of
    // the channel's names, or ends with the channel's own name. Channels with no match keep their entry.
    public static void AutoMap(RuntimeConfig cfg, Func<int, IEnumerable<string>> names)
    {
        var ch = Channels;
        while (cfg.mapList.Count < ch.Length) cfg.mapList.Add(-1);
        for (int c = 0; c < ch.Length; c++)
        {
            var wanted = ch[c].Where((_, k) => k == 1 || k > 2).Select(Norm).ToList();
            int b = Enumerable.Range(0, cfg.bsInfo.Count).FirstOrDefault(i => names(i).Any(n =>
                Slot(n) == c || wanted.Contains(Norm(n)) || Norm(n).EndsWith(wanted[0])), -1);
            if (b >= 0) cfg.mapList[c] = b;
        }
    }

    // Each blend shape's value: the sum of the channels and combined expressions mapped to it, through its bias,
    // gain and range; NaN where nothing maps to it.
    public static float[] Values(RuntimeConfig cfg, float[] e, float[] head)
    {
        var v = new float[cfg.bsInfo.Count];
        var hit = new bool[v.Length];
        void Add(int b, float x) { if (b >= 0 && b < v.Length) { v[b] += x; hit[b] = true; } }
        for (int c = 0; c < cfg.mapList.Count && c < e.Length; c++) Add(cfg.mapList[c], e[c]);
        foreach (var x in cfg.expExpandList) Add(x.map, Live2DBSMapperUtility.Combi(x.name, e, head));
        for (int b = 0; b < v.Length; b++)
        {
            var s = cfg.bsInfo[b];
            v[b] = hit[b] ? Mathf.Clamp((v[b] + s.bias) * s.gain, s.min_v, s.max_v) : float.NaN;
        }
        return v;
    }
}
