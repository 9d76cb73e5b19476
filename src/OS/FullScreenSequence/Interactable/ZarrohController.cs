/*
 * Interactable for the Zarroh character in the admin interlude that shows one floating-text line,
 * with no header, and switches to the ZarrohCU camera. InteractAction spawns the line and
 * subscribes AdvanceText to the AdvanceCutscene input; the first press dismisses the interactable,
 * notifies FullScreenSequenceManager with this interactable's id and unsubscribes. Unlike the
 * locker, a press while the text is still typing also ends the interaction at once.
 */
using OS.FullScreenSequence.Main;
using OS.FullScreenSequence.UI;
using Program.NextRooms.CameraZones;
using Program.NextRooms.Player;
using UnityEngine;
using UnityEngine.InputSystem;
using DEInput;

namespace OS.FullScreenSequence.Interactable
{
    public class ZarrohController : NextRoomsInteractable
    {
        [SerializeField] FullScreenSequenceManager fullScreenSequenceManager;
        /// <summary>
        /// Serialized, so the inspector value takes the place of this default.
        /// </summary>
        [SerializeField] string zarrohDialogueId = "zarrohDialogueId";

        PlayerControls fullScreenSequenceControls;

        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Directional;

        protected override NextRoomsInteractableAnimationType InteractableAnimationType =>
            NextRoomsInteractableAnimationType.NoAnimation;

        protected override string InteractableID => "XAdminInterlude_Zarroh";

        public override void InteractAction()
        {
            base.InteractAction();
            
            fullScreenSequenceControls = InputController.Instance.PlayerControls;
            
            var line = new FSSFloatingTextRecipe(
                FloatingTextSpawningType.Centered,
                null,
                zarrohDialogueId,
                TMPro.TextAlignmentOptions.TopLeft,
                true,
                new Vector2(0f, -300f),
                new Vector2(),
                48,
                false,
                true, 
                new Color(),
                0,
                false,
                DEFSSSpeaker.DE_Daemon
            );

            fullScreenSequenceManager.DismissInteractionUI();
            // Earlier floating text is cleared before the new line is spawned, so only this line
            // is visible.
            FSSFloatingTextManager.Instance.CleanupAllFloatingText();
            FSSFloatingTextManager.Instance.SpawnFloatingText(line);
            CameraZoneManager.Instance.SwitchActiveCamera("ZarrohCU");
            
            fullScreenSequenceControls.FullScreenSequence.AdvanceCutscene.performed += AdvanceText;
        }
        
        private void AdvanceText(InputAction.CallbackContext obj)
        {
            DismissInteractable();
            fullScreenSequenceManager.NotifyInteraction(InteractableID);
            // Removing the handler makes each InteractAction call answer a single advance press.
            fullScreenSequenceControls.FullScreenSequence.AdvanceCutscene.performed -= AdvanceText;
        }
    }
}
