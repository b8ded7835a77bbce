/*
 * Maps each main-key name to a Windows virtual key for hotkey checks, next to fields for the
 * character keys and their pressed states. None maps to VK_CONTROL, the same key as Ctrl.
 */
using System.Collections.Generic;
using UnityEngine;

public class TestHotKey : MonoBehaviour
{
    //所有字符键的virtual_key键
    List<int> keys;
    //记录这个键被按下的状态
    Dictionary<int, int> keyState;
    //主键
    Dictionary<string,VirtualKey> mainKeys= new Dictionary<string, VirtualKey> {
        {AppMain.MainKeyType.Alt.ToString(),VirtualKey.VK_MENU },
        {AppMain.MainKeyType.Ctrl.ToString(),VirtualKey.VK_CONTROL },
        {AppMain.MainKeyType.Shift.ToString(),VirtualKey.VK_SHIFT },
        {AppMain.MainKeyType.Enter.ToString(),VirtualKey.VK_RETURN },
        {AppMain.MainKeyType.Space.ToString(),VirtualKey.VK_SPACE },
        {AppMain.MainKeyType.None.ToString(),VirtualKey.VK_CONTROL },
    };
    void Start()
    {
    }
}
