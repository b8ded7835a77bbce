// Stand-in for Unity's UI graphics (Graphic, Text, Image, RawImage) and Canvas, CanvasGroup.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
    }

    public class Text : Graphic
    {
        [SerializeField] string m_Text = "";
        public string text { get => m_Text; set => m_Text = value ?? ""; }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }
}

namespace UnityEngine
{
    public sealed class Canvas : Behaviour { }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1;
        public bool interactable = true, blocksRaycasts = true;

        /// <summary>
        /// The walk covers every ancestor, whereas Unity stops at a group with ignoreParentGroups,
        /// a field this stub lacks.
        /// </summary>
        internal static bool Allows(GameObject go, bool forClick)
        {
            for (var t = go.transform; t != null; t = t.parent)
                foreach (var g in t.GetComponents<CanvasGroup>())
                    if (g.enabled && !(forClick ? g.blocksRaycasts : g.interactable)) return false;
            return true;
        }
    }
}
