/*
 * Serializable pair linking a screensaver scene name to its preview sprite.
 */
using System;
using OS.ScreenSaver;
using UnityEngine;

namespace OS
{
    [Serializable]
    public struct DEScreenSaverMetadata
    {
        public string sceneName;
        public Sprite previewImage;
    }
}
