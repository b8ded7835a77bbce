/*
 * Switches the window between opaque and see-through. transparent(true) sets the layered extended
 * style and colour keying, and makes the main camera clear to black after saving its old clear
 * flags and colour; transparent(false) undoes both and restores those settings. BackgroundCanvas
 * keeps its last awakened instance so the static SetBkgVisiable can reach it.
 */
using UnityEngine;

/// <summary>See-through window: black is the colour key and the main camera clears to it.</summary>
public static class TransparentWindow
{
    const int ExStyle = -20;
    const uint Layered = 0x80000;
    /// <summary>
    /// Set while flags and color hold the camera's saved settings, so a second call with true keeps
    /// the first saved ones.
    /// </summary>
    static bool cleared;
    static CameraClearFlags flags;
    static Color color;

    public static void transparent(bool on)
    {
        var wnd = WindowsTools.ThisWnd;
        uint ex = User32.GetWindowLong(wnd, ExStyle);
        User32.SetWindowLong(wnd, ExStyle, on ? ex | Layered : ex & ~Layered);
        User32.SetLayeredWindowAttributes(wnd, 0, 255, on ? 1u : 0);
        Camera cam = Camera.main;
        if (on && !cleared && cam != null)
        {
            (flags, color, cleared) = (cam.clearFlags, cam.backgroundColor, true);
            cam.clearFlags = CameraClearFlags.SolidColor;
            cam.backgroundColor = Color.black;
        }
        else if (!on && cleared)
        {
            cleared = false;
            if (cam != null)
                (cam.clearFlags, cam.backgroundColor) = (flags, color);
        }
    }
}

/// <summary>The View's background canvas, hidden while the window is see-through.</summary>
public class BackgroundCanvas : MonoBehaviour
{
    static BackgroundCanvas instance;

    void Awake()
    {
        instance = this;
    }

    public static void SetBkgVisiable(bool visible)
    {
        if (instance)
            instance.gameObject.SetActive(visible);
        Debug.Log("Background " + (visible ? "shown" : "hidden"));
    }
}
