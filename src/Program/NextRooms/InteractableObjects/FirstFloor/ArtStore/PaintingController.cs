/*
 * Runs a locked painting that the player unlocks with a password and then loots one or two items
 * from behind. Progress is saved per painting variant under the key
 * "{artShopPainting}_{InteractableID}", with the values InteractableID + "_opened" or "_taken".
 * When hasSketchyAddOn is set, the second reward counts as claimed once the instant-photos
 * directory holds a file whose requiredFileId is "instantPhoto_paint". InteractAction picks a
 * conversation from that state, and the choices bound in Start lead to the password dialog, the
 * dissolve effect and the get-item flow. ClaimObjectBehindWall then adds the file, using
 * isClaimingReward, which the two pick-up handlers set, to tell which item is being claimed.
 */
using Audio;
using Cysharp.Threading.Tasks;
using Event.NextRooms;
using Files;
using Models;
using Models.NextRooms;
using Program.NextRooms.Player;
using Progress;
using Progress.SaveData;
using SODefinitions.Puzzle;
using StringConstants;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using Utils;
using Windows;

namespace Program.NextRooms.InteractableObjects.FirstFloor.ArtStore
{
    public class PaintingController : NextRoomsInteractable
    {
        [SerializeField] private string initialDialogueId = "Painting_InitialDialogue";
        [SerializeField] private string itemBehindDialogueId = "Painting_ItemBehind";
        [SerializeField] private string twoItemsDialogueId = "Painting_BothItemsBehind";
        [SerializeField] private string onlySketchyDialogueId = "Painting_OnlySketchy";
        [SerializeField] private string openDialogueId = "Painting_OpenedDialogue";
        [SerializeField] private string paintingPassword = "145";
        [SerializeField] private ArtShopPainting artShopPainting;
        [SerializeField] private ActionContainer onOpenContainer;

        [SerializeField] private Material paintingMaterial;
        [SerializeField] private Renderer paintingRenderer;
        /// <summary>
        /// Per-renderer overrides let this painting change its dissolve value without editing the
        /// shared material. The block is created in Start, so DissolvePainting logs an error and
        /// stops if it runs earlier.
        /// </summary>
        private MaterialPropertyBlock propertyBlock;
        private static readonly int Dissolve = Shader.PropertyToID("_Dissolve");

        [SerializeField] private float dissolveDuration = 1.5f;
        [SerializeField] private string getItemDialogueId = "Generic_NewItem_Inventory";
        [SerializeField] private string cleanUpDialogueId = "Generic_CleanUp_Inventory";

        [SerializeField] private GameObject rewardGORef;
        [SerializeField] private DENextRoomsPlayerAvailableItems rewardItemType;
        [SerializeField] private string rewardFilePath = "inventory_progress/painting_codeB.img";
        [SerializeField] private string finalRewardFilePath = "inventory/painting_codeB.img";
        [SerializeField] private string rewardFilePathReplacement = "PaintingPieceFilePath";

        [SerializeField] private bool hasSketchyAddOn;
        [SerializeField] private GameObject sketchyAddOnRef;
        [SerializeField] private string sketchyAddOnFilePath = "inventory_progress/painting_codeB.img";
        [SerializeField] private string finalSketchyAddOnFilePath = "inventory/painting_codeB.img";
        private string sketchyAddOnReplacement = "filename_max_sketchyAddOn";
        /// <summary>
        /// True while the add-on is being claimed and false for the painting piece or photo;
        /// Initialize resets it to false.
        /// </summary>
        private bool isClaimingReward;

        private Dictionary<DENextRoomsDialogue, Action> dialogueActions = new();
        /// <summary>
        /// The open password window, if any. Leave and OnNextRoomsMinimized close it, and Unity's
        /// bool check treats a destroyed window as absent.
        /// </summary>
        private WindowController pwdInstance;

        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Directional;
        protected override NextRoomsInteractableAnimationType InteractableAnimationType => NextRoomsInteractableAnimationType.Interact;
        protected override string InteractableID => "XArtStore_Painting";

        public override async void Initialize()
        {
            base.Initialize();

            // The key includes the painting variant, so the Admin variant reads and writes
            // "Admin_XArtStore_Painting".
            string paintingState = NextRoomsPersistenceRepository.Instance.GetInteractableState(string.Format("{0}_{1}", artShopPainting, InteractableID));
            bool finalRewardSet;
            if (hasSketchyAddOn)
            {
                // For the add-on variant, the reward counts as set once the photo file sits in the
                // instant-photos directory; a null directory counts as not set.
                DEDirectory polaroidDirectory = await FileIO.ReadDirectoryFromIDAsync(FileSysConstants.Maximus.InstantPhotosDirectoryId, DEUser.NotSet);
                finalRewardSet = polaroidDirectory != null && polaroidDirectory.fileList.Any(polaroid => polaroid.requiredFileId == "instantPhoto_paint");
            }
            else
            {
                finalRewardSet = paintingState == InteractableID + "_taken";
            }
            // Hides the reward model once it has been claimed.
            rewardGORef.SetActive(!finalRewardSet);
            isClaimingReward = false;
        }

        private async void Start()
        {
            BindDialogueActions();
            propertyBlock = new MaterialPropertyBlock();
            paintingRenderer.GetPropertyBlock(propertyBlock);

            string paintingState = NextRoomsPersistenceRepository.Instance.GetInteractableState(string.Format("{0}_{1}", artShopPainting, InteractableID));
            // Opened or taken both mean the painting was already dissolved, so the value is set
            // straight to 1 instead of animating.
            bool isPaintingOpened = paintingState == InteractableID + "_opened" || paintingState == InteractableID + "_taken";
            propertyBlock.SetFloat(Dissolve, isPaintingOpened ? 1 : 0);
            paintingRenderer.SetPropertyBlock(propertyBlock);

            bool fileExists = await FileIO.FileExists("inventory/SketchyAddOn.exe");
            // The add-on model is hidden if the software is installed. For the Admin painting
            // only, it is also hidden when the installer file already sits in the inventory.
            if (Progress.SaveDataManager.Instance.GetSoftwareInstalled().Contains(DESoftwareType.SketchyAddOn) || (fileExists && artShopPainting == ArtShopPainting.Admin))
            {
                sketchyAddOnRef?.SetActive(false);
            }

            // This check is independent of the saved state: the reward model also hides whenever
            // the final reward file exists.
            if (await FileIO.FileExists(finalRewardFilePath))
            {
                rewardGORef?.SetActive(false);
            }
        }

        private void BindDialogueActions()
        {
            DENextRoomsDialogue inspectPainting = InteractableDialogues.GetDialogueById("Interact");
            dialogueActions.Add(inspectPainting, InspectPainting);

            DENextRoomsDialogue pickUpNormalItemDialogue = InteractableDialogues.GetDialogueById("PickUp_PaintingPiece");
            dialogueActions.Add(pickUpNormalItemDialogue, AttemptToGetPaintingPiece);

            DENextRoomsDialogue pickUpSketchyAddOnDialogue = InteractableDialogues.GetDialogueById("PickUp_SketchyAddOn");
            dialogueActions.Add(pickUpSketchyAddOnDialogue, AttemptToGetSketchyAddOn);

            DENextRoomsDialogue pickUpPolaroidDialogue = InteractableDialogues.GetDialogueById("PickUp_Polaroid");
            // The photo pick-up reuses the painting-piece handler; with hasSketchyAddOn set, that
            // handler leads to the photo claim.
            dialogueActions.Add(pickUpPolaroidDialogue, AttemptToGetPaintingPiece);

            DENextRoomsDialogue leaveDialogue = InteractableDialogues.GetDialogueById("Leave");
            // Leave also closes the password window, so the window cannot outlive the
            // conversation.
            dialogueActions.Add(leaveDialogue, () =>
            {
                DismissInteractable();
                if (pwdInstance)
                {
                    pwdInstance.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation);
                }
            });

            DENextRoomsDialogue okDialogue = InteractableDialogues.GetDialogueById("Ok");
            // Ok ends every get-item conversation, so ClaimObjectBehindWall relies on
            // isClaimingReward to know which pick-up came before it.
            dialogueActions.Add(okDialogue, ClaimObjectBehindWall);

            DENextRoomsDialogue cleanOkDialogue = InteractableDialogues.GetDialogueById("CleanUp_OK");
            dialogueActions.Add(cleanOkDialogue, DismissInteractable);
        }

        public override void OnNextRoomsMinimized()
        {
            // Cleanup runs only while an interaction is active; otherwise there is nothing to
            // close.
            if (!IsInteracting) return;

            if (pwdInstance)
            {
                pwdInstance.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation);
            }
            DismissInteractable();
        }

        private async void InspectPainting()
        {
            try
            {
                pwdInstance = await WindowSpawnerController.SpawnWindow(new WindowRecipe(DESoftwareType.InputDialog,
                                         taskbarTabType: TaskbarTabType.User));
                InputDialogController inputDialogController = pwdInstance.GetComponent<InputDialogController>();
                pwdInstance.SetupAndFocusWindow("", DESoftwareType.InputDialog, null, inputDialogController);

                string osString = await LocalizationUtils.GetLocalizedOSString("OS_InputDialog_PasswordBody");
                // The accepted list holds only paintingPassword. A correct entry starts
                // OnOpenLockedPainting without awaiting it, and the second callback dismisses the
                // interaction.
                inputDialogController.InitializeAsPasswordDialog(osString, new List<string> { paintingPassword }, _ => { OnOpenLockedPainting().Forget(); }, _ => { DismissInteractable(); }, "", "", false);

                // Sent after the window is set up, so the Leave choice in this conversation can
                // close pwdInstance.
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById("Generic_Interacting_Password"), dialogueActions);
            }
            catch (Exception e)
            {
                // A failure while spawning or setting up the window is only logged, and no
                // password conversation is shown.
                Debug.LogError(string.Format("Error while attempting to Open {0}_{1} EX: {2}", artShopPainting, InteractableID, e));
            }
        }

        private async UniTask OnOpenLockedPainting()
        {
            // The password conversation ends first. The opened state is saved only after the
            // dissolve has fully run.
            DEMallEvent.Sender.SendEndConversationEvent();
            await DissolvePainting(1, dissolveDuration).ToUniTask();

            // Because this write waits for the dissolve, an interruption during the animation
            // leaves the saved state unopened.
            NextRoomsPersistenceRepository.Instance.SetInteractableState(string.Format("{0}_{1}", artShopPainting, InteractableID), InteractableID + "_opened");

            // Play the final dialogue depending on what the player is missing.
            if (hasSketchyAddOn)
            {
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(twoItemsDialogueId), dialogueActions);
            }
            else
            {
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(itemBehindDialogueId), dialogueActions);
            }
        }

        private async void AttemptToGetPaintingPiece()
        {
            DENextRoomsDialogue getItemDialogue = InteractableDialogues.GetDialogueById(getItemDialogueId);

            string fileName = await LocalizationUtils.GetLocalizedFileNamesString(rewardFilePathReplacement);
            List<(string dialogueId, IList<object> replacements)> replacements = new()
            {
                ( getItemDialogueId, new object[] { fileName + ".img" } )
            };

            // Marks the claim as the piece or photo. With hasSketchyAddOn set,
            // playPolaroidAnimation is then always true; otherwise it is always false.
            isClaimingReward = false;
            rewardGORef.SetActive(false);
            DismissInteractable(false);

            bool playPolaroidAnimation = !isClaimingReward && hasSketchyAddOn;

            await playerAnimationController.PlayGetItemAnimation(rewardItemType, playPolaroidAnimation);

            DEMallEvent.Sender.SendConversationEvent(getItemDialogue, dialogueActions, replacements);
        }

        private async void AttemptToGetSketchyAddOn()
        {
            DENextRoomsDialogue getItemDialogue = InteractableDialogues.GetDialogueById(getItemDialogueId);

            string fileName = await LocalizationUtils.GetLocalizedFileNamesString(sketchyAddOnReplacement);
            List<(string dialogueId, IList<object> replacements)> replacements = new()
            {
                ( getItemDialogueId, new object[] { fileName + ".exe" } )
            };

            // Marks the claim as the add-on, so ClaimObjectBehindWall adds sketchyAddOnFilePath to
            // the inventory.
            isClaimingReward = true;
            sketchyAddOnRef.SetActive(false);
            DismissInteractable(false);

            await playerAnimationController.PlayGetItemAnimation(DENextRoomsPlayerAvailableItems.Installer, false);

            DEMallEvent.Sender.SendConversationEvent(getItemDialogue, dialogueActions, replacements);
        }

        private async void ClaimObjectBehindWall()
        {
            await playerAnimationController.FinishGetItemAnimation();

            DEMallEvent.Sender.SendEndConversationEvent();
            OnInteractionDismissed();

            // Worked cases: the add-on variant with isClaimingReward false gives a photo claim.
            // With isClaimingReward true, or for any painting without the add-on, the item goes to
            // the inventory instead.
            bool isClaimingPolaroid = !isClaimingReward && hasSketchyAddOn;

            if (isClaimingPolaroid)
            {
                // Makes sure the instant-photos folder exists in the inventory before a photo is
                // added to it; verifyIfFileExists is set on this add.
                await new DEFileAddAction()
                {
                    filepathToAdd = "inventory_progress/instantPhotos.folder",
                    directoryID = FileSysConstants.Maximus.InventoryFolderId,
                    verifyIfFileExists = true
                }.Execute().ToUniTask();
            }

            // A photo goes first (position 0) in the instant-photos directory and is marked
            // unlocked. Any other item goes to position 1 of the inventory folder.
            await new DEFileAddAction()
            {
                filepathToAdd = isClaimingReward ? sketchyAddOnFilePath : rewardFilePath,
                markAsRecentlyAdded = true,
                directoryID = isClaimingPolaroid ? FileSysConstants.Maximus.InstantPhotosDirectoryId : FileSysConstants.Maximus.InventoryFolderId,
                overrideFolderPosition = true,
                customFolderPosition = isClaimingPolaroid ? 0 : 1,
                sendSystemNotification = true,
                markAsFileUnlocked = isClaimingPolaroid
            }.Execute().ToUniTask();

            // Opens the folder that just received the file, with checkForDuplicate set and the
            // open tied to the Mall software.
            await new DEOpenFileAction()
            {
                checkForDuplicate = true,
                filepathToOpen = isClaimingPolaroid ? "inventory/instantPhotos.folder" : "nextRooms/inventory.folder",
                dependsOnSoftware = true,
                dependantSoftware = DESoftwareType.Mall
            }.Execute().ToUniTask();

            // Only the variant without the add-on uses the saved "_taken" state; the add-on
            // variant tracks its photo through the file system.
            if (!hasSketchyAddOn)
            {
                string interactableStateString = string.Format("{0}_{1}", artShopPainting, InteractableID);
                NextRoomsPersistenceRepository.Instance.SetInteractableState(interactableStateString, InteractableID + "_taken");
            }

            // After the add-on is claimed, a clean-up conversation follows; its CleanUp_OK choice
            // only dismisses the interaction.
            if (hasSketchyAddOn && !isClaimingPolaroid)
            {
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(cleanUpDialogueId), dialogueActions);
            }
        }

        public async override void InteractAction()
        {
            base.InteractAction();

            string paintingState = NextRoomsPersistenceRepository.Instance.GetInteractableState(string.Format("{0}_{1}", artShopPainting, InteractableID));

            bool isCanvasOpened = paintingState == InteractableID + "_opened";
            bool isPaintingPieceTaken = paintingState == InteractableID + "_taken";
            bool isRewardTaken;
            if (hasSketchyAddOn)
            {
                DEDirectory polaroidDirectory = await FileIO.ReadDirectoryFromIDAsync(FileSysConstants.Maximus.InstantPhotosDirectoryId, DEUser.NotSet);
                isRewardTaken = polaroidDirectory != null && polaroidDirectory.fileList.Any(polaroid => polaroid.requiredFileId == "instantPhoto_paint");
            }
            else
            {
                isRewardTaken = paintingState == InteractableID + "_taken";
            }
            // Checked on every interaction, so a file already in the final add-on path counts as
            // holding the add-on.
            bool isFinalSketchyFileLocated = await FileIO.FileExists(finalSketchyAddOnFilePath);

            if (isCanvasOpened || isPaintingPieceTaken)
            {
                if (hasSketchyAddOn)
                {
                    // Holding the add-on means its final file exists or the software is installed.
                    bool isSketchyOnPlayerInventory = isFinalSketchyFileLocated || Progress.SaveDataManager.Instance.GetSoftwareInstalled().Contains(DESoftwareType.SketchyAddOn);

                    // Trace: add-on held and photo missing gives the photo-only dialogue. Photo
                    // taken and add-on missing gives the add-on-only dialogue. Both missing gives
                    // the two-items dialogue, and both held gives the opened dialogue.
                    if (isSketchyOnPlayerInventory && !isRewardTaken)
                    {
                        DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById("Painting_OnlyPolaroid"), dialogueActions);
                    }
                    else if (!isSketchyOnPlayerInventory && isRewardTaken)
                    {
                        DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(onlySketchyDialogueId), dialogueActions);
                    }
                    else if (!isSketchyOnPlayerInventory)
                    {
                        DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(twoItemsDialogueId), dialogueActions);
                    }
                    else
                    {
                        DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(openDialogueId), dialogueActions);
                    }
                }
                else
                {
                    // In this branch isRewardTaken equals isPaintingPieceTaken, since both compare
                    // the state with "_taken".
                    if (isRewardTaken || isPaintingPieceTaken)
                    {
                        DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(openDialogueId), dialogueActions);
                    }
                    else
                    {
                        DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(itemBehindDialogueId), dialogueActions);
                    }
                }
            }
            else
            {
                // A painting that is neither opened nor taken starts from the initial dialogue;
                // its Interact choice, when offered, opens the password dialog.
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(initialDialogueId), dialogueActions);
            }
        }

        /// <summary>
        /// Coroutine that moves the shader's dissolve value from its current value to targetValue
        /// over duration seconds. It plays a positional sound once at the start.
        /// </summary>
        IEnumerator DissolvePainting(float targetValue, float duration)
        {
            if (propertyBlock == null)
            {
                Debug.LogError("Property block has not been initialized");
                yield break;
            }

            float startValue = propertyBlock.GetFloat(Dissolve);
            float elapsed = 0;

            Audio.AudioController.PlayWallpaper3DOneshot(FMODEvents.Instance.nr_dissolve, this.transform);

            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                // percent can pass 1 on the last frame, but Mathf.Lerp clamps it. For example,
                // start 0, target 1, duration 1.5 and elapsed 0.75 give 0.5.
                float percent = elapsed / duration;
                float currentValue = Mathf.Lerp(startValue, targetValue, percent);

                propertyBlock.SetFloat(Dissolve, currentValue);
                paintingRenderer.SetPropertyBlock(propertyBlock);

                yield return null;
            }

            // Sets the exact target afterwards. This also covers a zero duration, where the loop
            // never runs.
            propertyBlock.SetFloat(Dissolve, targetValue);
            paintingRenderer.SetPropertyBlock(propertyBlock);
        }
    }
}
