/*
 * Tracks the buttons of a menu bar so that opening one closes the others, all of them can be
 * closed at once, and their row controllers can be looked up. Buttons register through
 * AddMenuButton, and the list is created on the first registration, so every method except
 * IsMenuOpen throws if it is called before then.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Windows
{
    public class MenuBarController : MonoBehaviour
    {
        private List<MenuButtonController> menuButtons;

        public void AddMenuButton(MenuButtonController menuButtonController)
        {
            menuButtons ??= new List<MenuButtonController>();
            menuButtons.Add(menuButtonController);
        }

        /// <summary>
        /// Every button whose index differs is closed, and the matching one keeps its state; two
        /// buttons that share an index would both stay open.
        /// </summary>
        public void MenuButtonSelected(int index)
        {
            foreach(var button in menuButtons)
            {
                if(button.index != index)
                {
                    button.SetActiveListMenu(false);
                }
            }
        }

        public void ResetMenuButton()
        {
            foreach(var button in menuButtons)
            {
                button.SetActiveListMenu(false);
            }
        }

        public MenuButtonController GetMenuButtonByName(string menuButtonId)
        {
            // Returns null when no id matches; if ids are duplicated, the first registered button
            // wins.
            return menuButtons.FirstOrDefault(menuController => menuController.GetMenuId() == menuButtonId);
        }
        
        public Dictionary<string, ListMenuRowController> GetAllSubMenusButtons()
        {
            var subMenusDictionary = new Dictionary<string, ListMenuRowController>();

            // Iterate through menu buttons and get their submenu information
            foreach(var menuButton in menuButtons)
            {
                var submenus = menuButton.GetSubmenuDictionary();

                // Combine the dictionaries
                subMenusDictionary = subMenusDictionary
                    .Concat(submenus)
                    .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            }
            
            return subMenusDictionary;
        }

        public bool IsMenuOpen()
        {
            // Returns false when no button has been registered yet.
            return menuButtons?.Any(menuButton => menuButton.IsSelected()) ?? false;
        }
    }
}
