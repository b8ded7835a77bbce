// Stand-in for Unity's WebCamTexture: devices and frames from the player's settings (STUDIO_WEBCAMS, STUDIO_WEBCAM_FRAME).
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public struct WebCamDevice
    {
        public string name { get; internal set; }
    }

    public class WebCamTexture : Texture
    {
        bool playing, sized;
        int checkedFrame = -1, updatedFrame = -1;
        float lastFrameTime;

        /// <summary>
        /// Device names come from STUDIO_WEBCAMS, split on ';', or are the single "Camera 0" when
        /// it is unset, not read from hardware as in Unity.
        /// </summary>
        public static WebCamDevice[] devices =>
            (Environment.GetEnvironmentVariable("STUDIO_WEBCAMS") ?? "Camera 0")
            .Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(n => new WebCamDevice { name = n }).ToArray();

        public WebCamTexture() : this(null, 0, 0, 0) { }
        public WebCamTexture(string deviceName) : this(deviceName, 0, 0, 0) { }
        public WebCamTexture(int requestedWidth, int requestedHeight, int requestedFPS) : this(null, requestedWidth, requestedHeight, requestedFPS) { }
        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight) : this(deviceName, requestedWidth, requestedHeight, 0) { }
        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS)
        {
            this.deviceName = deviceName;
            this.requestedWidth = requestedWidth;
            this.requestedHeight = requestedHeight;
            this.requestedFPS = requestedFPS;
        }

        public string deviceName { get; set; }
        public int requestedWidth { get; set; }
        public int requestedHeight { get; set; }
        public float requestedFPS { get; set; }
        public bool isPlaying => playing;
        public override int width { get => sized ? base.width : 16; set { } }
        public override int height { get => sized ? base.height : 16; set { } }

        public void Play()
        {
            if (playing) return;
            var all = devices;
            var dev = string.IsNullOrEmpty(deviceName) ? all.FirstOrDefault().name : all.FirstOrDefault(d => d.name == deviceName).name;
            if (dev == null) { Debug.LogError("Cannot start webcam: no device named '" + deviceName + "'"); return; }
            deviceName = dev;
            var file = Environment.GetEnvironmentVariable("STUDIO_WEBCAM_FRAME");
            var frame = new Texture2D(2, 2);
            if (string.IsNullOrEmpty(file) || !File.Exists(file) || !frame.LoadImage(File.ReadAllBytes(file)))
            {
                SetPixelData(requestedWidth > 0 ? requestedWidth : 640, requestedHeight > 0 ? requestedHeight : 480, null);
                Fill(Color.black);
            }
            else SetPixelData(frame.width, frame.height, frame.Pixels);
            sized = playing = true;
            lastFrameTime = float.NegativeInfinity;
        }

        public void Stop() => playing = false;

        public bool didUpdateThisFrame
        {
            get
            {
                if (playing && checkedFrame != Time.frameCount)
                {
                    checkedFrame = Time.frameCount;
                    float fps = requestedFPS > 0 ? requestedFPS : 30;
                    // A new frame is reported at the requested rate, 30 when none is set, though
                    // the pixels loaded by Play never change. The 1e-4 s slack lets a 1/30 s
                    // interval count once about 0.0332 s has passed.
                    if (Time.time - lastFrameTime >= 1 / fps - 1e-4f) { lastFrameTime = Time.time; updatedFrame = Time.frameCount; }
                }
                return playing && updatedFrame == Time.frameCount;
            }
        }

        public Color32[] GetPixels32(Color32[] colors = null)
        {
            var p = Pixels;
            int n = p.Length / 4;
            if (colors == null || colors.Length < n) colors = new Color32[n];
            for (int i = 0; i < n; i++) colors[i] = new Color32(p[i * 4], p[i * 4 + 1], p[i * 4 + 2], p[i * 4 + 3]);
            return colors;
        }
    }
}
