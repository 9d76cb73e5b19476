/*
 * Keeps track of background music for the title screen, desktop and screensaver: one main
 * (desktop) track plus software tracks keyed by software type. The single playingTrack field and
 * playerState describe what is current. Starting a software track fades out and auto-pauses
 * whatever was playing. Stopping or pausing a software track brings back an auto-paused main
 * track. AudioController does the actual playback, DETrackChangeEvent broadcasts play, pause,
 * resume and stop, and SetPlayingTrack shows a taskbar notification once
 * SetTaskbarControllerInstance has supplied a controller.
 */
using FMOD.Studio;
using UnityEngine;
using Event;
using System;
using System.Collections.Generic;
using Audio;
using Utils;
using Cysharp.Threading.Tasks;
using Program;
using Progress;
using Puzzles = Progress.Puzzles;

namespace OS.MusicManagement
{
    public sealed class MusicManager : SceneBootstrappable
    {
        /// <summary>
        /// Upper limit on how long TryWaitForTaskbar waits for a controller before the notification
        /// is skipped.
        /// </summary>
        private const float TaskbarReadyTimeoutSeconds = 5f;

        public override DESceneType[] GetTargetScenes()
        {
            return new[]
            {
                DESceneType.TitleScreen,
                DESceneType.Desktop,
                DESceneType.Screensaver
            };
        }

        /// <summary>
        /// Nothing is prepared here; state is built in Awake.
        /// </summary>
        public override UniTask Initialize()
        {
            return UniTask.CompletedTask;
        }

        /// <summary>
        /// Paused is a user pause and AutoPaused is a pause made by this manager when another track
        /// took over. ResumeMainTrackIfAvailable fades an AutoPaused main track back in, but only
        /// re-selects a Paused one without playing it.
        /// </summary>
        private enum DETrackState
        {
            Stopped,
            Playing,
            Paused,
            AutoPaused
        }

        private enum DETrackType
        {
            Main,
            Software
        }

        /// <summary>
        /// These records are mutable and shared by reference: the same object sits in mainTrack or
        /// softwareTracks and in playingTrack. That is why ClearDesktopTrack and SetPlayingTrack
        /// compare references.
        /// </summary>
        private class DETrack
        {
            public DETrackId TrackId;
            public string TrackName;
            public DETrackType TrackType;
            public DETrackState TrackState;
            public DESoftwareType SoftwareType;
        }

        private static MusicManager instance;
        private DETrack playingTrack;
        private DETrack mainTrack;
        private Dictionary<DESoftwareType, DETrack> softwareTracks;

        public static MusicManager Instance
        {
            get
            {
                if (instance)
                {
                    return instance;
                }

                instance = FindObjectOfType<MusicManager>();
                return instance;
            }
        }

        private TaskbarController taskbarController;
        private DESoftwareType currentSoftwareType;

        public void SetTaskbarControllerInstance(TaskbarController controller)
        {
            taskbarController = controller;
        }

        /// <summary>
        /// State of the player as a whole, tied to playingTrack. It is separate from each record's
        /// own TrackState.
        /// </summary>
        private MusicPlayerState playerState = MusicPlayerState.Stopped;

        private void Awake()
        {
            // The first instance is kept, and the GameObject of any later copy is destroyed.
            if (!instance)
            {
                instance = this;
            }
            else if (instance != this)
            {
                Destroy(gameObject);
            }

            softwareTracks = new Dictionary<DESoftwareType, DETrack>();

            // For GAdmin and GHalibut, and for GMaximus once its puzzle has started, the guppy
            // track is recorded as already playing. No audio call is made here, and mainTrack
            // stays null.
            if (SaveDataManager.Instance.GetCurrentUser() == DEUser.GAdmin ||
                SaveDataManager.Instance.GetCurrentUser() == DEUser.GHalibut ||
                (SaveDataManager.Instance.GetCurrentUser() == DEUser.GMaximus &&
                 SaveDataManager.Instance.IsPuzzleStarted(Puzzles.DEPuzzleId.G_Maximus)))
            {
                playingTrack = new DETrack()
                {
                    TrackId = DETrackId.GuppyDesktopBGM,
                    TrackName = StringConstants.UserConstants.GuppyDesktopTrack,
                    TrackType = DETrackType.Main,
                    TrackState = DETrackState.Playing
                };
                playerState = MusicPlayerState.Playing;
            }
        }

        public void PlayMainTrack(DETrackId trackId, string trackName)
        {
            Debug.Log("MusicManager - PlayMainTrack " + trackId + " - " + trackName);
            // If the requested track is already current, a paused track is resumed and the call
            // ends. GuppyDesktopBGM falls through so that the state seeded in Awake gets a
            // mainTrack and a real PlayBGM call.
            if (playingTrack is not null && trackId == playingTrack.TrackId)
            {
                if (playerState == MusicPlayerState.Paused)
                {
                    ResumeTrack(playingTrack);
                }

                if (trackId != DETrackId.GuppyDesktopBGM)
                {
                    return;
                }
            }

            mainTrack = new DETrack()
            {
                TrackId = trackId,
                TrackName = trackName,
                TrackType = DETrackType.Main,
                TrackState = DETrackState.Playing
            };

            // While a software track is playing, the main track is started and paused at once as
            // AutoPaused. It then resumes when that software track stops or pauses.
            if (playingTrack is not null && playingTrack.TrackType != DETrackType.Main &&
                playerState == MusicPlayerState.Playing)
            {
                InitializedPausedTrack(mainTrack);
                return;
            }

            // Only a main track that is playing or paused is faded out. A paused software track is
            // left alone and simply replaced as playingTrack below.
            switch (playerState)
            {
                case MusicPlayerState.Playing:
                case MusicPlayerState.Paused:
                {
                    if (playingTrack is not null && playingTrack.TrackType == DETrackType.Main)
                    {
                        StopPlayingTrack(playingTrack);
                    }
                    break;
                }
            }

            AudioController.Instance.PlayBGM(trackId);

            SetPlayingTrack(mainTrack, DESoftwareType.Unknown);
        }

        private void InitializedPausedTrack(DETrack track)
        {
            AudioController.Instance.PlayBGM(track.TrackId);
            AudioController.Instance.PausePlayingBGM(track.TrackId);
            track.TrackState = DETrackState.AutoPaused;
        }

        /// <summary>
        /// If the track id is already current, nothing restarts. A paused track is resumed only
        /// when it belongs to a different software type.
        /// </summary>
        public void PlaySoftwareMusicTrack(DESoftwareType softwareType, DETrackId trackId, string trackName)
        {
            if (playingTrack?.TrackId == trackId)
            {
                if (playerState == MusicPlayerState.Paused && playingTrack.SoftwareType != softwareType)
                {
                    ResumeTrack(playingTrack);
                }

                return;
            }

            // A different track for the same software type is stopped. Anything else is
            // auto-paused so that it can resume later.
            if (playerState == MusicPlayerState.Playing && playingTrack is not null)
            {
                if (playingTrack.TrackType == DETrackType.Software && playingTrack.SoftwareType == softwareType)
                {
                    StopPlayingTrack(playingTrack);
                }
                else
                {
                    FadeAndPausePlayingTrack(isAutoPause: true);
                }
            }

            // An existing entry is updated in place, so the softwareTrack from TryGetValue is the
            // same object that is passed to SetPlayingTrack.
            if (!softwareTracks.TryGetValue(softwareType, out var softwareTrack))
            {
                softwareTrack = new DETrack()
                {
                    TrackId = trackId,
                    TrackName = trackName,
                    TrackType = DETrackType.Software,
                    TrackState = DETrackState.Playing,
                    SoftwareType = softwareType
                };
                softwareTracks.Add(softwareType, softwareTrack);
            }
            else
            {
                softwareTracks[softwareType].TrackId = trackId;
                softwareTracks[softwareType].TrackName = trackName;
                softwareTracks[softwareType].TrackState = DETrackState.Playing;
            }

            AudioController.Instance.PlayBGM(trackId);
            SetPlayingTrack(softwareTrack, softwareType);
        }

        public void StopPlayingCurrentTrack(bool immediate = false)
        {
            if (immediate)
            {
                ImmediateStopPlayingCurrentTrack(playingTrack);
                return;
            }

            StopPlayingTrack(playingTrack);
        }

        /// <summary>
        /// The main track is stopped only if it is the current track. In every case it is
        /// forgotten, so ResumeMainTrackIfAvailable cannot bring it back.
        /// </summary>
        public void ClearDesktopTrack()
        {
            if (playingTrack == mainTrack)
            {
                StopPlayingCurrentTrack();
            }

            mainTrack = null;
        }

        /// <summary>
        /// The temporary record carries only the id. Player state is cleared only if nothing is
        /// current or the current track has this id. mainTrack and softwareTracks are left
        /// untouched.
        /// </summary>
        public void ForceStopTrack(DETrackId trackId)
        {
            var stopTrack = new DETrack() { TrackId = trackId };
            StopPlayingTrack(stopTrack);
        }

        private void ImmediateStopPlayingCurrentTrack(DETrack track)
        {
            if (track == null)
            {
                return;
            }

            track.TrackState = DETrackState.Stopped;

            AudioController.Instance.ImmediateStopPlayingBGM(track.TrackId);

            // Player state is cleared when the player is not Playing or the stopped track is the
            // current one.
            if (playerState != MusicPlayerState.Playing || track.TrackId == playingTrack.TrackId)
            {
                SetStateToStopped();
            }

            // The event carries currentSoftwareType, not the stopped track's own software type.
            DETrackChangeEvent.Sender.SendStopTrackEvent(currentSoftwareType, track.TrackId);
        }

        private void StopPlayingTrack(DETrack track)
        {
            if (track == null)
            {
                return;
            }

            track.TrackState = DETrackState.Stopped;

            AudioController.Instance.FadeOutAndStopPlayingBGM(track.TrackId);

            // Stopping a track that is not current fades it out but leaves playerState and
            // playingTrack as they were.
            if (playingTrack == null || playingTrack.TrackId == track.TrackId)
            {
                SetStateToStopped();
            }

            DETrackChangeEvent.Sender.SendStopTrackEvent(currentSoftwareType, track.TrackId);
        }

        /// <summary>
        /// The entry is removed before stopping. If this was the current track, the player ends up
        /// Stopped and an auto-paused or paused main track is restored.
        /// </summary>
        public void StopSoftwareTrack(DESoftwareType softwareType)
        {
            softwareTracks.TryGetValue(softwareType, out var track);
            if (track == null)
            {
                return;
            }

            softwareTracks.Remove(softwareType);

            StopPlayingTrack(track);

            if (playerState == MusicPlayerState.Stopped)
            {
                ResumeMainTrackIfAvailable();
            }
        }

        public void SetStateToStopped()
        {
            playerState = MusicPlayerState.Stopped;
            playingTrack = null;
        }

        /// <summary>
        /// Stops the current track immediately and forgets the main track and all software tracks.
        /// </summary>
        public void ClearCurrentTracks()
        {
            StopPlayingCurrentTrack(true);
            mainTrack = null;
            softwareTracks.Clear();
        }

        /// <summary>
        /// Does nothing unless a track is current and Playing. isAutoPause decides whether
        /// ResumeMainTrackIfAvailable will later restart it.
        /// </summary>
        public void FadeAndPausePlayingTrack(bool isAutoPause)
        {
            if (playerState != MusicPlayerState.Playing || playingTrack == null)
            {
                return;
            }

            playingTrack.TrackState = isAutoPause ? DETrackState.AutoPaused : DETrackState.Paused;

            AudioController.Instance.FadeOutAndPauseBGM(playingTrack.TrackId);

            playerState = MusicPlayerState.Paused;

            DETrackChangeEvent.Sender.SendPauseTrackEvent(currentSoftwareType);
        }

        /// <summary>
        /// Acts only if the given id is the current playing track. The software track is marked
        /// AutoPaused, and GetSoftwareTrackState reports that as Paused, before the main track is
        /// restored.
        /// </summary>
        public void PauseSoftwareTrack(DETrackId trackId)
        {
            if (playingTrack == null || playingTrack.TrackId != trackId || playerState != MusicPlayerState.Playing)
            {
                return;
            }

            FadeAndPausePlayingTrack(true);
            ResumeMainTrackIfAvailable();
        }

        public void RestartTrack()
        {
            if (playingTrack is null)
            {
                return;
            }

            AudioController.Instance.RestartBGM(playingTrack.TrackId);
        }

        /// <summary>
        /// A software track that is already current and playing is left alone. Otherwise the
        /// current track is auto-paused. A user-paused software track becomes current but stays
        /// silent; any other state is faded back in.
        /// </summary>
        public void ResumeSoftwareTrack(DESoftwareType softwareType)
        {
            softwareTracks.TryGetValue(softwareType, out var track);
            if (track == null)
            {
                return;
            }

            if (playingTrack is not null && playingTrack.TrackId == track.TrackId &&
                playerState == MusicPlayerState.Playing)
            {
                return;
            }

            if (playingTrack is not null && playerState == MusicPlayerState.Playing)
            {
                FadeAndPausePlayingTrack(true);
            }

            playingTrack = track;
            currentSoftwareType = softwareType;

            if (track.TrackState == DETrackState.Paused)
            {
                SetPlayingTrack(track, softwareType, MusicPlayerState.Paused);
                return;
            }

            ResumeCurrentlyPlayingTrack();
        }

        /// <summary>
        /// Fades the current track in and sends a resume event with its duration. SetPlayingTrack
        /// then also sends a play event and shows the notification.
        /// </summary>
        public void ResumeCurrentlyPlayingTrack()
        {
            if (playingTrack is null)
            {
                return;
            }

            AudioController.Instance.FadeInAndResumeBGM(playingTrack.TrackId);
            playingTrack.TrackState = DETrackState.Playing;

            var trackLength = AudioController.Instance.GetEventDurationInSeconds(playingTrack.TrackId);
            DETrackChangeEvent.Sender.SendResumeTrackEvent(playingTrack.TrackId, playingTrack.TrackName,
                currentSoftwareType, trackLength);
            SetPlayingTrack(playingTrack, currentSoftwareType);
        }

        private void ResumeTrack(DETrack track)
        {
            playingTrack = track;
            ResumeCurrentlyPlayingTrack();
        }

        /// <summary>
        /// An AutoPaused main track is faded back in. A Paused one is made current in the Paused
        /// state without audio.
        /// </summary>
        private void ResumeMainTrackIfAvailable()
        {
            if (mainTrack != null && mainTrack.TrackState == DETrackState.AutoPaused)
            {
                ResumeTrack(mainTrack);
                return;
            }

            if (mainTrack != null && mainTrack.TrackState == DETrackState.Paused)
            {
                playingTrack = mainTrack;
                SetPlayingTrack(mainTrack, DESoftwareType.Unknown, MusicPlayerState.Paused);
            }
        }

        /// <summary>
        /// State is assigned before the first await, so callers see the new track at once. The
        /// guard after the taskbar wait drops stale calls. Example: if track A's call is still
        /// waiting and track B becomes current, A's call returns without events or a notification.
        /// </summary>
        private async void SetPlayingTrack(DETrack track, DESoftwareType softwareType,
            MusicPlayerState state = MusicPlayerState.Playing)
        {
            playerState = state;
            playingTrack = track;
            currentSoftwareType = softwareType;

            var trackDuration = AudioController.Instance.GetEventDurationInSeconds(track.TrackId);
            // The paused text gets " - " appended. The now-playing text is used as is.
            var localizedBodySuffix = state == MusicPlayerState.Paused
                ? await LocalizationUtils.GetLocalizedOSString("OS_NextAmp_TrackPaused") +
                  " - "
                : await LocalizationUtils.GetLocalizedOSString("OS_NextAmp_NowPlaying");
            var localizedTrackName =
                await LocalizationUtils.GetLocalizedFileNamesString(track.TrackName);

            var taskbarReady = await TryWaitForTaskbar();
            if (playingTrack != track) return;

            DETrackChangeEvent.Sender.SendPlayTrackEvent(
                track.TrackId,
                track.TrackName,
                trackDuration,
                softwareType,
                state);

            // The play event is sent even when no taskbar appeared; only the notification is
            // skipped.
            if (!taskbarReady) return;

            // Notification text is the prefix, the localized track name and ".amp", for example
            // "<now playing><name>.amp".
            taskbarController.ShowMusicPlayerNotification(localizedBodySuffix +
                                                         localizedTrackName +
                                                         ".amp");
        }

        /// <summary>
        /// Returns true at once if a controller is set. Otherwise it polls until one is set or the
        /// object is destroyed, and TimeoutWithoutException reports true once the 5 second limit
        /// passes.
        /// </summary>
        private async UniTask<bool> TryWaitForTaskbar()
        {
            if (taskbarController != null) return true;

            var taskbarTimedOut = await UniTask
                .WaitUntil(() => taskbarController != null, cancellationToken: this.GetCancellationTokenOnDestroy())
                .TimeoutWithoutException(TimeSpan.FromSeconds(TaskbarReadyTimeoutSeconds));

            if (taskbarTimedOut)
            {
                Debug.LogWarning("MusicManager - taskbar never registered; skipping music player notification.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// An empty string means either that no track is current or that the player is stopped.
        /// </summary>
        public string GetCurrentPlayingTrackName()
        {
            if (playingTrack is null)
            {
                Debug.Log("MusicManager - attempted to get track name with a null playing track!");
                return "";
            }

            if (playerState == MusicPlayerState.Stopped)
            {
                return "";
            }

            return playingTrack.TrackName;
        }

        public MusicPlayerState GetState()
        {
            return playerState;
        }

        /// <summary>
        /// A type with no entry reports Stopped. AutoPaused and Paused are both reported as Paused.
        /// </summary>
        public MusicPlayerState GetSoftwareTrackState(DESoftwareType softwareType)
        {
            if (!softwareTracks.TryGetValue(softwareType, out var softwareTrack))
            {
                return MusicPlayerState.Stopped;
            }

            return softwareTrack.TrackState switch
            {
                DETrackState.Playing => MusicPlayerState.Playing,
                DETrackState.Paused or DETrackState.AutoPaused => MusicPlayerState.Paused,
                _ => MusicPlayerState.Stopped
            };
        }

        /// <summary>
        /// The guid is the enum name of the current track id.
        /// </summary>
        public string GetPlayingTrackGuid()
        {
            if (playingTrack is null)
            {
                Debug.Log("MusicManager - attempted to get track guid with a null playing track!");
                return "";
            }

            return playingTrack.TrackId.ToString();
        }

        public DETrackId GetMainTrackId()
        {
            return mainTrack.TrackId;
        }

        /// <summary>
        /// DETrackId.None stands for "no current track", unlike GetMainTrackId.
        /// </summary>
        public DETrackId GetPlayingTrackId()
        {
            return playingTrack != null ? playingTrack.TrackId : DETrackId.None;
        }

        /// <summary>
        /// Reuses the track's FMOD event instance or adds one. This lets parameters be set before
        /// the track is played, as the listener does.
        /// </summary>
        public void SetPlayingBGMParameter(DEMusicTrack bgmTrack)
        {
            var eventInstance = AudioController.Instance.GetUserEventInstanceByTrackId(bgmTrack.TrackId) ??
                                AudioController.Instance.AddTrackToEventInstances(bgmTrack.TrackId);
            eventInstance.setParameterByName(bgmTrack.ParameterName, bgmTrack.ParameterValue);
        }
    }
}
