using System;

/// <summary>The program's own window, through the desktop's user32 calls.</summary>
public static class WindowsTools
{
    public enum WindowShowStyle
    {
        ShowNormal = 1,
    }

    public static IntPtr ThisWnd => User32.GetActiveWindow();

    public static bool ShowWindow(IntPtr hWnd, int nCmdShow)
    {
        return User32.ShowWindow(hWnd, nCmdShow);
    }

    public static void SetWndSizeWithCurPos(int width, int height)
    {
        User32.GetWindowRect(ThisWnd, out RECT r);
        User32.MoveWindow(ThisWnd, r.Left, r.Top, width, height, true);
    }

    // Grows the window by (dW, dH) where it stands (SWP_NOMOVE | SWP_NOZORDER).
    public static void SetWndSizeWithDefaultPos(int dW, int dH)
    {
        User32.GetWindowRect(ThisWnd, out RECT r);
        User32.SetWindowPos(ThisWnd, IntPtr.Zero, 0, 0, r.Right - r.Left + dW, r.Bottom - r.Top + dH, 2 | 4);
    }
}

/// <summary>Display values of the running app.</summary>
public static class AppVar
{
    // The desktop's display scale (1 = 96 dpi); window sizes in UI pixels are multiplied by it.
    public static float scaleRate = 1;
}
