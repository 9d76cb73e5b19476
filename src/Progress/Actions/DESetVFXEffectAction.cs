/*
 * Switches on one post-processing effect chosen by effectType. For two effect types it can instead
 * trigger the effect for a set duration. Only HorizontalGlitchDistortion and DarkDistortionGlitch
 * read withDuration and duration. The other toggles read isActive, and DisableAll reads neither.
 * An effect type not listed in the switch changes nothing. Every path ends by yielding a
 * WaitForEndOfFrame.
 */
using OS.Daemon;
using UnityEngine;

namespace Progress.Actions
{
    public class DESetVFXEffectAction : DEAction
    {
        [SerializeField] private VFXEffectType effectType;
        [SerializeField] private bool isActive;
        /// <summary>
        /// Used only for HorizontalGlitchDistortion and DarkDistortionGlitch. When it is true,
        /// isActive is ignored for those two types.
        /// </summary>
        [SerializeField] private bool withDuration;
        /// <summary>
        /// Passed directly to the trigger methods. For example, DEChangeWallpaperAction calls the
        /// same horizontal glitch trigger with 0.2.
        /// </summary>
        [SerializeField] private float duration;
        public DEActionId ActionId => DEActionId.SetVFXEffect;
        public bool IsDebugIgnorable => true;

        public System.Collections.IEnumerator Execute()
        {
            switch (effectType)
            {
                case VFXEffectType.ErraticChromaticAberration:
                    PostProcessingVFXController.Instance.SetErraticChromaticAberrationActive(isActive);
                    break;
                case VFXEffectType.HorizontalGlitchDistortion:
                    if (withDuration)
                    {
                        PostProcessingVFXController.Instance.TriggerHorizontalGlitchDistortionWithDuration(duration);
                    }
                    else
                    {
                        PostProcessingVFXController.Instance.SetHorizontalGlitchDistortionActive(isActive);        
                    }
                    break;
                case VFXEffectType.DarkChromaticHorizontalGlitch:
                    PostProcessingVFXController.Instance.SetDarkChromaticHorizontalGlitchActive(isActive);
                    break;
                case VFXEffectType.SharpenNoiseArtifact:
                    PostProcessingVFXController.Instance.SetSharpenNoiseArtifactActive(isActive);
                    break;
                case VFXEffectType.DarkDistortionGlitch:
                    if (withDuration)
                    {
                        PostProcessingVFXController.Instance.TriggerDarkDistortionGlitchWithDuration(duration);
                    }
                    else
                    {
                        PostProcessingVFXController.Instance.SetDarkDistortionGlitchActive(isActive);        
                    }
                    break;
                case VFXEffectType.MegaGlitch:
                    PostProcessingVFXController.Instance.SetMegaGlitchActive(isActive);
                    break;
                // Calls the disable-all method whatever the value of isActive.
                case VFXEffectType.DisableAll:
                    PostProcessingVFXController.Instance.DisableAllLimitlessGlitchEffects();
                    break;
            }
            yield return new WaitForEndOfFrame();
        }
    }
}
