/*
 * Static read-only Vector2 offsets for three windows plus one default position; static readonly
 * means each is set once, when the type initializes.
 */
using UnityEngine;

namespace Windows
{
    public static class WindowPositionConstants
    {
        public static readonly Vector2 MusicPlayerOffset = new Vector2(-188, 0f);
        public static readonly Vector2 VolumeMixerOffset = new Vector2(-140, 0f);
        public static readonly Vector2 TimeSettingsOffset = new Vector2(-20, 0);
        
        public static readonly Vector2 PizarroDefaultPos = new Vector2(-40, -40f);
    }
}
