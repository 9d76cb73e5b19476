/*
 * Runs a VHS-store movie rack that hands the player one movie file at a time. InteractAction picks
 * a dialogue from save state, and its pickup options call PickupVhs. PickupVhs closes and deletes
 * any movie files already in the inventory, remembering the first one it finds, then adds the
 * chosen movie from inventory_progress to the inventory folder. A fresh pickup plays the get-item
 * animation and names the new file, while a swap stops the TV and names the old file. Confirm
 * options wait for the animation, open the inventory folder and dismiss.
 * cachedRecentlyAddedMovieName carries the new file's path from PickupVhs to
 * DisplayGetItemsDialogue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Event;
using Event.NextRooms;
using Files;
using Models;
using Models.NextRooms;
using Program.NextRooms.Player;
using Progress;
using Progress.Puzzles;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;
using Utils;
using Windows;

namespace Program.NextRooms.InteractableObjects.VHSStore
{
    public class VhsMovieController : NextRoomsInteractable
    {
        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Directional;

        protected override NextRoomsInteractableAnimationType InteractableAnimationType =>
            NextRoomsInteractableAnimationType.NoAnimation;

        protected override string InteractableID => "XVhsStore_vhsMovie";

        [SerializeField]
        private TVController tvController;

        [SerializeField]
        private string movieRackInitialDialogueId = "MovieRackInitialDialogueId";

        [SerializeField]
        private string movieRackGenericMoviesDialogueId = "MovieRackGenericMovies";

        [SerializeField]
        private string movieRackHasPickedMovieBeforeDialogueId = "VhsBox_HasPickedMovieBefore";

        [SerializeField]
        private string movieRackLightsOffDialogueId = "MovieRackLightsOff";

        [SerializeField]
        private string getItemDialogueId = "Generic_NewItem_Inventory";
        
        [SerializeField]
        private string movieRackAfterPuzzleCompletedDialogueId = "MovieRackPuzzleFinished";

        [SerializeField]
        private DENextRoomVhsMovie nextRoomVhsMovie;
        /// <summary>
        /// Selects the generic-movies dialogue instead of the main one once the lights are on.
        /// </summary>
        [SerializeField]
        private bool isGenericMovieRack;

        /// <summary>
        /// Every pickup closes the windows for each of these paths and deletes the file, whichever
        /// movie is being picked.
        /// </summary>
        private static List<string> MoviesFilePathsToDelete = new()
        {
            "inventory/DreamInGouache.img",
            "inventory/SlasherFest.img",
            "inventory/Rod&Reel.img",
            //generic movies
            "inventory/GenericMovieCase_1.img",
            "inventory/GenericMovieCase_2.img",
            "inventory/GenericMovieCase_3.img",
        };

        /// <summary>
        /// Source file for each movie; the value passed to PickupVhs must be a key here. Each path
        /// has exactly one slash, which the cached path built in PickupVhs relies on.
        /// </summary>
        private static Dictionary<DENextRoomVhsMovie, string> MovieFilePathLocations = new()
        {
            { DENextRoomVhsMovie.BassMasters, "inventory_progress/Rod&Reel.img" },
            { DENextRoomVhsMovie.SlasherFest, "inventory_progress/SlasherFest.img" },
            { DENextRoomVhsMovie.ClosetPop, "inventory_progress/DreamInGouache.img" },
            //generic movies
            { DENextRoomVhsMovie.BlueberrySummer, "inventory_progress/GenericMovieCase_1.img" },
            { DENextRoomVhsMovie.AppleSpring, "inventory_progress/GenericMovieCase_2.img" },
            { DENextRoomVhsMovie.WinterMelon, "inventory_progress/GenericMovieCase_3.img" },
        };

        /// <summary>
        /// Empty until a PickupVhs call has added a file; DisplayGetItemsDialogue reads whatever
        /// path was cached last.
        /// </summary>
        private string cachedRecentlyAddedMovieName = "";
        private Dictionary<DENextRoomsDialogue, Action> dialogueActions = new();

        private void Start()
        {
            BindDialogueActions();
        }

        private void BindDialogueActions()
        {
            DENextRoomsDialogue closetPopDialogue = InteractableDialogues.GetDialogueById("VhsBox_PickupClosetPop");
            dialogueActions.Add(closetPopDialogue, () => PickupVhs(DENextRoomVhsMovie.ClosetPop));

            DENextRoomsDialogue slasherFestDialogue =
                InteractableDialogues.GetDialogueById("VhsBox_PickupSlasherFest");
            dialogueActions.Add(slasherFestDialogue, () => PickupVhs(DENextRoomVhsMovie.SlasherFest));

            DENextRoomsDialogue bassMaster =
                InteractableDialogues.GetDialogueById("VhsBox_PickupRod&Reel");
            dialogueActions.Add(bassMaster, () => PickupVhs(DENextRoomVhsMovie.BassMasters));

            DENextRoomsDialogue genericMovie1 =
                InteractableDialogues.GetDialogueById("VhsBox_PickupGenericMovie1");
            dialogueActions.Add(genericMovie1, () => PickupVhs(DENextRoomVhsMovie.BlueberrySummer));

            DENextRoomsDialogue genericMovie2 =
                InteractableDialogues.GetDialogueById("VhsBox_PickupGenericMovie2");
            dialogueActions.Add(genericMovie2, () => PickupVhs(DENextRoomVhsMovie.AppleSpring));

            DENextRoomsDialogue genericMovie3 =
                InteractableDialogues.GetDialogueById("VhsBox_PickupGenericMovie3");
            dialogueActions.Add(genericMovie3, () => PickupVhs(DENextRoomVhsMovie.WinterMelon));

            DENextRoomsDialogue okRoomieDialogue = InteractableDialogues.GetDialogueById("LeaveMovieConfirm");
            // Both LeaveMovieConfirm and Ok confirm the pickup through GetVhs.
            dialogueActions.Add(okRoomieDialogue, GetVhs);

            DENextRoomsDialogue noRoomieDialogue = InteractableDialogues.GetDialogueById("LeaveVhs");
            dialogueActions.Add(noRoomieDialogue, LeaveVhs);

            DENextRoomsDialogue okDialogue = InteractableDialogues.GetDialogueById("Ok");
            dialogueActions.Add(okDialogue, GetVhs);

            DENextRoomsDialogue okPickedAlreadyDialogue = InteractableDialogues.GetDialogueById("Ok_previouslyPickedUp");
            // Replays the animation and the new-item dialogue for the movie cached by the last
            // pickup.
            dialogueActions.Add(okPickedAlreadyDialogue, DisplayGetItemsDialogue);
        }

        private async void GetVhs()
        {
            // Waits for the get-item animation started in PickupVhs or DisplayGetItemsDialogue to
            // finish before the inventory opens.
            await playerAnimationController.FinishGetItemAnimation();
            OpenMovieInInventory();
        }

        private void LeaveVhs()
        {
            DismissInteractable();
        }

        /// <summary>
        /// async void, so each pickup runs on its own, but within one call the file work, animation
        /// and dialogue follow in order.
        /// </summary>
        private async void PickupVhs(DENextRoomVhsMovie nextRoomVhsMovie)
        {
            //make sure all movie files are deleted
            bool hadPickedMovieBefore = false;

            DEFile? pickedMovie = null;

            // Windows for each path are closed before its file is deleted. Once a file is found,
            // later paths are still deleted but not read, so if both DreamInGouache and
            // SlasherFest exist, pickedMovie holds DreamInGouache.
            foreach (var moviesFilePath in MoviesFilePathsToDelete)
            {
                var openWindows = DEWindowManager.Instance.GetAllWindowInstancesForFilepath(moviesFilePath);
                foreach (var openWindow in openWindows)
                {
                    openWindow.CloseWindow();
                }

                //load previously picked up movie if can
                if (!hadPickedMovieBefore)
                {
                    hadPickedMovieBefore = await FileIO.FileExists(moviesFilePath);

                    //read movie before deleting
                    if (hadPickedMovieBefore)
                    {
                        pickedMovie = await FileIO.ReadFileFromFilePath(moviesFilePath);
                    }
                }

                //always clear all movie files to make sure we don't have any duplicates
                await FileIO.DeleteFileByFilepath(moviesFilePath);
            }

            //add new disk
            string movieFilePath = MovieFilePathLocations[nextRoomVhsMovie];
            var replacements = new List<(string, IList<object>)>();
            // verifyIfFileExists and the notification and recently-added flags are passed to
            // DEFileAddAction; overrideFolderPosition with customFolderPosition 0 asks for the
            // first slot in the folder.
            var fileAddAction = new DEFileAddAction
            {
                filepathToAdd = movieFilePath,
                directoryID = StringConstants.FileSysConstants.Maximus.InventoryFolderId,
                verifyIfFileExists = true,
                sendSystemNotification = true,
                markAsRecentlyAdded = true,
                overrideFolderPosition = true,
                customFolderPosition = 0
            };

            // Awaited so the file exists before it is read back below.
            await fileAddAction.Execute().ToUniTask();

            // Rebuilds the path under the inventory folder from the file name:
            // "inventory_progress/SlasherFest.img" gives InventoryFolderId + "/SlasherFest.img".
            cachedRecentlyAddedMovieName = StringConstants.FileSysConstants.Maximus.InventoryFolderId+ "/" + movieFilePath.Split("/")[1];
            //read file name
            DEFile recentlyAddedMovie = await FileIO.ReadFileFromFilePath(cachedRecentlyAddedMovieName);
            
            // True only when an earlier movie file existed, and pickedMovie is always read in that
            // same case.
            if (hadPickedMovieBefore)
            {
                //stop playing any movie on the TV
                tvController.StopPlayingMovieFromTV();
                string pickedMovieName =
                    await LocalizationUtils.GetLocalizedFileNamesString(pickedMovie.Value.fileNameLocKey);
                var pickedMovieBeforeKeys = new List<(string, IList<object>)>
                {
                    new(movieRackHasPickedMovieBeforeDialogueId, new object[] { pickedMovieName + ".img" })
                };
                replacements = pickedMovieBeforeKeys;
                // The swap dialogue gets the previous movie's localized name plus ".img" as its
                // argument, not the new movie's.
                DEMallEvent.Sender.SendConversationEvent(
                    InteractableDialogues.GetDialogueById(movieRackHasPickedMovieBeforeDialogueId),
                    dialogueActions, replacements);
            }
            else
            {
                // The animation is started before the dialogue is sent; GetVhs later waits for it
                // to finish.
                await playerAnimationController.PlayGetItemAnimation(DENextRoomsPlayerAvailableItems.IMG);
                string recentlyAddedMovieName =
                    await LocalizationUtils.GetLocalizedFileNamesString(recentlyAddedMovie.fileNameLocKey);
                var getItemKeys = new List<(string, IList<object>)>
                {
                    new(getItemDialogueId, new object[] { recentlyAddedMovieName + ".img" })
                };
                replacements = getItemKeys;
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(getItemDialogueId),
                    dialogueActions, replacements);
            }
        }

        /// <summary>
        /// Depends on cachedRecentlyAddedMovieName, so it needs PickupVhs to have run at least
        /// once.
        /// </summary>
        private async void DisplayGetItemsDialogue()
        {
            //get name for movie
            DEFile recentlyAddedMovie = await FileIO.ReadFileFromFilePath(cachedRecentlyAddedMovieName);
            await playerAnimationController.PlayGetItemAnimation(DENextRoomsPlayerAvailableItems.IMG);
            string recentlyAddedMovieName =
                await LocalizationUtils.GetLocalizedFileNamesString(recentlyAddedMovie.fileNameLocKey);
            var getItemKeys = new List<(string, IList<object>)>
            {
                new(getItemDialogueId, new object[] { recentlyAddedMovieName + ".img" })
            };
            DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(getItemDialogueId),
                dialogueActions, getItemKeys);
        }

        private void OpenMovieInInventory()
        {
            // checkForDuplicate and the Mall dependency are handed to DEOpenFileAction along with
            // the inventory folder path.
            DEOpenFileAction openFileAction = new()
            {
                checkForDuplicate = true,
                filepathToOpen = "nextRooms/inventory.folder",
                dependsOnSoftware = true,
                dependantSoftware = DESoftwareType.Mall,
            };
            // The open action runs as a coroutine, and the interactable is dismissed without
            // waiting for it.
            DEInterruptableCoroutine.RunCoroutine(openFileAction.Execute());

            DismissInteractable();
        }

        public override void InteractAction()
        {
            base.InteractAction();

            // Both flags are read again on each interaction, so clearing either puzzle takes
            // effect on the next use.
            bool areLightsOn = SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.BrokenCircuitsA);
            bool puzzleComplete = SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.M_XVhsStore);

            // A completed store puzzle wins over the lights: with both puzzles cleared, the
            // after-puzzle dialogue is sent.
            if (puzzleComplete)
            {
                DEMallEvent.Sender.SendConversationEvent(
                    InteractableDialogues.GetDialogueById(movieRackAfterPuzzleCompletedDialogueId), dialogueActions);
            }else if (areLightsOn)
            {
                if (isGenericMovieRack)
                {
                    DEMallEvent.Sender.SendConversationEvent(
                        InteractableDialogues.GetDialogueById(movieRackGenericMoviesDialogueId), dialogueActions);
                    // Generic racks stop here so the main rack dialogue is not also sent.
                    return;
                }

                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(movieRackInitialDialogueId),
                    dialogueActions);
            }
            else
            {
                // With neither puzzle cleared, only the lights-off dialogue is sent.
                DEMallEvent.Sender.SendConversationEvent(
                    InteractableDialogues.GetDialogueById(movieRackLightsOffDialogueId), dialogueActions);
            }
        }
    }
}
