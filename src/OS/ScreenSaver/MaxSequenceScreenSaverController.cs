/*
 * Shows a full-screen sequence and starts a music track on the aquarium screen saver channel when
 * activated. It stays locked while the full-screen sequence has started but not finished. Escaping
 * clears the started flag and awaits switching the chosen screen saver to Aquarium.
 */
using Cysharp.Threading.Tasks;
using DEInput;
using OS.FullScreenSequence.Main;
using OS.ScreenSaver;
using Progress.Actions;
using Progress.SaveData;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace OS.ScreenSaver
{
    public class MaxSequenceScreenSaverController : ScreenSaverController
    {
        [SerializeField] private SequenceData postMallSequence;
        [SerializeField] private bool allowEscape = true;
        [SerializeField] private FullScreenSequenceManager fullScreenSequenceManager;
        [SerializeField] private Image initialBlackBG;
        private PlayerControls mallControls;

        private UniTask _sequenceRef;

        private void Start()
        {
            // Turned on once at Start; this class never hides it.
            initialBlackBG.gameObject.SetActive(true);
        }

        public async UniTask EscapeFullScreenSequence(InputAction.CallbackContext callbackContext)
        {
            NextRoomsPersistenceRepository.Instance.SetHasFullScreenSequenceStarted(false);

            await new DESetScreenSaverAction
            {
                screenSaver = DEScreenSaver.Aquarium
            }.Execute().ToUniTask();
        }

        public override bool IsLockedInScreenSaver()
        {
            return NextRoomsPersistenceRepository.Instance.GetHasFullScreenSequenceStarted() && !NextRoomsPersistenceRepository.Instance.GetHasFullScreenSequenceFinish();
        }

        public override void ActivateScreenSaver()
        {
            base.ActivateScreenSaver();
            // The sequence task is stored rather than awaited, so activation returns at once while
            // the sequence plays on.
            _sequenceRef = fullScreenSequenceManager.PlaySequence(postMallSequence);

            var musicTrack = Audio.FMODEvents.Instance.GetTrackIdByMusicFilename(StringConstants.BGMTrackConstants.nr_postNextRoomsFSSBMG);
            OS.MusicManagement.MusicManager.Instance.PlaySoftwareMusicTrack(Program.DESoftwareType.AquariumScreenSaver, musicTrack, StringConstants.BGMTrackConstants.nr_postNextRoomsFSSBMG);
        }

        public override void DeactivateScreenSaver()
        {
            base.DeactivateScreenSaver();
            // Stops the channel that activation started the track on, after the base class has
            // logged the time and hidden the objects.
            OS.MusicManagement.MusicManager.Instance.StopSoftwareTrack(Program.DESoftwareType.AquariumScreenSaver);
        }
    }
}
