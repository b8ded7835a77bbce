// Stand-in for UniVRM's importer (VRM.VRMImporterContext, 0.x API): adds the humanoid Animator from the VRM extension.
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;

namespace VRM
{
    public class VRMImporterContext : UniGLTF.ImporterContext
    {
        // extensions.VRM.humanoid.humanBones [{bone: "leftUpperArm", node: n}] -> HumanBone {humanName "LeftUpperArm"
        // (fingers spaced as Unity names them: "Left Thumb Proximal"), boneName = the node's name}.
        protected override void OnLoad()
        {
            var bones = Json["extensions"]?["VRM"]?["humanoid"]?["humanBones"] as JsonArray;
            if (bones == null) throw new System.IO.InvalidDataException("no VRM humanoid in this file");
            var human = bones.Where(b => (int?)b["node"] is int n && n >= 0 && n < Nodes.Length && Nodes[n] != null)
                .Select(b => new HumanBone { humanName = HumanName((string)b["bone"]), boneName = Nodes[(int)b["node"]].name }).ToArray();
            var avatar = new Avatar { name = Root.name + "Avatar", humanDescription = new HumanDescription { human = human } };
            Root.AddComponent<Animator>().avatar = avatar;
        }

        static string HumanName(string bone)
        {
            var n = char.ToUpperInvariant(bone[0]) + bone.Substring(1);
            if (!new[] { "Thumb", "Index", "Middle", "Ring", "Little" }.Any(n.Contains)) return n;
            return string.Concat(n.Select((c, i) => i > 0 && char.IsUpper(c) ? " " + c : c.ToString()));
        }
    }
}
