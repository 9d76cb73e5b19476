/*
 * Draws a rubber-band selection box while the pointer is dragged over this UI element, and when
 * the drag ends selects the files whose rectangles overlap it. OnBeginDrag caches this element's
 * RectTransform, its size and the start point in local coordinates. OnDrag stretches the box
 * between that start point and the pointer, clamped to the element. OnEndDrag compares world-space
 * bounds of the box with those of each file from the parent file container and hands the matches
 * to the input controller. The box sprite follows the current theme, through a theme handler
 * created in Awake and released in OnDestroy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DEInput;
using Event;
using Files;
using OS;
using Program.FileExplorer;
using SODefinitions.Themes;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Windows
{
    public class DragSelectionHandler : Selectable, IBeginDragHandler, IDragHandler, IEndDragHandler, IThemeable,
        IDESubscriber<DEThemeEvent>
    {
        [SerializeField] private Image selectionBox;

        private Canvas canvas;
        private IFileContainer fileContainer;
        private InputController inputController;

        private Vector2 localPosition;

        private float rectTransformSizeX;
        private float rectTransformSizeY;

        private Rect selectionRect;
        private Vector2 startPosition;
        private RectTransform thisRectTransform;

        private DETheme currentTheme;
        private ThemeHandler themeHandler;
        private UnityEngine.Camera canvasCamera;

        protected override void Awake()
        {
            themeHandler = new ThemeHandler(this);
            themeHandler.Initialize();
        }

        protected override void OnDestroy()
        {
            themeHandler?.Cleanup();
        }

        protected override void Start()
        {
            canvas = GameObject.Find("WindowCanvas").GetComponent<Canvas>();
            inputController = InputController.Instance;
            fileContainer = GetComponentInParent<IFileContainer>();

            if (!canvas)
            {
                throw new Exception("There is no Canvas initialized on the Scene");
            }

            // Used for every screen-to-local conversion; Unity treats a null camera as a
            // screen-space overlay canvas.
            canvasCamera = canvas.worldCamera;
        }

        #region IDragHandler Implementation

        public void OnBeginDrag(PointerEventData eventData)
        {
            thisRectTransform = gameObject.GetComponent<RectTransform>();
            var rectTransformInfo = thisRectTransform.rect;
            rectTransformSizeX = rectTransformInfo.size.x;
            rectTransformSizeY = rectTransformInfo.size.y;

            RectTransformUtility.ScreenPointToLocalPointInRectangle(thisRectTransform, eventData.position,
                canvasCamera, out localPosition);
            startPosition = localPosition;

            selectionRect = new Rect();

            // Zero offsets collapse the box onto its anchors, so the previous drag's box does not
            // flash before the first OnDrag.
            selectionBox.rectTransform.offsetMin = new Vector2(0, 0);
            selectionBox.rectTransform.offsetMax = new Vector2(0, 0);
            selectionBox.gameObject.SetActive(true);
        }

        public void OnDrag(PointerEventData eventData)
        {
            // Ignores drag events that arrive before OnBeginDrag has cached the transform.
            if (!thisRectTransform) return;

            RectTransformUtility.ScreenPointToLocalPointInRectangle(thisRectTransform, eventData.position,
                canvasCamera, out localPosition);

            // Clamps x to 0..width and y (below) to -height..0, the local range when the pivot is
            // the top-left corner; e.g. width 300, start x 50, pointer x -20 gives xMin 0 and xMax
            // 50.
            if (localPosition.x < startPosition.x)
            {
                selectionRect.xMin = Math.Max(localPosition.x, 0);
                selectionRect.xMax = Math.Min(startPosition.x, rectTransformSizeX);
            }
            else
            {
                selectionRect.xMin = Math.Max(startPosition.x, 0);
                selectionRect.xMax = Math.Min(localPosition.x, rectTransformSizeX);
            }

            if (localPosition.y < startPosition.y)
            {
                selectionRect.yMin = Math.Max(localPosition.y, -rectTransformSizeY);
                selectionRect.yMax = Math.Min(startPosition.y, 0);
            }
            else
            {
                selectionRect.yMin = Math.Max(startPosition.y, -rectTransformSizeY);
                selectionRect.yMax = Math.Min(localPosition.y, 0);
            }

            // The clamped corners become the box's edge offsets, so it covers the dragged area
            // inside this element.
            selectionBox.rectTransform.offsetMin = selectionRect.min;
            selectionBox.rectTransform.offsetMax = selectionRect.max;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            var files = fileContainer.SelectableFiles;

            if (files == null) return;

            var selectionBoxRect = selectionBox.GetComponent<RectTransform>();
            var selectionBoxWorldRect = GetWorldBounds(selectionBoxRect);

            var selectedFiles = new List<SelectableFile>();

            foreach (var file in files)
            {
                var fileRectTransform = file.GetComponent<RectTransform>();
                var fileWorldRect = GetWorldBounds(fileRectTransform);

                // Any overlap counts, including edges that only touch, so a file partly inside the
                // box is selected.
                if (selectionBoxWorldRect.Intersects(fileWorldRect))
                {
                    selectedFiles.Add(file);
                }
            }

            // May be an empty list when nothing overlaps.
            inputController.SetSelectedFiles(selectedFiles);

            selectionBox.gameObject.SetActive(false);
        }

        /// <summary>
        /// Builds an axis-aligned box from the four world corners with z set to 0, so depth
        /// differences between the box and the files cannot stop an intersection.
        /// </summary>
        private Bounds GetWorldBounds(RectTransform rectTransform)
        {
            var corners = new Vector3[4];
            rectTransform.GetWorldCorners(corners);

            var bounds = new Bounds(new Vector3(corners[0].x, corners[0].y, 0), Vector3.zero);
            for (var i = 1; i < 4; i++)
            {
                bounds.Encapsulate(new Vector3(corners[i].x, corners[i].y, 0));
            }

            return bounds;
        }

        #endregion

        public void ApplyTheme(DETheme deTheme)
        {
            // Kept so the theme received from events is remembered along with the sprite applied.
            currentTheme = deTheme;
            selectionBox.sprite = currentTheme.DragSprite;
        }

        public void ReceiveMessage(DEThemeEvent deEvent)
        {
            ApplyTheme(deEvent.DETheme);
        }
    }
}
