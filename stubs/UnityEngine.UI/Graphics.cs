// Stand-in for UnityEngine.UI's graphics (Graphic, MaskableGraphic, Image, RawImage) as plain state, and GraphicRaycaster's hit test.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private Material m_Material;
        [SerializeField] private bool m_RaycastTarget = true;

        public virtual Color color { get => m_Color; set => m_Color = value; }
        /// <summary>
        /// An unset material reads as null in this stub, while Unity's Graphic returns its default
        /// material.
        /// </summary>
        public virtual Material material { get => m_Material; set => m_Material = value; }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public RectTransform rectTransform => transform as RectTransform ?? GetComponent<RectTransform>();
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }

        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Type m_Type;
        [SerializeField] private bool m_PreserveAspect;
        [SerializeField] private float m_PixelsPerUnitMultiplier = 1f;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Type type { get => m_Type; set => m_Type = value; }
        public bool preserveAspect { get => m_PreserveAspect; set => m_PreserveAspect = value; }
        public float pixelsPerUnitMultiplier { get => m_PixelsPerUnitMultiplier; set => m_PixelsPerUnitMultiplier = Mathf.Max(0.01f, value); }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;
        [SerializeField] private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        public Texture texture { get => m_Texture; set => m_Texture = value; }
        public Rect uvRect { get => m_UVRect; set => m_UVRect = value; }
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        private Canvas Canvas => GetComponent<Canvas>();

        public override Camera eventCamera
        {
            get
            {
                var canvas = Canvas;
                // A world-space canvas with no worldCamera gives null here, while Unity falls back
                // to Camera.main.
                return canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
            }
        }

        /// <summary>Hits the active raycast-target graphics of this canvas whose rect holds the pointer, top-most (drawn last) first;
        /// where the pointer stands over an object (EventSystem.PointAt), that object and its ancestors of this canvas.</summary>
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var canvas = Canvas;
            if (canvas == null) return;
            var camera = eventCamera;
            var sortingOrder = SortingOrderOf(transform);
            var pointed = EventSystem.current != null ? EventSystem.current.PointedAt(eventData.position) : null;
            if (pointed != null)
            {
                if (!BlocksRaycasts(pointed.transform)) return;
                for (var node = pointed.transform; node != null; node = node.parent)
                    if (node.GetComponentInParent<Canvas>() == canvas && TakesRaycasts(node))
                        resultAppendList.Add(new RaycastResult { gameObject = node.gameObject, module = this, sortingOrder = sortingOrder, screenPosition = eventData.position });
                return;
            }
            var drawn = new List<Graphic>();
            Collect(transform, canvas, drawn);
            for (int depth = drawn.Count - 1; depth >= 0; depth--)
            {
                var graphic = drawn[depth];
                if (!graphic.raycastTarget || !graphic.isActiveAndEnabled || !BlocksRaycasts(graphic.transform)) continue;
                var rect = graphic.rectTransform;
                // Only the rect is tested here. Unity's graphic raycast also asks
                // ICanvasRaycastFilter components, such as an Image's alpha hit-test threshold,
                // before counting a hit.
                if (rect == null || !RectTransformUtility.RectangleContainsScreenPoint(rect, eventData.position, camera)) continue;
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = graphic.gameObject, module = this, depth = depth,
                    sortingOrder = sortingOrder, screenPosition = eventData.position
                });
            }
        }

        // Graphics in draw order (parents before children, siblings in order) whose nearest canvas is this one.
        private static void Collect(Transform node, Canvas canvas, List<Graphic> drawn)
        {
            if (!node.gameObject.activeInHierarchy) return;
            var nested = node.GetComponent<Canvas>();
            if (nested != null && nested != canvas) return;
            var graphic = node.GetComponent<Graphic>();
            if (graphic != null) drawn.Add(graphic);
            for (int i = 0; i < node.childCount; i++) Collect(node.GetChild(i), canvas, drawn);
        }

        // The order of the nearest canvas that sorts on its own (overrideSorting) or of the root canvas.
        private static int SortingOrderOf(Transform node)
        {
            Canvas found = null;
            for (var t = node; t != null; t = t.parent)
            {
                var canvas = t.GetComponent<Canvas>();
                if (canvas == null) continue;
                found = canvas;
                if (canvas.overrideSorting) break;
            }
            return found != null ? found.sortingOrder : 0;
        }

        // A part with no graphic stands for one that takes the pointer; a graphic takes it as a raycast target.
        private static bool TakesRaycasts(Transform node)
        {
            var graphic = node.GetComponent<Graphic>();
            return graphic == null || (graphic.raycastTarget && graphic.isActiveAndEnabled);
        }

        /// <summary>
        /// Every enabled CanvasGroup up to the root counts here, while Unity's graphic raycast
        /// stops climbing at a group that has ignoreParentGroups set.
        /// </summary>
        private static bool BlocksRaycasts(Transform node)
        {
            for (var t = node; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !group.blocksRaycasts) return false;
            }
            return true;
        }
    }
}
