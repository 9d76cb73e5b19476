/*
 * Drives the fish-tank interactable in the pet store. Using it starts a conversation chosen by
 * whether the lights are on, as read from the BrokenCircuitsA puzzle at Initialize, or forced on
 * by overrideLightsOff. In the lit case the serialized animal picks both the dialogue and a
 * localization key, and that key's text is passed as the argument for FishTank_PetInside. Start
 * binds the Leave option to DismissInteractable through dialogueActions, which every conversation
 * sent here carries.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Event;
using Event.NextRooms;
using Models.NextRooms;
using Program.NextRooms.Player;
using Progress;
using Progress.Puzzles;
using UnityEngine;
using Utils;

namespace Program.NextRooms.InteractableObjects.PetStore
{
    public class CleanFishTankController : NextRoomsInteractable
    {
        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Directional;

        protected override NextRoomsInteractableAnimationType InteractableAnimationType =>
            NextRoomsInteractableAnimationType.Interact;

        protected override string InteractableID => "XPetStore_CleanFishTank";

        [SerializeField]
        private PetStoreAnimal petStoreAnimal;

        [SerializeField]
        private string lightsOffDialogueId = "CleanFishTank_LightsOff";

        /// <summary>
        /// Defaults to true, which sends the lit dialogue even before the circuits puzzle is
        /// cleared.
        /// </summary>
        [SerializeField]
        private bool overrideLightsOff = true;

        /// <summary>
        /// petStoreAnimal must be a key here and in the replacements map below; any other value
        /// makes InteractAction throw KeyNotFoundException.
        /// </summary>
        private Dictionary<PetStoreAnimal, string> petStoreAnimalToInitialDialogueId = new()
        {
            { PetStoreAnimal.BarbedDragon, "CleanFishTankDragon_InitialDialogue" },
            { PetStoreAnimal.Chameleon, "CleanFishTankChameleon_InitialDialogue" }
        };

        private Dictionary<PetStoreAnimal, string> petStoreAnimalToInitialDialogueReplacements = new()
        {
            { PetStoreAnimal.BarbedDragon, "FishTank_BarbedDragon" },
            { PetStoreAnimal.Chameleon, "FishTank_Chameleon" }
        };

        private Dictionary<DENextRoomsDialogue, Action> dialogueActions = new();
        private bool areLightsOn;

        public override void Initialize()
        {
            base.Initialize();

            // Read only here, so the lights state stays as it was at Initialize until Initialize
            // runs again.
            areLightsOn = Progress.SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.BrokenCircuitsA);
        }

        private void Start()
        {
            BindDialogueActions();
        }

        private void BindDialogueActions()
        {
            DENextRoomsDialogue leaveDialogue = InteractableDialogues.GetDialogueById("Leave");
            dialogueActions.Add(leaveDialogue, DismissInteractable);
        }

        public override async void InteractAction()
        {
            base.InteractAction();
            
            // The method is async, so the lit conversation is sent only after the localized animal
            // name arrives.
            if (areLightsOn || overrideLightsOff)
            {
                //initialize replacement strings
                string fishTankAnimalsName =
                    await LocalizationUtils.GetLocalizedNextRoomsString(
                        petStoreAnimalToInitialDialogueReplacements[petStoreAnimal]);
                var interactKeys = new List<(string, IList<object>)>
                {
                    new("FishTank_PetInside", new object[] { fishTankAnimalsName })
                };

                string dialogueId = petStoreAnimalToInitialDialogueId[petStoreAnimal];
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(dialogueId),
                    dialogueActions, interactKeys);
            }
            else
            {
                // No replacement keys are passed for the lights-off dialogue.
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(lightsOffDialogueId),
                    dialogueActions);
            }
        }
    }
}
