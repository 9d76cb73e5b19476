/*
 * Handles the dead body interactable in the janitor closet. Its collider stays off until the
 * corpse cutscene has been seen, which comes either from saved progress in Initialize or from the
 * cutscene-end event received later. Interacting opens a conversation: Inspect opens the
 * storyteller file in a window, while Leave and that window's callback both run
 * AttemptToGiveChronolog. If the chronolog is not yet picked, that path hides the page on the
 * table, plays the get-item animation and shows the new-item dialogue. The dialogue's Ok option
 * then calls FinishPlayerAnimation, which runs the chronolog actions and saves the picked state.
 * The picked state is the interactable state string InteractableID followed by "_picked".
 */
using System;
using Event;
using Event.NextRooms;
using Files;
using Models;
using Models.NextRooms;
using Program.NextRooms.Cutscene;
using Program.NextRooms.Player;
using Progress;
using UnityEngine;
using Utils;
using System.Collections.Generic;
using Audio;
using Cysharp.Threading.Tasks;
using Progress.SaveData;
using Windows;

namespace Program.NextRooms.InteractableObjects.General
{
    public class DeadBodyController : NextRoomsInteractable, IDESubscriber<DENextRoomCutsceneEvent>, INextRoomsAudioEmmiter
    {
        [SerializeField] private string initialDialogueId = "DeadBody_InitialDialogue";
        [SerializeField] private string interactingDialogueId = "Generic_Interacting_Option";
    
        [SerializeField] private Animator corpseAnimator;
        [SerializeField] private Collider deadBodyCollider;
        /// <summary>
        /// The Inspect option opens this file, and it is also the key for finding the window to
        /// close on Leave or minimize.
        /// </summary>
        [SerializeField] private string storyTellerFilePath = "janitorCloset/crime_scene.stp";
        [SerializeField] private SODefinitions.Puzzle.ActionContainer chronologActionContainer;
        /// <summary>
        /// The argument to LocalizationUtils.GetLocalizedChronologDate; the result, followed by
        /// ".res", fills the new-item dialogue.
        /// </summary>
        private string getItemFilePath = "09-10-1996";
        [SerializeField] private string getItemDialogueId = "Generic_NewItem_Inventory";
        /// <summary>
        /// The page object on the table, shown only until the chronolog has been picked.
        /// </summary>
        [SerializeField] private GameObject deadBodyChronologPageRef;
        
        /// <summary>
        /// Re-entry guard for AttemptToGiveChronolog. It is reset in Initialize and set before the
        /// hand-over, so a second call returns early while the item is not yet saved as picked.
        /// </summary>
        private bool isGivingChronolog = false;
        private Dictionary<DENextRoomsDialogue, System.Action> dialogueActions = new Dictionary<DENextRoomsDialogue, System.Action>();
        private FMOD.Studio.EventInstance janitorClosetAmbiance;

        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Directional;
        protected override NextRoomsInteractableAnimationType InteractableAnimationType => NextRoomsInteractableAnimationType.Interact;

        protected override string InteractableID => "XJanitorCloset_deadBody";

        public override void Initialize()
        {
            base.Initialize();

            bool hasSeenCorpse = NextRoomsPersistenceRepository.Instance.GetHasSeenCorpseCutscene();
            // The collider is enabled only once the corpse cutscene has been seen; otherwise
            // ReceiveMessage enables it when the cutscene ends.
            deadBodyCollider.enabled = hasSeenCorpse;
            isGivingChronolog = false;
            if (hasSeenCorpse)
            {
                // Normalized time 1 on layer 0 jumps to the end of the CorpseOnGround state, so
                // the body shows its final pose without replaying.
                corpseAnimator.Play("CorpseOnGround", 0, 1);
            }
            
            // Compares against "XJanitorCloset_deadBody_picked", the string FinishPlayerAnimation
            // saves.
            bool playerHasChronolog = NextRoomsPersistenceRepository.Instance.GetInteractableState(InteractableID) == InteractableID + "_picked"; 
            deadBodyChronologPageRef.SetActive(!playerHasChronolog);
            
            // Subscribed here and removed in OnDestroy, so cutscene events arrive from
            // initialization until the object is destroyed.
            DENextRoomCutsceneObserver.Instance.AddSubscriber(this);
        }
        
        public override void OnNextRoomsMinimized()
        {
            // Does nothing unless an interaction is active. Otherwise it closes the storyteller
            // window, passing true as the extra argument, and then dismisses.
            if (!IsInteracting)
            {
                return;
            }
            
            WindowController window = Windows.DEWindowManager.Instance.GetWindow(storyTellerFilePath);
            if (window)
            {
                window.CloseWindow(Windows.DEWindowCloseAnimation.CloseButtonAnimation, true);
            }
            DismissInteractable();
        }

        void Start()
        {
            BindDialogueActions();
        }

        void OnDestroy()
        {
            DENextRoomCutsceneObserver.Instance.DeleteSubscriber(this);
        }

        private void BindDialogueActions()
        {
            DENextRoomsDialogue inspect = InteractableDialogues.GetDialogueById("Inspect");
            dialogueActions.Add(inspect, InspectDeadBody);
            
            DENextRoomsDialogue leave = InteractableDialogues.GetDialogueById("Leave");
            dialogueActions.Add(leave, AttemptToGiveChronolog);
            
            // Ok belongs to the new-item dialogue that AttemptToGiveChronolog sends.
            DENextRoomsDialogue ok = InteractableDialogues.GetDialogueById("Ok");
            dialogueActions.Add(ok, FinishPlayerAnimation);
        }
        
        /// <summary>
        /// Reached from Leave and from the storyteller window's callback, so one inspection can
        /// call it twice.
        /// </summary>
        private async void AttemptToGiveChronolog()
        {
            bool playerHasChronolog = NextRoomsPersistenceRepository.Instance.GetInteractableState(InteractableID) == InteractableID + "_picked";
            if (isGivingChronolog && !playerHasChronolog)
            {
                return;
            }
            
            isGivingChronolog = true;
            // Movement is re-enabled only when there is nothing left to give, so it stays disabled
            // through the get-item animation and dialogue. DismissZoltar forwards the same flag
            // under the name reEnableMovement.
            DismissInteractable(playerHasChronolog);
            WindowController window = Windows.DEWindowManager.Instance.GetWindow(storyTellerFilePath);
            if (window)
            {
                window.CloseWindow(Windows.DEWindowCloseAnimation.CloseButtonAnimation, true);
            }

            // If the chronolog was already picked, the dismiss and window close are all that is
            // needed.
            if (playerHasChronolog)
            {
                return;
            }
        
            try
            {
                DENextRoomsDialogue getItemDialogue = InteractableDialogues.GetDialogueById(getItemDialogueId);
                var replacements = new List<(string dialogueId, IList<object> arguments)>
                {
                    (getItemDialogueId, new[] { LocalizationUtils.GetLocalizedChronologDate(getItemFilePath)  + ".res" })
                };

                // Hide Chronolog from table
                deadBodyChronologPageRef.SetActive(false);
            
                // The new-item dialogue is sent only after the animation task completes.
                await playerAnimationController.PlayGetItemAnimation(DENextRoomsPlayerAvailableItems.RES);
                DEMallEvent.Sender.SendConversationEvent(getItemDialogue, dialogueActions, replacements);
            }
            catch(Exception e)
            {
                Debug.LogError($"[DeadBodyController] AttemptToGiveChronolog failed: {e}");
                
                // New dialogue should be cleared here to give back some control to the player
                DEMallEvent.Sender.SendEndConversationEvent(true, true);
                OnInteractionDismissed();
            }
        }
        
        /// <summary>
        /// Ok handler. The picked state is saved only if the animation and the chronolog actions
        /// both finish without throwing. The finally block ends the conversation and dismisses the
        /// interaction in every case.
        /// </summary>
        private async void FinishPlayerAnimation()
        {
            try
            {
                await playerAnimationController.FinishGetItemAnimation();
                await chronologActionContainer.RunActionsAsUniTask();
       
                NextRoomsPersistenceRepository.Instance.SetInteractableState(InteractableID, InteractableID + "_picked");
            }
            catch(Exception e)
            {
                Debug.LogError($"[DeadBodyController] FinishPlayerAnimation failed: {e}");
            }
            finally
            {
                DEMallEvent.Sender.SendEndConversationEvent(true, true);
                OnInteractionDismissed();
            }
        }

        public override void InteractAction()
        {
            base.InteractAction();
            DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(initialDialogueId), dialogueActions);
        }

        private async void InspectDeadBody()
        {
            DEFile fileToOpen = await FileIO.ReadFileFromFilePath(storyTellerFilePath, DEUser.NotSet);
            // The window is opened with AttemptToGiveChronolog as the recipe's callback. The
            // interacting dialogue then shows the file's localized name with ".stp" appended.
            await fileToOpen.data.OpenFileAction(new WindowRecipe(DEFileTypeExtensions.GetSoftwareType(fileToOpen.type), fileToOpen.GetFilepath(),
                default(WindowSpawningType), default(Vector2), default(Vector2), TaskbarTabType.Buffer, false, DESoftwareType.Mall,
                AttemptToGiveChronolog, false));
            
            string fileName = await LocalizationUtils.GetLocalizedFileNamesString(fileToOpen.fileNameLocKey);
            var replacements = new List<(string dialogueId, IList<object> arguments)>
            {
                (interactingDialogueId, new[] { fileName + ".stp" })
            };

            DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(interactingDialogueId), 
                dialogueActions, replacements);
        }

        public void ReceiveMessage(DENextRoomCutsceneEvent nextRoomCutsceneEvent)
        {
            // Only the end of the janitor closet dead body cutscene enables the collider; every
            // other cutscene and event type is ignored.
            if (nextRoomCutsceneEvent.Cutscene != DENextRoomCutscene.JanitorClosetDeadBody)
            {
                return;
            }

            if (nextRoomCutsceneEvent.CutsceneEventType != NextRoomCutsceneEventType.CutsceneEnd)
            {
                return;
            }
            
            deadBodyCollider.enabled = true;
        }

        public void InitializeEmmiter()
        {
            // Janitor closet music plays from this object's position with no condition, until
            // DestroyEmmiter stops it.
            janitorClosetAmbiance = AudioController.PlayNextRooms3DAudioEvent(FMODEvents.Instance.nr_janitorClosetMusic, transform);
        }

        public void DestroyEmmiter()
        {
            AudioController.Instance.StopOneShotEvent(janitorClosetAmbiance);
        }
    }
}
