/*
 * Runs as a progress action. If withGlitch is set, it first triggers a 0.2-second horizontal
 * glitch. It then sets the desktop wallpaper through the control panel and yields a
 * WaitForEndOfFrame.
 */
using Settings;
using OS;
using OS.Daemon;
using UnityEngine;

namespace Progress.Actions
{
    public class DEChangeWallpaperAction : DEAction
    {
        [SerializeField] private DEDesktopWallpaper newWallpaper;
        [SerializeField] private bool withGlitch;

        public DEActionId ActionId => DEActionId.ChangeWallpaper;
        
        public bool IsDebugIgnorable => false;

        public System.Collections.IEnumerator Execute()
        {
            if (withGlitch)
            {
                PostProcessingVFXController.Instance.TriggerHorizontalGlitchDistortionWithDuration(0.2f);
            }
            
            ControlPanelController.Instance.SetDesktopWallpaper(newWallpaper);
            // Yielding WaitForEndOfFrame delays the action's completion until the end of the frame
            // in which the wallpaper was set.
            yield return new WaitForEndOfFrame();
        }
    }
}
