// The icon being dragged onto a hotkey slot, and moving it with the pointer.
using AppMain;
using UnityEngine;
using UnityEngine.EventSystems;

public static class DragUI
{
    public static void ModifyDragPosition(RectTransform rt, PointerEventData e)
    {
        if (RectTransformUtility.ScreenPointToWorldPointInRectangle(rt, e.position, e.pressEventCamera, out var pos)) rt.position = pos;
    }
}

public static class HotKeyDragObj
{
    public static GameObject dragObj;
    public static ModelHotKey hotkey;
}
