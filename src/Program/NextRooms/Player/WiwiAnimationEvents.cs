/*
 * Plays the player's footstep sound at this transform whenever PlayFootstepSFX is called, unless
 * EnableFootstepSFX has turned it off.
 */
using Audio;
using FMODUnity;
using UnityEngine;

namespace Program.NextRooms.Player
{
    public class WiwiAnimationEvents : MonoBehaviour
    {
        [SerializeField] private bool enableFootstepSFX = true;
        [SerializeField] private bool useCustomFootstepSFX;
        [SerializeField] private bool isFss;
        [SerializeField] private EventReference customFootstepSFXEvent;

        public void EnableFootstepSFX(bool enable)
        {
            enableFootstepSFX = enable;
        }
        
        public void PlayFootstepSFX()
        {
            if (!enableFootstepSFX) return;
            
            // isFss picks the FSS playback routine over the NextRooms one; in either case
            // useCustomFootstepSFX swaps the default step event for the configured one.
            if (isFss)
                AudioController.PlayFSS3DOneshot(useCustomFootstepSFX ? customFootstepSFXEvent : FMODEvents.Instance.nr_wiwiSteps, transform);
            else
                AudioController.PlayNextRooms3DOneshot(useCustomFootstepSFX ? customFootstepSFXEvent : FMODEvents.Instance.nr_wiwiSteps, transform);
        }
    }
}
