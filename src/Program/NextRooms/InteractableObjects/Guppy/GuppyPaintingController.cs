/*
 * Runs a painting interactable whose state is kept in a storyteller file, ship/mural.stp, and in
 * Guppy persistence flags. Inspecting the painting opens that file in a window. Initialize
 * subscribes to OS events, and ReceiveMessage passes user-made updates of the file to
 * ValidateStpOverwrite, which compares the text inside magicWord tags with a configured word. A
 * match replaces the file with a correct version and then branches on whether the trash can is
 * full: a full can plays the burn animation and marks the painting as on fire, while an empty one
 * plays a failed animation. Any other content swaps in the incorrect version. On Initialize,
 * RecreateStp also resets a file that lacks magic-word tags, unless the painting has already
 * burned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Audio;
using Cysharp.Threading.Tasks;
using Event;
using Event.NextRooms;
using Files;
using Models;
using Models.NextRooms;
using Program.NextRooms.Player;
using Progress;
using Progress.SaveData.Tower;
using Sirenix.Utilities;
using UnityEngine;
using Utils;
using Windows;

namespace Program.NextRooms.InteractableObjects.Guppy
{
    public class GuppyPaintingController : NextRoomsInteractable, IDESubscriber<DEOSEvent>
    {
        /// <summary>
        /// Compared case-insensitively with the trimmed magic word after StripSurroundingBraces in
        /// ValidateStpOverwrite.
        /// </summary>
        [SerializeField] private string inannaMagicWordMatch;
        /// <summary>
        /// Plays the success animation when the trash can is full and the failed animation
        /// otherwise.
        /// </summary>
        [SerializeField] private GuppyTrashCanController trashCanController;

        #region Dialogues

        /// <summary>
        /// Serialized, so a value set in the inspector replaces this default; InteractAction uses
        /// it while the painting is not on fire.
        /// </summary>
        [SerializeField] private string initialDialogueId = "GuppyPainting_InitialDialogue";
        
        private string inannaWithoutTrashDialogueId = "GuppyPainting_InannaWithoutTrash";
        private string inannaWithTrashDialogueId = "GuppyPainting_InannaWithTrash";
        
        private string interactingDialogueId = "Generic_Interacting_Option";
        private string alreadyOnFireDialogueId = "GuppyPainting_AlreadyOnFire";
        #endregion

        #region File Paths

        /// <summary>
        /// The live file the player opens and edits; the other three paths are the sources that
        /// DEFileReplaceAction copies over it.
        /// </summary>
        private string storytellerFilepath = "ship/mural.stp";
        private string incorrectStorytellerFilepath = "ship/mural_incorrect_word.stp";
        private string correctStorytellerFilepath = "ship/mural_correct_word.stp";
        private string correctWordWithoutTrashFilepath = "ship/mural_correct_word_without_trash.stp";
        #endregion

        #region Private Variables

        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Directional;

        protected override NextRoomsInteractableAnimationType InteractableAnimationType =>
            NextRoomsInteractableAnimationType.NoAnimation;

        protected override string InteractableID => "XGuppy_Painting";

        /// <summary>
        /// Filled once in Start and sent with every conversation event, so each dialogue offers
        /// Interact and Leave.
        /// </summary>
        private readonly Dictionary<DENextRoomsDialogue, Action> dialogueActions = new Dictionary<DENextRoomsDialogue, Action>();

        #endregion

        /// <summary>
        /// Text loc keys of the four stock mural variants; RecreateStp leaves the file alone when
        /// its textLocKey matches one of them, in any letter case.
        /// </summary>
        private List<string> stpLocKeys = new()
        {
            "GUP_GMax_Mural",
            "GUP_GMax_Mural_IncorrectWord",
            "GUP_GMax_Mural_CorrectWord",
            "GUP_GMax_Mural_NoWasteBin",
        };

        #region Init

        private void Start()
        {
            BindDialogueActions();
        }

        private void OnDestroy()
        {
            DEOSObserver.Instance.DeleteSubscriber(this);
        }

        /// <summary>
        /// async void: the caller regains control at the first await, before the file read and any
        /// RecreateStp call finish.
        /// </summary>
        public override async void Initialize()
        {
            base.Initialize();
            DEOSObserver.Instance.AddSubscriber(this);
            
            // Once the painting has burned, the file is never reset here.
            bool hasPaintingCaughtFire = GuppyPersistenceRepository.Instance.HasSetPaintingOnFire();
            
            DEFile storytellerUnlockStatus = await FileIO.ReadFileFromFilePath(storytellerFilepath, DEUser.NotSet);
            if (!hasPaintingCaughtFire && storytellerUnlockStatus.data != null)
            {
                RecreateStp(storytellerUnlockStatus.data);
            }
        }
        
        private void BindDialogueActions()
        {
            DENextRoomsDialogue interact = InteractableDialogues.GetDialogueById("Interact");
            dialogueActions.Add(interact, InspectPainting);
            
            DENextRoomsDialogue dismiss = InteractableDialogues.GetDialogueById("Leave");
            dialogueActions.Add(dismiss, LeavePainting);
        }

        #endregion

        #region On Interact

        /// <summary>
        /// Opens the mural in a window recipe tied to the Mall software, passing
        /// DismissInteractable along, then shows the interacting dialogue with the file's localized
        /// name plus ".stp".
        /// </summary>
        private async void InspectPainting()
        {
            DEFile fileToOpen = await FileIO.ReadFileFromFilePath(storytellerFilepath, DEUser.NotSet);
            await fileToOpen.data.OpenFileAction(new WindowRecipe(fileToOpen.type.GetSoftwareType(), fileToOpen.GetFilepath(), WindowSpawningType.Default, Vector2.zero, Vector2.zero, TaskbarTabType.Buffer, false,
                dependantSoftware: DESoftwareType.Mall, DismissInteractable));

            DENextRoomsDialogue interactingDialogue = InteractableDialogues.GetDialogueById(interactingDialogueId);

            string interactingFileName =
                await LocalizationUtils.GetLocalizedFileNamesString(fileToOpen.fileNameLocKey, null);
            
            List<(string, IList<object>)> dialogueOverrides = new()
            {
                (interactingDialogueId, new object[]{$"{interactingFileName}.stp"})
            };
            
            DEMallEvent.Sender.SendConversationEvent(interactingDialogue, dialogueActions, dialogueOverrides);
        }

        private void LeavePainting()
        {
            DismissInteractable();
            // Also closes the storyteller window if InspectPainting left one open.
            WindowController storytellerWindowController = DEWindowManager.Instance.GetWindow(storytellerFilepath);
            if (storytellerWindowController)
            {
                storytellerWindowController.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation, false);
            }
        }

        public override void InteractAction()
        {
            base.InteractAction();
            
            // After the fire, only the already-on-fire dialogue is offered.
            if (GuppyPersistenceRepository.Instance.HasSetPaintingOnFire())
            {
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(alreadyOnFireDialogueId),dialogueActions);
            }
            else
            {
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(initialDialogueId), dialogueActions);
            }
        }

        #endregion

        #region Monitor File System

        public void ReceiveMessage(DEOSEvent osEvent)
        {
            // Three filters follow: only file-system reloads, only file updates that carry data,
            // and only events not flagged TriggeredByAction.
            if (osEvent.OSEventType != DEOSEventType.FileSystemReload)
            {
                return;
            }

            if (osEvent.FileOperationType != DEOSFileOperationType.FileUpdated ||
                osEvent.FileData == null)
            {
                return;
            }

            if (osEvent.TriggeredByAction)
            {
                return;
            }

            ValidateStpOverwrite(osEvent.FileData);
        }

        /// <summary>
        /// A file with a loc key is left alone when its text key is a stock variant; otherwise
        /// oldText stays "" and the file is replaced. A file without a loc key is judged by its own
        /// text, so "hello" without tags is replaced by the incorrect version.
        /// </summary>
        private async void RecreateStp(DEFileData fileData)
        {
            DEFile currentFile = await FileIO.ReadFileFromFilePath(storytellerFilepath, DEUser.NotSet);
            DEStoryteller storyteller = currentFile.data as DEStoryteller;

            // Stays empty for files with a loc key, so the tag match below fails for them and
            // replacement follows.
            string oldText = "";
            if (!currentFile.fileNameLocKey.IsNullOrWhitespace())
            {
                if (storyteller != null)
                {
                    bool hasCorrectStpAlready = stpLocKeys.Contains(storyteller.textLocKey, StringComparer.OrdinalIgnoreCase);
                    if (hasCorrectStpAlready)
                    {
                        return;
                    }
                }
            }
            else
            {
                oldText = ((DEStoryteller)currentFile.data).text;
            }
            
            var fileReplaceAction = new DEFileReplaceAction
            {
                filepathToReplace = storytellerFilepath,
                keepOriginalFileName = true,
            };

            // The lazy group with Singleline captures across newlines and stops at the first
            // closing tag, e.g. "<magicWord>\nabc\n</magicWord>" captures "\nabc\n".
            string magicWordMatchPattern = @"<magicWord>(.*?)</magicWord>";
            
            var stpNoMagicWordMatch = Regex.Match(oldText, magicWordMatchPattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            // Only text with no tag pair at all is replaced; text that already contains tags is
            // kept.
            if (!stpNoMagicWordMatch.Success)
            {
                fileReplaceAction.newFilepath = incorrectStorytellerFilepath;
                await fileReplaceAction.Execute().ToUniTask();
                
                // A single space is passed as the replacement word, since there is no typed word
                // to show.
                DEWindowEvent.Sender.SendStorytellerReloadWithReplacementEvent(storytellerFilepath, " ");
            }
        }

        private async void ValidateStpOverwrite(DEFileData fileData)
        {
            // Holds the updated file's path; updates to any other file stop here.
            string storytellerContent = fileData.file.GetFilepath();
            if (storytellerContent != storytellerFilepath)
            {
                return;
            }

            DEFile storytellerFile = await FileIO.ReadFileFromFilePath(storytellerFilepath, DEUser.NotSet);
            // The text is read back from disk rather than taken from the event's file data.
            string text = ((DEStoryteller)storytellerFile.data).text;

            var fileReplaceAction = new DEFileReplaceAction
            {
                filepathToReplace = storytellerFilepath,
                keepOriginalFileName = true,
            };
            
            // Check if it had the magic word that we're looking for
            string magicWordMatchPattern = @"<magicWord>(.*?)</magicWord>";
            
            var magicWordMatch = Regex.Match(text, magicWordMatchPattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (magicWordMatch.Success)
            {
                // Group 1 is the text between the tags: for " Word " Trim gives "Word", which then
                // passes through StripSurroundingBraces before the comparison.
                string magicWord = magicWordMatch.Groups[1].Value;
                string stripKey = (magicWord ?? "").Trim().StripSurroundingBraces();
                if (string.Equals(stripKey, inannaMagicWordMatch, StringComparison.OrdinalIgnoreCase))
                {
                    // Input is held in cutscene mode for either trash-can branch and released
                    // after both.
                    DEInput.InputController.Instance.SetCutsceneInput(true);

                    if (GuppyPersistenceRepository.Instance.IsGuppyTrashCanFull())
                    {
                        DEMallEvent.Sender.SendEndConversationEvent(false, true);
                        
                        // 0.3 seconds pass between ending the conversation and the sound and
                        // animation.
                        await UniTask.Delay(TimeSpan.FromSeconds(0.3), ignoreTimeScale: false);
                        
                        AudioController.PlayOneShot(FMODEvents.Instance.gmax_evt_trashBurn);
                        
                        await trashCanController.PlaySuccessAnimation().ToUniTask(trashCanController);
                        
                        // Burning empties the trash can, so the flag is cleared once the animation
                        // ends.
                        GuppyPersistenceRepository.Instance.SetIsGuppyTrashCanFull(false);
                        
                        DismissInteractable();
                        
                        // The correct mural replaces the file only after the animation has
                        // finished.
                        fileReplaceAction.newFilepath = correctStorytellerFilepath;
                        await fileReplaceAction.Execute().ToUniTask();
                        
                        DEWindowObserver.Instance.SendMessage(new DEWindowEvent(DEWindowEventType.WindowReload, storytellerFilepath));
                        
                        // Sets the flag that makes InteractAction show the on-fire dialogue and
                        // stops Initialize from resetting the file.
                        GuppyPersistenceRepository.Instance.SetHasSetPaintingOnFire(true);
                        
                        DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(inannaWithTrashDialogueId), dialogueActions);
                        
                        // Removes three memory-maze images from the GHalibut wastebin after the
                        // burn.
                        await FileIO.DeleteFileOnWastebinByFilepath("memoryMaze0/{bigCatch}.img", DEUser.GHalibut, DEOSFileOperationType.FileDeleted);
                        await FileIO.DeleteFileOnWastebinByFilepath("memoryMaze0/{dontForget}.img", DEUser.GHalibut, DEOSFileOperationType.FileDeleted);
                        await FileIO.DeleteFileOnWastebinByFilepath("memoryMaze0/{anglerTrio}.img", DEUser.GHalibut, DEOSFileOperationType.FileDeleted);
                    }
                    else
                    {
                        DEMallEvent.Sender.SendEndConversationEvent(false, true);
                        
                        await UniTask.Delay(TimeSpan.FromSeconds(0.3), ignoreTimeScale: false);
                        
                        await trashCanController.PlayFailedAnimation().ToUniTask(trashCanController);
                        
                        DismissInteractable(false);
                        
                        // Without trash, the correct word gets a separate variant, and the reload
                        // shows the typed word.
                        fileReplaceAction.newFilepath = correctWordWithoutTrashFilepath;
                        await fileReplaceAction.Execute().ToUniTask();
                        
                        DEWindowEvent.Sender.SendStorytellerReloadWithReplacementEvent(storytellerFilepath, magicWord);

                        DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(inannaWithoutTrashDialogueId), dialogueActions);

                    }
                    
                    DEInput.InputController.Instance.SetCutsceneInput(false);
                }
                else
                {
                    // A wrong word gets the incorrect mural, and the player's word is passed into
                    // the reload.
                    fileReplaceAction.newFilepath = incorrectStorytellerFilepath;
                    await fileReplaceAction.Execute().ToUniTask();
                    
                    DEWindowEvent.Sender.SendStorytellerReloadWithReplacementEvent(storytellerFilepath, magicWord);
                }
            }
            else
            {
                // With no tags found, the incorrect mural is restored and a single space is used
                // as the replacement.
                fileReplaceAction.newFilepath = incorrectStorytellerFilepath;
                await fileReplaceAction.Execute().ToUniTask();

                DEWindowEvent.Sender.SendStorytellerReloadWithReplacementEvent(storytellerFilepath, " ");
            }
        }
        #endregion
    }
}
