/*
 * Runs a vending machine puzzle paid for with files in an inventory loose-change folder, whose
 * summed file sizes act as the money. InteractAction checks the sum and shows a funds or a
 * no-funds dialogue. InsertCoins compares the sum with polaroidCostInCents and, on a match, plays
 * the dispense animation. The grab and Ok options then run the get-item animation and
 * ClaimPolaroid, which persists the pick. While the funds dialogue is open, OS file events that
 * touch the folder redraw it; isFundsDialogueActive links the two paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Audio;
using Cysharp.Threading.Tasks;
using DEInput;
using Event;
using Event.NextRooms;
using Files;
using Models;
using Models.NextRooms;
using Progress;
using Progress.Puzzles;
using Progress.SaveData;
using Program.NextRooms.Player;
using SODefinitions.Puzzle;
using StringConstants;
using UnityEngine;
using Utils;
using Windows;

namespace Program.NextRooms.InteractableObjects
{
    public class VendingMachineController : NextRoomsInteractable, IDESubscriber<DEOSEvent>
    {
        [SerializeField] private string polaroidLocKey = "vending_polaroid";
        [SerializeField] private string instantPhotographInteractableId = "XVendingMachine_photograph";
        [SerializeField] private string getItemDialogueId = "Generic_NewItem_Inventory";
        [SerializeField] private string cleanUpDialogueId = "Generic_CleanUp_Inventory";
        
        [SerializeField] private ActionContainer polaroidActionContainer;
        [SerializeField] private Animator vendingMachineAnimator;
        
        /// <summary>
        /// Hashed once so SetTrigger avoids a string lookup on each call.
        /// </summary>
        private static readonly int GetPolaroid = Animator.StringToHash("GetPolaroid");
        private Dictionary<DENextRoomsDialogue, Action> dialogueActions = new Dictionary<DENextRoomsDialogue, Action>();
        /// <summary>
        /// Compared directly with the summed fileSizeInBytes of the loose-change folder in
        /// InsertCoins, using a 1e-05 tolerance argument.
        /// </summary>
        private float polaroidCostInCents = 3.75f;
        
        /// <summary>
        /// Holds looseChangeSize formatted as "F2", e.g. 3.75 becomes "3.75", and fills the money
        /// placeholders in the dialogues.
        /// </summary>
        private string dollars;
        private string remainingCents;
        /// <summary>
        /// Null when the directory read returns null; otherwise the sum of the folder's file sizes,
        /// which is 0 for an empty folder.
        /// </summary>
        private float? looseChangeSize;

        private readonly string looseChangeFolderId = FileSysConstants.Maximus.InventoryLooseChangeFilename;
        
        /// <summary>
        /// True only while the funds dialogue opened by InteractAction is showing, because
        /// ReceiveMessage refreshes only then; insert, claim, dismiss and the no-funds refresh all
        /// clear it.
        /// </summary>
        private bool isFundsDialogueActive;

        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Directional;
        protected override NextRoomsInteractableAnimationType InteractableAnimationType => NextRoomsInteractableAnimationType.Interact;
        protected override string InteractableID => "XVendingMachine_vendingMachine";

        #region Initialization
        public override void Initialize()
        {
            base.Initialize();

            isFundsDialogueActive = false;
            
            if (SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.M_XVendingMachine))
            {
                // A normalizedTime of 1 jumps to the end of the GetPolaroid state, showing the
                // already-dispensed pose without replaying it.
                vendingMachineAnimator.Play("GetPolaroid", layer: 0, normalizedTime: 1);
            }
        }
        private void OnEnable()
        {
            // Subscribing only while enabled keeps disabled instances out of OS event delivery;
            // this call and the one in OnDisable must stay paired.
            DEOSObserver.Instance.AddSubscriber(this);
        }
        private void OnDisable()
        {
            DEOSObserver.Instance.DeleteSubscriber(this);
        }
        public void ReceiveMessage(DEOSEvent deEvent)
        {
            // Because && binds tighter than ||, this reads as a FileSystemReload with one of the
            // six listed operations, or a FileDuplicated, FileRegenerated or FileFlattened event;
            // a FileSystemReload with any other operation is ignored.
            bool changeRequiresAction =
                deEvent.OSEventType == DEOSEventType.FileSystemReload && deEvent.FileOperationType switch
                {
                    DEOSFileOperationType.FileDeleted => true, 
                    DEOSFileOperationType.FileWritten => true, 
                    DEOSFileOperationType.FileCompressed => true, 
                    DEOSFileOperationType.FileExtracted => true,
                    DEOSFileOperationType.FileFinishRegenerating => true,
                    DEOSFileOperationType.FileRegenerated => true,
                    _ => false
                } || deEvent.OSEventType == DEOSEventType.FileDuplicated
                || deEvent.OSEventType == DEOSEventType.FileRegenerated
                || deEvent.OSEventType == DEOSEventType.FileFlattened;

            if (!changeRequiresAction)
                return;

            // A match is any path that contains the folder id as a substring; events without file
            // data yield null and are ignored.
            string fileFilepath = deEvent.FileData?.file.GetFilepath();

            if (string.IsNullOrEmpty(fileFilepath) || !fileFilepath.Contains(looseChangeFolderId))
                return;
            
            // The refresh is started with Forget because ReceiveMessage itself is synchronous.
            if (IsInteracting && isFundsDialogueActive)
                RefreshFundsDialogue().Forget();
        }
        private async UniTask RefreshFundsDialogue()
        {
            // The directory is read here and read again by CalculateLooseChange, so the cached
            // fields reflect the later read.
            bool hasFundsInInventory = await HasFundsInInventory();

            if (hasFundsInInventory)
            {
                await CalculateLooseChange();
            
                Debug.Log($"[VendingMachine]: Funds changed, refreshing dialogue. Current funds: {dollars}");
                var replacements = new List<(string, IList<object>)>
                {
                    ("VendingMachinePuzzleActivationWithFunds", new[] { dollars })
                };

                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById("VendingMachinePuzzleActivationWithFunds"), dialogueActions, replacements, interactableID: InteractableID);   
            }
            else
            {
                // Clearing the flag stops further file events from redrawing once funds run out;
                // the funds branch keeps it set so later changes keep updating the shown amount.
                isFundsDialogueActive = false;
                
                AudioController.PlayOneShot(FMODEvents.Instance.nr_vendingMachineEmpty);
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById("VendingMachineStartTextNoFunds"), dialogueActions, interactableID: InteractableID);
            }
        }
        private void Start()
        {
            BindDialogueActions();
        }
        public override void OnNextRoomsMinimized()
        {
            DismissVendingMachine();
        }
        private void BindDialogueActions()
        {
            DENextRoomsDialogue vendingMachineInsertCoins = InteractableDialogues.GetDialogueById("VendingMachineInsertCoins");
            dialogueActions.Add(vendingMachineInsertCoins, InsertCoins);

            DENextRoomsDialogue vendingMachineLeave = InteractableDialogues.GetDialogueById("VendingMachineLeave");
            dialogueActions.Add(vendingMachineLeave, DismissVendingMachine);
            
            DENextRoomsDialogue cleanUpOk = InteractableDialogues.GetDialogueById("CleanUp_OK");
            dialogueActions.Add(cleanUpOk, DismissVendingMachine);
            
            DENextRoomsDialogue vendingMachineGrab = InteractableDialogues.GetDialogueById("VendingMachineGrab");
            dialogueActions.Add(vendingMachineGrab, AttemptToGetPolaroid);

            DENextRoomsDialogue ok = InteractableDialogues.GetDialogueById("Ok");
            dialogueActions.Add(ok, ClaimPolaroid);
        }
        /// <summary>
        /// Leave, CleanUp_OK and minimize all route here, so the flag is cleared before the base
        /// dismissal.
        /// </summary>
        private void DismissVendingMachine()
        {
            isFundsDialogueActive = false;
            DismissInteractable();
        }
        #endregion

        #region Interaction

        private async void ClaimPolaroid()
        {
            isFundsDialogueActive = false;

            // Waits for the animation started in AttemptToGetPolaroid; unlike the torn manual, the
            // machine is kept and a cleanup dialogue follows, whose CleanUp_OK option dismisses
            // it.
            await playerAnimationController.FinishGetItemAnimation();
            
            polaroidActionContainer.RunActions();
            
            NextRoomsPersistenceRepository.Instance.SetInteractableState(InteractableID, InteractableID + "_picked");
            
            DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(cleanUpDialogueId), dialogueActions);
            OnInteractionDismissed();
        }
        public override async void InteractAction()
        {
            base.InteractAction();

            // Once the puzzle is cleared, the machine only reports that the polaroid is gone and
            // never reads funds.
            if (SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.M_XVendingMachine))
            {
                DENextRoomsDialogue polaroidTakenDialogue = InteractableDialogues.GetDialogueById("VendingMachinePolaroidTaken");

                AudioController.PlayOneShot(FMODEvents.Instance.nr_vendingMachineEmpty);
                DEMallEvent.Sender.SendConversationEvent(polaroidTakenDialogue, dialogueActions, interactableID: InteractableID);
                
                return;
            }
            
            // Writes "_seen" only when the state is not "_picked", so a recorded pick is never
            // downgraded.
            if(NextRoomsPersistenceRepository.Instance.GetInteractableState(InteractableID) != InteractableID + "_picked")
            {
                NextRoomsPersistenceRepository.Instance.SetInteractableState(InteractableID, InteractableID + "_seen");
            }

            bool hasFundsInInventory = await HasFundsInInventory();
            
            if (hasFundsInInventory)
            {
                await CalculateLooseChange();
                
                var replacements = new List<(string, IList<object>)>
                {
                    ("VendingMachinePuzzleActivationWithFunds", new[] { dollars })
                };
                
                DENextRoomsDialogue initialDialogue = InteractableDialogues.GetDialogueById("VendingMachinePuzzleActivationWithFunds");
                
                // Set just before sending, so ReceiveMessage only starts refreshing once this
                // dialogue is up.
                isFundsDialogueActive = true;
                DEMallEvent.Sender.SendConversationEvent(initialDialogue, dialogueActions, replacements, interactableID: InteractableID);
            }
            else
            {
                AudioController.PlayOneShot(FMODEvents.Instance.nr_vendingMachineEmpty);
                
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById("VendingMachineStartTextNoFunds"), dialogueActions, interactableID: InteractableID);
            }

        }
        private async void InsertCoins()
        {
            isFundsDialogueActive = false;
            
            await CalculateLooseChange();

            var moneyReplacements = new List<(string, IList<object>)>
            {
                ("VendingMachineInteractWithMoney", new[] { dollars })
            };
            
            // Three cases by total: 5 gives the incorrect-funds dialogue with "5.00", 3.75
            // dispenses with the exact-funds dialogue, and 0 or null falls to the no-funds
            // dialogue, since `is > 0` is false for null.
            if (looseChangeSize is > 0 && !looseChangeSize.Value.AreEqual(polaroidCostInCents, 1e-05f))
            {
                AudioController.PlayOneShot(FMODEvents.Instance.nr_vendingMachineInsertCoin);
                
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById("VendingMachineIncorrectFunds"), dialogueActions, moneyReplacements, interactableID: InteractableID);
            }
            else if (looseChangeSize != null && looseChangeSize.Value.AreEqual(polaroidCostInCents, 1e-05f))
            {
                // Cutscene input stays on across the 1.5 second wait so the player cannot act
                // while the dispense animation plays, and is restored before the exact-funds
                // dialogue.
                InputController.Instance.SetCutsceneInput(true);
                
                AudioController.PlayOneShot(FMODEvents.Instance.nr_vendingMachineInsertCoin);
                vendingMachineAnimator.SetTrigger(GetPolaroid);
                
                await UniTask.Delay(TimeSpan.FromSeconds(1.5f));
                
                InputController.Instance.SetCutsceneInput(false);
                
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById("VendingMachineExactFunds"), dialogueActions, moneyReplacements, interactableID: InteractableID);
            }
            else
            {
                DENextRoomsDialogue initialDialogue = InteractableDialogues.GetDialogueById("VendingMachineStartTextNoFunds");

                AudioController.PlayOneShot(FMODEvents.Instance.nr_vendingMachineEmpty);
                DEMallEvent.Sender.SendConversationEvent(initialDialogue, dialogueActions, interactableID: InteractableID);
            }
        }
        private async void AttemptToGetPolaroid()
        {
            // The localized name is fetched before dismissing, then shown with an .img suffix in
            // the generic new-item dialogue.
            string fileName = await LocalizationUtils.GetLocalizedFileNamesString(polaroidLocKey);

            DismissInteractable();
            
            DENextRoomsDialogue getItemDialogue = InteractableDialogues.GetDialogueById(getItemDialogueId);
            
            var replacements = new List<(string, IList<object>)>
            {
                (getItemDialogueId, new[] { $"{fileName}.img" })
            };
            
            // The dialogue is sent only after this animation call completes; its Ok option later
            // calls ClaimPolaroid, which finishes the same animation.
            await playerAnimationController.PlayGetItemAnimation(DENextRoomsPlayerAvailableItems.IMG, true);
            DEMallEvent.Sender.SendConversationEvent(getItemDialogue, dialogueActions, replacements);
        }
        private async UniTask CalculateLooseChange()
        {
            var looseChangeDirectory = await FileIO.ReadDirectoryFromIDAsync(looseChangeFolderId);
            
            // The sum runs over fileSizeInBytes of every file in the folder, e.g. sizes 2 and 3
            // give 5; a null directory leaves looseChangeSize null.
            looseChangeSize = looseChangeDirectory?.fileList.Sum(file => file.fileSizeInBytes);
            dollars = looseChangeSize!.Value.ToString("F2");
        }
        private async UniTask<bool> HasFundsInInventory()
        {
            DEDirectory looseChangeDirectory = await FileIO.ReadDirectoryFromIDAsync(looseChangeFolderId);
            
            looseChangeSize = looseChangeDirectory?.fileList.Sum(file => file.fileSizeInBytes);
            // A lifted comparison: null compares false, so an unreadable folder counts as no
            // funds, and so does an empty one with a sum of 0.
            return looseChangeSize > 0;
        }
        #endregion
    }
}
