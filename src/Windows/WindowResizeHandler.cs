/*
 * Lets the user resize a window by dragging a handle. On pointer down, the window's pivot is moved
 * to its top-left corner. During the drag, the pointer's local position then gives the new width
 * and height, clamped to the minimums and to the taskbar. While dragging, a scroll rect or a TMP
 * input field's vertical scrollbar is disabled or detached; it is restored on end drag, and the
 * window is then validated against the desktop canvas. Hovering swaps the virtual cursor, and
 * theme events recolour the handle through a ThemeHandler created in Awake and cleaned up in
 * OnDestroy.
 */
using System;
using DEInput;
using Desktop;
using Event;
using SODefinitions.Themes;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;

namespace Windows
{
    public class WindowResizeHandler : MonoBehaviour, IBeginDragHandler, IEventSystemHandler, IPointerDownHandler, IDragHandler, IEndDragHandler, IPointerEnterHandler, IPointerExitHandler, IThemeable, IDESubscriber<DEThemeEvent>
    {
        [SerializeField] private RectTransform windowRectTransform;
        [SerializeField] private Selectable resizeButtonSelectable;
        
        [Header("Window Settings")]
        public float minWindowWidth = 200f;
        public float minWindowHeight = 200f;

        /// <summary>
        /// Pointer position in the window's local space, overwritten on each OnDrag call.
        /// </summary>
        private Vector2 localPosition;
        /// <summary>
        /// Set in Start only if an object named WindowCanvas exists; OnDrag returns early whenever
        /// its camera is missing.
        /// </summary>
        private Canvas windowCanvas;
        private Camera canvasRenderCamera;
        
        [Header("Scroll / Input")]
        /// <summary>
        /// Small bug fix to sync the window contents to the scroll rect.
        /// Some window prefabs may not have a scroll rect/window contents directly in this handler.
        /// </summary>
        [SerializeField] private bool hasScrollRect;
        /// <summary>
        /// Used only when hasScrollRect is true; otherwise the TMP input field path runs.
        /// </summary>
        [SerializeField] private ScrollRect windowScrollRect;
        
        private float cachedScrollRectValue;
        [SerializeField] private TMP_InputField tmpInputField;
        /// <summary>
        /// Scrollbar detached from tmpInputField for the drag; OnEndDrag reattaches it only when
        /// this is not null.
        /// </summary>
        private Scrollbar cachedTmpScrollbar;
        private float cachedTmpScrollbarValue;
        
        protected ThemeHandler themeHandler;
        
        private void Awake()
        {
            themeHandler = new ThemeHandler(this);
            themeHandler.Initialize();
        }

        private void OnDestroy()
        {
            themeHandler.Cleanup();
        }

        private void Start()
        {
            GameObject windowCanvasObj = GameObject.Find("WindowCanvas");
            
            if (windowCanvasObj)
            {
                windowCanvas = windowCanvasObj.GetComponent<Canvas>();
                canvasRenderCamera = windowCanvas.worldCamera;
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // The scroll rect and input field paths are exclusive: when the scroll rect is
            // handled, the method returns before touching the input field.
            if (hasScrollRect && windowScrollRect)
            {
                cachedScrollRectValue = windowScrollRect.verticalNormalizedPosition;
                // Stops inertia, then disables the rect so its content does not scroll while the
                // viewport changes size.
                windowScrollRect.StopMovement();
                windowScrollRect.enabled = false;
                return;
            }
            
            if (tmpInputField)
            {
                cachedTmpScrollbar = tmpInputField.verticalScrollbar;

                if (cachedTmpScrollbar)
                {
                    cachedTmpScrollbarValue = cachedTmpScrollbar.value;
                }
                
                // Detached so the field no longer drives the scrollbar while resizing; its value
                // was cached just above.
                tmpInputField.verticalScrollbar = null;
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (!windowRectTransform || !canvasRenderCamera)
            {
                Debug.LogError($"{nameof(WindowResizeHandler)}: windowRectTransform or canvasRenderCamera is null");
                return;   
            }

            // Because the pivot is top-left after OnPointerDown, x is the distance right of the
            // left edge and y is negative below the top edge.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(windowRectTransform, eventData.position, canvasRenderCamera, out localPosition);
            
            // TaskbarHeight times scaleFactor converts canvas units to screen pixels, giving the
            // taskbar's top edge below the pointer's x.
            Vector2 taskBarScreenPos = new Vector2(eventData.position.x, DesktopExplorerUtils.TaskbarHeight * windowCanvas.scaleFactor);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(windowRectTransform, taskBarScreenPos, canvasRenderCamera, out Vector2 taskBarLocalPos);

            // Negated to become the distance from the window's top down to the taskbar, which is
            // used as the height limit.
            float taskBarLocalPosY = -taskBarLocalPos.y;
            
            // Example: with minWindowWidth 200, a pointer 150 units right gives width 200 and 350
            // gives 350; width has no upper bound.
            float newWidth = Math.Max(localPosition.x, minWindowWidth);
            // Example: with 400 units down to the taskbar and minimum 200, a pointer 500 below the
            // top gives 400 and 120 below gives 200.
            float newHeight = Mathf.Clamp(localPosition.y * -1, minWindowHeight, taskBarLocalPosY);
            
            windowRectTransform.sizeDelta = new Vector2(newWidth, newHeight);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (hasScrollRect && windowScrollRect)
            {
                windowScrollRect.enabled = true;
            }
            else if (tmpInputField && cachedTmpScrollbar)
            {
                tmpInputField.verticalScrollbar = cachedTmpScrollbar;
                // UpdateScrollbar is non-public, so it is invoked by reflection to resync the
                // reattached scrollbar; the ?. skips the call if the method is not found.
                typeof(TMP_InputField).GetMethod("UpdateScrollbar", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.Invoke(tmpInputField, null);
                cachedTmpScrollbar.value = cachedTmpScrollbarValue;

                // A size of 1 or more means the handle fills the track because all the text fits,
                // so the value is reset to 0.
                if (cachedTmpScrollbar.size >= 1)
                {
                    cachedTmpScrollbar.value = 0;
                }
            }

            // Runs on every drag end, whichever restore branch ran.
            DesktopExplorerUtils.ValidateRectTransformWithinDesktopCanvasBounds(windowRectTransform, windowCanvas);
        }

        // POS ADJUST BUG FIX: Windows were resizing to the right a bit when clicking on the resizer.
        // This may have to do with a pivot issue.
        public void OnPointerDown(PointerEventData eventData)
        {
            // Re-pivots only when needed; Vector2.up is (0,1), the top-left corner that OnDrag's
            // size arithmetic relies on.
            if (windowRectTransform.pivot != Vector2.up)
            {
                windowRectTransform.SetPivotAndAnchorsPreservingPosition(Vector2.up);
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // The resize cursor is set only when this check passes, while exit always restores the
            // default cursor.
            if (DesktopExplorerUtils.IsTopmostUIElement(eventData, gameObject))
            {
                InputController.Instance.SetVirtualCursorImage(DECursor.Resize);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            InputController.Instance.SetVirtualCursorImage(DECursor.Default);
        }

        public void ReceiveMessage(DEThemeEvent deEvent)
        {
            ApplyTheme(deEvent.DETheme);
        }

        public void ApplyTheme(DETheme deTheme)
        {
            // Normal and selected both use SecondaryInactive, so the handle looks the same after a
            // click as at rest; fadeDuration stays 0 from the struct default.
            ColorBlock cb = new ColorBlock()
            {
                normalColor = deTheme.SecondaryInactive,
                highlightedColor = deTheme.PrimaryActive,
                pressedColor = deTheme.Accent,
                selectedColor = deTheme.SecondaryInactive,
                disabledColor = deTheme.DisabledColor,
                colorMultiplier = 1.0f
            };
            
            resizeButtonSelectable.colors = cb;
        }
    }
}
