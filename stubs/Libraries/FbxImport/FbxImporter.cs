// Stand-in for the runtime FBX import of PSD-made roles: reads an ASCII FBX's Model nodes into a GameObject tree.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

// The subset read: `Model: [<id>,] "Model::<name>", "<kind>" {` blocks with their "Lcl Translation/Rotation/Scaling"
// properties (`P:` or `Property:` lines, last three numbers), GlobalSettings' "UnitScaleFactor" (cm per unit,
// default 1), and the parent links `C: "OO",<child id>,<parent id>` (or `Connect: "OO", "Model::a", "Model::b"`).
// A model whose parent is not a model hangs under the root, which is named after the file. As Unity's importer
// does, positions go from centimetres to metres and from FBX's right-handed axes to Unity's (X mirrored).
public static class FbxImporter
{
    static readonly Regex ModelRx = new Regex(@"^\s*Model:\s*(?:(-?\d+)\s*,\s*)?""Model::([^""]*)""\s*,\s*""([^""]*)""\s*\{");
    static readonly Regex LinkRx = new Regex(@"^\s*(?:C|Connect):\s*""OO""\s*,\s*(-?\d+|""[^""]*"")\s*,\s*(-?\d+|""[^""]*"")");
    static readonly Regex PropRx = new Regex(@"^\s*(?:P|Property):\s*""(Lcl Translation|Lcl Rotation|Lcl Scaling|UnitScaleFactor)""(.*)$");

    public static GameObject Load(string path)
    {
        var lines = File.ReadAllLines(path);
        if (lines.Length > 0 && lines[0].StartsWith("Kaydara FBX Binary")) throw new InvalidDataException("binary FBX is not read: " + path);
        var models = new List<(string key, string name, Vector3 t, Vector3 r, Vector3 s)>();
        var parents = new Dictionary<string, string>();
        float unit = 1;
        int depth = 0, modelDepth = -1;
        foreach (var line in lines)
        {
            Match m;
            if (modelDepth < 0 && (m = ModelRx.Match(line)).Success)
            {
                var name = m.Groups[2].Value;
                models.Add((m.Groups[1].Success ? m.Groups[1].Value : "Model::" + name, name, Vector3.zero, Vector3.zero, Vector3.one));
                modelDepth = depth;
            }
            else if ((m = PropRx.Match(line)).Success)
            {
                var n = m.Groups[2].Value.Split(',').Select(x => x.Trim()).Where(x => x.Length > 0 && x[0] != '"')
                    .Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                var v = n.Length >= 3 ? new Vector3(n[^3], n[^2], n[^1]) : Vector3.zero;
                var p = m.Groups[1].Value;
                if (p == "UnitScaleFactor") { if (n.Length > 0) unit = n[^1]; }
                else if (modelDepth >= 0)
                {
                    var e = models[^1];
                    if (p == "Lcl Translation") e.t = v; else if (p == "Lcl Rotation") e.r = v; else e.s = v;
                    models[^1] = e;
                }
            }
            else if ((m = LinkRx.Match(line)).Success)
                parents[m.Groups[1].Value.Trim('"')] = m.Groups[2].Value.Trim('"');
            depth += line.Count(c => c == '{') - line.Count(c => c == '}');
            if (modelDepth >= 0 && depth <= modelDepth) modelDepth = -1;
        }
        // Objects are made once the whole file has been read. A name repeated in an FBX 6 file keys its first model,
        // as a link names it.
        var root = new GameObject(Path.GetFileNameWithoutExtension(path));
        var gos = models.Select(x => new GameObject(x.name)).ToList();
        var byKey = new Dictionary<string, GameObject>();
        for (int i = 0; i < models.Count; i++) byKey.TryAdd(models[i].key, gos[i]);
        foreach (var ((key, _, t, r, s), go) in models.Zip(gos))
        {
            var parent = parents.TryGetValue(key, out var pk) && byKey.TryGetValue(pk, out var pg) ? pg.transform : root.transform;
            go.transform.SetParent(parent, false);
            go.transform.localPosition = new Vector3(-t.x, t.y, t.z) * (unit / 100f);
            go.transform.localRotation = Quaternion.AngleAxis(-r.z, Vector3.forward) * Quaternion.AngleAxis(-r.y, Vector3.up) * Quaternion.AngleAxis(r.x, Vector3.right);
            go.transform.localScale = s;
        }
        return root;
    }
}
