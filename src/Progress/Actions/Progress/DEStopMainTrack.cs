/*
 * Stops the music manager's current track, and both branches pass the immediate flag to the stop
 * call.
 */
using System;
using System.Collections;
using Audio;
using OS.MusicManagement;
using UnityEngine;

namespace Progress.Actions.Progress
{
    [Serializable]
    public class DEStopMainTrack : DEAction
    {
        public DEActionId ActionId => DEActionId.StopMainTrack;
        public bool IsDebugIgnorable => true;
        
        [SerializeField] public bool isStopImmediately = false;
        [SerializeField] public bool isStopWithGlitchParam = false;

        public IEnumerator Execute()
        {
            // With the glitch flag, the stop waits for the glitch coroutine to finish; otherwise
            // the track stops first and the action then waits for the end of the frame.
            if (isStopWithGlitchParam)
            {
                yield return AudioController.Instance.TriggerGlitchParamWithTrackStop();
                MusicManager.Instance.StopPlayingCurrentTrack(isStopImmediately);
            }
            else
            {
                MusicManager.Instance.StopPlayingCurrentTrack(isStopImmediately);
                yield return new WaitForEndOfFrame();
            }
        }
    }
}
