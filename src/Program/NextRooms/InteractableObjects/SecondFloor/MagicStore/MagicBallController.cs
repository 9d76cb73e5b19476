/*
 * Handles the magic ball. While BrokenCircuitsA is not cleared it only shows a lights-off line;
 * afterwards it picks a dialogue from the saved picked state and whether the magic key file
 * exists. Choices bound in Start route to AttemptToTakeMagicBall, which plays the get-item
 * animation and then its dialogue, and to TakeMagicBall, which runs the configured actions and
 * saves the ball as picked. dialogueActions travels with every conversation event so those choices
 * reach these methods.
 */
using System;
using System.Collections.Generic;
using Progress;
using Progress.Puzzles;
using Event.NextRooms;
using Models;
using Models.NextRooms;
using SODefinitions.Puzzle;
using Progress.SaveData;
using Program.Mall;
using Program.NextRooms.Player;
using UnityEngine;
using Utils;

namespace Program.NextRooms.InteractableObjects.SecondFloor.MagicStore
{
    public class MagicBallController : NextRoomsInteractable
    {
        [SerializeField] private string initialDialogueId = "MagicBall_InitialDialogue";
        [SerializeField] private string hasPickedMagicBallDialogueId = "MagicBall_HasPickedMagicBall";
        [SerializeField] private string lightsOffDialogueId  = "MagicBall_LightsOff";
        [SerializeField] private string magicKeyMissingDialogueId = "MagicBall_MissingKey";

        [SerializeField] private string getItemDialogueId = "Generic_NewItem_Inventory";
        /// <summary>
        /// A localization key resolved in AttemptToTakeMagicBall and suffixed with ".img".
        /// </summary>
        private string magicBallFileLocKey = "filename_max_magicBall";
        /// <summary>
        /// Checked with FileIO.FileExists in InteractAction. Its presence selects the initial
        /// dialogue over the missing-key one.
        /// </summary>
        [SerializeField] private string magicKeyFilepath = "inventory/magicKey.img";
        
        [SerializeField]
        private ActionContainer interactionActionContainer;

        private readonly Dictionary<DENextRoomsDialogue, Action> dialogueActions = new();
        
        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Directional;
        protected override NextRoomsInteractableAnimationType InteractableAnimationType => NextRoomsInteractableAnimationType.NoAnimation;
        protected override string InteractableID => "XMagicStore_magicBall";
        
        private void Start()
        {
            BindDialogueActions();
        }

        private void BindDialogueActions()
        {
            var takeMagicBallDialogue = InteractableDialogues.GetDialogueById("TakeMagicBall");
            dialogueActions.Add(takeMagicBallDialogue, AttemptToTakeMagicBall);

            var leaveMagicBallDialogue = InteractableDialogues.GetDialogueById("LeaveMagicBall");
            dialogueActions.Add(leaveMagicBallDialogue, DismissInteractable);

            var okDialogue = InteractableDialogues.GetDialogueById("Ok");
            dialogueActions.Add(okDialogue, TakeMagicBall);
        }

        private async void AttemptToTakeMagicBall()
        {
            DismissInteractable(false);
            var getItemDialogue = InteractableDialogues.GetDialogueById(getItemDialogueId);
            string key = await LocalizationUtils.GetLocalizedFileNamesString(magicBallFileLocKey);

            // With a localized name N, the inserted text is "N.img".
            List<(string, IList<object>)> replacements = new List<(string, IList<object>)>
            {
                (getItemDialogueId, new[] { key + ".img" })
            };

            // The get-item dialogue is sent only once this animation call returns. TakeMagicBall
            // finishes the animation after Ok.
            await playerAnimationController.PlayGetItemAnimation(DENextRoomsPlayerAvailableItems.IMG, false);
            DEMallEvent.Sender.SendConversationEvent(getItemDialogue, dialogueActions, replacements);
        }

        private async void TakeMagicBall()
        {
            await playerAnimationController.FinishGetItemAnimation();
            interactionActionContainer.RunActions();
            
            // This state switches later visits in InteractAction to the has-picked dialogue.
            NextRoomsPersistenceRepository.Instance.SetInteractableState(InteractableID, $"{InteractableID}_picked");
            DEMallEvent.Sender.SendEndConversationEvent(reEnableMovement: true);
            
            OnInteractionDismissed();
        }

        /// <summary>
        /// Declared async void because of the file check. base.InteractAction runs before any
        /// await.
        /// </summary>
        public override async void InteractAction()
        {
            base.InteractAction();
            
            bool hasCrystalBeenCleared =
                SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.BrokenCircuitsA);

            if (hasCrystalBeenCleared)
            {
                var hasPicked = NextRoomsPersistenceRepository.Instance.GetInteractableState(InteractableID) ==
                                $"{InteractableID}_picked";

                // The file check is awaited even when the ball is already picked, and the picked
                // branch does not use its result.
                bool hasMagicKey = await Files.FileIO.FileExists(magicKeyFilepath);
                
                // Picked takes priority over the key. A player who holds the key but already took
                // the ball gets the has-picked dialogue, and one with neither gets the missing-key
                // dialogue.
                if (hasPicked)
                {
                    var hasPickedMagicBallDialogue =
                        InteractableDialogues.GetDialogueById(hasPickedMagicBallDialogueId);
                    DEMallEvent.Sender.SendConversationEvent(hasPickedMagicBallDialogue, dialogueActions);
                }
                else if (hasMagicKey)
                {
                    var initialDialogue = InteractableDialogues.GetDialogueById(initialDialogueId);
                    DEMallEvent.Sender.SendConversationEvent(initialDialogue, dialogueActions);
                }
                else
                {
                    var magicBallMissingKeyDialogue =
                        InteractableDialogues.GetDialogueById(magicKeyMissingDialogueId);
                    DEMallEvent.Sender.SendConversationEvent(magicBallMissingKeyDialogue, dialogueActions);
                }
            }
            else
            {
                var lightsOffDialogue = InteractableDialogues.GetDialogueById(lightsOffDialogueId);
                DEMallEvent.Sender.SendConversationEvent(lightsOffDialogue, dialogueActions);
            }
        }
    }
}
