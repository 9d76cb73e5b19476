/*
 * Runs the arcade prize counter, where arcade tickets are files in a folder and prizes are bought
 * with them. Initialize turns the parallel inspector lists into per-prize dictionaries and spawns
 * one prize object for each prize not yet recorded as claimed. InteractAction opens the store menu
 * with the current ticket count. Picking a prize moves to SelectItemToPurchase, then BuyPrize
 * checks the ticket count, and the final Ok leads to GetStoreItem, which claims the prize and
 * deletes ticket files. While the menu is open and no prize is in focus, file-system events on the
 * tickets folder rebuild the menu, gated by isStoreDialogueActive and isLookingAtPrize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Event.NextRooms;
using Files;
using Models;
using Models.NextRooms;
using Progress.Actions.NextRooms;
using Program.NextRooms.CameraZones;
using Program.NextRooms.Player;
using Program.NextRooms.Roomies;
using SODefinitions.Puzzle;
using Sirenix.Utilities;
using Steam;
using UnityEngine;

using Debug = UnityEngine.Debug;

using Progress.SaveData;
using Utils;

namespace Program.NextRooms.InteractableObjects.Arcade
{
    public class ArcadeStoreController : NextRoomsInteractable, Event.IDESubscriber<Event.DEOSEvent>
    {
        [SerializeField]
        private string initialDialogueId = "ArcadeStore_InitialDialogue";
        [SerializeField]
        private string hasClaimedAllPrizesDialogueId = "ArcadeStore_HasClaimedAllPrizes";
        [SerializeField]
        private string insufficientTicketsDialogueId = "ArcadeStore_InsufficientTicketsForPrize";
        [SerializeField]
        private string getItemDialogueId = "Generic_NewItem_Inventory";

        /// <summary>
        /// Used two ways: as the directory id for every FileIO read of the tickets, and as a
        /// substring that file paths in ReceiveMessage must contain to count as ticket changes.
        /// </summary>
        [SerializeField]
        private string ticketsFolderId = "arcadeTickets";

        /// <summary>
        /// Seconds to wait for the camera blend to finish before showing the next dialogue
        /// </summary>
        [Tooltip("Seconds to wait for the camera blend to finish before showing the next dialogue")]
        [SerializeField]
        private float cameraBlendDurationSeconds = 1f;

        /// <summary>
        /// Element i of this list and of each list below belongs to the i-th value returned by
        /// Enum.GetValues for DEArcadePrize. Each list therefore needs one entry per enum value, in
        /// enum order.
        /// </summary>
        [SerializeField]
        private List<Transform> prizesTransformsList;

        [SerializeField]
        private List<GameObject> prizesPrefabsList;

        [SerializeField]
        private List<string> prizesCamerasList;

        [SerializeField]
        private List<string> prizesNameLocKeysList;

        /// <summary>
        /// For every prize except Chronolog this key goes to GetLocalizedFileNamesString; for
        /// Chronolog it goes to GetLocalizedChronologDate. The result becomes the item name in the
        /// get-item dialogue.
        /// </summary>
        [SerializeField]
        private List<string> prizesNameReplacementLocKeysList;

        /// <summary>
        /// Joined to the localized name with a dot, so a name "photo" and extension "png" show as
        /// "photo.png".
        /// </summary>
        [SerializeField]
        private List<string> prizesNameReplacementExtensionsList;

        /// <summary>
        /// Ticket price per prize. It is compared against GetCurrentTickets in BuyPrize and shown
        /// as text in the purchase dialogue.
        /// </summary>
        [SerializeField]
        private List<int> prizesCostList;

        /// <summary>
        /// Run in GetStoreItem after the get-item animation finishes and before the prize object is
        /// destroyed.
        /// </summary>
        [SerializeField]
        private List<ActionContainer> claimPrizeActionsList;

        [SerializeField]
        private List<DENextRoomsPlayerAvailableItems> prizesItemIconsList;

        /// <summary>
        /// Maps each dialogue option to its callback. It is filled once in Start and passed with
        /// every conversation event, so the dialogue system can invoke the matching action.
        /// </summary>
        private Dictionary<DENextRoomsDialogue, Action> dialogueActions = new Dictionary<DENextRoomsDialogue, Action>();

        /// <summary>
        /// Rebuilt from the serialized lists by BuildDictionariesFromLists on each Initialize. A
        /// prize whose list entry is missing has no key here.
        /// </summary>
        private Dictionary<DEArcadePrize, Transform> prizesTransforms;
        private Dictionary<DEArcadePrize, GameObject> prizesPrefabs;
        private Dictionary<DEArcadePrize, string> prizesCameras;
        private Dictionary<DEArcadePrize, string> prizesNameLocKeys;
        private Dictionary<DEArcadePrize, string> prizesNameReplacementLocKeys;
        private Dictionary<DEArcadePrize, string> prizesNameReplacementExtensions;
        private Dictionary<DEArcadePrize, int> prizesCost;
        private Dictionary<DEArcadePrize, ActionContainer> claimPrizeActions;
        private Dictionary<DEArcadePrize, DENextRoomsPlayerAvailableItems> prizesItemIcons;

        /// <summary>
        /// Spawned controllers for unclaimed prizes. GetStoreItem removes one per claim, and an
        /// empty list makes InteractAction show the all-claimed dialogue.
        /// </summary>
        private List<ArcadePrizeController> currentAvailablePrizes = new List<ArcadePrizeController>();

        /// <summary>
        /// Set by SelectItemToPurchase, then read by BuyPrize and GetStoreItem to know which prize
        /// the purchase flow is about.
        /// </summary>
        private DEArcadePrize currentSelectedPrize;
        /// <summary>
        /// Written by BuyPrize and later read by GetStoreItem as the number of tickets to delete.
        /// </summary>
        private int prizeCost;
        /// <summary>
        /// True while the camera is focused on a selected prize. This blocks ticket-driven menu
        /// refreshes and makes minimizing return to the store view.
        /// </summary>
        private bool isLookingAtPrize = false;
        /// <summary>
        /// True only while the store menu itself is showing. ReceiveMessage ignores every event
        /// while this is false.
        /// </summary>
        private bool isStoreDialogueActive = false;

        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Directional;
        protected override NextRoomsInteractableAnimationType InteractableAnimationType => NextRoomsInteractableAnimationType.NoAnimation;
        protected override string InteractableID => "XArcade_Store";

        /// <summary>
        /// Resets both flags, rebuilds the lookups, then spawns the unclaimed prizes.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            isLookingAtPrize = false;
            isStoreDialogueActive = false;
            BuildDictionariesFromLists();

            // Available prizes are every enum value minus the persisted claimed set. If nothing
            // has been claimed, all prizes spawn.
            var claimedPrizes = NextRoomsPersistenceRepository.Instance.GetArcadeClaimedPrizes();
            var availablePrizes = ((DEArcadePrize[])Enum.GetValues(typeof(DEArcadePrize))).ToHashSet();
            availablePrizes.ExceptWith(claimedPrizes);

            foreach (DEArcadePrize prize in availablePrizes)
            {
                GameObject prefab = prizesPrefabs[prize];
                Transform spawnPoint = prizesTransforms[prize];
                // Each prefab is parented to this object at its spawn point's position and
                // rotation. The prefab must carry an ArcadePrizeController.
                ArcadePrizeController controller = Instantiate(prefab, spawnPoint.position, spawnPoint.rotation, transform)
                    .GetComponent<ArcadePrizeController>();

                controller.SetupPrizeController(prize, prizesCameras[prize]);
                currentAvailablePrizes.Add(controller);
            }
        }

        /// <summary>
        /// If a prize is in focus, BackToStore first returns the camera. The store flag is then
        /// cleared and the interaction dismissed.
        /// </summary>
        public override void OnNextRoomsMinimized()
        {
            if (isLookingAtPrize)
            {
                BackToStore();
            }

            isStoreDialogueActive = false;
            DismissInteractable();
        }


        /// <summary>
        /// Subscribing only while enabled means file-system events reach ReceiveMessage only while
        /// this object is active.
        /// </summary>
        private void OnEnable()
        {
            Event.DEOSObserver.Instance.AddSubscriber(this, false);
        }

        private void OnDisable()
        {
            Event.DEOSObserver.Instance.DeleteSubscriber(this);
        }

        /// <summary>
        /// Reacts to a duplicated file, or to a file-system reload caused by a file write or
        /// delete. The changed file's path must also contain ticketsFolderId; only then is the menu
        /// rebuilt with the new count.
        /// </summary>
        public void ReceiveMessage(Event.DEOSEvent deEvent)
        {
            if (!isStoreDialogueActive || isLookingAtPrize) return;

            bool isRelevant =
                deEvent.OSEventType == Event.DEOSEventType.FileDuplicated ||
                (deEvent.OSEventType == Event.DEOSEventType.FileSystemReload &&
                 (deEvent.FileOperationType == Event.DEOSFileOperationType.FileWritten ||
                  deEvent.FileOperationType == Event.DEOSFileOperationType.FileDeleted));

            if (!isRelevant) return;

            // Events without FileData give a null path and are dropped by the check below.
            string filePath = deEvent.FileData?.file.GetFilepath();
            if (string.IsNullOrEmpty(filePath) || !filePath.Contains(ticketsFolderId)) return;

            // The refresh is started without awaiting, so ReceiveMessage returns at once.
            RefreshStoreDialogue().Forget();
        }

        /// <summary>
        /// Rebuilds the store menu the same way as InteractAction but leaves both flags unchanged.
        /// </summary>
        private async UniTask RefreshStoreDialogue()
        {
            int currentTickets = await GetCurrentTickets();
            Debug.Log($"[ArcadeStore]: Tickets changed, refreshing dialogue. Current tickets: {currentTickets}");

            DENextRoomsDialogue storeDialogue = InteractableDialogues.GetDialogueById(initialDialogueId);

            List<string> roomieOptionsList = new List<string>();
            foreach (ArcadePrizeController prizeController in currentAvailablePrizes)
            {
                // Option ids come from the enum name, e.g. "ArcadeStore_Polaroid". These match the
                // ids bound in BindDialogueActions.
                roomieOptionsList.Add($"ArcadeStore_{prizeController.GetPrize()}");
            }

            // Supplies the ticket count as the parameter for the initial dialogue's text.
            List<(string id, IList<object> parameters)> storeReplacements = new List<(string, IList<object>)>
            {
                (initialDialogueId, new object[] { currentTickets })
            };

            // Leave is appended after the prizes, so it is always the last option.
            roomieOptionsList.Add("Leave");
            // The options array is written onto the shared dialogue object, and BackToStore later
            // reuses it as is.
            storeDialogue.options = roomieOptionsList.ToArray();

            DEMallEvent
                .Sender
                .SendConversationEvent(storeDialogue, dialogueActions, storeReplacements);
        }

        /// <summary>
        /// Pairs index i of each list with the i-th enum value. The bounds checks skip missing
        /// entries instead of throwing here. For example, with five enum values and four costs, the
        /// fifth prize gets no cost key, and its later prizesCost lookup throws
        /// KeyNotFoundException.
        /// </summary>
        private void BuildDictionariesFromLists()
        {
            var prizes = (DEArcadePrize[])Enum.GetValues(typeof(DEArcadePrize));

            prizesTransforms = new Dictionary<DEArcadePrize, Transform>();
            prizesPrefabs = new Dictionary<DEArcadePrize, GameObject>();
            prizesCameras = new Dictionary<DEArcadePrize, string>();
            prizesNameLocKeys = new Dictionary<DEArcadePrize, string>();
            prizesNameReplacementLocKeys = new Dictionary<DEArcadePrize, string>();
            prizesNameReplacementExtensions = new Dictionary<DEArcadePrize, string>();
            prizesCost = new Dictionary<DEArcadePrize, int>();
            claimPrizeActions = new Dictionary<DEArcadePrize, ActionContainer>();
            prizesItemIcons = new Dictionary<DEArcadePrize, DENextRoomsPlayerAvailableItems>();

            for (int index = 0; index < prizes.Length; index++)
            {
                DEArcadePrize prize = prizes[index];

                if (index < prizesTransformsList.Count)
                {
                    prizesTransforms[prize] = prizesTransformsList[index];
                }
                if (index < prizesPrefabsList.Count)
                {
                    prizesPrefabs[prize] = prizesPrefabsList[index];
                }
                if (index < prizesCamerasList.Count)
                {
                    prizesCameras[prize] = prizesCamerasList[index];
                }
                if (index < prizesNameLocKeysList.Count)
                {
                    prizesNameLocKeys[prize] = prizesNameLocKeysList[index];
                }
                if (index < prizesNameReplacementLocKeysList.Count)
                {
                    prizesNameReplacementLocKeys[prize] = prizesNameReplacementLocKeysList[index];
                }
                if (index < prizesNameReplacementExtensionsList.Count)
                {
                    prizesNameReplacementExtensions[prize] = prizesNameReplacementExtensionsList[index];
                }
                if (index < prizesCostList.Count)
                {
                    prizesCost[prize] = prizesCostList[index];
                }
                if (index < claimPrizeActionsList.Count)
                {
                    claimPrizeActions[prize] = claimPrizeActionsList[index];
                }
                if (index < prizesItemIconsList.Count)
                {
                    prizesItemIcons[prize] = prizesItemIconsList[index];
                }
            }
        }

        /// <summary>
        /// BindDialogueActions may run only once per instance, because Dictionary.Add throws
        /// ArgumentException for a key already present.
        /// </summary>
        void Start()
        {
            BindDialogueActions();
        }

        private void BindDialogueActions()
        {
            // The buy option always acts on currentSelectedPrize, so a prize must have been
            // selected first.
            DENextRoomsDialogue buyHomeDialogue = InteractableDialogues.GetDialogueById("ArcadeStore_Buy_Prize");
            dialogueActions.Add(buyHomeDialogue, BuyPrize);

            DENextRoomsDialogue polaroidDialogue = InteractableDialogues.GetDialogueById("ArcadeStore_Polaroid");
            dialogueActions.Add(polaroidDialogue, () => SelectItemToPurchase(DEArcadePrize.Polaroid));

            DENextRoomsDialogue chronologDialogue = InteractableDialogues.GetDialogueById("ArcadeStore_Chronolog");
            dialogueActions.Add(chronologDialogue, () => SelectItemToPurchase(DEArcadePrize.Chronolog));

            DENextRoomsDialogue stickyHandDialogue = InteractableDialogues.GetDialogueById("ArcadeStore_StickyHand");
            dialogueActions.Add(stickyHandDialogue, () => SelectItemToPurchase(DEArcadePrize.StickyHand));

            DENextRoomsDialogue stickerPackDialogue = InteractableDialogues.GetDialogueById("ArcadeStore_StickerPack");
            dialogueActions.Add(stickerPackDialogue, () => SelectItemToPurchase(DEArcadePrize.StickerPack));

            DENextRoomsDialogue theCopperBoxDialogue = InteractableDialogues.GetDialogueById("ArcadeStore_TheCopperBox");
            dialogueActions.Add(theCopperBoxDialogue, () => SelectItemToPurchase(DEArcadePrize.TheCopperBox));

            // Both the insufficient-tickets acknowledgement and the info Back option return to the
            // store view.
            DENextRoomsDialogue backDialogue = InteractableDialogues.GetDialogueById("InsufficientTicketsOk");
            dialogueActions.Add(backDialogue, BackToStore);

            DENextRoomsDialogue infoBackDialogue = InteractableDialogues.GetDialogueById("Back");
            dialogueActions.Add(infoBackDialogue, BackToStore);

            // Ok ends the get-item dialogue sent by BuyPrize and completes the claim.
            DENextRoomsDialogue okDialogue = InteractableDialogues.GetDialogueById("Ok");
            dialogueActions.Add(okDialogue, GetStoreItem);

            DENextRoomsDialogue leaveDialogue = InteractableDialogues.GetDialogueById("Leave");
            // Clearing the flag stops ticket file events from reopening the menu after leaving.
            dialogueActions.Add(leaveDialogue, () =>
            {
                isStoreDialogueActive = false;
                DismissInteractable();
            });
        }

        /// <summary>
        /// Order matters: finish the get-item animation, run the claim actions, then claim, remove
        /// and destroy the prize object. Next comes the sold-out check, then ticket deletion, and
        /// only then the conversation ends and the interaction is dismissed. As async void, it
        /// hands control back to the dialogue system at the first await.
        /// </summary>
        private async void GetStoreItem()
        {
            await playerAnimationController.FinishGetItemAnimation();
            await claimPrizeActions[currentSelectedPrize].RunActionsAsUniTask();

            ArcadePrizeController claimedPrizeController = currentAvailablePrizes
                .First(prize => prize.GetPrize() == currentSelectedPrize);

            claimedPrizeController.ClaimPrize();

            // Removing before the count check makes the last claim leave Count at 0, which
            // triggers the sold-out branch.
            currentAvailablePrizes.Remove(claimedPrizeController);
            Destroy(claimedPrizeController.gameObject);

            // The sold-out reaction plays once per save, because the persisted flag is set right
            // after it. The achievement is unlocked only if Steam does not already report it.
            if (!NextRoomsPersistenceRepository.Instance.HasSeenPizarroArcadeSoldOut() &&
                currentAvailablePrizes.Count == 0)
            {
                if (!SteamAchievementService.Instance.IsAchievementUnlocked(SteamAchievementsConstants.GetAllItemsInTheArcade))
                {
                    SteamAchievementService.Instance.UnlockAchievement(SteamAchievementsConstants.GetAllItemsInTheArcade);
                }

                Event.DEPizarroEvent.Sender.SendBlockingMessageEvent(
                    "Max_Arcade_SoldOutReaction",
                    DEPizarroAnimation.Hearts);
                NextRoomsPersistenceRepository.Instance.SetHasSeenPizarroArcadeSoldOut(true);
            }

            // Deletes the ticket count that BuyPrize stored in prizeCost.
            await RemoveTickets(prizeCost);
            isStoreDialogueActive = false;
            DEMallEvent.Sender.SendEndConversationEvent(true, true);
            OnInteractionDismissed();
        }



        /// <summary>
        /// Blends the camera back and waits the blend time. It then reads the ticket count and
        /// reopens the initial store dialogue, reusing the options last written onto it. The flags
        /// change only after the delay, just before the dialogue is sent.
        /// </summary>
        private async void BackToStore()
        {
            CameraZoneManager.Instance.GoToPreviousCamera(true);

            await UniTask.Delay(TimeSpan.FromSeconds(cameraBlendDurationSeconds));
            DENextRoomsDialogue initialStoreDialogue = InteractableDialogues.GetDialogueById(initialDialogueId);
            int tickets = await GetCurrentTickets();
            List<(string id, IList<object> parameters)> storeReplacements = new List<(string, IList<object>)>
            {
                (initialDialogueId, new object[] { tickets })
            };
            isLookingAtPrize = false;
            isStoreDialogueActive = true;
            DEMallEvent.Sender.SendConversationEvent(initialStoreDialogue, dialogueActions, storeReplacements);
        }

        /// <summary>
        /// Marks the matching spawned controller as selected and records the prize.
        /// currentSelectedPrize changes only if that prize is still available.
        /// </summary>
        private async void SelectItemToPurchase(DEArcadePrize arcadePrize)
        {
            foreach (ArcadePrizeController prizeController in currentAvailablePrizes)
            {
                if (prizeController.GetPrize() == arcadePrize)
                {
                    prizeController.SetPrizeSelected(true);
                    currentSelectedPrize = arcadePrize;
                }
            }

            // The TheCopperBox reaction is shown only the first time that prize is selected, using
            // a persisted flag.
            if (!NextRoomsPersistenceRepository.Instance.HasSeenPizarroCopperBoxMessage() &&
                arcadePrize == DEArcadePrize.TheCopperBox)
            {
                Event.DEPizarroEvent.Sender.SendSimpleMessageEvent(
                    "Max_Arcade_CopperBoxReaction",
                    DEPizarroAnimation.Surprised);
                NextRoomsPersistenceRepository.Instance.SetHasSeenPizarroCopperBoxMessage(true);
            }

            // Flags change before the delay, so ticket events during the camera blend do not
            // reopen the store menu.
            isLookingAtPrize = true;
            isStoreDialogueActive = false;
            await UniTask.Delay(TimeSpan.FromSeconds(cameraBlendDurationSeconds));
            // Both the dialogue id and its replacement id are "ArcadeStore_Buy" plus the enum
            // name, e.g. "ArcadeStore_BuyPolaroid". The cost is passed as a string.
            DENextRoomsDialogue selectedStorePrizeDialogue = InteractableDialogues.GetDialogueById(string.Format("ArcadeStore_Buy{0}", arcadePrize));
            List<(string id, IList<object> parameters)> storePrizeReplacements = new List<(string, IList<object>)>
            {
                ($"ArcadeStore_Buy{arcadePrize}", new object[]
                {
                    prizesCost[currentSelectedPrize].ToString()
                })
            };
            DEMallEvent.Sender.SendConversationEvent(selectedStorePrizeDialogue, dialogueActions, storePrizeReplacements);
        }

        /// <summary>
        /// With no prizes left, only the all-claimed dialogue is shown, and it has no ticket
        /// parameter. Otherwise the store menu gets one option per remaining prize plus Leave, and
        /// the ticket count is filled into the text.
        /// </summary>
        public override async void InteractAction()
        {
            base.InteractAction();

            if (currentAvailablePrizes.IsNullOrEmpty())
            {
                DEMallEvent.Sender.SendConversationEvent
                (
                    InteractableDialogues.GetDialogueById(hasClaimedAllPrizesDialogueId),
                    dialogueActions);
            }
            else
            {
                int tickets = await GetCurrentTickets();
                Debug.Log($"[Arcade]: CurrentTickets: {tickets}");
                DENextRoomsDialogue storeDialogue = InteractableDialogues.GetDialogueById(initialDialogueId);
                List<string> roomieOptionsList = new List<string>();

                foreach (ArcadePrizeController prizeController in currentAvailablePrizes)
                {
                    roomieOptionsList.Add($"ArcadeStore_{prizeController.GetPrize()}");
                }

                List<(string id, IList<object> parameters)> storeReplacements = new List<(string, IList<object>)>
                {
                    (initialDialogueId, new object[] { tickets })
                };

                roomieOptionsList.Add("Leave");
                storeDialogue.options = roomieOptionsList.ToArray();
                // The flag is set just before sending, so ticket file changes from this point
                // rebuild the menu.
                isStoreDialogueActive = true;
                DEMallEvent
                    .Sender
                    .SendConversationEvent(storeDialogue, dialogueActions,
                        storeReplacements);
            }
        }

        /// <summary>
        /// If the ticket count covers the cost, it builds the item name, and the camera returns
        /// without a blend argument. It then dismisses, hides the prize object (destroyed later in
        /// GetStoreItem) and plays the get-item animation. The get-item dialogue follows, and its
        /// Ok leads to GetStoreItem. No tickets are deleted here.
        /// </summary>
        private async void BuyPrize()
        {
            int tickets = await GetCurrentTickets();
            // Stored in a field so GetStoreItem deletes this amount after the claim.
            prizeCost = prizesCost[currentSelectedPrize];

            // For example, with 7 tickets a cost of 5 proceeds, while a cost of 8 shows the
            // insufficient-tickets dialogue.
            if (tickets >= prizeCost)
            {
                DENextRoomsDialogue getItemDialogue = InteractableDialogues.GetDialogueById(getItemDialogueId);
                string prizeName;

                if (currentSelectedPrize != DEArcadePrize.Chronolog)
                {
                    prizeName = await LocalizationUtils.GetLocalizedFileNamesString(
                        prizesNameReplacementLocKeys[currentSelectedPrize]
                    );
                }
                else
                {
                    prizeName = LocalizationUtils.GetLocalizedChronologDate(prizesNameReplacementLocKeys[currentSelectedPrize]);
                }
                
                string prizeExtension = prizesNameReplacementExtensions[currentSelectedPrize];

                List<(string id, IList<object> parameters)> replacements =
                    new List<(string, IList<object>)>
                    {
                        (getItemDialogueId, new object[] { prizeName + "." + prizeExtension })
                    };
                
                CameraZoneManager.Instance.GoToPreviousCamera(false);
                DismissInteractable(false);
                currentAvailablePrizes.First(prize => prize.GetPrize() == currentSelectedPrize)
                    .gameObject.SetActive(false);
                
                // The second argument is true only for Polaroid.
                await playerAnimationController.PlayGetItemAnimation(prizesItemIcons[currentSelectedPrize],
                    currentSelectedPrize == DEArcadePrize.Polaroid);
                DEMallEvent.Sender.SendConversationEvent(getItemDialogue, dialogueActions, replacements);
            }
            else
            {
                DEMallEvent.Sender.SendConversationEvent
                (
                    InteractableDialogues.GetDialogueById(insufficientTicketsDialogueId),
                    dialogueActions
                );
            }
        }

        /// <summary>
        /// Deletes removedTickets tickets. The first pass walks the folder from last to first,
        /// deleting one plain file per ticket and setting aside compressed files. If tickets are
        /// still owed, the second pass removes entries from inside the compressed files. It returns
        /// as soon as the count reaches zero.
        /// </summary>
        private async UniTask RemoveTickets(int removedTickets)
        {
            DEDirectory ticketsDirectory = await FileIO.ReadDirectoryFromIDAsync(ticketsFolderId);
            List<DEFile> ticketFiles = ticketsDirectory.fileList;
            List<DEFile> compressedFiles = new List<DEFile>();

            // Remove uncompressed tickets from right to left
            for (int i = ticketFiles.Count - 1; i >= 0; i--)
            {
                DEFile ticketFile = ticketFiles[i];

                // Maintain tickets that are compressed, they will be removed after all the tickets are removed
                if (ticketFile.type != DEFileType.cmp)
                {
                    await FileIO.DeleteFileByFilepath(ticketFile.GetFilepath());
                    removedTickets--;
                }
                else
                {
                    compressedFiles.Add(ticketFile);
                }

                if (removedTickets == 0)
                {
                    return;
                }
            }

            // Remove the compressed tickets from the right to the left
            if (removedTickets > 0)
            {
                for (int i = compressedFiles.Count - 1; i >= 0; i--)
                {
                    DEFileFlattener dirFlattener = compressedFiles[i].data as DEFileFlattener;
                    DEDirectory extractedFiles = FileIO.ReadFlattenedDirectory(dirFlattener?.filesLocation);

                    // Remove all the files inside the compressed file
                    for (int j = extractedFiles.fileList.Count - 1; j >= 0; j--)
                    {
                        DEFile extractedFile = extractedFiles.fileList[j];

                        // Each removed entry counts as one ticket. The archive file is deleted
                        // once its listing is empty.
                        extractedFiles.fileList.Remove(extractedFile);
                        removedTickets--;

                        // If the file is empty, remove the compressed file
                        if (!extractedFiles.fileList.Any())
                        {
                            await FileIO.DeleteFileByFilepath(compressedFiles[i].GetFilepath());
                        }

                        // When the count is met inside an archive, its size is recomputed from the
                        // entries left. Each entry adds its overrideFileCompressionSize if that is
                        // positive, else its fileSizeInBytes divided by 3 and rounded up. For
                        // example, entries of 10 and 4 bytes add 4 + 2 = 6. The file data and the
                        // reduced listing are then written back.
                        if (removedTickets == 0)
                        {
                            float totalSize = 0;

                            foreach (DEFile remainingFile in extractedFiles.fileList)
                            {
                                float extractedFileSizeInKb = remainingFile.fileSizeInBytes;
                                totalSize += remainingFile.overrideFileCompressionSize > 0
                                    ? remainingFile.overrideFileCompressionSize
                                    : (int)Math.Ceiling(extractedFileSizeInKb / 3d);
                            }

                            DEFile updatedFile = compressedFiles[i];
                            updatedFile.overrideFileSize = totalSize;

                            await FileIO.UpdateFileData(updatedFile, false, false);
                            await FileIO.WriteFlattenedDirectory(extractedFiles);

                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts one ticket per plain file, and one per entry inside each compressed file's
        /// flattened listing. A missing folder gives 0. For example, two plain files plus an
        /// archive holding 3 give 5.
        /// </summary>
        private async UniTask<int> GetCurrentTickets()
        {
            DEDirectory ticketsDirectory = await FileIO.ReadDirectoryFromIDAsync(ticketsFolderId);
            int tickets = 0;

            if (ticketsDirectory == null)
            {
                return tickets;
            }

            foreach (DEFile ticketFile in ticketsDirectory.fileList)
            {
                if (ticketFile.type == DEFileType.cmp)
                {
                    DEDirectory compressedFolderFiles = FileIO
                        .ReadFlattenedDirectory((ticketFile.data as DEFileFlattener)?.filesLocation);
                    tickets += compressedFolderFiles.fileList.Count;
                }
                else
                {
                    tickets++;
                }
            }

            return tickets;
        }

        /// <summary>
        /// Deletes ticketsUsed tickets through RemoveTickets, but only when at least that many
        /// exist. Otherwise it logs and removes none.
        /// </summary>
        public async void GiveOneTicket(int ticketsUsed)
        {
            int currentTickets = await GetCurrentTickets();

            if (currentTickets < ticketsUsed)
            {
                Debug.Log("[ArcadeStore]: Not enough Tickets give tickets first");
                return;
            }

            await RemoveTickets(ticketsUsed);
        }
    }
}
