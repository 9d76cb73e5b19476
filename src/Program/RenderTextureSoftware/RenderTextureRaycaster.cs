/*
 * Lets the player hover and click 3D objects seen through a render texture on a RawImage. Each
 * frame, and on each click, the virtual pointer position is mapped to UV coordinates on the image
 * and turned into a ray from RenderCamera. That ray is cast against all layers except Water.
 * Results go to the TowerInteractableListener on the same object, which also decides through
 * ShouldProcessInput whether input counts. Interactable UI Selectables over the image block the
 * ray. lastHoveredObject holds hover state, so the listener gets one hover call per new object and
 * a stop call before any switch or loss of hover.
 */
using DEInput;
using Program.Tower.Interactables;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.InputSystem;

namespace Program.RenderTextureSoftware
{
    public class RenderTextureRaycaster : MonoBehaviour
    {
        [SerializeField] private RectTransform rawImageRect;
        [SerializeField] private UnityEngine.UI.GraphicRaycaster uiRaycaster;
        private readonly List<RaycastResult> raycastResults = new();

        private IRaycasterListener listener;
        private PlayerControls playerControls;
        private GameObject lastHoveredObject;
        private Camera mainCamera;
        private EventSystem eventSystem;
        private PointerEventData pointerEventData;
        /// <summary>
        /// Set from outside. Until it is set, Update and clicks do nothing.
        /// </summary>
        public Camera RenderCamera { private get; set; }

        /// <summary>
        /// Inverse of the Water layer's bit, so raycasts skip water colliders.
        /// </summary>
        private int layerMask;

        private void Start()
        {
            listener = GetComponent<TowerInteractableListener>();
            mainCamera = Camera.main;
            eventSystem = EventSystem.current;
            // A single PointerEventData is reused for every UI check instead of being allocated
            // per frame.
            pointerEventData = new PointerEventData(eventSystem);
            
            if (!uiRaycaster)
            {
                Debug.LogError("No Graphic Raycaster configured for RenderTextureRaycaster");
            }
        }

        private void Awake()
        {
            // Runs in Awake so playerControls is ready before OnEnable subscribes to the click
            // action.
            playerControls = InputController.Instance.PlayerControls;
            int waterLayerMask = LayerMask.GetMask("Water");
            layerMask = ~waterLayerMask;
        }
        
        private void OnEnable()
        {
            playerControls.Gameplay.Click.performed += ClickStarted;
        }
        
        private void OnDisable()
        {
            playerControls.Gameplay.Click.performed -= ClickStarted;
        }

        private void Update()
        {
            if (!RenderCamera)
            {
                return;
            }

            // When the listener rejects input, any current hover is ended so the object does not
            // stay highlighted.
            if (!listener.ShouldProcessInput())
            {
                ClearLastHoveredObject();
                return;
            }
            
            var pointerData = InputController.Instance.GetCurrentVirtualPointerData().position;

            if (IsPointerOverUI(pointerData))
            {
                ClearLastHoveredObject();
                return;
            }

            if (TryGetRayFromScreenPoint(pointerData, out var ray))
            {
                // ANDing with Physics.DefaultRaycastLayers also drops the Ignore Raycast layer, in
                // addition to Water.
                if (Physics.Raycast(ray, out var hit, Mathf.Infinity, layerMask & Physics.DefaultRaycastLayers))
                {
                    var obj = hit.collider.gameObject;

                    // Same collider as the last frame: no new hover event, only a re-check of the
                    // current interactable.
                    if (obj == lastHoveredObject)
                    {
                        listener.ValidateCurrentlyHoveredInteractable();
                        return;
                    }
                    
                    // Switching objects ends the old hover before the new one starts, keeping the
                    // calls paired.
                    if (lastHoveredObject)
                    {
                        ClearLastHoveredObject();
                    }

                    lastHoveredObject = obj;
                    listener.DidHoverOnAnObject(lastHoveredObject);
                }
                else
                {
                    ClearLastHoveredObject();
                }
            }
            else
            {
                ClearLastHoveredObject();
            }
        }

        /// <summary>
        /// On-demand lookup that does not consult the listener's ShouldProcessInput and does not
        /// check RenderCamera first.
        /// </summary>
        public UnityEngine.GameObject GetObjectBelowPointer()
        {
            var pointerData = InputController.Instance.GetCurrentVirtualPointerData().position;

            if (IsPointerOverUI(pointerData))
            {
                return null;
            }

            if (TryGetRayFromScreenPoint(pointerData, out var ray))
            {
                // Unlike Update and clicks, this cast stops at 100 units and uses only the
                // Water-excluding mask, without the default-layers filter.
                if (Physics.Raycast(ray, out var hit, 100, layerMask))
                {
                    return hit.collider.gameObject;
                }
            }

            return null;
        }

        private void ClickStarted(InputAction.CallbackContext context)
        {
            if (!RenderCamera)
            {
                return;
            }

            if (!listener.ShouldProcessInput())
            {
                return;
            }

            var pointerData = InputController.Instance.GetCurrentVirtualPointerData().position;

            if (IsPointerOverUI(pointerData))
            {
                return;
            }

            if (!TryGetRayFromScreenPoint(pointerData, out var ray))
            {
                return;
            }

            // A click on empty space makes no listener call.
            if (Physics.Raycast(ray, out var hit, Mathf.Infinity, layerMask & Physics.DefaultRaycastLayers))
            {
                listener.DidClickOnAnObject(hit.collider.gameObject);
            }
        }

        /// <summary>
        /// Only interactable Selectables block the pointer; plain graphics such as labels do not.
        /// The RawImage itself is skipped, since it always lies under the pointer. With no
        /// EventSystem or raycaster, this always returns false.
        /// </summary>
        private bool IsPointerOverUI(Vector2 screenPosition)
        {
            if (!eventSystem || !uiRaycaster)
            {
                return false;
            }
            
            pointerEventData.position = screenPosition;
            raycastResults.Clear();
            uiRaycaster.Raycast(pointerEventData, raycastResults);

            foreach (var result in raycastResults)
            {
                if (result.gameObject == rawImageRect.gameObject)
                    continue;

                var selectable = result.gameObject.GetComponent<Selectable>();
                if (selectable && selectable.interactable)
                {
                    return true;
                }
            }
            
            return false;
        }
        
        /// <summary>
        /// Same mapping as Update uses. Example: with yMin -50 and height 100, a local y of -75
        /// gives v = -0.25, so the point is rejected and no ray is built.
        /// </summary>
        private bool TryGetRayFromScreenPoint(Vector2 screenPoint, out Ray ray)
        {
            ray = default;
            
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                rawImageRect,
                screenPoint,
                mainCamera,
                out Vector2 localPoint
            );

            Rect rect = rawImageRect.rect;
            
            var u = (localPoint.x - rect.xMin) / rect.width;
            var v = (localPoint.y - rect.yMin) / rect.height;

            var uv = new Vector2(u, v);

            if (uv.x < 0f || uv.x > 1f || uv.y < 0f || uv.y > 1f)
            {
                return false;
            }

            ray = RenderCamera.ViewportPointToRay(uv);
            return true;
        }
        
        /// <summary>
        /// Safe to call every frame: it notifies the listener only when something was actually
        /// hovered.
        /// </summary>
        private void ClearLastHoveredObject()
        {
            if (!lastHoveredObject)
            {
                return;
            }
            
            listener.StoppedHoveringOnAnObject(lastHoveredObject);
            lastHoveredObject = null;
        }
    }
}
