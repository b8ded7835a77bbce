using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Screenshots and recordings of the main camera, as PNG files under the data folder: ScreenShot/&lt;time&gt;.png,
/// and ScreenRecord/&lt;time&gt;/00000.png ... at 10 frames a second while recording (the Menu's record button
/// waits for AppMain.EnableScreenRecord after a stop).
/// </summary>
public class ScreenShotManager : MonoBehaviour
{
    const float FrameTime = 0.1f;
    static ScreenShotManager instance;

    public bool isRecording { get; private set; }
    string recordDir;
    int frames;
    float nextFrame;

    public static ScreenShotManager GetInstance()
    {
        if (instance == null)
        {
            instance = FindObjectOfType<ScreenShotManager>() ?? new GameObject("ScreenShotManager").AddComponent<ScreenShotManager>();
        }
        return instance;
    }

    void Awake()
    {
        instance = this;
    }

    static string Stamp => DateTime.Now.ToString("yyyyMMdd_HHmmss_fff");

    // The file's path also goes to the shared string, for a caller in the other program.
    public void ScreenShot()
    {
        string path = FilePath.DataPath + "/ScreenShot/" + Stamp + ".png";
        Capture(path);
        MemoryMapper.WriteString(path);
        Debug.Log("Screenshot " + path);
    }

    public void ScreenRecordStart()
    {
        if (isRecording)
            return;
        recordDir = FilePath.DataPath + "/ScreenRecord/" + Stamp;
        Directory.CreateDirectory(recordDir);
        (frames, nextFrame, isRecording) = (0, 0, true);
        Debug.Log("Recording to " + recordDir);
    }

    public void ScreenRecordEnd()
    {
        if (!isRecording)
            return;
        isRecording = false;
        Debug.Log("Recording ended: " + frames + " frames in " + recordDir);
        // The frames are all written: the Menu may offer recording again.
        CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall { Namespace = "AppMain", className = "AppMain", MethodName = "EnableScreenRecord" });
    }

    void LateUpdate()
    {
        if (isRecording && Time.time >= nextFrame)
        {
            nextFrame = Time.time + FrameTime;
            Capture(recordDir + "/" + frames++.ToString("D5") + ".png");
        }
    }

    static void Capture(string path)
    {
        RenderTexture rt = RenderTexture.GetTemporary(Screen.width, Screen.height, 24);
        Camera cam = Camera.main;
        if (cam != null)
        {
            RenderTexture old = cam.targetTexture;
            cam.targetTexture = rt;
            cam.Render();
            cam.targetTexture = old;
        }
        LoadUtils.OutputRt(rt, path);
        RenderTexture.ReleaseTemporary(rt);
    }
}
