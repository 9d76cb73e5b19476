/*
 * Plays a full-screen sequence with a music track, and stays locked while the max-redacted
 * cutscene has started but not finished. The sequence can start from Start or from activation.
 * Both share _sequenceRef, so a run that is still pending is not started twice. Escaping clears
 * the started flag, switches the chosen screen saver to Text with a 30 second wait time, and
 * deactivates this one.
 */
using Cysharp.Threading.Tasks;
using DEInput;
using OS.FullScreenSequence.Main;
using Progress.Actions;
using Progress.SaveData.Tower;
using UnityEngine;
using UnityEngine.InputSystem;

namespace OS.ScreenSaver
{
    public class SafeModeFSSScreenSaverController : ScreenSaverController
    {
        [SerializeField] private SequenceData postMallSequence;
        [SerializeField] private bool allowEscape = true;
        [SerializeField] private FullScreenSequenceManager fullScreenSequenceManager;
        private PlayerControls mallControls;

        private UniTask _sequenceRef;

        private void Start()
        {
            // Starts a run only when no earlier one is still pending.
            if (_sequenceRef.Status != UniTaskStatus.Pending)
                _sequenceRef = fullScreenSequenceManager.PlaySequence(postMallSequence);
        }

        public async UniTask EscapeFullScreenSequence(InputAction.CallbackContext callbackContext)
        {
            GuppyPersistenceRepository.Instance.SetHasMaxRedactedCutsceneStarted(false);

            await new DESetScreenSaverAction
            {
                screenSaver = DEScreenSaver.Text,
                setWaitTime = true,
                screenSaverWaitTime = 30.0f,
            }.Execute().ToUniTask();

            // Runs after the awaited switch; it stops the music and hides this screen saver.
            DeactivateScreenSaver();
        }

        public override bool IsLockedInScreenSaver()
        {
            return GuppyPersistenceRepository.Instance.HasMaxRedactedCutsceneStarted() &&
                   !GuppyPersistenceRepository.Instance.HasMaxRedactedCutsceneFinished();
        }

        public override void ActivateScreenSaver()
        {
            base.ActivateScreenSaver();
            if (_sequenceRef.Status != UniTaskStatus.Pending)
                _sequenceRef = fullScreenSequenceManager.PlaySequence(postMallSequence);
            // The track starts on every activation, even when the pending check above skipped
            // restarting the sequence.
            var musicTrack = Audio.FMODEvents.Instance.GetTrackIdByMusicFilename(StringConstants.BGMTrackConstants.nr_postNextRoomsFSSBMG);
            OS.MusicManagement.MusicManager.Instance.PlaySoftwareMusicTrack(Program.DESoftwareType.AquariumScreenSaver, musicTrack, StringConstants.BGMTrackConstants.nr_postNextRoomsFSSBMG);
        }

        public override void DeactivateScreenSaver()
        {
            base.DeactivateScreenSaver();
            OS.MusicManagement.MusicManager.Instance.StopSoftwareTrack(Program.DESoftwareType.AquariumScreenSaver);
        }
    }
}
