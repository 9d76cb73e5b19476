/*
 * Serializable class bundling a toolbar action's type, title, sprite states and UnityEvent
 * callback.
 */
using System;
using UnityEngine.Events;

namespace Windows
{
    [Serializable]
    public class ToolbarAction
    {
        public ToolbarActionType type;
        public string title;
        public ToolbarSpriteStates toolbarSpriteStates;
        public UnityEvent action;
    }
}
