using AppMain;
using Live2D.Cubism.Core;
using UnityEngine;

// Drives a Live2D role's parameters from the tracker through the role's expression mapping; parameters nothing
// maps keep their value (a motion's). While isMapping is set it holds the previews of PlayExpBlendShape.
public class live2Ddrive : MonoBehaviour
{
    public Live2DRole live2DRole;
    public bool isMapping;
    CubismParameter[] pars;
    CubismParameter[] Pars => pars ??= GetComponent<CubismModel>().Parameters;

    void LateUpdate()
    {
        var cfg = live2DRole?.runtimeConfigInfo;
        if (isMapping || cfg == null) return;
        Apply(cfg, AnimojiMapper.Values(cfg, AIHandler.cur_info[cfg.ai_face_type].expressions, AIHandler.cur_info[0].extend_exps));
    }

    void Apply(RuntimeConfig cfg, float[] v)
    {
        for (int b = 0; b < v.Length; b++)
            if (!float.IsNaN(v[b]) && cfg.bsInfo[b].idx_bs_in_mesh < Pars.Length) Pars[cfg.bsInfo[b].idx_bs_in_mesh].Value = v[b];
    }

    public void resetParam()
    {
        foreach (var p in Pars) p.Value = p.DefaultValue;
    }

    // Shows bsInfo[index] alone at its maximum (-1: none).
    public void PlayExpBlendShape(int index)
    {
        resetParam();
        var cfg = live2DRole?.runtimeConfigInfo;
        if (cfg != null && index >= 0 && index < cfg.bsInfo.Count && cfg.bsInfo[index].idx_bs_in_mesh < Pars.Length)
            Pars[cfg.bsInfo[index].idx_bs_in_mesh].Value = cfg.bsInfo[index].max_v;
    }
}
