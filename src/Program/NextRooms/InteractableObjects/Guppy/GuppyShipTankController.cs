/*
 * Runs a ship tank that accepts a chess piece and a fishing lure and, once both are in, opens a
 * chest that gives a ship wheel. Two persisted flags in GuppyPersistenceRepository, together with
 * which item files exist, decide the visuals set in Initialize and the dialogue InteractAction
 * sends. Dialogue options map back to methods through dialogueActions, which Start fills. Each
 * insert method sets its flag, deletes the item file and sends a follow-up conversation resolved
 * through the same map. AttemptToOpenChest locks input, animates the chest, adds the wheel file to
 * the inventory and opens it.
 */
using System;
using Cysharp.Threading.Tasks;
using Progress.SaveData.Tower;
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;
using Event;
using Event.NextRooms;
using Files;
using Models.NextRooms;
using Progress;
using Program.NextRooms.Player;
using Program.NextRooms.Roomies;
using StringConstants;
using Utils;

namespace Program.NextRooms.InteractableObjects.Guppy
{
    public class GuppyShipTankController : NextRoomsInteractable
    {
        [SerializeField]
        private string initialDialogueId = "ShipTank_InitialDialogue";
        [SerializeField]
        private string openChestDialogueId = "ShipTank_OpenChest";
        [SerializeField]
        private string chestOpenDialogueId = "ShipTank_ChestAlreadyOpen";
        /// <summary>
        /// These two ids are not serialized, so the Inspector cannot override them, unlike the
        /// other dialogue ids.
        /// </summary>
        string onlyFishingLureAddedPieceDialogueId = "ShipTank_OnlyLureAdded";
        string onlyChessPieceAddedDialogueId = "ShipTank_OnlyChessAdded";

        [SerializeField]
        private string inventoryFilePath = "nextRooms/inventory.folder";
        [SerializeField]
        private string fishingLureFilePath = "inventory/fishingLure.img";
        [SerializeField]
        private string chessPieceFilePath = "inventory/chessFigurehead.img";
        [SerializeField]
        private string shipWheelFilePath = "inventory/shipWheel.img";

        [SerializeField]
        private GameObject chessPieceRef;
        [SerializeField]
        private GameObject fishingLureRef;
        [SerializeField]
        private GameObject wheelRef;

        [SerializeField]
        private Animator chestAnimator;
        /// <summary>
        /// Hashed trigger used by AttemptToOpenChest. Initialize instead plays the "OpenChest"
        /// state by name.
        /// </summary>
        private static readonly int ChestOpen = Animator.StringToHash("OpenChest");
        /// <summary>
        /// Keys are the dialogue objects returned by GetDialogueById. Dictionary.Add throws on a
        /// duplicate key, so BindDialogueActions must run only once per instance.
        /// </summary>
        private readonly Dictionary<DENextRoomsDialogue, Action> dialogueActions = new();

        /// <summary>
        /// Seconds used both for the glitch effect's length and for the wait before the Pizarro
        /// message, so the message appears as the glitch ends.
        /// </summary>
        private float glitchDurationConstant = 0.8f;

        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Directional;
        protected override NextRoomsInteractableAnimationType InteractableAnimationType => NextRoomsInteractableAnimationType.Interact;
        protected override string InteractableID => "XGuppy_ShipTank";

        /// <summary>
        /// Piece visuals are set at once, while the wheel's visibility waits on an async file
        /// check.
        /// </summary>
        public override async void Initialize()
        {
            base.Initialize();
            var hasInsertedChessPiece = GuppyPersistenceRepository.Instance.HasInsertedChessPiece();
            var hasInsertedFishingLure = GuppyPersistenceRepository.Instance.HasInsertedFishingLure();

            chessPieceRef.SetActive(hasInsertedChessPiece);
            fishingLureRef.SetActive(hasInsertedFishingLure);

            var wheelExists = await FileIO.FileExists(shipWheelFilePath);
            // The wheel model in the tank shows only while no ship wheel file is in the inventory.
            wheelRef.SetActive(!wheelExists);

            if (hasInsertedChessPiece && hasInsertedFishingLure && wheelExists)
            {
                // A normalized time of 1 jumps straight to the end of the open state, so a chest
                // opened earlier shows already open without replaying the animation.
                chestAnimator.Play("OpenChest", 0, 1f);
            }
        }

        /// <summary>
        /// Reads the flags after a caller has just set one. XOR is true right after the first
        /// insertion, and both are true after the second. For example, with the lure already in,
        /// inserting the chess piece gives true and true, so the mega glitch and the second-piece
        /// message play. Callers don't await this, so it runs alongside their file deletion.
        /// </summary>
        private async void CheckPiecesInsertedMessage()
        {
            var hasInsertedChessPiece = GuppyPersistenceRepository.Instance.HasInsertedChessPiece();
            var hasInsertedFishingLure = GuppyPersistenceRepository.Instance.HasInsertedFishingLure();
            var onlyOnePieceInserted = hasInsertedFishingLure ^ hasInsertedChessPiece;
            var bothPiecesInserted = hasInsertedFishingLure && hasInsertedChessPiece;


            // If neither flag is set, no effect or message is sent.
            if (onlyOnePieceInserted)
            {
                OS.Daemon.PostProcessingVFXController.Instance.TriggerSharpenNoiseArtifactWithDuration(glitchDurationConstant);
                await UniTask.Delay(TimeSpan.FromSeconds(glitchDurationConstant));
                DEPizarroEvent.Sender.SendSimpleMessageEvent(PizarroConstants.GUP_Placing_FirstPiece, DEPizarroAnimation.GlitchEmotive,false);
            }
            else if (bothPiecesInserted)
            {
                OS.Daemon.PostProcessingVFXController.Instance.TriggerMegaGlitchWithDuration(glitchDurationConstant);
                await UniTask.Delay(TimeSpan.FromSeconds(glitchDurationConstant));
                DEPizarroEvent.Sender.SendSimpleMessageEvent(PizarroConstants.GUP_Placing_SecondPiece, DEPizarroAnimation.IdleGlitched,false);
            }
        }

        private void Start()
        {
            BindDialogueActions();
        }

        /// <summary>
        /// Six options are bound. OnChestOpened and Leave both just dismiss the interactable.
        /// </summary>
        private void BindDialogueActions()
        {
            var insertFishingLureDialogue = InteractableDialogues.GetDialogueById("InsertFishingLure");
            dialogueActions.Add(insertFishingLureDialogue, InsertFishingLure);

            var insertChessPieceDialogue = InteractableDialogues.GetDialogueById("InsertChessPiece");
            dialogueActions.Add(insertChessPieceDialogue, InsertChessPiece);

            var onItemInsertedDialogue = InteractableDialogues.GetDialogueById("OnItemInserted");
            dialogueActions.Add(onItemInsertedDialogue, OnItemInserted);

            var openChestDialogue = InteractableDialogues.GetDialogueById("OpenChest");
            dialogueActions.Add(openChestDialogue, OpenChest);

            var onChestOpenedDialogue = InteractableDialogues.GetDialogueById("OnChestOpened");
            dialogueActions.Add(onChestOpenedDialogue, DismissInteractable);

            var leaveDialogue = InteractableDialogues.GetDialogueById("Leave");
            dialogueActions.Add(leaveDialogue, DismissInteractable);
        }

        /// <summary>
        /// Wraps the UniTask method so it fits the Action signature the map needs.
        /// </summary>
        private async void OpenChest() => await AttemptToOpenChest();

        /// <summary>
        /// Reached from the follow-up dialogue after an insertion. The chest opens only once both
        /// flags are set, otherwise the interaction closes.
        /// </summary>
        private async void OnItemInserted()
        {
            var hasInsertedChessPiece = GuppyPersistenceRepository.Instance.HasInsertedChessPiece();
            var hasInsertedFishingLure = GuppyPersistenceRepository.Instance.HasInsertedFishingLure();

            if (hasInsertedChessPiece && hasInsertedFishingLure)
            {
                await AttemptToOpenChest();
            }
            else
            {
                DismissInteractable();
            }
        }

        private async void InsertChessPiece()
        {
            // The flag is saved before the file is deleted and before CheckPiecesInsertedMessage
            // reads it, so that message sees this insertion.
            GuppyPersistenceRepository.Instance.SetHasInsertedChessPiece(true);
            CheckPiecesInsertedMessage();

            chessPieceRef.SetActive(true);
            var deleteAction = new DEFileDeleteAction();
            deleteAction.filepathToDelete = chessPieceFilePath;
            await deleteAction.Execute().ToUniTask();

            // A one-second pause after deletion before the follow-up conversation.
            await UniTask.Delay(TimeSpan.FromSeconds(1));
            DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById("ShipTank_ChessPieceAdded"), dialogueActions);
        }

        /// <summary>
        /// Mirrors InsertChessPiece for the lure, using its own flag, file and follow-up dialogue.
        /// </summary>
        private async void InsertFishingLure()
        {
            GuppyPersistenceRepository.Instance.SetHasInsertedFishingLure(true);
            CheckPiecesInsertedMessage();

            fishingLureRef.SetActive(true);
            var deleteAction = new DEFileDeleteAction();
            deleteAction.filepathToDelete = fishingLureFilePath;
            await deleteAction.Execute().ToUniTask();

            await UniTask.Delay(TimeSpan.FromSeconds(1));
            DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById("ShipTank_FishingLureAdded"), dialogueActions);
        }

        /// <summary>
        /// Branches run in order of priority, and the first match wins. Both pieces in with no
        /// wheel file sends the open-chest dialogue. A wheel file sends the already-open dialogue.
        /// Only one piece in offers the other piece. Otherwise both pieces are offered. An item
        /// option appears only if its file exists, and "Leave" is always last.
        /// </summary>
        public override async void InteractAction()
        {
            base.InteractAction();

            var hasInsertedChessPiece = GuppyPersistenceRepository.Instance.HasInsertedChessPiece();
            var hasInsertedFishingLure = GuppyPersistenceRepository.Instance.HasInsertedFishingLure();
            var hasChessPieceFile = FileIO.FileExists(chessPieceFilePath);
            var hasFishingLureFile = FileIO.FileExists(fishingLureFilePath);
            var hasShipWheelFile = FileIO.FileExists(shipWheelFilePath);
            // The three file checks run at the same time, and each result is unpacked in argument
            // order.
            var (hasChessPieceFileCheck, hasFishingLureFileCheck, hasShipWheelFileCheck) = await UniTask.WhenAll(hasChessPieceFile, hasFishingLureFile, hasShipWheelFile);

            // If both flags are set and the wheel file is gone, the player can open the chest
            // again.
            if (hasInsertedChessPiece && hasInsertedFishingLure && !hasShipWheelFileCheck)
            {
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(openChestDialogueId), dialogueActions);
            }
            else if(hasShipWheelFileCheck)
            {
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(chestOpenDialogueId), dialogueActions);
            }
            else if (hasInsertedFishingLure)
            {
                var onlyFishingLureDialogue = InteractableDialogues.GetDialogueById(onlyFishingLureAddedPieceDialogueId);
                var optionsList = new List<string>();
                if (hasChessPieceFileCheck)
                {
                    optionsList.Add("InsertChessPiece");
                }
                optionsList.Add("Leave");
                // The options array is rebuilt and reassigned on each interaction, so it always
                // matches the files present now.
                onlyFishingLureDialogue.options = optionsList.ToArray();
                DEMallEvent.Sender.SendConversationEvent(onlyFishingLureDialogue, dialogueActions);
            }
            else if (hasInsertedChessPiece)
            {
                var onlyChessPieceDialogue = InteractableDialogues.GetDialogueById(onlyChessPieceAddedDialogueId);
                var optionsList = new List<string>();
                if (hasFishingLureFileCheck)
                {
                    optionsList.Add("InsertFishingLure");
                }
                optionsList.Add("Leave");
                onlyChessPieceDialogue.options = optionsList.ToArray();
                DEMallEvent.Sender.SendConversationEvent(onlyChessPieceDialogue, dialogueActions);
            }
            else
            {
                // Example: no flags, with only the lure file present, gives the options
                // InsertFishingLure and Leave.
                var initialDialogue = InteractableDialogues.GetDialogueById(initialDialogueId);
                var optionsList = new List<string>();
                if (hasFishingLureFileCheck)
                {
                    optionsList.Add("InsertFishingLure");
                }
                if (hasChessPieceFileCheck)
                {
                    optionsList.Add("InsertChessPiece");
                }
                optionsList.Add("Leave");
                initialDialogue.options = optionsList.ToArray();
                DEMallEvent.Sender.SendConversationEvent(initialDialogue, dialogueActions);
            }
        }

        /// <summary>
        /// Order matters. Input is locked and the open conversation ended before the animation. The
        /// wheel file is added before the inventory window opens, so the window shows it. Input is
        /// unlocked last.
        /// </summary>
        private async UniTask AttemptToOpenChest()
        {
            DEInput.InputController.Instance.SetCutsceneInput(true);
            DEMallEvent.Sender.SendEndConversationEvent(false, true);

            Audio.AudioController.PlayOneShot(Audio.FMODEvents.Instance.gup_evt_woodenChest);

            chestAnimator.SetTrigger(ChestOpen);

            // Two seconds to let the chest animation play before the item appears.
            await UniTask.Delay(TimeSpan.FromSeconds(2));


            // Copies the wheel from the inventory_progress source into the inventory folder and
            // marks it as recently added.
            var addToInventoryAction = new DEFileAddAction
            {
                filepathToAdd = "inventory_progress/shipWheel.img",
                directoryID = StringConstants.FileSysConstants.Maximus.InventoryFolderId,
                markAsRecentlyAdded = true
            };
            await addToInventoryAction.Execute().ToUniTask();

            // With checkForDuplicate set, an inventory window that is already open is not opened a
            // second time.
            var openInventoryAction = new DEOpenFileAction
            {
                filepathToOpen = inventoryFilePath,
                checkForDuplicate = true,
                dependantSoftware = DESoftwareType.Mall
            };
            await openInventoryAction.Execute().ToUniTask();

            DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById("ShipTank_ChestOpened"),
                dialogueActions);

            // The wheel model in the tank hides once its file is in the inventory, matching the
            // rule in Initialize.
            wheelRef.SetActive(false);
            DEInput.InputController.Instance.SetCutsceneInput(false);
        }


        /// <summary>
        /// Puts the lure file back in the inventory without clearing the persisted flag or marking
        /// it as recently added.
        /// </summary>
        public async void RecoverFishingLureButton()
        {
           await new DEFileAddAction { filepathToAdd = "inventory_progress/fishingLure.img", directoryID = StringConstants.FileSysConstants.Maximus.InventoryFolderId }.Execute().ToUniTask(this); 
        }

        /// <summary>
        /// Same as RecoverFishingLureButton, but for the chess piece file.
        /// </summary>
        public async void RecoverChessPieceButton()
        {
            await new DEFileAddAction { filepathToAdd = "inventory_progress/chessFigurehead.img", directoryID = StringConstants.FileSysConstants.Maximus.InventoryFolderId }.Execute().ToUniTask(this); 
        }

        /// <summary>
        /// Runs the full chest sequence, including the inventory change, no matter what the flags
        /// are.
        /// </summary>
        public async void TestChestAnimation() => await AttemptToOpenChest();
    }
}
