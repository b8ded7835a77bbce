using System;
using System.Linq;
using AppMain;
using CdMsg;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The View's camera and face tracking. Each frame the camera image goes to MemoryMapper slot 0 as RGB24
/// (16 wide while the camera starts, empty on a fault), the tracker's faces go to cur_info and the body to
/// cur_body_info, which the drives read. With all drive off the face shows the manual expressions and the
/// head stays still; with expression drive off only the expressions come from the manual values.
/// </summary>
public class AIHandler : MonoBehaviour
{
    // Slot i of expressions is the i-th ARKit blend-shape name in alphabetical order (0 browDownLeft,
    // 8/9 eyeBlink, 20/21 eyeWide, 24 jawOpen ... 51 tongueOut); slot 52 is set only by hand.
    public const int Channels = 53;

    public class KsFaceInfo
    {
        public float[] expressions = new float[Channels];
        // yaw, pitch, roll in radians
        public float[] extend_exps = new float[3];
    }

    public class KsBodyInfo
    {
        public Quaternion[] rot = Enumerable.Repeat(Quaternion.identity, FaceTracker.BodyJoints).ToArray();
    }

    public static KsFaceInfo[] cur_info = NewFaces();
    public static KsBodyInfo[] cur_body_info = { new KsBodyInfo() };
    public static bool body;
    // 1 = no preview in the Menu
    public static int cur_mode;

    static readonly (int w, int h)[] Resolutions = { (640, 480), (1280, 720), (1920, 1080) };
    static readonly string[] slotNames = FaceTracker.BlendShapes.OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToArray();
    static readonly int[] slotOf = FaceTracker.BlendShapes.Select(n => Array.IndexOf(slotNames, n)).ToArray();
    static readonly KsFaceInfo[] tracked = NewFaces();
    static readonly Quaternion[] trackedBody = new KsBodyInfo().rot;
    static readonly float[][] manual = Enumerable.Range(0, FaceTracker.MaxFaces).Select(_ => new float[Channels]).ToArray();
    static bool allDrive = true, expDrive = true, autoWink, faceFullAcked;
    static bool? faceFullSent;
    static float winkInterval = 5, winkTime = 0.175f, winkClock, eyeLevel = 0.5f, faceFullResend;
    static WebCamTexture cam;
    static Color32[] pixels;
    static int published = -1;

    static KsFaceInfo[] NewFaces() => Enumerable.Range(0, FaceTracker.MaxFaces).Select(_ => new KsFaceInfo()).ToArray();

    void Awake()
    {
        CdMsg.ProcessChannel.Listen();
        published = -1;
        Publish(1, new FaceImage { width = 16, height = 16, bytes = new byte[16 * 16 * 3] });
    }

    void Start()
    {
        autoWink = SettingData.AutoWinkEnable;
        RoleManager.SetPupilMove(SettingData.CropEnable);
        SetCamera(SettingData.CameraIndex);
    }

    void Update()
    {
        if (cam == null || !cam.isPlaying)
            Publish(0, new FaceImage { bytes = new byte[0] });
        else if (cam.width <= 16)
            Publish(1, new FaceImage { width = 16, height = 16, bytes = new byte[16 * 16 * 3] });
        else if (cam.didUpdateThisFrame)
        {
            pixels = cam.GetPixels32(pixels);
            var img = new FaceImage { width = cam.width, height = cam.height, bytes = new byte[cam.width * cam.height * 3] };
            for (int i = 0, n = img.width * img.height; i < n; i++)
            {
                img.bytes[i * 3] = pixels[i].r;
                img.bytes[i * 3 + 1] = pixels[i].g;
                img.bytes[i * 3 + 2] = pixels[i].b;
            }
            Publish(2, img);
            Track(img);
        }
        Compose();
    }

    void OnDestroy()
    {
        cam?.Stop();
        cam = null;
    }

    // state 0 fault, 1 loading, 2 frame; the first two are written once per change.
    static void Publish(int state, FaceImage img)
    {
        if (state == published && state != 2)
            return;
        published = state;
        MemoryMapper.Write(0, img);
    }

    static void Track(FaceImage img)
    {
        FaceTracker.Face[] faces = FaceTracker.Track(img.bytes, img.width, img.height, body ? trackedBody : null);
        for (int f = 0; f < tracked.Length; f++)
        {
            float[] e = tracked[f].expressions, head = tracked[f].extend_exps;
            Array.Clear(e);
            Array.Clear(head);
            if (f >= faces.Length)
                continue;
            for (int c = 0; c < slotOf.Length; c++)
                e[slotOf[c]] = faces[f].blendShapes[c];
            (head[0], head[1], head[2]) = (faces[f].yaw, faces[f].pitch, faces[f].roll);
            // Below the middle eye level the eyes narrow (blink), above it they widen.
            float shift = (0.5f - eyeLevel) * 0.4f;
            for (int s = 0; s < 2; s++)
            {
                e[8 + s] = Mathf.Clamp01(e[8 + s] + Mathf.Max(shift, 0));
                e[20 + s] = Mathf.Clamp01(e[20 + s] - Mathf.Min(shift, 0));
            }
        }
        ReportFaceFull(faces.Length > 0 && faces[0].complete);
    }

    static void Compose()
    {
        bool exp = allDrive && expDrive;
        float wink = 0;
        if (exp && autoWink)
        {
            winkClock = (winkClock + Time.deltaTime) % Mathf.Max(winkInterval, winkTime);
            wink = winkClock < winkTime ? MathF.Sin(Mathf.PI * winkClock / winkTime) : 0;
        }
        for (int f = 0; f < cur_info.Length; f++)
        {
            float[] o = cur_info[f].expressions;
            Array.Copy(exp ? tracked[f].expressions : manual[f], o, Channels);
            o[8] = Mathf.Max(o[8], wink);
            o[9] = Mathf.Max(o[9], wink);
            for (int k = 0; k < 3; k++)
                cur_info[f].extend_exps[k] = allDrive ? tracked[f].extend_exps[k] : 0;
        }
        for (int j = 0; j < trackedBody.Length; j++)
            cur_body_info[0].rot[j] = allDrive && body ? trackedBody[j] : Quaternion.identity;
    }

    // Tells the Menu when the face leaves or enters the frame; repeated every 2 s until the Menu answers.
    static void ReportFaceFull(bool full)
    {
        if (full == faceFullSent && (faceFullAcked || Time.time < faceFullResend))
            return;
        faceFullSent = full;
        faceFullAcked = false;
        faceFullResend = Time.time + 2;
        CallMenu("SetFaceFullMessage", new FunParam { BoolValue = full.ToString() });
    }

    static void CallMenu(string method, FunParam p)
    {
        ProcessSender.Instance.DoProcessCall(new FunCall { Namespace = "AppMain", className = "AppMain", MethodName = method, parameters = new[] { p } });
    }

    public static void GetFaceFullMessageFromMenu()
    {
        faceFullAcked = true;
    }

    public static void GetCameraData()
    {
        CallMenu("SetCamNames", new FunParam { StringValue = string.Join("$/$,$_", WebCamTexture.devices.Select(d => d.name)) });
    }

    public static void SetCamera(int index)
    {
        cam?.Stop();
        cam = null;
        // The Menu stores the resolution without telling the View, so the file is read again here.
        SettingData.Json2Instance();
        WebCamDevice[] devices = WebCamTexture.devices;
        if (index < 0 || index >= devices.Length)
        {
            Debug.LogError("AIHandler: no camera " + index + " (" + devices.Length + " found)");
            return;
        }
        var (w, h) = Resolutions[Mathf.Clamp(SettingData.CameraResolutionIndex, 0, Resolutions.Length - 1)];
        cam = new WebCamTexture(devices[index].name, w, h, 30);
        cam.Play();
        Debug.Log("AIHandler: camera " + index + " '" + devices[index].name + "' " + (cam.isPlaying ? cam.width + "x" + cam.height : "failed"));
    }

    public static void SetAutoWink(bool on, float interval, float time)
    {
        (autoWink, winkInterval, winkTime, winkClock) = (on, interval, time, 0);
    }

    public static void SetBodyDetect(bool on)
    {
        body = on;
    }

    public static void SetEyeLevel(float level)
    {
        eyeLevel = Mathf.Clamp01(level);
    }

    public static void SetAllDrive(bool on)
    {
        allDrive = on;
        Debug.Log("AIHandler: drive " + (on ? "on" : "off"));
    }

    public static void SetExpDrive(bool on)
    {
        expDrive = on;
    }

    public static void SetFaceExpression(int face, int channel, float value)
    {
        if (face >= 0 && face < manual.Length && channel >= 0 && channel < Channels)
            manual[face][channel] = value;
    }

    public static void ReSetFaceExpression(int face)
    {
        if (face >= 0 && face < manual.Length)
            Array.Clear(manual[face]);
    }

    // The last tracked face goes to the shared string as JSON and becomes the manual expression.
    public static void GetExpPreFrameAndPlay()
    {
        Array.Copy(tracked[0].expressions, manual[0], Channels);
        MemoryMapper.WriteString(JsonConvert.SerializeObject(tracked[0]));
    }
}
