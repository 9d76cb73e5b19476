/*
 * Looks up the sound event mapped from actionSfx and plays it. When isStoppableEvent is set it
 * plays as a managed one-shot through the AudioController instance. Otherwise it goes through the
 * static PlayOneShot with the fixed value 0.1. Either way the action then yields until the end of
 * the frame.
 */
using System.Collections;
using Audio;
using Progress.Actions;
using UnityEngine;

namespace Progress
{
    [System.Serializable]
    public class DEPlayOneShotSFX : DEAction
    {
        [SerializeField] private DEActionSFX actionSfx;
        [SerializeField] private bool isStoppableEvent;
        public DEActionId ActionId => Actions.DEActionId.PlaySFX;
        public bool IsDebugIgnorable => true;
        public System.Collections.IEnumerator Execute()
        {
            if (isStoppableEvent)
            {
                AudioController.Instance.PlayManagedOneShotEvent(DEActionSFXHelper.GetEventByActionSFX(actionSfx));
                yield return new WaitForEndOfFrame();
                // Ending here stops the unmanaged PlayOneShot below from also firing for a
                // stoppable event.
                yield break;
            }
            
            AudioController
                .PlayOneShot((DEActionSFXHelper.GetEventByActionSFX(actionSfx)), 0.1f);
            
            yield return new WaitForEndOfFrame();
        }
    }
}
