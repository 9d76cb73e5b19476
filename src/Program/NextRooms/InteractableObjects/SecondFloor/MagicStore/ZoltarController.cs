/*
 * Controls the Zoltar fortune machine, whose lights depend on the BrokenCircuitsA puzzle being
 * cleared in save data. Initialize shows the lit materials, the realtime lights and the continuous
 * idle only when that puzzle is cleared and the persisted cutscene flag is set. InteractAction and
 * the idle audio look at the puzzle alone. With lights on, interacting pauses the mall background
 * music, plays Zoltar music and picks a dialogue based on whether the ticket was already picked.
 * Picking up the ticket runs AttemptToGetTicket, which plays the get-item animation and dialogue,
 * and that dialogue's Ok option runs GetTicket to finish the animation, run the actions and save
 * the picked state.
 */
using Event.NextRooms;
using Models;
using Program.NextRooms.Cutscene;
using Program.NextRooms.Player;
using Progress;
using Progress.Puzzles;
using SODefinitions.Puzzle;
using UnityEngine;

namespace Program.NextRooms.InteractableObjects.SecondFloor.MagicStore
{
    using System.Collections.Generic;
    using Audio;
    using Cysharp.Threading.Tasks;
    using Models.NextRooms;
    using Progress.SaveData;
    using Program.Mall;
    using global::Utils;
    public class ZoltarController : NextRoomsInteractable, INextRoomsAudioEmmiter
    {
        [SerializeField] private string initialDialogueId = "ZoltarSign_InitialDialogue";
        [SerializeField] private string hasPickupTicketDialogueId = "ZoltarSign_WithoutTicket";
        [SerializeField] private string lightsOffDialogueId = "ZoltarSign_InitialDialogue";
        [SerializeField] private string getItemDialogueId = "Generic_NewItem_Inventory";
        [SerializeField] private string fortuneTicketLocKey = "filename_max_fortuneTicket";

        
        
        /// <summary>
        /// Actions that GetTicket runs after the get-item animation finishes.
        /// </summary>
        [SerializeField] private ActionContainer interactionActionContainer;
        [SerializeField] private Animator zoltarAnimator;
        /// <summary>
        /// SetZoltarMaterial writes the _Lights float on this material and bodyMaterial.
        /// </summary>
        [SerializeField] private Material boxMaterial;
        [SerializeField] private Material bodyMaterial;
        [SerializeField] private GameObject realtimeLightsGO;
        

        /// <summary>
        /// Set from save data in Initialize and again in InitializeEmmiter; it decides which
        /// dialogue InteractAction sends.
        /// </summary>
        private bool areLightsOn;
        private Dictionary<DENextRoomsDialogue, System.Action> dialogueActions = new Dictionary<DENextRoomsDialogue, System.Action>();

        /// <summary>
        /// The property and parameter ids are hashed once, so the setters avoid string lookups on
        /// each call.
        /// </summary>
        private static readonly int Lights = Shader.PropertyToID("_Lights");
        private static readonly int ContinousIdle = Animator.StringToHash("ContinousIdle");
        private static readonly int Talk = Animator.StringToHash("Talk");
        
        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Directional;
        protected override NextRoomsInteractableAnimationType InteractableAnimationType => NextRoomsInteractableAnimationType.Interact;
        protected override string InteractableID => "XMagicStore_zoltar";
        
        private bool hasSeenLightsOnCutscene;

        private FMOD.Studio.EventInstance currentIdleAudioEvent;
        private FMOD.Studio.EventInstance currentMusicAudioEvent;
        /// <summary>
        /// Found in Start from the Mall window. InteractAction and DismissZoltar use it to pause
        /// and resume background music, so Start must run before any interaction.
        /// </summary>
        private NextRoomWindowController nextRoomsWindowController;
        
        public override void Initialize()
        {
            base.Initialize();
            
            areLightsOn = SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.BrokenCircuitsA);
            hasSeenLightsOnCutscene = NextRoomsPersistenceRepository.Instance.GetHasSeenLightsOffCutscene();

            // Example: if the puzzle is cleared but the flag is unset, this gives false, so the
            // idle and materials stay off even though InteractAction treats the lights as on.
            zoltarAnimator.SetBool(ContinousIdle, areLightsOn && hasSeenLightsOnCutscene);
            SetZoltarMaterial(areLightsOn && hasSeenLightsOnCutscene);
        }

        /// <summary>
        /// _Lights becomes 1.0 when on and 0.0 when off, and the realtime lights object follows the
        /// same flag.
        /// </summary>
        private void SetZoltarMaterial(bool areLightsOn)
        {
            // lights
            bodyMaterial.SetFloat(Lights, areLightsOn ? 1.0f : 0.0f);
            boxMaterial.SetFloat(Lights, areLightsOn ? 1.0f : 0.0f);
            realtimeLightsGO.SetActive(areLightsOn);
        }
        
        public override void InteractAction()
        {
            base.InteractAction();
            if(areLightsOn)
            {
                currentMusicAudioEvent = AudioController.PlayNextRooms3DAudioEvent(FMODEvents.Instance.nr_zarrohMusic, transform);
                nextRoomsWindowController.PauseBackgroundMusic();
                
                string interactableState = NextRoomsPersistenceRepository.Instance.GetInteractableState(InteractableID);
                // Uses the same InteractableID + "_picked" convention, here
                // "XMagicStore_zoltar_picked", which GetTicket writes.
                bool playerHasTicket = interactableState == InteractableID + "_picked";
                if(playerHasTicket)
                {
                    DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(hasPickupTicketDialogueId),  dialogueActions);
                }
                else
                {
                    DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(initialDialogueId), dialogueActions);
                }
            }
            else
            {
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(lightsOffDialogueId),  dialogueActions);
            }
        }

        void Start()
        {
            BindDialogueActions();
            Windows.WindowController mallWindow = Windows.DEWindowManager.Instance.GetWindow(DESoftwareType.Mall);
            nextRoomsWindowController = mallWindow.GetComponent<NextRoomWindowController>();
        }
        
        private void BindDialogueActions()
        {
            DENextRoomsDialogue pickupFortune = InteractableDialogues.GetDialogueById("PickupZoltarTicket");
            dialogueActions.Add(pickupFortune, AttemptToGetTicket);
            
            DENextRoomsDialogue askFortune = InteractableDialogues.GetDialogueById("AskZoltarFortune");
            dialogueActions.Add(askFortune, AskForFortune);
            
            DENextRoomsDialogue leaveZoltar = InteractableDialogues.GetDialogueById("LeaveZoltar");
            // Leave and AskZoltarFortune both end in DismissZoltar with movement re-enabled.
            dialogueActions.Add(leaveZoltar, () => { DismissZoltar(); });

            DENextRoomsDialogue okButton = InteractableDialogues.GetDialogueById("Ok");
            dialogueActions.Add(okButton, GetTicket);
        }

        private void AskForFortune()
        {
            DismissZoltar();
        }

        /// <summary>
        /// Undoes what InteractAction did to audio: stops the Zoltar music and resumes the paused
        /// background music. Passing false keeps movement disabled for the ticket hand-over.
        /// </summary>
        private void DismissZoltar(bool reEnableMovement = true)
        {
            AudioController.Instance.StopOneShotEvent(currentMusicAudioEvent);
            DismissInteractable(reEnableMovement);
            nextRoomsWindowController.ResumeBackgroundMusic();
        }
        
        /// <summary>
        /// Ok handler of the new-item dialogue. The picked state is written only after both awaits
        /// complete.
        /// </summary>
        private async void GetTicket()
        {
            await playerAnimationController.FinishGetItemAnimation();
            await interactionActionContainer.RunActionsAsUniTask();
            NextRoomsPersistenceRepository.Instance.SetInteractableState(InteractableID, InteractableID + "_picked");
            
            DEMallEvent.Sender.SendEndConversationEvent(true, true);
            OnInteractionDismissed();
        }
        
        /// <summary>
        /// Stops the music and dismisses first. It then fills the new-item dialogue with the
        /// localized ticket name plus ".npg" once the get-item animation has played.
        /// </summary>
        private async void AttemptToGetTicket()
        {
            DismissZoltar(false);

            DENextRoomsDialogue getItemDialogue = InteractableDialogues.GetDialogueById(getItemDialogueId);
            string fortuneTicketString = await LocalizationUtils.GetLocalizedFileNamesString(fortuneTicketLocKey);
            var replacements = new List<(string dialogueId, IList<object> arguments)>
            {
                (getItemDialogueId, new[] { fortuneTicketString + ".npg" })
            };
            
            await playerAnimationController.PlayGetItemAnimation(DENextRoomsPlayerAvailableItems.NPG);
            DEMallEvent.Sender.SendConversationEvent(getItemDialogue, dialogueActions, replacements);
        }

        #region INextRoomsAudioEmmiter

        public void InitializeEmmiter()
        {
            // Idle audio plays only when the BrokenCircuitsA puzzle is cleared; this line also
            // refreshes areLightsOn.
            areLightsOn = SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.BrokenCircuitsA);
            if (!areLightsOn)
            {
                return;
            }

            currentIdleAudioEvent = AudioController.PlayNextRooms3DAudioEvent(FMODEvents.Instance.nr_zarrohIdle, transform);
        }
        
        public void DestroyEmmiter()
        {
            AudioController.Instance.StopOneShotEvent(currentIdleAudioEvent);
        }

        #endregion
    }
}
