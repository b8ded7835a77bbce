// Stand-in for the user's mouse: the console's click, rclick, enter, exit, drag and set, delivered as Unity's input module does.
using System.Globalization;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public static class ConsolePointer
    {
        /// <summary>
        /// Hits go itself, unlike a Unity raycast, which picks the topmost graphic under the
        /// pointer and skips graphics with raycastTarget off.
        /// </summary>
        static bool Hit(GameObject go) => go != null && go.activeInHierarchy && CanvasGroup.Allows(go, true);

        static PointerEventData Data(GameObject go, PointerEventData.InputButton button = PointerEventData.InputButton.Left) => new PointerEventData(EventSystem.current)
        {
            button = button,
            position = Input.mousePosition,
            pressPosition = Input.mousePosition,
            clickCount = 1,
            pointerEnter = go,
            pointerCurrentRaycast = new RaycastResult { gameObject = go },
        };

        static void Press(GameObject go, PointerEventData e) =>
            e.pointerPress = ExecuteEvents.ExecuteHierarchy(go, e, ExecuteEvents.pointerDownHandler) ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);

        public static bool Click(GameObject go) => Click(go, PointerEventData.InputButton.Left);

        public static bool Click(GameObject go, PointerEventData.InputButton button)
        {
            if (!Hit(go)) return false;
            var e = Data(go, button);
            Press(go, e);
            ExecuteEvents.Execute(e.pointerPress, e, ExecuteEvents.pointerUpHandler);
            return ExecuteEvents.ExecuteHierarchy(go, e, ExecuteEvents.pointerClickHandler) != null;
        }

        public static bool Enter(GameObject go)
        {
            if (!Hit(go)) return false;
            EventSystem.PointerOver = go;
            var e = Data(go);
            bool handled = false;
            // Every ancestor gets pointer-enter and the previous hover gets no exit. Unity's
            // module enters only up to the ancestor shared with the previous hover, and exits the
            // rest.
            for (var t = go.transform; t != null; t = t.parent) handled |= ExecuteEvents.Execute(t.gameObject, e, ExecuteEvents.pointerEnterHandler);
            return handled;
        }

        public static bool Exit(GameObject go)
        {
            if (go == null) return false;
            if (EventSystem.PointerOver == go) EventSystem.PointerOver = null;
            var e = Data(null);
            bool handled = false;
            for (var t = go.transform; t != null; t = t.parent) handled |= ExecuteEvents.Execute(t.gameObject, e, ExecuteEvents.pointerExitHandler);
            return handled;
        }

        public static bool Drag(GameObject source, GameObject target)
        {
            if (!Hit(source)) return false;
            var e = Data(source);
            Press(source, e);
            e.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(source);
            ExecuteEvents.Execute(e.pointerDrag, e, ExecuteEvents.initializePotentialDrag);
            // The drag begins at once, whereas Unity's module waits until the pointer has moved
            // past the drag threshold.
            ExecuteEvents.Execute(e.pointerDrag, e, ExecuteEvents.beginDragHandler);
            ExecuteEvents.Execute(e.pointerDrag, e, ExecuteEvents.dragHandler);
            EventSystem.PointerOver = target;
            e.pointerEnter = target;
            e.pointerCurrentRaycast = new RaycastResult { gameObject = target };
            ExecuteEvents.Execute(e.pointerPress, e, ExecuteEvents.pointerUpHandler);
            if (Hit(target)) ExecuteEvents.ExecuteHierarchy(target, e, ExecuteEvents.dropHandler);
            ExecuteEvents.Execute(e.pointerDrag, e, ExecuteEvents.endDragHandler);
            return e.pointerDrag != null;
        }

        public static bool Set(GameObject go, string value)
        {
            if (!Hit(go)) return false;
            foreach (var s in go.GetComponents<Selectable>())
            {
                if (!s.IsActive() || !s.IsInteractable()) continue;
                switch (s)
                {
                    case InputField f: f.text = value; return true;
                    case Slider sl when float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var v): sl.value = v; return true;
                    case Dropdown d when int.TryParse(value, out var i) && i >= 0 && i < d.options.Count: d.value = i; return true;
                    case Toggle t when value == "on" || value == "off": t.isOn = value == "on"; return true;
                }
            }
            return false;
        }
    }
}
