/*
 * A start menu row that turns its title and caret white on hover, takes its button colors from
 * theme events and, when marked as a drawer, opens and closes a list menu through enter and exit
 * actions set by the caller. Entering a drawer row runs the enter action and, one frame later,
 * checks whether the pointer is already over the list menu. Leaving the row or the list schedules
 * an exit check one frame later. That check runs the exit action only if the pointer is outside
 * the list rect and neither hover flag is set. Both flags and the exitCheckCoroutine handle are
 * shared by these paths.
 */
using System.Collections;
using DEInput;
using Event;
using FMODUnity;
using SODefinitions.Themes;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace StartMenu
{
    public class StartMenuRowController : MonoBehaviour, IThemeable, IDESubscriber<DEThemeEvent>, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private Button button;
        [SerializeField] private TMPro.TMP_Text title;
        [SerializeField] private Image caretIcon;
        [SerializeField] private bool isDrawer;
        [SerializeField] private GameObject listMenuObject;

        private ThemeHandler themeHandler;
        private UnityAction onEnterAction;
        private UnityAction onExitAction;
        private bool isPointerOverRow;
        private bool isPointerOverChild;
        private Coroutine exitCheckCoroutine;
        private RectTransform listMenuRect;

        private void Awake()
        {
            // Paired with the Cleanup call in OnDestroy.
            themeHandler = new ThemeHandler(this);
            themeHandler.Initialize();
            // With no list menu assigned, listMenuRect stays null and both coroutines skip their
            // rect test.
            if(listMenuObject) listMenuRect = listMenuObject.GetComponent<RectTransform>();
        }

        private void OnDestroy()
        { 
            themeHandler.Cleanup();
        }

        private void OnDisable()
        {
            // Disabling resets colors and both hover flags and drops any pending exit check, so a
            // row that is enabled again starts unhovered with no handle left over.
            title.color = Color.black;
            caretIcon.color = Color.black;
            isPointerOverRow = false;
            isPointerOverChild = false;
            if(exitCheckCoroutine != null)
            {
                StopCoroutine(exitCheckCoroutine);
                exitCheckCoroutine = null;
            }
        }

        public void SetEnterAction(UnityAction action)
        {
            onEnterAction = action;
        }

        public void SetExitAction(UnityAction action)
        {
            onExitAction = action;
        }

        //Called by the EventTrigger
        public void HoverTextColor()
        {
            // Rows that are not interactable keep their current colors.
            if(!button.interactable) return;
            title.color = Color.white;
            caretIcon.color = Color.white;
        }

        //Used by the EventTrigger and keyboard nav
        public void ExitHoverTextColor()
        {
            if (!button.interactable) return;
            title.color = Color.black;
            caretIcon.color = Color.black;
        }

        public void OnRowClicked()
        {
            // Drawer rows keep their hover color after a click, while other rows go back to black.
            if(!isDrawer) title.color = Color.black;
        }

        public void ReceiveMessage(DEThemeEvent deEvent)
        {
            ApplyTheme(deEvent.DETheme);
        }

        public void ApplyTheme(SODefinitions.Themes.DETheme deTheme)
        {
            // A new ColorBlock has a fadeDuration of zero, so tint changes apply at once.
            var colors = new ColorBlock();
            colors.normalColor = deTheme.DefaultBg;
            colors.highlightedColor = deTheme.PrimaryActive;
            colors.pressedColor = deTheme.PrimaryActive;
            colors.selectedColor = deTheme.PrimaryActive;
            colors.disabledColor = deTheme.DisabledColor;
            colors.colorMultiplier = 1;
            button.colors = colors;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            isPointerOverRow = true;
            // Entering the row again cancels a pending exit check, so moving from the list back to
            // the row doesn't close the drawer.
            if (exitCheckCoroutine != null)
            {
                StopCoroutine(exitCheckCoroutine);
                exitCheckCoroutine = null;
            }
            if(!isDrawer) return;
            onEnterAction?.Invoke();
            // This coroutine is not stored, so nothing stops it, and it can only set
            // isPointerOverChild to true.
            StartCoroutine(CheckIfMouseOverChild());
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            isPointerOverRow = false;
            if (!isDrawer) return;
            // If this row is the current selection, it is cleared so the button stops showing its
            // selected tint.
            if (EventSystem.current.currentSelectedGameObject == gameObject)
            {
                EventSystem.current.SetSelectedGameObject(null);
            }
            if (exitCheckCoroutine != null){StopCoroutine(exitCheckCoroutine);}
            exitCheckCoroutine = StartCoroutine(CheckExitNextFrame());
        }

        public void OnChildEnter()
        {
            isPointerOverChild = true;
            if (exitCheckCoroutine == null) return;
            StopCoroutine(exitCheckCoroutine);
            exitCheckCoroutine = null;
        }

        public void OnChildExit()
        {
            isPointerOverChild = false;
            if (exitCheckCoroutine != null){StopCoroutine(exitCheckCoroutine);}
            exitCheckCoroutine = StartCoroutine(CheckExitNextFrame());
        }

        private IEnumerator CheckIfMouseOverChild()
        {
            yield return null; // Wait one frame for list menu to be positioned
            
            if (listMenuRect != null && 
                RectTransformUtility.RectangleContainsScreenPoint(
                    listMenuRect, 
                    Mouse.current.position.ReadValue(), 
                    null))
            {
                isPointerOverChild = true;
            }
        }

        private IEnumerator CheckExitNextFrame()
        {
            yield return null; // wait one frame for pointer position update

            // This check reads the virtual pointer from InputController, while
            // CheckIfMouseOverChild reads Mouse.current.
            var pointerData = InputController.Instance.GetCurrentVirtualPointerData();

            // Still inside child? Abort exit.
            if (listMenuRect != null && 
                RectTransformUtility.RectangleContainsScreenPoint(listMenuRect, pointerData.position, null))
            {
                isPointerOverChild = true;
                exitCheckCoroutine = null;
                yield break;
            }

            // Only call exit if both lost focus
            if (!isPointerOverRow && !isPointerOverChild)
            {
                onExitAction?.Invoke(); 
            }

            // A null handle means no exit check is pending.
            exitCheckCoroutine = null;
        }
    }
}
