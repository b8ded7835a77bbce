// Stand-in for the Windows user32.dll calls: one window whose position, size, style and layering are kept (each change logged as one line), and global hotkeys.
using System;
using System.Collections.Generic;
using UnityEngine;

public struct RECT
{
    public int Left, Top, Right, Bottom;
}

public static class User32
{
    public const uint MOD_ALT = 1, MOD_CONTROL = 2, MOD_SHIFT = 4, MOD_WIN = 8, MOD_NOREPEAT = 0x4000;
    public const int WM_HOTKEY = 0x0312;

    static readonly IntPtr window = new IntPtr(0x10010);
    static readonly string[] shows = { "hide", "normal", "minimized", "maximized", "shownoactivate", "show", "minimize", "showminnoactive", "showna", "restore", "default" };
    // The window's title bar (AppMain.ResolutionSetting adds it); the rest is the client area that Screen reports.
    const int TitleBar = 36;
    static int x, y, width = 1280, height = 720 + TitleBar, show = 1;
    static bool topMost;
    static uint colorKey, layerFlags;
    static byte alpha = 255;
    static readonly Dictionary<int, uint> longs = new Dictionary<int, uint> { [-16] = 0x16CF0000, [-20] = 0x100 };
    static readonly Dictionary<int, (uint mods, uint vk)> hotKeys = new Dictionary<int, (uint, uint)>();

    // WM_HOTKEY: raised with the hotkey id when a registered combination is pressed (Desktop.PressKeys), on the main thread.
    public static event Action<int> HotKeyPressed;

    static string State() =>
        $"pos {x},{y}|size {width}x{height}|show {(show >= 0 && show < shows.Length ? shows[show] : show.ToString())}|style 0x{GetWindowLong(window, -16):X8}|exstyle 0x{GetWindowLong(window, -20):X8}|topmost {topMost}|layered key 0x{colorKey:X6} alpha {alpha} flags {layerFlags}";

    static bool Change(Action act)
    {
        var before = State().Split('|');
        act();
        var after = State().Split('|');
        var changed = new List<string>();
        for (int i = 0; i < before.Length; i++)
            if (before[i] != after[i]) changed.Add(before[i] + " -> " + after[i].Substring(after[i].IndexOf(' ') + 1));
        if (changed.Count > 0) Debug.Log("Window: " + string.Join("; ", changed));
        Screen.SetResolution(width, height - TitleBar, Screen.fullScreen);
        return true;
    }

    public static IntPtr GetForegroundWindow() => window;
    public static IntPtr GetActiveWindow() => window;

    public static bool ShowWindow(IntPtr hWnd, int nCmdShow)
    {
        bool wasVisible = show != 0;
        Change(() => show = nCmdShow);
        return wasVisible;
    }

    public static bool MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint) =>
        Change(() => (x, y, width, height) = (X, Y, nWidth, nHeight));

    // Flags: SWP_NOSIZE 1, SWP_NOMOVE 2, SWP_NOZORDER 4, SWP_SHOWWINDOW 0x40, SWP_HIDEWINDOW 0x80;
    // hWndInsertAfter -1 (HWND_TOPMOST) or -2 (HWND_NOTOPMOST) sets or clears topmost.
    public static bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags) => Change(() =>
    {
        if ((uFlags & 1) == 0) (width, height) = (cx, cy);
        if ((uFlags & 2) == 0) (x, y) = (X, Y);
        if ((uFlags & 4) == 0 && (hWndInsertAfter == -1 || hWndInsertAfter == -2)) topMost = hWndInsertAfter == -1;
        if ((uFlags & 0x40) != 0 && show == 0) show = 5;
        if ((uFlags & 0x80) != 0) show = 0;
    });

    public static bool GetWindowRect(IntPtr hWnd, out RECT lpRect)
    {
        lpRect = new RECT { Left = x, Top = y, Right = x + width, Bottom = y + height };
        return true;
    }

    // nIndex -16 GWL_STYLE, -20 GWL_EXSTYLE; returns the previous value.
    public static uint SetWindowLong(IntPtr hWnd, int nIndex, uint dwNewLong)
    {
        uint old = GetWindowLong(hWnd, nIndex);
        Change(() => longs[nIndex] = dwNewLong);
        return old;
    }

    public static uint GetWindowLong(IntPtr hWnd, int nIndex) => longs.TryGetValue(nIndex, out var v) ? v : 0;

    // dwFlags: LWA_COLORKEY 1, LWA_ALPHA 2.
    public static bool SetLayeredWindowAttributes(IntPtr hwnd, uint crKey, byte bAlpha, uint dwFlags) =>
        Change(() => (colorKey, alpha, layerFlags) = (crKey, bAlpha, dwFlags));

    // Fails when another id already holds the same combination.
    public static bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk)
    {
        var combo = (fsModifiers & ~MOD_NOREPEAT, vk);
        foreach (var h in hotKeys)
            if (h.Key != id && h.Value == combo) return false;
        hotKeys[id] = combo;
        return true;
    }

    public static bool UnregisterHotKey(IntPtr hWnd, int id) => hotKeys.Remove(id);

    internal static void KeyDown(uint mods, uint vk)
    {
        foreach (var h in new List<KeyValuePair<int, (uint mods, uint vk)>>(hotKeys))
            if (h.Value == (mods, vk))
            {
                Debug.Log("WM_HOTKEY " + h.Key);
                HotKeyPressed?.Invoke(h.Key);
            }
    }
}
