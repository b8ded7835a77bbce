using System;
using System.Collections.Generic;
using UnityEngine;

namespace AppMain
{
    /// <summary>A role's blend-shape drive table and its expression mapping.</summary>
    [Serializable]
    public class RuntimeConfig
    {
        public List<BsQudongElement> bsInfo = new List<BsQudongElement>();
        // Which tracker face (AIHandler.cur_info) drives the role.
        public int ai_face_type;
        // Per template channel: the bsInfo index it plays, -1 = none.
        public List<int> mapList = new List<int>();
        public List<ExpExpand> expExpandList = new List<ExpExpand>();

        public RuntimeConfig Clone()
        {
            return JsonUtility.FromJson<RuntimeConfig>(JsonUtility.ToJson(this));
        }
    }

    /// <summary>
    /// One blend shape driven by tracker slot idx_bs_use:
    /// weight = clamp((expressions[idx_bs_use] + bias) * gain, min_v, max_v) * 100.
    /// </summary>
    [Serializable]
    public class BsQudongElement
    {
        public int idx_mesh;
        public int idx_bs_in_mesh;
        public int idx_bs_use;
        public string mesh_name;
        public string bs_name;
        public float bias;
        public float gain;
        public float min_v;
        public float max_v;
    }

    /// <summary>An extra expression beyond the template channels, with the bsInfo index it plays (-1 = none).</summary>
    [Serializable]
    public class ExpExpand
    {
        public string name;
        public int map = -1;
    }
}
