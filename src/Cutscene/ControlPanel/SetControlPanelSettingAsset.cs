/*
 * Timeline clip that can swap the desktop wallpaper through the control panel when it starts
 * playing.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace Cutscene.ControlPanel
{
    public class SetControlPanelSettingAsset: PlayableAsset
    {
        [SerializeField] private bool changeWallpaper;
        [SerializeField] private Sprite wallpaperSprite;
        /// <summary>
        /// Used only when changeWallpaper is on; the behaviour repeats the same defaults, Tiled and
        /// 1.25.
        /// </summary>
        [SerializeField] private Image.Type wallpaperImageType = Image.Type.Tiled;
        [SerializeField] private float pixelsPerUnit = 1.25f;
        
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) {
            var playable = ScriptPlayable<SetControlPanelSettingBehavior>.Create(graph);
            var behaviour = playable.GetBehaviour();
            // When changeWallpaper is off nothing is copied, so the behaviour's sprite stays null
            // and the clip has no effect.
            if (changeWallpaper)
            {
                behaviour.WallpaperChange = wallpaperSprite;
                behaviour.WallpaperImageType = wallpaperImageType;
                behaviour.PixelsPerUnit = pixelsPerUnit;
            }
            
            return playable;
        }
    }

    public class SetControlPanelSettingBehavior: PlayableBehaviour
    {
        public Sprite WallpaperChange;
        public Image.Type WallpaperImageType = Image.Type.Tiled;
        public float PixelsPerUnit = 1.25f;
        
        public override void OnBehaviourPlay(Playable playable, FrameData info)
        {
            // Runs only when a sprite was set; the colour is fixed to white, while image type and
            // pixels per unit come from the asset.
            if (WallpaperChange) OS.ControlPanelController.Instance.SetBackgroundImage(WallpaperChange, Color.white, WallpaperImageType, PixelsPerUnit, false);
        }
    }
}
