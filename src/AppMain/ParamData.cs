using System;
using System.Collections.Generic;

namespace AppMain
{
    /// <summary>Face-parameter presets of the PSD-made roles.</summary>
    public static class ParamData
    {
        const string FILE = "/Param.json";

        public static ParamSet data;
        public static bool modelSetUpdated;

        public static void Json2Instance()
        {
            data = Load();
        }

        public static void Instance2Json()
        {
            JsonStore.Save(FILE, data);
        }

        /// <summary>A fresh copy of the first preset, for a role that has none yet.</summary>
        public static ModelParam Json2Instance_default()
        {
            List<ModelParam> models = Load().models;
            return models.Count > 0 ? models[0] : null;
        }

        static ParamSet Load()
        {
            ParamSet set = JsonStore.Load<ParamSet>(FILE) ?? new ParamSet();
            if (set.models.Count == 0)
            {
                set.models.Add(new ModelParam { name = "默认" });
            }
            return set;
        }
    }

    [Serializable]
    public class ParamSet
    {
        public List<ModelParam> models = new List<ModelParam>();
    }

    [Serializable]
    public class ModelParam
    {
        public string name;
        public float hair_1;
        public float hair_2;
        public float hair_3;
        // Signed: below 0 narrows the mouth, above 0 widens it.
        public float mouth_1;
        public float jawopen;
        public float mouth_2;
        // 0 or 1: whether mouth_4 applies.
        public float mouth_3;
        public float mouth_4;
        public float rotateLR;
        public float swingLR;
        public float leanForward;
        public float leanBack;
    }
}
