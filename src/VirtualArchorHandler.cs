using System.Linq;
using UnityEngine;

// The rig of a PSD-made role: each frame it turns the head and moves the eyes, pupils, brows, mouth and hair
// parts of its model from the tracker's face, shaped by the role's face parameters (set by RoleManager). The
// colours and widths are the face's drawing settings.
public class VirtualArchorHandler : MonoBehaviour
{
    public bool pupil_could_move;
    public Color outlineColor, mouthColor, yachiColor, zuiOutlineColor;
    public float outlineWidth, zuiOutlineWidth;
    // hair: shape (swing size), velocity (swing speed); mouth: xiaozui/dazui (narrower/wider), jawopen (opening),
    // degree (corner angle), tgmoxingzhi on = every expression exaggerated by moxingzhi; the rest add to the
    // head turn in one direction each (left/right face, left/right tilt, down, up).
    public float shape, velocity, xiaozui, dazui, jawopen, degree, tgmoxingzhi, moxingzhi;
    public float yaw_zuocelian, yaw_youcelian, roll_zuowaitou, roll_youwaitou, pitch_ditou, picch_yangtou;
    public Texture2D faceTex, bodyTex;

    static readonly string[] partNames = { "head", "hair", "brow_L", "brow_R", "eye_L", "eye_R", "pupil_L", "pupil_R", "mouth", "mouth_L", "mouth_R" };
    Transform[] parts;
    Vector3[] rest;
    float swing;

    void LateUpdate()
    {
        if (parts == null)
        {
            var all = GetComponentsInChildren<Transform>(true);
            parts = partNames.Select(n => all.FirstOrDefault(t => t.name == n)).ToArray();
            rest = parts.Select(p => p ? p.localPosition : Vector3.zero).ToArray();
        }
        float[] e = AIHandler.cur_info[0].expressions, a = AIHandler.cur_info[0].extend_exps;
        float k = tgmoxingzhi > 0 ? 1 + moxingzhi : 1;
        float yaw = a[0] * Mathf.Rad2Deg, pitch = a[1] * Mathf.Rad2Deg, roll = a[2] * Mathf.Rad2Deg;
        yaw *= 1 + (yaw > 0 ? yaw_zuocelian : yaw_youcelian);
        roll *= 1 + (roll > 0 ? roll_zuowaitou : roll_youwaitou);
        pitch *= 1 + (pitch > 0 ? picch_yangtou : pitch_ditou);
        Turn(0, -pitch, -yaw, roll);
        // The hair lags behind the head's tilt and swings back.
        swing = Mathf.Lerp(swing, roll, Time.deltaTime * 4 * (1 + velocity));
        Turn(1, 0, 0, (swing - roll) * (1 + shape));
        Move(2, 0, (e[3] + e[2] * 0.5f - e[0]) * 0.02f * k);
        Move(3, 0, (e[4] + e[2] * 0.5f - e[1]) * 0.02f * k);
        Size(4, 1, Mathf.Clamp01(1 - e[8] * k) * (1 + e[20] * 0.2f * k));
        Size(5, 1, Mathf.Clamp01(1 - e[9] * k) * (1 + e[21] * 0.2f * k));
        float px = pupil_could_move ? (e[15] + e[12] - e[14] - e[13]) * 0.01f : 0;
        float py = pupil_could_move ? (e[16] + e[17] - e[10] - e[11]) * 0.01f : 0;
        Move(6, px, py);
        Move(7, px, py);
        float open = Mathf.Clamp01(e[24] * (1 + jawopen) * k);
        float width = (1 + 0.5f * (dazui - xiaozui)) * (1 + 0.3f * k * (e[43] + e[44] - e[31] - e[37]) * 0.5f);
        Size(8, width, 0.2f + open);
        Turn(9, 0, 0, ((e[43] - e[29]) * k + degree) * 30);
        Turn(10, 0, 0, -((e[44] - e[30]) * k + degree) * 30);
    }

    void Move(int i, float x, float y)
    {
        if (parts[i]) parts[i].localPosition = rest[i] + new Vector3(x, y, 0);
    }

    void Turn(int i, float x, float y, float z)
    {
        if (parts[i]) parts[i].localEulerAngles = new Vector3(x, y, z);
    }

    void Size(int i, float x, float y)
    {
        if (parts[i]) parts[i].localScale = new Vector3(x, y, 1);
    }
}
