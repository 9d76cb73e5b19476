/*
 * Holds one wallpaper's serialized settings: a sprite or solid color, a localization key, and an
 * icon color flag.
 */
using UnityEngine;

namespace OS
{
    [System.Serializable]
    public struct DEWallpaperMetadata
    {
        public bool isSolidColor;
        public bool hasWhiteDesktopIcons;
        public bool isLocalizedWallpaper;
        public string localizedWallpaperLocKey;
        public Sprite sprite;
        public Color color;

        bool ShouldHideSprite => isSolidColor || isLocalizedWallpaper;
    }
}
