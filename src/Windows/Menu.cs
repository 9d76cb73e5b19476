/*
 * Serializable menu holding a title, a localization key and its submenu actions.
 */
using System;
using System.Collections.Generic;

namespace Windows
{
    [Serializable]
    public class Menu
    {
        public string title;
        public string locKey;
        public List<SubmenuAction> submenus;
    }
}
