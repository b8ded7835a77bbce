using System;
using System.IO;
using System.Linq;
using System.Text;
using AppMain;
using Newtonsoft.Json.Linq;

// VRM expression mapping: a role's blend shapes match the Animoji channels by their own names and by the names
// of the VRM blend-shape groups (Blink_L, A, O, Joy…) that bind them in the model file.
public static class VRMBSMapperUtility
{
    public static void AutoMapperAnimoji(VRMRole role) => AutoMapperAnimoji(role.runtimeConfigInfo, role.vrm);

    public static void AutoMapperAnimoji(RuntimeConfig cfg, string modelPath)
    {
        var groups = Groups(modelPath);
        AnimojiMapper.AutoMap(cfg, b => groups[(cfg.bsInfo[b].mesh_name, cfg.bsInfo[b].idx_bs_in_mesh)].Prepend(cfg.bsInfo[b].bs_name));
    }

    // (node name, morph target) -> the names of the groups binding it, read from the GLB's JSON chunk.
    static ILookup<(string, int), string> Groups(string path)
    {
        try
        {
            var bytes = File.ReadAllBytes(path);
            var json = JObject.Parse(Encoding.UTF8.GetString(bytes, 20, BitConverter.ToInt32(bytes, 12)));
            var nodes = json["nodes"] as JArray ?? new JArray();
            var groups = json["extensions"]?["VRM"]?["blendShapeMaster"]?["blendShapeGroups"] as JArray ?? new JArray();
            return (from g in groups
                    from b in g["binds"] as JArray ?? new JArray()
                    from n in nodes where (int?)n["mesh"] == (int?)b["mesh"]
                    from name in new[] { (string)g["name"], (string)g["presetName"] } where name != null
                    select (key: ((string)n["name"], (int)b["index"]), name)).ToLookup(x => x.key, x => x.name);
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogWarning("VRM groups not read: " + e.Message);
            return new (string, int)[0].ToLookup(x => x, x => "");
        }
    }
}
