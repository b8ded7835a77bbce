using System;
using UnityEngine;

/// <summary>
/// Pendant mode: the window becomes a small borderless see-through widget on top of the desktop; locked,
/// clicks pass through it. PendantOff gives back the window as it was.
/// </summary>
public static class PendantWindow
{
    const int Style = -16, ExStyle = -20;
    const uint Popup = 0x80000000, Visible = 0x10000000, ToolWindow = 0x80, ClickThrough = 0x20;
    static bool on, locked;
    static RECT saved;
    static uint savedStyle, savedEx;

    public static void PendantRefresh()
    {
        IntPtr wnd = WindowsTools.ThisWnd;
        if (!on)
        {
            on = true;
            User32.GetWindowRect(wnd, out saved);
            savedStyle = User32.GetWindowLong(wnd, Style);
            savedEx = User32.GetWindowLong(wnd, ExStyle);
            User32.SetWindowLong(wnd, Style, Popup | Visible);
            TransparentWindow.transparent(true);
            User32.SetWindowPos(wnd, new IntPtr(-1), saved.Left, saved.Top, (int)(360 * AppVar.scaleRate), (int)(640 * AppVar.scaleRate), 0x40);
        }
        uint ex = User32.GetWindowLong(wnd, ExStyle) | ToolWindow;
        User32.SetWindowLong(wnd, ExStyle, locked ? ex | ClickThrough : ex & ~ClickThrough);
        // Stays on top (HWND_TOPMOST, SWP_NOMOVE | SWP_NOSIZE).
        User32.SetWindowPos(wnd, new IntPtr(-1), 0, 0, 0, 0, 1 | 2);
    }

    public static void PendantOff()
    {
        if (!on)
            return;
        on = false;
        IntPtr wnd = WindowsTools.ThisWnd;
        TransparentWindow.transparent(false);
        User32.SetWindowLong(wnd, Style, savedStyle);
        User32.SetWindowLong(wnd, ExStyle, savedEx);
        User32.SetWindowPos(wnd, new IntPtr(-2), saved.Left, saved.Top, saved.Right - saved.Left, saved.Bottom - saved.Top, 0x40);
    }

    public static void PendantLock(bool value)
    {
        locked = value;
        Debug.Log("Pendant " + (value ? "locked" : "unlocked"));
    }
}
