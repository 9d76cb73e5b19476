/*
 * Starts audio when its Timeline clip begins playing and stops music when the clip pauses. A
 * sound-effect clip looks up the event for its action and plays it either as an interruptable
 * event or as a one-shot. Any other clip maps its music filename to a track id and starts that
 * track as background music. The played flag stops repeated play callbacks from restarting audio
 * and lets pause act only after a play.
 */
using System;
using Audio;
using Cysharp.Threading.Tasks;
using OS.MusicManagement;
using UnityEngine;
using UnityEngine.Playables;

namespace Cutscene.Audio
{
    [Serializable]
    public class FMODEventBehaviour : PlayableBehaviour
    {
        public bool isSFX;
        
        public DEActionSFX actionSfx;
        
        public string musicFilename;

        public bool isInterruptable;
        
        private bool eventPlayed;
        private FMOD.Studio.EventInstance eventInstance;
        private FMOD.GUID playingTrackGuid;
        /// <summary>
        /// Assigned only in the music branch at play, so the pause handler fades out that same
        /// track.
        /// </summary>
        private DETrackId trackId;
        public override void OnBehaviourPlay(Playable playable, FrameData info)
        {
            if (!eventPlayed)
            {
                if (isSFX)
                {
                    var fmodEventRef = DEActionSFXHelper.GetEventByActionSFX(actionSfx);
                    if (isInterruptable)
                    {
                        AudioController.PlayInterruptableEvent(fmodEventRef);
                    }
                    else
                    {
                        AudioController.PlayOneShot(fmodEventRef);
                    }
                }
                else
                {
                    trackId = FMODEvents.Instance.GetTrackIdByMusicFilename(musicFilename);
                    AudioController.Instance.PlayBGM(trackId);
                }
                
                eventPlayed = true;
            }
        }

        public override void OnBehaviourPause(Playable playable, FrameData info)
        {
            if (eventPlayed)
            {
                // Forget starts the async fade without awaiting it, so the pause callback returns
                // at once.
                AudioController.Instance.FadeOutAndStopPlayingBGM(trackId).Forget();
                eventPlayed = false;
            }
        }
    }
}
