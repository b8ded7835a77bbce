// Stand-in for the Windows desktop as the player's console works it: the open-file dialog's answer and global key presses.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Desktop
{
    // The file that the next open-file dialog returns (console `file PATH`); without it the dialog is cancelled.
    public static string NextOpenFile;

    // One console `key` command: the named keys go down together; each non-modifier key, with the
    // modifiers held, raises the global hotkey registered for that combination.
    public static void PressKeys(IEnumerable<string> keyNames)
    {
        uint mods = 0;
        var down = new List<uint>();
        foreach (var name in keyNames)
        {
            if (!Enum.TryParse(name, true, out KeyCode k)) continue;
            uint mod = k switch
            {
                KeyCode.LeftAlt or KeyCode.RightAlt => User32.MOD_ALT,
                KeyCode.LeftControl or KeyCode.RightControl => User32.MOD_CONTROL,
                KeyCode.LeftShift or KeyCode.RightShift => User32.MOD_SHIFT,
                KeyCode.LeftWindows or KeyCode.RightWindows or KeyCode.LeftCommand or KeyCode.RightCommand => User32.MOD_WIN,
                _ => 0,
            };
            mods |= mod;
            if (mod == 0 && VirtualKeyOf(k) is uint vk and not 0) down.Add(vk);
        }
        foreach (var vk in down) User32.KeyDown(mods, vk);
    }

    static uint VirtualKeyOf(KeyCode k) => k switch
    {
        >= KeyCode.A and <= KeyCode.Z => 0x41u + (uint)(k - KeyCode.A),
        >= KeyCode.Alpha0 and <= KeyCode.Alpha9 => 0x30u + (uint)(k - KeyCode.Alpha0),
        >= KeyCode.Keypad0 and <= KeyCode.Keypad9 => 0x60u + (uint)(k - KeyCode.Keypad0),
        >= KeyCode.F1 and <= KeyCode.F12 => 0x70u + (uint)(k - KeyCode.F1),
        KeyCode.Return or KeyCode.KeypadEnter => 0x0D,
        KeyCode.Space => 0x20,
        KeyCode.Escape => 0x1B,
        KeyCode.Tab => 0x09,
        KeyCode.Backspace => 0x08,
        KeyCode.Delete => 0x2E,
        KeyCode.Insert => 0x2D,
        KeyCode.Home => 0x24,
        KeyCode.End => 0x23,
        KeyCode.PageUp => 0x21,
        KeyCode.PageDown => 0x22,
        KeyCode.LeftArrow => 0x25,
        KeyCode.UpArrow => 0x26,
        KeyCode.RightArrow => 0x27,
        KeyCode.DownArrow => 0x28,
        _ => 0,
    };
}
