/*
 * Drives one top-level menu-bar button and the list menu it opens. SetupMenuButton fills the list
 * menu's items, finds the parent MenuBarController and widens the button to fit its title. OnClick
 * toggles the list menu based on its current active state and tells the menu bar, which closes the
 * other buttons' menus. isSelected follows the list's visibility and is cleared when the button
 * loses selection or when SetDeselectedState is called. Theme events restyle the Button's colors
 * through ReceiveMessage and ApplyTheme.
 */
using System.Collections.Generic;
using Event;
using SODefinitions.Themes;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Windows
{
    public class MenuButtonController : MonoBehaviour, IThemeable, IDESubscriber<DEThemeEvent>, IDeselectHandler
    {
        [SerializeField]
        TMP_Text title;
        [SerializeField]
        Button menuButton;
        [SerializeField]
        public GameObject listMenuGameObject;
        
        public int index;

        ListMenuController listMenuController;
        MenuBarController menuBarController;
        bool isSelected;
        string menuTitle;
        DETheme currentTheme;
        ThemeHandler themeHandler;
        const int MenuButtonMargin = 12;

        private void Awake()
        {
            themeHandler = new ThemeHandler(this);
            themeHandler.Initialize();
        }
        
        private void OnDestroy()
        {
            themeHandler.Cleanup();
        }

        private string menuId;
        
        /// <summary>
        /// async void: if SetupListMenuItems is still pending, the caller continues before
        /// menuBarController and the width are set, and exceptions thrown after the await never
        /// reach the caller.
        /// </summary>
        public async void SetupMenuButton(string menuId, string buttonTitle, int menuIndex, List<ListMenuItem> listMenuItems)
        {
            this.menuId = menuId;
            title.text = buttonTitle;
            menuTitle = buttonTitle;
            index = menuIndex;
            isSelected = false;
            
            listMenuController = listMenuGameObject.GetComponent<ListMenuController>();
            listMenuController.UpdateListMenuItems(listMenuItems);
            await listMenuController.SetupListMenuItems();
            
            // set the width of the menu button container
            menuBarController = gameObject.GetComponentInParent<MenuBarController>();

            var layoutElement = gameObject.GetComponent<LayoutElement>();
            // The width only grows: a title of 80 with a preferred width of 70 gives 92, while a
            // preferred width of 100 is kept.
            if(layoutElement.preferredWidth < title.preferredWidth)
            {
                layoutElement.preferredWidth = title.preferredWidth + MenuButtonMargin;
            }
        }

        public string GetMenuId()
        {
            return menuId;
        }

        public void SetMenuButtonInteractable(bool isInteractable)
        {
            menuButton.interactable = isInteractable;
            // Disabled text is black at 33% alpha instead of a theme color.
            title.color = isInteractable ? Color.black : new Color(0, 0, 0, 0.33f);
        }

        public Dictionary<string, ListMenuRowController> GetSubmenuDictionary()
        {
            return listMenuController.GetListMenuButtonDictionary();
        }
        
        public void OnClick()
        {
            // The toggle follows the list's activeSelf rather than isSelected, so it matches
            // whatever last showed or hid the list.
            isSelected = !listMenuGameObject.activeSelf; 
            SetActiveListMenu(isSelected);
            menuBarController.MenuButtonSelected(index);
        }

        public bool IsSelected()
        {
            return isSelected;
        }
        
        public void HoverTextColor()
        {
            if (!menuButton.interactable)
                return;
            title.color = Color.white;
        }

        public void ExitHoverTextColor()
        {
            if (!menuButton.interactable)
                return;

            // The white text stays while this button is still the EventSystem's selected object.
            if (EventSystem.current.currentSelectedGameObject != gameObject)
            {
                title.color = Color.black;
            }
            
        }
        
        public void SetDeselectedState()
        {
            title.color = Color.black;
            isSelected = false;
        }

        public void SetActiveListMenu(bool enabled)
        {
            if (enabled)
            {
                // Only world z changes, to -2, before the list is shown; x and y are kept.
                var curPos = listMenuGameObject.transform.position;
                var newPos = new Vector3(curPos.x, curPos.y, -2f);
                listMenuGameObject.transform.position = newPos;
            }
            listMenuGameObject.SetActive(enabled);

            isSelected = enabled;
        }
        
        public void ApplyTheme(DETheme deTheme)
        {
            currentTheme = deTheme;

            // MenuButtonController and DropdownController only use hover colors when Interactable
            var colorBlock = new ColorBlock
            {
                normalColor = currentTheme.DefaultBg,
                highlightedColor = currentTheme.PrimaryActive,
                pressedColor = currentTheme.PrimaryActive,
                selectedColor = currentTheme.PrimaryActive,
                disabledColor = currentTheme.DisabledColor,
                colorMultiplier = 1f,
            };
            menuButton.colors = colorBlock;
        }
        
        public void ReceiveMessage(DEThemeEvent deEvent)
        {
            ApplyTheme(deEvent.DETheme);
        }
        
        /// <summary>
        /// Deselecting resets the text and flag but does not hide the list menu.
        /// </summary>
        public void OnDeselect(BaseEventData eventData)
        {
            title.color = Color.black;
            isSelected = false;
        }
    }
}
