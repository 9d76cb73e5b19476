// Stand-in for UnityEngine.UI's layout components and ScrollRect: plain state; the one layout pass is a grid's, placing its cells
// when its children change (LayoutRebuilder is a no-op).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] private RectOffset m_Padding = new RectOffset();
        public RectOffset padding { get => m_Padding; set => m_Padding = value; }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] private float m_Spacing;
        [SerializeField] private bool m_ChildControlWidth = true;
        public float spacing { get => m_Spacing; set => m_Spacing = value; }
        public bool childControlWidth { get => m_ChildControlWidth; set => m_ChildControlWidth = value; }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        [SerializeField] private Vector2 m_CellSize = new Vector2(100f, 100f);
        public Vector2 cellSize { get => m_CellSize; set => m_CellSize = value; }

        private List<Transform> laidOut = new List<Transform>();

        // As Unity rebuilds a dirty layout: when the active children change, each takes a cell, row by row from the top left.
        private void LateUpdate()
        {
            var children = Enumerable.Range(0, transform.childCount).Select(transform.GetChild)
                .Where(child => child.gameObject.activeSelf && !(child.GetComponent<LayoutElement>() is { ignoreLayout: true })).ToList();
            if (children.SequenceEqual(laidOut)) return;
            laidOut = children;
            var width = ((RectTransform)transform).rect.width - padding.left - padding.right;
            var columns = Math.Max(1, (int)(width / m_CellSize.x));
            for (var i = 0; i < children.Count; i++)
            {
                if (children[i] is not RectTransform cell) continue;
                cell.anchorMin = cell.anchorMax = new Vector2(0f, 1f);
                cell.sizeDelta = m_CellSize;
                // Cells sit edge to edge from the top left. Unity's grid also applies spacing,
                // start corner, child alignment and a column or row constraint, and none of these
                // exist here.
                cell.anchoredPosition = new Vector2(padding.left + i % columns * m_CellSize.x + m_CellSize.x * cell.pivot.x,
                    -(padding.top + i / columns * m_CellSize.y + m_CellSize.y * (1f - cell.pivot.y)));
            }
        }
    }

    public class LayoutElement : UIBehaviour
    {
        [SerializeField] private bool m_IgnoreLayout;
        [SerializeField] private float m_MinWidth = -1f;
        [SerializeField] private float m_MinHeight = -1f;
        [SerializeField] private float m_PreferredWidth = -1f;
        [SerializeField] private float m_PreferredHeight = -1f;

        public virtual bool ignoreLayout { get => m_IgnoreLayout; set => m_IgnoreLayout = value; }
        public virtual float minWidth { get => m_MinWidth; set => m_MinWidth = value; }
        public virtual float minHeight { get => m_MinHeight; set => m_MinHeight = value; }
        public virtual float preferredWidth { get => m_PreferredWidth; set => m_PreferredWidth = value; }
        public virtual float preferredHeight { get => m_PreferredHeight; set => m_PreferredHeight = value; }
    }

    public class ContentSizeFitter : UIBehaviour { }

    public class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }

    /// <summary>Scroll position as plain state: (0, 0) is bottom-left, (1, 1) top-right; there is no inertia to stop.</summary>
    public class ScrollRect : UIBehaviour
    {
        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private bool m_Vertical = true;
        [SerializeField] private Vector2 m_NormalizedPosition = new Vector2(0f, 1f);

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
        public bool vertical { get => m_Vertical; set => m_Vertical = value; }

        /// <summary>
        /// Only the stored value changes and content keeps its place, while Unity's ScrollRect
        /// moves its content to match a new normalized position.
        /// </summary>
        public Vector2 normalizedPosition
        {
            get => m_NormalizedPosition;
            set => m_NormalizedPosition = new Vector2(Mathf.Clamp01(value.x), Mathf.Clamp01(value.y));
        }

        public float horizontalNormalizedPosition
        {
            get => m_NormalizedPosition.x;
            set => m_NormalizedPosition.x = Mathf.Clamp01(value);
        }

        public float verticalNormalizedPosition
        {
            get => m_NormalizedPosition.y;
            set => m_NormalizedPosition.y = Mathf.Clamp01(value);
        }

        public void StopMovement() { }
    }
}
