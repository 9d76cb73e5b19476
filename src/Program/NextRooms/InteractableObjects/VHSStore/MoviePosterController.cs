/*
 * Runs a movie poster interactable that shows a lights-off dialogue until the BrokenCircuitsA
 * puzzle is cleared. After that it shows the dialogue that moviePosterInitialDialogues maps to the
 * poster chosen in the inspector. "Leave" is bound in Start to dismiss the interactable.
 */
using System;
using System.Collections.Generic;
using Event.NextRooms;
using Program.NextRooms.Player;
using Program.NextRooms.Roomies;
using Progress;
using UnityEngine;

namespace Program.NextRooms.InteractableObjects.VHSStore
{
    public class MoviePosterController : NextRoomsInteractable
    {
        [SerializeField] private string lightsOffDialogueId = "MoviePosterLightsOff";
        [SerializeField] private string interactingDialogueId = "Generic_Interacting_Option";

        /// <summary>
        /// Must be one of the three keys in moviePosterInitialDialogues, since the lookup uses the
        /// indexer, which throws on a missing key.
        /// </summary>
        [SerializeField] private DENextRoomMoviePoster moviePoster;
        
        private readonly Dictionary<Models.NextRooms.DENextRoomsDialogue, Action> dialogueActions = new();

        /// <summary>
        /// Maps each poster to the id of its opening dialogue; e.g. AfterTrilogy2 gives
        /// "PosterAfter2Dialogue".
        /// </summary>
        private readonly Dictionary<DENextRoomMoviePoster, string> moviePosterInitialDialogues =
            new()
            {
                { DENextRoomMoviePoster.AfterTrilogy1, "PosterAfter1Dialogue" },
                { DENextRoomMoviePoster.AfterTrilogy2, "PosterAfter2Dialogue" },
                { DENextRoomMoviePoster.AfterTrilogy3, "PosterAfter3Dialogue" },
            };

        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Directional;
        protected override NextRoomsInteractableAnimationType InteractableAnimationType => NextRoomsInteractableAnimationType.Interact;

        protected override string InteractableID => "XVhsStore_moviePoster";

        private void Start()
        {
            BindDialogueActions();
        }

        private void BindDialogueActions()
        {
            var leaveDialogue = InteractableDialogues.GetDialogueById("Leave");
            dialogueActions.Add(leaveDialogue, DismissInteractable);
        }

        public override void InteractAction()
        {
            base.InteractAction();

            // The puzzle state is read on every interaction, so clearing the puzzle takes effect
            // at the next one.
            if (!SaveDataManager.Instance.IsPuzzleCleared(Progress.Puzzles.DEPuzzleId.BrokenCircuitsA))
            {
                DEMallEvent.Sender.SendConversationEvent(
                    InteractableDialogues.GetDialogueById(lightsOffDialogueId), dialogueActions);
                return;
            }

            DEMallEvent.Sender.SendConversationEvent(
                InteractableDialogues.GetDialogueById(moviePosterInitialDialogues[moviePoster]), dialogueActions);
        }
    }
}
