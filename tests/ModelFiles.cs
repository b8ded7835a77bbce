using System;
using System.IO;
using System.Text;

/// <summary>Small model files for the tests, each written in a folder of its own; each method returns the path.</summary>
public static class ModelFiles
{
    /// <summary>A VRM (GLB) whose root is Avatar: one mesh "Face" with the blend shapes Blink_L and Mouth, the VRM
    /// blend-shape group "A" binding Mouth, and no humanoid bones.</summary>
    public static string Vrm(string name = "Avatar")
    {
        string json = "{\"asset\":{\"version\":\"2.0\"},\"scene\":0,\"scenes\":[{\"name\":\"Avatar\",\"nodes\":[0]}],"
            + "\"nodes\":[{\"name\":\"Face\",\"mesh\":0}],\"meshes\":[{\"primitives\":[{\"attributes\":{\"POSITION\":0},"
            + "\"targets\":[{\"POSITION\":0},{\"POSITION\":0}]}],\"extras\":{\"targetNames\":[\"Blink_L\",\"Mouth\"]}}],"
            + "\"accessors\":[{\"bufferView\":0,\"componentType\":5126,\"count\":3,\"type\":\"VEC3\",\"min\":[0,0,0],\"max\":[1,1,0]}],"
            + "\"bufferViews\":[{\"buffer\":0,\"byteLength\":36}],\"buffers\":[{\"byteLength\":36}],"
            + "\"extensions\":{\"VRM\":{\"humanoid\":{\"humanBones\":[]},\"blendShapeMaster\":{\"blendShapeGroups\":"
            + "[{\"name\":\"A\",\"presetName\":\"a\",\"binds\":[{\"mesh\":0,\"index\":1,\"weight\":100}]}]}}},\"extensionsUsed\":[\"VRM\"]}";
        byte[] head = Encoding.UTF8.GetBytes(json.PadRight((json.Length + 3) / 4 * 4));
        var positions = new float[] { 0, 0, 0, 1, 0, 0, 0, 1, 0 };
        return Write(name + ".vrm", w =>
        {
            w.Write(Encoding.ASCII.GetBytes("glTF")); w.Write(2); w.Write(12 + 8 + head.Length + 8 + 36);
            w.Write(head.Length); w.Write(Encoding.ASCII.GetBytes("JSON")); w.Write(head);
            w.Write(36); w.Write(Encoding.ASCII.GetBytes("BIN\0"));
            foreach (float f in positions) w.Write(f);
        });
    }

    /// <summary>A PMX 2.0 model with the bones センター and 頭 (its child), no vertices or morphs.</summary>
    public static string Pmx(string name = "Dancer")
    {
        return Write(name + ".pmx", w =>
        {
            void Text(string s) { byte[] b = Encoding.UTF8.GetBytes(s); w.Write(b.Length); w.Write(b); }
            w.Write(Encoding.ASCII.GetBytes("PMX ")); w.Write(2f); w.Write((byte)8); w.Write(new byte[] { 1, 0, 1, 1, 1, 1, 1, 1 });
            Text(name); Text(name); Text(""); Text("");
            w.Write(0); w.Write(0); w.Write(0); w.Write(0);
            w.Write(2);
            foreach (var (bone, parent, y) in new[] { ("センター", -1, 8f), ("頭", 0, 16f) })
            {
                Text(bone); Text(""); w.Write(0f); w.Write(y); w.Write(0f); w.Write((sbyte)parent); w.Write(0); w.Write((ushort)0); w.Write(new byte[12]);
            }
            w.Write(0); w.Write(0); w.Write(0); w.Write(0);
        });
    }

    /// <summary>A VMD motion that turns the bone 頭 by 90 degrees about Y over its 30 frames.</summary>
    public static string Vmd(string name = "Nod")
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        Encoding shiftJis = Encoding.GetEncoding(932);
        return Write(name + ".vmd", w =>
        {
            void Name(string s, int size) { var b = new byte[size]; shiftJis.GetBytes(s).CopyTo(b, 0); w.Write(b); }
            Name("Vocaloid Motion Data 0002", 30); Name("Dancer", 20);
            w.Write(2);
            foreach (var (frame, y) in new[] { (0, 0f), (30, MathF.Sqrt(0.5f)) })
            {
                Name("頭", 15); w.Write(frame); w.Write(new byte[12]);
                w.Write(0f); w.Write(y); w.Write(0f); w.Write(MathF.Sqrt(1 - y * y)); w.Write(new byte[64]);
            }
            w.Write(0); w.Write(0); w.Write(0);
        });
    }

    static string Write(string file, Action<BinaryWriter> write)
    {
        string path = Path.Combine(Directory.CreateTempSubdirectory("model").FullName, file);
        using var writer = new BinaryWriter(File.Create(path));
        write(writer);
        return path;
    }
}
