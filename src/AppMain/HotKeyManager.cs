/*
 * Plays the hotkey slots on the current role and registers them as desktop-wide hotkeys.
 * SwitchGlobalHotKey first drops all eight registrations and its handler. When turned on, it loads
 * the slots if needed, maps mainKey to a modifier and each key to a virtual-key code, registers
 * slot i under id i, and subscribes ActiveHotKey to User32.HotKeyPressed. ActiveHotKey then picks
 * the action from the slot's type and mapId through RoleManager.
 */
using System;
using UnityEngine;

namespace AppMain
{
    /// <summary>
    /// Runs the hotkey slots in the View. With global hotkeys on, slot i is registered with the desktop as
    /// mainKey + keysListener[i] and fires from anywhere; off, only the Menu's in-window keys (AppMain.OnGUI) fire.
    /// </summary>
    public static class HotKeyManager
    {
        const int Slots = 8;

        public static void ActiveHotKey(int index)
        {
            // A loaded HotKey.json is not checked, so models may be shorter than eight or may hold
            // nulls.
            if (HotKeyData.data == null || index < 0 || index >= HotKeyData.data.models.Count || HotKeyData.data.models[index] == null)
                return;
            ModelHotKey key = HotKeyData.data.models[index];
            string roleId = RoleManager.GetRoleInfo(out int type);
            Debug.Log("HotKey " + index + ": " + key.type + " " + key.mapId + " on " + (RoleType)type);
            if (key.type == HotKeyType.Action.ToString())
            {
                // On a Live2D role only the stop slot ("0") applies.
                if (type == (int)RoleType.Live2D)
                {
                    if (key.mapId == "0")
                        RoleManager.StopAction();
                }
                else if (int.TryParse(key.mapId, out int clip))
                    RoleManager.PlayAction3D(clip);
            }
            else if (key.type == HotKeyType.L2dAction.ToString())
            {
                // mapId = "<live2DRoleId>:<motion>", for that role only.
                int colon = key.mapId.LastIndexOf(':');
                // Example: mapId "abc:3" gives colon 3, so the slot plays motion 3 only while the
                // current Live2D role's id is "abc". LastIndexOf lets an id itself contain colons,
                // and colon > 0 rejects an empty id.
                if (type == (int)RoleType.Live2D && colon > 0 && key.mapId.Substring(0, colon) == roleId && int.TryParse(key.mapId.Substring(colon + 1), out int motion))
                    RoleManager.PlayAction2D(motion);
            }
        }

        public static void SwitchGlobalHotKey(bool on)
        {
            // Removing the handler before the final += keeps ActiveHotKey subscribed at most once,
            // however often this runs.
            User32.HotKeyPressed -= ActiveHotKey;
            IntPtr wnd = User32.GetActiveWindow();
            for (int i = 0; i < Slots; i++)
                User32.UnregisterHotKey(wnd, i);
            if (!on)
                return;
            if (HotKeyData.data == null)
                HotKeyData.Json2Instance();
            // A failed parse leaves main at Alt. None and Ctrl both fall to VK_CONTROL, while
            // Enter and Space reach mod 0 below.
            Enum.TryParse(HotKeyData.data.mainKey, out MainKeyType main);
            VirtualKey mainKey = main switch
            {
                MainKeyType.Alt => VirtualKey.VK_MENU,
                MainKeyType.Shift => VirtualKey.VK_SHIFT,
                MainKeyType.Enter => VirtualKey.VK_RETURN,
                MainKeyType.Space => VirtualKey.VK_SPACE,
                _ => VirtualKey.VK_CONTROL,
            };
            uint mod = mainKey switch
            {
                VirtualKey.VK_MENU => User32.MOD_ALT,
                VirtualKey.VK_CONTROL => User32.MOD_CONTROL,
                VirtualKey.VK_SHIFT => User32.MOD_SHIFT,
                _ => 0,
            };
            if (mod == 0)
            {
                Debug.LogWarning("Global hotkeys: " + mainKey + " is no modifier key, none registered");
                return;
            }
            for (int i = 0; i < Slots && i < HotKeyData.data.keysListener.Count; i++)
            {
                // Example: "e" parses case-insensitively to KeyCode.E and gives 0x41 + 4 = 0x45.
                // Digits map from 0x30 and F1 to F12 from 0x70; any other key gives 0 and is
                // skipped.
                uint vk = Enum.TryParse(HotKeyData.data.keysListener[i], true, out KeyCode k) ? k switch
                {
                    >= KeyCode.A and <= KeyCode.Z => 0x41u + (uint)(k - KeyCode.A),
                    >= KeyCode.Alpha0 and <= KeyCode.Alpha9 => 0x30u + (uint)(k - KeyCode.Alpha0),
                    >= KeyCode.F1 and <= KeyCode.F12 => 0x70u + (uint)(k - KeyCode.F1),
                    _ => 0,
                } : 0;
                // MOD_NOREPEAT keeps a held key from firing its slot again and again.
                if (vk == 0 || !User32.RegisterHotKey(wnd, i, mod | User32.MOD_NOREPEAT, vk))
                    Debug.LogWarning("Global hotkey " + main + "+" + HotKeyData.data.keysListener[i] + " not registered");
            }
            User32.HotKeyPressed += ActiveHotKey;
        }
    }
}
