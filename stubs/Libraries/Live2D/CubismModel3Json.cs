// Stand-in for Live2D Cubism's model3.json loader (Live2D.Cubism.Framework.Json.CubismModel3Json).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Live2D.Cubism.Core;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Live2D.Cubism.Framework.Json
{
    // Reads <name>.model3.json: FileReferences {Moc, Textures[], Physics, DisplayInfo, Motions {group: [{File}]}}.
    // The .moc3 is binary and not decoded (it must exist and start with "MOC3"). The parameter list comes from the
    // DisplayInfo file (<name>.cdi3.json, its "Parameters": [{Id, Name}]) when it exists, else from a "Parameters"
    // list in the model3.json itself; an entry may carry "Min", "Max", "Default", else the usual Cubism ranges
    // apply (ParamAngle* ±30, ParamBodyAngle* ±10, ParamEyeBall*/ParamBrow*/ParamMouthForm ±1, others 0..1).
    public class CubismModel3Json
    {
        public class SerializableMotion { public string File; public float FadeInTime, FadeOutTime; }
        public class SerializableFileReferences
        {
            public string Moc, Physics, DisplayInfo;
            public string[] Textures = new string[0];
            public Dictionary<string, SerializableMotion[]> Motions = new Dictionary<string, SerializableMotion[]>();
        }
        public class SerializableParameter { public string Id, Name; public float? Min, Max, Default; }

        public string AssetPath;
        public int Version;
        public SerializableFileReferences FileReferences = new SerializableFileReferences();
        public SerializableParameter[] Parameters = new SerializableParameter[0];

        public static CubismModel3Json LoadAtPath(string path)
        {
            var json = JObject.Parse(File.ReadAllText(path));
            var r = json.ToObject<CubismModel3Json>();
            r.AssetPath = Path.GetFullPath(path);
            r.FileReferences ??= new SerializableFileReferences();
            var cdi = r.FileReferences.DisplayInfo == null ? null : r.FullPath(r.FileReferences.DisplayInfo);
            if (cdi != null && File.Exists(cdi))
                r.Parameters = JObject.Parse(File.ReadAllText(cdi))["Parameters"]?.ToObject<SerializableParameter[]>();
            r.Parameters ??= new SerializableParameter[0];
            return r;
        }

        public string FullPath(string relative) => Path.Combine(Path.GetDirectoryName(AssetPath), relative);

        /// <summary>
        /// This stub does not decode the moc3; it only checks that its first bytes read "MOC3".
        /// Parameter ids, ranges and defaults come from the display-info file or the model3.json
        /// here. The Cubism SDK reads them from the moc3 itself.
        /// </summary>
        public CubismModel ToModel()
        {
            var moc = FileReferences.Moc == null ? null : FullPath(FileReferences.Moc);
            if (moc == null || !File.Exists(moc)) throw new FileNotFoundException("moc3 not found", moc);
            using (var s = File.OpenRead(moc))
            {
                var magic = new byte[4];
                if (s.Read(magic, 0, 4) != 4 || System.Text.Encoding.ASCII.GetString(magic) != "MOC3")
                    throw new InvalidDataException("not a moc3 file: " + moc);
            }
            var name = Path.GetFileName(AssetPath);
            var go = new GameObject(name.EndsWith(".model3.json") ? name.Substring(0, name.Length - 12) : Path.GetFileNameWithoutExtension(name));
            var model = go.AddComponent<CubismModel>();
            model.MocPath = moc;
            model.TexturePaths = (FileReferences.Textures ?? new string[0]).Select(FullPath).ToArray();
            var root = new GameObject("Parameters").transform;
            root.SetParent(go.transform, false);
            foreach (var p in Parameters)
            {
                var (min, max) = DefaultRange(p.Id);
                var c = new GameObject(p.Id).AddComponent<CubismParameter>();
                c.transform.SetParent(root, false);
                c.Id = p.Id;
                c.MinimumValue = p.Min ?? min;
                c.MaximumValue = p.Max ?? max;
                c.Value = c.DefaultValue = p.Default ?? Mathf.Clamp(0, c.MinimumValue, c.MaximumValue);
            }
            return model;
        }

        static (float, float) DefaultRange(string id)
        {
            if (id.StartsWith("ParamAngle")) return (-30, 30);
            if (id.StartsWith("ParamBodyAngle")) return (-10, 10);
            if (id.StartsWith("ParamEyeBall") || id.StartsWith("ParamBrow") || id == "ParamMouthForm") return (-1, 1);
            return (0, 1);
        }
    }
}
