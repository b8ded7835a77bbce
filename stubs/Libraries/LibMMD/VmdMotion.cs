// Stand-in for LibMMD's VMD motion reader (LibMMD.Motion): bone keyframes and morph keyframe count.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace LibMMD.Motion
{
    public class VmdMotion
    {
        public struct BoneKey { public int Frame; public Vector3 Position; public Quaternion Rotation; }

        public string ModelName;
        public int BoneKeyCount, MorphKeyCount, Length;
        public Dictionary<string, BoneKey[]> BoneKeys = new Dictionary<string, BoneKey[]>();

        static Encoding sjis;

        public static VmdMotion Read(string path)
        {
            if (sjis == null) { Encoding.RegisterProvider(CodePagesEncodingProvider.Instance); sjis = Encoding.GetEncoding(932); }
            using var r = new BinaryReader(File.OpenRead(path));
            string Name(int n) { var b = r.ReadBytes(n); int z = System.Array.IndexOf(b, (byte)0); return sjis.GetString(b, 0, z < 0 ? n : z); }
            var head = Name(30);
            if (!head.StartsWith("Vocaloid Motion Data")) throw new InvalidDataException("not a VMD file: " + path);
            var m = new VmdMotion { ModelName = Name(head.EndsWith("0002") ? 20 : 10) };
            var keys = new Dictionary<string, List<BoneKey>>();
            m.BoneKeyCount = r.ReadInt32();
            for (int i = 0; i < m.BoneKeyCount; i++)
            {
                var name = Name(15);
                var k = new BoneKey { Frame = r.ReadInt32(), Position = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle()) };
                k.Rotation = new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                r.ReadBytes(64);
                if (!keys.TryGetValue(name, out var list)) keys[name] = list = new List<BoneKey>();
                list.Add(k);
                if (k.Frame > m.Length) m.Length = k.Frame;
            }
            foreach (var kv in keys) m.BoneKeys[kv.Key] = kv.Value.OrderBy(k => k.Frame).ToArray();
            if (r.BaseStream.Position + 4 <= r.BaseStream.Length) m.MorphKeyCount = r.ReadInt32();
            return m;
        }

        // Linear between keyframes (the curves' bezier handles are not used).
        public bool Sample(string bone, float frame, out Vector3 position, out Quaternion rotation)
        {
            position = Vector3.zero;
            rotation = Quaternion.identity;
            if (!BoneKeys.TryGetValue(bone, out var k)) return false;
            int i = 0;
            while (i < k.Length - 1 && k[i + 1].Frame <= frame) i++;
            var a = k[i];
            var b = i < k.Length - 1 ? k[i + 1] : a;
            float t = b.Frame > a.Frame ? Mathf.Clamp01((frame - a.Frame) / (b.Frame - a.Frame)) : 0;
            position = a.Position + (b.Position - a.Position) * t;
            rotation = Quaternion.Slerp(a.Rotation, b.Rotation, t);
            return true;
        }
    }
}
