// Hangs pointer-event delegates on any UI object.
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class EventListener : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    // onClick fires for any button, onLeftClick for the left one only.
    public Action<PointerEventData> onClick, onLeftClick, onEnter, onExit, onBeginDrag, onDrag, onEndDrag;

    /// <summary>
    /// Reuses an existing listener, so repeated calls on one object share a component and assigning
    /// a delegate replaces the one set before.
    /// </summary>
    public static EventListener Get(GameObject go)
    {
        var l = go.GetComponent<EventListener>();
        return l ? l : go.AddComponent<EventListener>();
    }

    /// <summary>
    /// A left click fires onClick first, then onLeftClick; other buttons fire only onClick.
    /// </summary>
    public void OnPointerClick(PointerEventData e)
    {
        onClick?.Invoke(e);
        if (e.button == PointerEventData.InputButton.Left) onLeftClick?.Invoke(e);
    }
    /// <summary>
    /// Unset delegates are skipped, so only the events a caller assigned do anything.
    /// </summary>
    public void OnPointerEnter(PointerEventData e) => onEnter?.Invoke(e);
    public void OnPointerExit(PointerEventData e) => onExit?.Invoke(e);
    public void OnBeginDrag(PointerEventData e) => onBeginDrag?.Invoke(e);
    public void OnDrag(PointerEventData e) => onDrag?.Invoke(e);
    public void OnEndDrag(PointerEventData e) => onEndDrag?.Invoke(e);
}
