using System.Linq;
using AppMain;
using UnityEngine;

// Drives a VRM role from the tracker: its blend shapes through the role's expression mapping, the neck, head and
// eyes from the head angles and eye channels. While isMapping is set it holds the previews of PlayExpBlendShape.
public class vrmDrive : MonoBehaviour
{
    public VRMRole vrmRole;
    public bool isMapping;
    SkinnedMeshRenderer[] skins;
    Transform neck, head, leftEye, rightEye;

    void Init()
    {
        skins = GetComponentsInChildren<SkinnedMeshRenderer>();
        var human = GetComponent<Animator>()?.avatar?.humanDescription.human ?? new HumanBone[0];
        var all = GetComponentsInChildren<Transform>(true);
        Transform Bone(string n) => all.FirstOrDefault(t => human.Any(h => h.humanName == n && h.boneName == t.name));
        neck = Bone("Neck");
        head = Bone("Head");
        leftEye = Bone("LeftEye");
        rightEye = Bone("RightEye");
    }

    void LateUpdate()
    {
        var cfg = vrmRole?.runtimeConfigInfo;
        if (isMapping || cfg == null) return;
        if (skins == null) Init();
        float[] a = AIHandler.cur_info[0].extend_exps, e = AIHandler.cur_info[cfg.ai_face_type].expressions;
        Apply(cfg, AnimojiMapper.Values(cfg, e, a));
        // Neck and head share the turn; the signs are DefaultRoleDrive's.
        var turn = new Vector3(-a[1], -a[0], a[2]) * (Mathf.Rad2Deg * 0.5f);
        if (neck) neck.localEulerAngles = turn;
        if (head) head.localEulerAngles = turn;
        var look = new Vector3(e[10] + e[11] - e[16] - e[17], e[15] + e[12] - e[14] - e[13], 0) * 10f;
        if (leftEye) leftEye.localEulerAngles = look;
        if (rightEye) rightEye.localEulerAngles = look;
    }

    void Apply(RuntimeConfig cfg, float[] v)
    {
        for (int b = 0; b < v.Length; b++)
        {
            var s = cfg.bsInfo[b];
            if (s.idx_mesh < skins.Length) skins[s.idx_mesh].SetBlendShapeWeight(s.idx_bs_in_mesh, float.IsNaN(v[b]) ? 0 : 100f * v[b]);
        }
    }

    // Shows bsInfo[index] alone at its maximum (-1: none).
    public void PlayExpBlendShape(int index)
    {
        var cfg = vrmRole?.runtimeConfigInfo;
        if (cfg == null) return;
        if (skins == null) Init();
        var v = new float[cfg.bsInfo.Count];
        if (index >= 0 && index < v.Length) v[index] = cfg.bsInfo[index].max_v;
        Apply(cfg, v);
    }

    public float GetRoleHeight()
    {
        if (skins == null) Init();
        return head ? head.position.y : 0;
    }
}
