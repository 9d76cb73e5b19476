/*
 * A coin the player picks up through a two-step dialogue. Initialize removes the object at once
 * when the saved interactable state already marks it picked. Interacting opens the initial
 * conversation and passes dialogueActions, so the option the conversation resolves calls a bound
 * method. The pickup option plays the coin sound, resolves the localized name and starts the
 * get-item animation, then shows the new-item dialogue. That dialogue's Ok option finishes the
 * animation, runs the configured actions, saves the picked state and destroys the object. Start
 * must bind the actions before the first interaction, or the conversation gets an empty map.
 */
using System.Collections.Generic;
using Event.NextRooms;
using Models.NextRooms;
using Program.NextRooms.Player;
using Progress.SaveData;
using SODefinitions.Puzzle;
using UnityEngine;
using Utils;
using Audio;

namespace Program.NextRooms.InteractableObjects
{
    public class FountainCoinController : NextRoomsInteractable
    {
        [SerializeField] private Renderer coinRenderer;
        [SerializeField] private ActionContainer interactionActionContainer;
        [SerializeField] private string initialDialogueId;
        [SerializeField] private string cantReachDialogueId = "FountainCoinUnobtainableMessage";
        [SerializeField] private string getItemDialogueId = "Generic_NewItem_Inventory";
        
        private string looseChangeFolderLocKey = "filename_max_looseChange";

        /// <summary>
        /// Maps each dialogue option to the method it triggers. Every conversation this object
        /// opens gets the same map, so one set of bindings serves both the initial and the new-item
        /// dialogue.
        /// </summary>
        private Dictionary<DENextRoomsDialogue, System.Action> dialogueActions = new Dictionary<DENextRoomsDialogue, System.Action>();

        #region Base Startup
        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Omnidirectional;
        protected override NextRoomsInteractableAnimationType InteractableAnimationType => NextRoomsInteractableAnimationType.Pickup;
        #endregion
        
        protected override string InteractableID => "XVendingMachine_coin";
        
        public override void Initialize()
        {
            // Matches the value ClaimCoin writes, here "XVendingMachine_coin_picked"; any other
            // stored value, including none, keeps the coin in the scene.
            if (NextRoomsPersistenceRepository.Instance.GetInteractableState(InteractableID) == InteractableID + "_picked")
            {
                Destroy(this.gameObject);
            }
        }

        private void Start()
        {
            BindDialogueActions();
        }

        private void BindDialogueActions()
        {
            // Dictionary.Add throws on a repeated key, so the three ids must resolve to distinct
            // dialogue objects and binding must run only once.
            var pickupCoinDialogue = InteractableDialogues.GetDialogueById("PickupCoin");
            dialogueActions.Add(pickupCoinDialogue, PickupCoin);

            var leaveCoinDialogue = InteractableDialogues.GetDialogueById("LeaveCoin");
            dialogueActions.Add(leaveCoinDialogue, DismissInteractable);
            
            var okDialogue = InteractableDialogues.GetDialogueById("Ok");
            dialogueActions.Add(okDialogue, ClaimCoin);
        }
        
        public override void InteractAction()
        {
            base.InteractAction();
            DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(initialDialogueId), dialogueActions);
        }

        private async void ClaimCoin()
        {
            // Finishes the get-item animation that PickupCoin started before anything in the world
            // changes, so the actions and the removal come after the player leaves the pose.
            await playerAnimationController.FinishGetItemAnimation();
            
            interactionActionContainer.RunActions();
            // Saved before the object is destroyed, so a later Initialize finds the picked marker.
            NextRoomsPersistenceRepository.Instance.SetInteractableState(InteractableID, InteractableID + "_picked");
            DismissInteractable();
            DEMallEvent.Sender.SendEndConversationEvent();
            
            OnInteractionDismissed();
            Destroy(this.gameObject);
        }

        private async void PickupCoin()
        {
            AudioController.PlayNextRooms3DOneshot(FMODEvents.Instance.nr_vendingMachinePickupCoin, transform);
            var getItemDialogue = InteractableDialogues.GetDialogueById(getItemDialogueId);
            var looseChangeFolderLocKeyText = await LocalizationUtils.GetLocalizedFileNamesString(looseChangeFolderLocKey);
            
            // The replacement targets the new-item dialogue by id and supplies one parameter: the
            // localized loose-change name with ".folder" appended, so a localized "X" shows as
            // "X.folder".
            var replacements = new List<(string dialogueId, IList<object> parameters)>
            {
                (this.getItemDialogueId, new object[] { looseChangeFolderLocKeyText + ".folder"})
            };
            
            // The animation is awaited before the dialogue opens; ClaimCoin completes it later,
            // when Ok is chosen.
            await playerAnimationController.PlayGetItemAnimation(DENextRoomsPlayerAvailableItems.Folder);
            DEMallEvent.Sender.SendConversationEvent(getItemDialogue, dialogueActions, replacements);
        }

        public override void ToggleInteractionShader(bool isEnabled)
        {
            // Null-checked, so a missing renderer just skips the highlight; 1 turns it on and 0
            // turns it off.
            if (coinRenderer)
            {
                coinRenderer.material.SetFloat(IsInteractable, (isEnabled ? 1 : 0));
            }
        }
    }
}
