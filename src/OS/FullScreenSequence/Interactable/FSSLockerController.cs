/*
 * Locker interactable that plays a body-falling scene with sound and a dialogue line, then waits
 * for the player to advance before reporting to FullScreenSequenceManager. IsEnabled always
 * reports false; FSSLockerTriggerController calls InteractAction directly. InteractAction
 * subscribes AdvanceText to the AdvanceCutscene input, and AdvanceText removes itself once the
 * line has been dismissed.
 */
using Audio;
using Cysharp.Threading.Tasks;
using DEInput;
using OS.Daemon;
using OS.FullScreenSequence.Main;
using OS.FullScreenSequence.UI;
using Program.NextRooms.CameraZones;
using Program.NextRooms.Player;
using UnityEngine;
using UnityEngine.InputSystem;

namespace OS.FullScreenSequence.Interactable
{
    public class FSSLockerController : NextRoomsInteractable
    {
        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Directional;

        protected override NextRoomsInteractableAnimationType InteractableAnimationType =>
            NextRoomsInteractableAnimationType.NoAnimation;

        protected override string InteractableID => "XMaxCrashSequence_Locker";
        
        
        
        [SerializeField] private Animator lockerAnimator;
        [SerializeField] private FullScreenSequenceManager fullScreenSequenceManager;

        private PlayerControls fullScreenSequenceControls;
        private string deDaemonHeaderId = "DEConfront_Header_DEDaemon";
        private string lockerDialogueId = "Conversation_DEConfront_43";
        
        public override bool IsEnabled => false;

        /// <summary>
        /// Runs on every enable, each time clearing the glitch post-processing effects half a
        /// second later.
        /// </summary>
        private void OnEnable()
        {
            StartCoroutine(DisablePostProcessingEffectAfterDelay());
        }

        private System.Collections.IEnumerator DisablePostProcessingEffectAfterDelay()
        {
            yield return new WaitForSeconds(0.5f);
            PostProcessingVFXController.Instance.DisableAllLimitlessGlitchEffects();
        }

        private static readonly int TriggerCorpse = Animator.StringToHash("TriggerCorpse");

        public override async void InteractAction()
        {
            base.InteractAction();
            
            fullScreenSequenceControls = InputController.Instance.PlayerControls;
            
            var line = new FSSFloatingTextRecipe(
                FloatingTextSpawningType.Centered,
                deDaemonHeaderId,
                lockerDialogueId,
                TMPro.TextAlignmentOptions.TopLeft,
                true,
                new Vector2(100f, 200f),
                new Vector2(),
                48,
                false,
                true, 
                new Color(0f, 0f, 0f, .7f),
                0,
                false,
                DEFSSSpeaker.DE_Daemon
            );

            fullScreenSequenceManager.DismissInteractionUI();
            FSSFloatingTextManager.Instance.CleanupAllFloatingText();

            CameraZoneManager.Instance.SwitchActiveCamera("Cam31");
            lockerAnimator.SetBool(TriggerCorpse, true);

            // The fall sound starts 0.4 seconds after the animation flag is set, and the line
            // appears 2.6 seconds after that, 3 seconds in total.
            await UniTask.Delay(System.TimeSpan.FromSeconds(.4f));
            AudioController.PlayFSS3DOneshot(FMODEvents.Instance.nr_janitorClosetDeadBodyFalling, transform);
            
            await UniTask.Delay(System.TimeSpan.FromSeconds(2.6f));
            FSSFloatingTextManager.Instance.SpawnFloatingText(line);
            
            // Subscribed only after the text is spawned, so input before then does nothing here.
            fullScreenSequenceControls.FullScreenSequence.AdvanceCutscene.performed += AdvanceText;
        }

        private void AdvanceText(InputAction.CallbackContext obj)
        {
            // A press while the line is still typing only completes the typewriter; the next press
            // dismisses it.
            if (FSSFloatingTextManager.Instance.IsTextTyping())
            {
                FSSFloatingTextManager.Instance.SkipActiveTypewriter();
                return;
            }
            
            DismissInteractable();
            fullScreenSequenceManager.NotifyInteraction(InteractableID);
            FSSFloatingTextManager.Instance.CleanupAllFloatingText();
            // Unsubscribing keeps later AdvanceCutscene presses from notifying the manager again.
            fullScreenSequenceControls.FullScreenSequence.AdvanceCutscene.performed -= AdvanceText;
        }
    }
}
