// Stand-in for Unity's Transform and RectTransform: the hierarchy, sibling order and local/world placement.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 localPos, scale = Vector3.one;
        Quaternion localRot = Quaternion.identity;

        internal Transform() { }

        public Transform parent { get => parentT; set => SetParent(value); }
        public Transform root { get { var t = this; while (t.parentT != null) t = t.parentT; return t; } }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentT && (p != null || gameObject.inRoots)) return;
            Vector3 pos = position, sc = lossyScale;
            Quaternion rot = rotation;
            Detach();
            if (p != null) { parentT = p; p.children.Add(this); }
            if (worldPositionStays)
            {
                rotation = rot;
                position = pos;
                var ps = p != null ? p.lossyScale : Vector3.one;
                scale = new Vector3(Div(sc.x, ps.x), Div(sc.y, ps.y), Div(sc.z, ps.z));
            }
            if (p == null) Engine.AddRoot(gameObject);
            else gameObject.RefreshActive();
        }
        static float Div(float a, float b) => b == 0 ? 0 : a / b;

        internal void Detach()
        {
            if (parentT != null) { parentT.children.Remove(this); parentT = null; }
            else Engine.RemoveRoot(gameObject);
        }

        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                var next = t.children.Find(c => c.name == part);
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        IList Siblings => parentT != null ? parentT.children : (IList)Engine.roots;
        object Self => parentT != null ? this : gameObject;
        public int GetSiblingIndex() => Siblings.IndexOf(Self);
        public void SetSiblingIndex(int index)
        {
            var list = Siblings;
            if (!list.Contains(Self)) return;
            list.Remove(Self);
            list.Insert(Mathf.Clamp(index, 0, list.Count), Self);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public bool IsChildOf(Transform p)
        {
            for (var t = this; t != null; t = t.parentT) if (t == p) return true;
            return false;
        }

        public Vector3 localPosition { get => localPos; set => localPos = value; }
        public Quaternion localRotation { get => localRot; set => localRot = value; }
        public Vector3 localScale { get => scale; set => scale = value; }
        public Vector3 localEulerAngles { get => localRot.eulerAngles; set => localRot = Quaternion.Euler(value); }
        /// <summary>
        /// Multiplies the scales along the chain and ignores the rotations between them, as
        /// TransformPoint also does, so under rotated, non-uniformly scaled parents the results
        /// differ from Unity's.
        /// </summary>
        public Vector3 lossyScale
        {
            get
            {
                var s = scale;
                for (var t = parentT; t != null; t = t.parentT) s = Vector3.Scale(s, t.scale);
                return s;
            }
        }
        public Quaternion rotation
        {
            get => parentT == null ? localRot : parentT.rotation * localRot;
            set => localRot = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 position
        {
            get => parentT == null ? localPos : parentT.TransformPoint(localPos);
            set => localPos = parentT == null ? value : parentT.InverseTransformPoint(value);
        }
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var s = lossyScale;
            var v = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(Div(v.x, s.x), Div(v.y, s.y), Div(v.z, s.z));
        }

        public void Rotate(Vector3 eulers) => localRot = localRot * Quaternion.Euler(eulers);
        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        internal virtual void CopyLocal(Transform t) { localPos = t.localPos; localRot = t.localRot; scale = t.scale; }
        internal void TakePlaceOf(Transform t)
        {
            CopyLocal(t);
            parentT = t.parentT;
            children.AddRange(t.children);
            foreach (var c in children) c.parentT = this;
            if (parentT != null) parentT.children[parentT.children.IndexOf(t)] = this;
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// Plain localPosition here, whatever the anchors and pivot, whereas Unity measures it from
        /// the anchor reference point, so the two agree only when that point sits at the parent's
        /// pivot.
        /// </summary>
        public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
        public Rect rect
        {
            get
            {
                var p = parentT as RectTransform;
                float w = sizeDelta.x, h = sizeDelta.y;
                if (p != null) { var pr = p.rect; w += pr.width * (anchorMax.x - anchorMin.x); h += pr.height * (anchorMax.y - anchorMin.y); }
                return new Rect(-pivot.x * w, -pivot.y * h, w, h);
            }
        }

        internal override void CopyLocal(Transform t)
        {
            base.CopyLocal(t);
            if (t is RectTransform r) { sizeDelta = r.sizeDelta; anchorMin = r.anchorMin; anchorMax = r.anchorMax; pivot = r.pivot; }
        }
    }
}
