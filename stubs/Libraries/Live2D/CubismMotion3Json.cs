// Stand-in for Live2D Cubism's motion3.json reader (Live2D.Cubism.Framework.Json.CubismMotion3Json).
using Newtonsoft.Json;
using UnityEngine;

namespace Live2D.Cubism.Framework.Json
{
    public class CubismMotion3Json
    {
        public class SerializableMeta { public float Duration, Fps = 30; public bool Loop; public int CurveCount; }
        public class SerializableCurve { public string Target, Id; public float[] Segments = new float[0]; }

        public int Version;
        public SerializableMeta Meta = new SerializableMeta();
        public SerializableCurve[] Curves = new SerializableCurve[0];

        public static CubismMotion3Json LoadFrom(string json)
        {
            var r = JsonConvert.DeserializeObject<CubismMotion3Json>(json);
            if (r?.Meta == null || r.Curves == null) throw new JsonException("not a motion3.json");
            return r;
        }

        // The flags choose editor-side import options; the clip carries the motion's timing (curves stay on Curves).
        public AnimationClip ToAnimationClip(bool option1, bool option2, bool option3)
        {
            return new AnimationClip
            {
                length = Meta.Duration,
                wrapMode = Meta.Loop ? WrapMode.Loop : WrapMode.Once,
                legacy = true,
            };
        }
    }
}
