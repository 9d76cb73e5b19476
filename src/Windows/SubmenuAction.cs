/*
 * Serializable submenu entry: title, localization key, UnityEvent to invoke, a disabled flag and
 * an id.
 */
using System;
using UnityEngine.Events;

namespace Windows
{
    [Serializable]
    public struct SubmenuAction
    {
        public string title;
        public string locKey;
        public UnityEvent action;
        public bool isDisabled;
        public string submenuActionID;
    }
}
