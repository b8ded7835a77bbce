// A list row that passes its drags on to the scroll view around it.
global using UIExpansion = AppMain.UIExpansion;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace AppMain.UIExpansion
{
    public class PropogateDrag : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public ScrollRect scrollView;

        public void OnBeginDrag(PointerEventData e) { if (scrollView) scrollView.OnBeginDrag(e); }
        public void OnDrag(PointerEventData e) { if (scrollView) scrollView.OnDrag(e); }
        public void OnEndDrag(PointerEventData e) { if (scrollView) scrollView.OnEndDrag(e); }
    }
}
