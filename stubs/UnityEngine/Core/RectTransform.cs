// Stand-in for UnityEngine.RectTransform: anchors, pivot, sizeDelta and anchoredPosition, with rect and local position derived from them and the parent's rect.
namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f), m_AnchorMax = new Vector2(0.5f, 0.5f), m_Pivot = new Vector2(0.5f, 0.5f);
        Vector2 m_SizeDelta = new Vector2(100f, 100f), m_AnchoredPosition;

        public Vector2 anchorMin { get => m_AnchorMin; set => m_AnchorMin = value; }
        public Vector2 anchorMax { get => m_AnchorMax; set => m_AnchorMax = value; }
        public Vector2 pivot { get => m_Pivot; set => m_Pivot = value; }
        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }
        public Vector2 anchoredPosition { get => m_AnchoredPosition; set => m_AnchoredPosition = value; }
        public Vector3 anchoredPosition3D
        {
            get => new Vector3(m_AnchoredPosition.x, m_AnchoredPosition.y, m_LocalPosition.z);
            set { m_AnchoredPosition = value; m_LocalPosition.z = value.z; }
        }

        Vector2 ParentSize => m_Parent is RectTransform p ? p.rect.size : Vector2.zero;

        public Rect rect
        {
            get
            {
                var size = ParentSize * (m_AnchorMax - m_AnchorMin) + m_SizeDelta;
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        // The lower-left and upper-right corners relative to their anchors; setting one keeps the other in place.
        public Vector2 offsetMin { get => m_AnchoredPosition - m_SizeDelta * m_Pivot; set => SetOffsets(value, offsetMax); }
        public Vector2 offsetMax { get => m_AnchoredPosition + m_SizeDelta * (Vector2.one - m_Pivot); set => SetOffsets(offsetMin, value); }

        void SetOffsets(Vector2 min, Vector2 max)
        {
            m_SizeDelta = max - min;
            m_AnchoredPosition = min + m_SizeDelta * m_Pivot;
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            float parentSize = i == 0 ? ParentSize.x : ParentSize.y;
            float anchored = size - parentSize * (i == 0 ? m_AnchorMax.x - m_AnchorMin.x : m_AnchorMax.y - m_AnchorMin.y);
            m_SizeDelta = i == 0 ? new Vector2(anchored, m_SizeDelta.y) : new Vector2(m_SizeDelta.x, anchored);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            // If the array is null or has fewer than four elements this stub throws, unlike Unity,
            // which logs an error and returns without filling anything.
            var r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }

        // The point of the parent's rect that anchoredPosition is measured from.
        Vector2 AnchorReference
        {
            get
            {
                if (m_Parent is not RectTransform p) return Vector2.zero;
                var r = p.rect;
                var a = m_AnchorMin + (m_AnchorMax - m_AnchorMin) * m_Pivot;
                return new Vector2(r.x + r.width * a.x, r.y + r.height * a.y);
            }
        }

        internal override Vector3 GetLocalPosition()
        {
            var p = AnchorReference + m_AnchoredPosition;
            return new Vector3(p.x, p.y, m_LocalPosition.z);
        }

        internal override void SetLocalPosition(Vector3 value)
        {
            m_AnchoredPosition = (Vector2)value - AnchorReference;
            m_LocalPosition.z = value.z;
        }

        internal override void CopyFrom(Transform src)
        {
            base.CopyFrom(src);
            if (src is not RectTransform r) return;
            m_AnchorMin = r.m_AnchorMin; m_AnchorMax = r.m_AnchorMax; m_Pivot = r.m_Pivot;
            m_SizeDelta = r.m_SizeDelta; m_AnchoredPosition = r.m_AnchoredPosition;
        }
    }
}
