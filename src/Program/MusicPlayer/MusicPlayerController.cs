/*
 * Keeps a music player window in step with the shared MusicManager. Start reads the current state,
 * track id and name once and fills the name and duration labels. It then subscribes to
 * track-change events, and ReceiveMessage updates the labels, button styles and spinning tape
 * images from each event. The play, pause and restart handlers only ask MusicManager to act and
 * play a click sound; they change no UI themselves. Theme events tint the accent bar, and both the
 * track subscription and the ThemeHandler are released in OnDestroy.
 */
using System;
using System.Collections.Generic;
using Audio;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Event;
using OS.MusicManagement;
using Sirenix.Utilities;
using SODefinitions.Themes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Program.MusicPlayer
{
    public class MusicPlayerController : SoftwareController, IDESubscriber<DETrackChangeEvent>, IThemeable,
        IDESubscriber<DEThemeEvent>
    {
        [SerializeField] private Button restartTrackButton;
        [SerializeField] private TMP_Text trackNameLabel;
        [SerializeField] private TMP_Text trackDurationLabel;
        [SerializeField] private MusicPlayerButtonBehavior playButton;
        
        [SerializeField] private MusicPlayerButtonBehavior pauseButton;
        
        [SerializeField] private MusicPlayerButtonBehavior restartButton;
        
        [SerializeField] private List<Image> spinners;
        [SerializeField] private Image accentBar;
        /// <summary>
        /// Holds the looping rotation tweens now running on the spinners, so StopTapeSpinners can
        /// kill them; it is emptied on every stop.
        /// </summary>
        private List<Tweener> rotationTweeners = new();
        /// <summary>
        /// The track the window is showing. Set in Start and on NewTrack or ResumedTrack events,
        /// and used to ignore Stopped events that belong to other tracks.
        /// </summary>
        private DETrackId playingTrackId;
        /// <summary>
        /// Written only by ReceiveMessage, not by Start, and read by RestartTrack to skip
        /// restarting when stopped.
        /// </summary>
        private MusicPlayerState playerState;
        private ThemeHandler themeHandler;

        private void Awake()
        {
            // Fills the inherited WindowController, which Start needs for
            // FinalizeFirstTimeSpawning.
            TryGetComponent(out WindowController);

            themeHandler = new(this);
            themeHandler.Initialize();
        }

        private async void Start()
        {
            MusicPlayerState currentState = MusicManager.Instance.GetState();
            playingTrackId = MusicManager.Instance.GetPlayingTrackId();
            string currentTrackName = MusicManager.Instance.GetCurrentPlayingTrackName();
            // An empty or whitespace name skips localization and leaves null, which leads to the
            // waiting text below.
            string localizedTrackName = currentTrackName.IsNullOrWhitespace()
                ? null
                : await Utils.LocalizationUtils.GetLocalizedFileNamesString(currentTrackName);

            // A localized name gets ".amp" appended, so "Song" shows as "Song.amp"; otherwise the
            // localized waiting-for-track text is shown.
            trackNameLabel.text = !localizedTrackName.IsNullOrWhitespace()
                ? localizedTrackName + ".amp"
                : await Utils.LocalizationUtils.GetLocalizedOSString("OS_NextAmp_WaitingForTrack");

            // Duration is only shown when a track is loaded and not stopped; otherwise the label
            // keeps whatever text it already had.
            if (currentState != MusicPlayerState.Stopped && playingTrackId != DETrackId.None)
            {
                var durationInSeconds = AudioController.Instance.GetEventDurationInSeconds(playingTrackId);
                trackDurationLabel.text = GetDurationString(durationInSeconds);
            }

            WindowController.FinalizeFirstTimeSpawning();
            DETrackChangeObserver.Instance.AddSubscriber(this, false);

            //waiting for the PlayerButtonBehaviors to initialize.
            await UniTask.WaitForEndOfFrame(this);

            //in the case music was already playing, sync button state.
            SyncButtonState(currentState);
        }

        /// <summary>
        /// Maps a player state to button visuals. Playing presses play and starts the spinners,
        /// Paused presses pause and stops them, and Stopped resets both. An unlisted state throws,
        /// and the restart button is always reset to its default style.
        /// </summary>
        private void SyncButtonState(MusicPlayerState state)
        {
            switch (state)
            {
                case MusicPlayerState.Playing:
                    playButton.SetPressedStyle();
                    playButton.SetIsActive(true);
                    pauseButton.SetDefaultStyle();
                    pauseButton.SetIsActive(false);
                    // RotateTapeSpinners stops existing tweens first, so repeated Playing events
                    // do not stack rotations.
                    RotateTapeSpinners();
                    break;
                case MusicPlayerState.Paused:
                    playButton.SetDefaultStyle();
                    playButton.SetIsActive(false);
                    pauseButton.SetPressedStyle();
                    pauseButton.SetIsActive(true);
                    StopTapeSpinners();
                    break;
                case MusicPlayerState.Stopped:
                    playButton.SetDefaultStyle();
                    pauseButton.SetDefaultStyle();
                    playButton.SetIsActive(false);
                    pauseButton.SetIsActive(false);
                    StopTapeSpinners();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            restartButton.SetDefaultStyle();
        }

        public void PlayMusic()
        {
            AudioController.PlayOneShot(FMODEvents.Instance.NextAmpButtonPress, 0.1f);
            MusicManager.Instance.ResumeCurrentlyPlayingTrack();
        }

        public void PauseMusic()
        {
            AudioController.PlayOneShot(FMODEvents.Instance.NextAmpButtonPress, 0.1f);
            OS.Daemon.DaemonSystemDataController.CaptureIncrementData(OS.Daemon.DEDaemonMetric.PauseMusicTrack);
            MusicManager.Instance.FadeAndPausePlayingTrack(false);
        }

        public void RestartTrack()
        {
            AudioController.PlayOneShot(FMODEvents.Instance.NextAmpRestartTrackPress, 0.1f);
            // The click sound plays even when stopped, but the metric and the restart are skipped.
            if (playerState == MusicPlayerState.Stopped) return;

            OS.Daemon.DaemonSystemDataController.CaptureIncrementData(OS.Daemon.DEDaemonMetric.ResetMusicTrack);
            MusicManager.Instance.RestartTrack();
        }

        private void OnDestroy()
        {
            DETrackChangeObserver.Instance.DeleteSubscriber(this);
            themeHandler.Cleanup();
        }

        /// <summary>
        /// playerState is stored before the filter, so RestartTrack sees Stopped even from an
        /// ignored event. A Stopped event for a track other than the shown one is dropped. The
        /// localization awaits run before the switch for every event type, so labels update only
        /// after they finish.
        /// </summary>
        public async void ReceiveMessage(DETrackChangeEvent deEvent)
        {
            playerState = deEvent.PlayerState;
            if (playerState == MusicPlayerState.Stopped && deEvent.TrackId != playingTrackId)
            {
                return;
            }

            string localizedTrackName = deEvent.TrackName.IsNullOrWhitespace()
                ? null
                : await Utils.LocalizationUtils.GetLocalizedFileNamesString(deEvent.TrackName);
            var trackName = !localizedTrackName.IsNullOrWhitespace()
                ? localizedTrackName + ".amp"
                : await Utils.LocalizationUtils.GetLocalizedOSString("OS_NextAmp_WaitingForTrack");
            switch (deEvent.EventType)
            {
                case DEMusicEventType.NewTrack:
                    trackNameLabel.text = trackName;
                    trackDurationLabel.text = GetDurationString(deEvent.TrackDuration);
                    playingTrackId = deEvent.TrackId;
                    SyncButtonState(deEvent.PlayerState);
                    break;
                case DEMusicEventType.StoppedTrack:
                    // StoppedTrack always shows the waiting text and clears the duration, ignoring
                    // the event's track name; playingTrackId is kept.
                    trackNameLabel.text =
                        await Utils.LocalizationUtils.GetLocalizedOSString("OS_NextAmp_WaitingForTrack");
                    trackDurationLabel.text = "";
                    SyncButtonState(deEvent.PlayerState);
                    break;
                case DEMusicEventType.ResumedTrack:
                    trackNameLabel.text = trackName;
                    trackDurationLabel.text = GetDurationString(deEvent.TrackDuration);
                    playingTrackId = deEvent.TrackId;
                    SyncButtonState(deEvent.PlayerState);
                    break;
                // Pausing changes only the buttons and spinners, leaving the name and duration as
                // they were.
                case DEMusicEventType.PausedTrack:
                    SyncButtonState(deEvent.PlayerState);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void RotateTapeSpinners()
        {
            StopTapeSpinners();
            spinners.ForEach(spin =>
            {
                // Each spinner turns a full turn on Z every 2 seconds at constant speed. The -1
                // loop count repeats it forever, and FastBeyond360 makes it rotate the whole 360
                // degrees instead of treating it as no change.
                Tweener rotationTween = spin.transform.DORotate(new Vector3(0, 0, -360), 2f, RotateMode.FastBeyond360)
                    .SetEase(Ease.Linear)
                    .SetLoops(-1, LoopType.Restart);
                rotationTweeners.Add(rotationTween);
            });
        }

        private void StopTapeSpinners()
        {
            // Each tween is killed and the list cleared, so the list only ever holds running
            // tweens.
            rotationTweeners.ForEach(tween =>
            {
                tween.Kill();
            });
            rotationTweeners.Clear();
        }

        /// <summary>
        /// Splits seconds into minutes and zero-padded seconds. For example, 90 gives 1 and 30,
        /// shown as "1:30"; 65 gives "1:05"; 3600 gives "60:00".
        /// </summary>
        private string GetDurationString(int durationInSeconds)
        {
            int minutes = durationInSeconds / 60;
            int seconds = durationInSeconds % 60;
            return $"{minutes}:{seconds:D2}"; // formats minutes seconds e.g. 1:30
        }

        public override void ConfigureDefaultState()
        {
        }

        public void ApplyTheme(DETheme deTheme)
        {
            // The accent bar takes the theme's SecondaryInactive colour.
            accentBar.color = deTheme.SecondaryInactive;
        }

        public void ReceiveMessage(DEThemeEvent deEvent)
        {
            ApplyTheme(deEvent.DETheme);
        }
    }
}
