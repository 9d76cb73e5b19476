/*
 * Turns on the post-processing horizontal glitch distortion, and optionally the horizontal blur
 * distortion, for glitchDuration seconds, then switches the same effects off on the same
 * controller instance.
 */
using System.Collections;
using OS.Daemon;
using Progress.Actions;
using UnityEngine;

namespace Progress
{
    public class DEPlayGlitchEffect : DEAction
    {
        [SerializeField] private float glitchDuration;
        [SerializeField] private bool withHorizontalBlurDistortion;
        public DEActionId ActionId => Actions.DEActionId.PlayGlitch;
        public bool IsDebugIgnorable => true;
        public System.Collections.IEnumerator Execute()
        {
            PostProcessingVFXController daemonController = PostProcessingVFXController.Instance;
            daemonController.SetHorizontalGlitchDistortionActive(true);
            if (withHorizontalBlurDistortion)
            {
                daemonController.SetHorizontalBlurDistortionActive(true);
            }
            
            // WaitForSeconds uses Unity's scaled time, so the effect lasts longer in real time
            // when Time.timeScale is below 1.
            yield return new WaitForSeconds(glitchDuration);
            
            daemonController.SetHorizontalGlitchDistortionActive(false);
            if (withHorizontalBlurDistortion)
            {
                daemonController.SetHorizontalBlurDistortionActive(false);
            }
        }
    }
}
