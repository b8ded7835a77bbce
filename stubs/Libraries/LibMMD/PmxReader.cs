// Stand-in for LibMMD's PMX reader: header, vertices, bones and morphs of a PMX 2.0/2.1 file.
using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace LibMMD.Model
{
    public static class PmxReader
    {
        public static MmdModel Read(string path)
        {
            using var r = new BinaryReader(File.OpenRead(path));
            if (Encoding.ASCII.GetString(r.ReadBytes(4)) != "PMX ") throw new InvalidDataException("not a PMX file: " + path);
            var version = r.ReadSingle();
            if (version < 2f || version > 2.1f) throw new InvalidDataException("PMX version " + version + " is not read");
            var g = r.ReadBytes(r.ReadByte());
            var utf8 = g[0] == 1;
            int addVec4 = g[1], vSize = g[2], texSize = g[3], matSize = g[4], boneSize = g[5], morphSize = g[6], rigidSize = g[7];
            string Text() { var b = r.ReadBytes(r.ReadInt32()); return utf8 ? Encoding.UTF8.GetString(b) : Encoding.Unicode.GetString(b); }
            int Index(int size) => size == 1 ? r.ReadSByte() : size == 2 ? r.ReadInt16() : r.ReadInt32();
            int VIndex() => vSize == 1 ? r.ReadByte() : vSize == 2 ? r.ReadUInt16() : r.ReadInt32();
            Vector3 V3() => new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            void Skip(int n) => r.BaseStream.Seek(n, SeekOrigin.Current);

            var model = new MmdModel { Name = Text() };
            Text(); Text(); Text();
            model.Vertices = new Vector3[r.ReadInt32()];
            for (int i = 0; i < model.Vertices.Length; i++)
            {
                model.Vertices[i] = V3();
                Skip(20 + 16 * addVec4);
                switch (r.ReadByte())
                {
                    case 0: Skip(boneSize); break;
                    case 1: Skip(2 * boneSize + 4); break;
                    case 3: Skip(2 * boneSize + 40); break;
                    default: Skip(4 * boneSize + 16); break;
                }
                Skip(4);
            }
            Skip(r.ReadInt32() * vSize);
            for (int n = r.ReadInt32(); n > 0; n--) Text();
            for (int n = r.ReadInt32(); n > 0; n--)
            {
                Text(); Text();
                Skip(66 + 2 * texSize);
                if (r.ReadByte() == 0) Skip(texSize); else Skip(1);
                Text();
                Skip(4);
            }
            model.Bones = new Bone[r.ReadInt32()];
            for (int i = 0; i < model.Bones.Length; i++)
            {
                var b = model.Bones[i] = new Bone { Name = Text() };
                Text();
                b.Position = V3();
                b.ParentIndex = Index(boneSize);
                Skip(4);
                int f = r.ReadUInt16();
                Skip((f & 1) != 0 ? boneSize : 12);
                if ((f & 0x300) != 0) Skip(boneSize + 4);
                if ((f & 0x400) != 0) Skip(12);
                if ((f & 0x800) != 0) Skip(24);
                if ((f & 0x2000) != 0) Skip(4);
                if ((f & 0x20) != 0)
                {
                    Skip(boneSize + 8);
                    for (int n = r.ReadInt32(); n > 0; n--) { Skip(boneSize); if (r.ReadByte() != 0) Skip(24); }
                }
            }
            model.Morphs = new Morph[r.ReadInt32()];
            for (int i = 0; i < model.Morphs.Length; i++)
            {
                var m = model.Morphs[i] = new Morph { Name = Text() };
                Text();
                r.ReadByte();
                int type = r.ReadByte(), count = r.ReadInt32();
                m.Type = (Morph.MorphType)type;
                if (type == 0)
                {
                    var d = new Morph.GroupMorph[count];
                    for (int k = 0; k < count; k++) d[k] = new Morph.GroupMorph { MorphIndex = Index(morphSize), MorphRate = r.ReadSingle() };
                    m.MorphDatas = d;
                    continue;
                }
                if (type == 1)
                {
                    var d = new Morph.VertexMorph[count];
                    for (int k = 0; k < count; k++) d[k] = new Morph.VertexMorph { VertexIndex = VIndex(), Offset = V3() };
                    m.MorphDatas = d;
                    continue;
                }
                int size = type switch
                {
                    2 => boneSize + 28,
                    8 => matSize + 113,
                    9 => morphSize + 4,
                    10 => rigidSize + 25,
                    _ when type >= 3 && type <= 7 => vSize + 16,
                    _ => throw new InvalidDataException("unknown morph type " + type),
                };
                Skip(count * size);
                m.MorphDatas = new Morph.MorphData[0];
            }
            return model;
        }
    }
}
