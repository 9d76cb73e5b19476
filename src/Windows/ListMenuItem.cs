/*
 * Serializable value holding one list menu entry: a title, the locKey string, a UnityEvent action,
 * a disabled flag and a submenu action ID.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Windows
{
    [Serializable]
    public struct ListMenuItem
    {
        public string title;        
        public string locKey;
        public UnityEvent action;

        public bool isDisabled;
        public string submenuActionID;

        /// <summary>
        /// Copies each argument into the field of the same name; the implicit parameterless struct
        /// form leaves every field null or false.
        /// </summary>
        public ListMenuItem(string title, string locKey, UnityEvent action, bool isDisabled, string submenuActionID)
        {
            this.title = title;
            this.locKey = locKey;
            this.action = action;
            this.isDisabled = isDisabled;
            this.submenuActionID = submenuActionID;
        }
    }
}
