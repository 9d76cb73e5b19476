/*
 * Runs one interaction in a full-screen sequence. On interaction it spawns a floating text box
 * with a DE_Daemon header on a dark background, switches to a named camera, turns the interaction
 * shader off and adds a handler to the advance-cutscene input. A press while the text is typing
 * only finishes the typewriter. A later press dismisses the interactable, reports its ID to the
 * sequence manager, clears the text, turns on horizontal blur distortion and removes the handler.
 * Separately, limitless glitch effects are switched off half a second after Initialize.
 */
using System.Collections;
using DEInput;
using OS.Daemon;
using OS.FullScreenSequence.UI;
using Program.NextRooms.CameraZones;
using Program.NextRooms.Player;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

namespace OS.FullScreenSequence.Interactable
{
    public class FSSAquariumController : NextRoomsInteractable
    {
        [SerializeField] private Main.FullScreenSequenceManager fullScreenSequenceManager;
        /// <summary>
        /// Cached when the interaction starts, so AdvanceText removes its handler from the same
        /// controls instance it was added to.
        /// </summary>
        private PlayerControls fullScreenSequenceControls;
        
        private string deDaemonHeaderId = "DEConfront_Header_DEDaemon";
        private string aquariumDialogueId = "Conversation_DEConfront_42";
        
        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Directional;
        protected override NextRoomsInteractableAnimationType InteractableAnimationType => NextRoomsInteractableAnimationType.NoAnimation;
        protected override string InteractableID => "XMaxCrashSequence_Aquarium";
        
        public override void Initialize()
        {
            base.Initialize();

            StartCoroutine(DisablePostProcessingEffectAfterDelay());
        }

        /// <summary>
        /// Runs as a coroutine from Initialize: the glitch effects stay active for 0.5 s, then all
        /// of them are disabled in one call.
        /// </summary>
        private IEnumerator DisablePostProcessingEffectAfterDelay()
        {
            yield return new WaitForSeconds(.5f);
            
            PostProcessingVFXController.Instance.DisableAllLimitlessGlitchEffects();
        }
        
        public override void InteractAction()
        {
            base.InteractAction();

            fullScreenSequenceControls = InputController.Instance.PlayerControls;

            // Same layout as the other interactables: 48 pt top-left text, offset (100, 200), zero
            // custom size, and a black background at 0.7 alpha.
            var recipe = new FSSFloatingTextRecipe(
                spawningType: FloatingTextSpawningType.FloatingCharBox,
                headerID: deDaemonHeaderId,
                dialogueID: aquariumDialogueId,
                alignment: TextAlignmentOptions.TopLeft,
                flushAfterComplete: true,
                offset: new Vector2(100f, 200f),
                customSizeDelta: default,
                fontSize: 48,
                speaker: DEFSSSpeaker.DE_Daemon,
                fadeInEffect: false,
                background: true,
                backgroundColor: new Color(0f, 0f, 0f, 0.7f)
            );
            
            // dismiss UI
            fullScreenSequenceManager.DismissInteractionUI();
                
            FSSFloatingTextManager.Instance.CleanupAllFloatingText();
            FSSFloatingTextManager.Instance.SpawnFloatingText(recipe);
                
            CameraZoneManager.Instance.SwitchActiveCamera("Cam29");
            
            // Switched off after the camera change and before the input handler is added, so the
            // shader is already off when the first advance press can arrive.
            ToggleInteractionShader(false);
            
            fullScreenSequenceControls.FullScreenSequence.AdvanceCutscene.performed += AdvanceText;
        }

        private void AdvanceText(InputAction.CallbackContext obj)
        {
            // While text is still typing, a press only skips to the end of it; the handler stays
            // attached and the interaction is not finished yet.
            if (FSSFloatingTextManager.Instance.IsTextTyping())
            {
                FSSFloatingTextManager.Instance.SkipActiveTypewriter();
                return;
            }
            
            DismissInteractable();
            fullScreenSequenceManager.NotifyInteraction(InteractableID);
                
            FSSFloatingTextManager.Instance.CleanupAllFloatingText();
            PostProcessingVFXController.Instance.SetHorizontalBlurDistortionActive(true);
            // Removing the handler means advance presses after this one are ignored by this
            // object.
            fullScreenSequenceControls.FullScreenSequence.AdvanceCutscene.performed -= AdvanceText;
        }
    }
}
