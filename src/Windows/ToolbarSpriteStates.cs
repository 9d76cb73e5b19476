/*
 * One sprite for each button state: normal, highlighted, pressed and disabled.
 */
using System;
using UnityEngine;

namespace Windows
{
    [Serializable]
    public struct ToolbarSpriteStates
    {
        public Sprite sprite;
        public Sprite highlightedSprite;
        public Sprite pressedSprite;
        public Sprite disabledSprite;
    }
}
