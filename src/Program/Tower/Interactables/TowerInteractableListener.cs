/*
 * Turns pointer input on the tower's render texture into hover and click handling for
 * interactables. A hover check first confirms that the virtual pointer is inside the render area
 * and that the topmost UI hit belongs to the tower. The render-texture raycaster then gives the
 * GameObject under the pointer, and its TowerInteractableController supplies the cursor change and
 * the localized name shown in the top bar. Clicks run a navigation or interactable command through
 * the tower controller, reset the tower mode and re-run hover on the clicked object. canInteract
 * gates clicks and hover entry, while hoveringObject, hoveringObjectText and
 * lastHoveredInteractable carry state between hover enter and hover stop.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DEInput;
using Program.RenderTextureSoftware;
using SODefinitions.TerminalSO;
using SODefinitions.Tower;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Program.Tower.Interactables
{
    [Serializable]
    public class TowerInteractableListener : MonoBehaviour, IRaycasterListener
    {
        [SerializeField] private TowerController towerController;
        [SerializeField] private TowerCursorController towerCursorController;
        
        [Header("Raycaster")]
        [SerializeField] private RenderTextureRaycaster renderTextureRaycaster;
        [SerializeField] private RectTransform renderAreaRectTra;

        /// <summary>
        /// Reused for every UI raycast and cleared before each one, so a check does not allocate a
        /// new list.
        /// </summary>
        private readonly List<RaycastResult> uiRaycastResults = new List<RaycastResult>();
        
        /// <summary>
        /// Starts false, so nothing can be hovered or clicked until SetCanInteract(true) is called.
        /// </summary>
        private bool canInteract = false;
        private TowerInteractableController lastHoveredInteractable;
        private GameObject hoveringObject;
        private string hoveringObjectText;
        private InputController inputController;
        private PointerEventData virtualMousePosition;
        private Camera mainCamera;

        private void Awake()
        {
            inputController = InputController.Instance;
        }

        private void Start()
        {
            mainCamera = Camera.main;
        }

        public void SetCanInteract(bool interactEnabled)
        {
            canInteract = interactEnabled;
        }

        public bool ShouldProcessInput()
        {
            // Input counts only when interaction is allowed and the tower is the topmost UI under
            // the virtual pointer.
            return canInteract && IsTowerTopmostObject();
        }
        
        public void DidClickOnAnObject(GameObject go)
        {
            if (!canInteract)
            {
                return;
            }

            GameObjectToInteractable(go, out var tic);
            // Objects without a controller, or with a disabled one, are ignored.
            if (!tic || !tic.IsInteractableEnabled)
            {
                return;
            }
            
            // Navigation interactables go to the navigation command and all others to the
            // interactable command.
            if (tic.IsNavigationInteractable())
            {
                towerController.ExecuteNavigationCommand(tic);
            }
            else
            {
                towerController.ExecuteInteractableCommand(tic);
            }
            
            ResetTowerMode();
            // DidHoverOnAnObject returns early while go is still the stored hovering object, so
            // this only refreshes the cursor and top bar if the hover state was cleared in the
            // meantime.
            DidHoverOnAnObject(go);
        }

        public void CheckHoverOnAnObject()
        {
            if (!IsTowerTopmostObject())
            {
                return;
            }
            
            var hoveringGo = renderTextureRaycaster.GetObjectBelowPointer();
            if (!hoveringGo)
            {
                return;
            }
            
            DidHoverOnAnObject(hoveringGo);
        }

        public void CheckStopHoverOnAnObject()
        {
            // Unlike the hover check, there is no topmost or canInteract test here; a stop is
            // handled whenever the raycaster still reports an object.
            var hoveringGo = renderTextureRaycaster.GetObjectBelowPointer();
            if (!hoveringGo)
            {
                return;
            }
            
            StoppedHoveringOnAnObject(hoveringGo);
        }

        private bool IsTowerTopmostObject()
        {
            virtualMousePosition = inputController.GetCurrentVirtualPointerData();

            // A pointer outside the render area rectangle never counts as over the tower.
            if (!RectTransformUtility.RectangleContainsScreenPoint(renderAreaRectTra, virtualMousePosition.position, mainCamera))
            {
                return false;
            }
            
            uiRaycastResults.Clear();
            EventSystem.current.RaycastAll(virtualMousePosition, uiRaycastResults);

            // EventSystem.RaycastAll sorts hits front to back, so index 0 is the topmost UI
            // element. The tower is topmost only if that element is the tower controller's
            // transform or lies under it.
            if (uiRaycastResults.Count > 0)
            {
                return uiRaycastResults[0].gameObject.transform.IsChildOf(towerController.transform);
            }
            return false;
        }

        /// <summary>
        /// Clears the hover state and top bar without calling OnHoverExit, and leaves
        /// lastHoveredInteractable unchanged.
        /// </summary>
        public void ForceStopHover()
        {
            hoveringObject = null;
            hoveringObjectText = "";
            towerController.ClearTopBarText();
            towerCursorController.SetDefaultCursor();
        }
        
        public async void DidHoverOnAnObject(GameObject go)
        {
            if (!canInteract)
            {
                return;
            }
            
            // This skips repeat hovers on the same object. hoveringObject is set only after the
            // awaits below finish, so until then repeat calls for that object get past this check.
            if (go == hoveringObject)
            {
                return;
            }
            
            GameObjectToInteractable(go, out var interactableController);

            if (!interactableController || !interactableController.IsInteractableEnabled)
            {
                return;
            }
            
            // In command mode, navigation interactables are not hovered at all, and the cursor and
            // top bar stay as they are.
            if (interactableController.IsNavigationInteractable() && towerController.IsTowerCommandModeOn())
            {
                return;
            }
            
            if (interactableController.IsNavigationInteractable())
            {
                towerCursorController.SetNavigationCursorOnHover();
            }
                
            var parameterName = await interactableController.GetName();
            hoveringObjectText = parameterName;
            
            // An empty localized name puts nothing in the top bar, but the hover still goes on to
            // OnHoverEnter.
            if (hoveringObjectText != string.Empty)
            {
                await towerController.SetTopBarText(hoveringObjectText, false);
            }
            
            interactableController.OnHoverEnter();

            lastHoveredInteractable = interactableController;
            
            hoveringObject = go;
        }
        
        public void StoppedHoveringOnAnObject(GameObject lastHoveredObject)
        {
            // Cleared before any early return, so a later hover on the same object is never
            // blocked by a stale value.
            hoveringObject = null;
           
            // Replaces lastHoveredInteractable with the stopped object's controller, or with null
            // if it has none.
            GameObjectToInteractable(lastHoveredObject, out lastHoveredInteractable);
            if (!lastHoveredInteractable || !lastHoveredInteractable.IsInteractableEnabled)
            {
                return;
            }
            
            if (lastHoveredInteractable.IsNavigationInteractable() && towerController.IsTowerCommandModeOn())
            {
                return;
            }
            
            // The cursor is reset only outside command mode.
            if (!towerController.IsTowerCommandModeOn())
            {
                towerCursorController.ResetCursorOnHoverStop();
            }
            
            lastHoveredInteractable.OnHoverExit();

            // The top bar is cleared only if it still shows this object's text, so text written
            // since then by other code stays.
            if (towerController.GetCurrentlyDisplayingInteractableString() == hoveringObjectText)
            {
                towerController.ClearTopBarText();
            }
            hoveringObjectText = "";
        }

        /// <summary>
        /// Forgets the last hovered interactable and clears the top bar only when that interactable
        /// has been disabled; nothing happens when there is none or it is still enabled.
        /// </summary>
        public void ValidateCurrentlyHoveredInteractable()
        {
            if (!lastHoveredInteractable)
            {
                return;
            }

            if (lastHoveredInteractable.IsInteractableEnabled)
            {
                return;
            }
            
            towerController.ClearTopBarText();
            lastHoveredInteractable = null;
        }

        private void ResetTowerMode()
        {
            towerController.ResetTowerDefaultMode();
        }

        private void GameObjectToInteractable(GameObject go, out TowerInteractableController tic)
        {
            // GetComponent yields null when the object has no controller, and every caller checks
            // for that before use.
            tic = go.GetComponent<TowerInteractableController>();
        }
    }
}
