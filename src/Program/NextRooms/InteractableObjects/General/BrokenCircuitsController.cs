/*
 * Runs one of two broken circuit panels in the next-rooms scene, chosen by brokenCircuitsType.
 * Every panel-specific value comes from the lookup tables below, keyed by that type: file path,
 * interactable id, dialogue ids, file-name localization key and puzzle id. Interacting starts a
 * conversation. Its Interact option opens the circuit file in a window, and its Leave option
 * dismisses the interaction and closes that window. While the object is enabled it listens for
 * sketchy events, and a Complete event for this panel's file switches off the point light, stops
 * panel B's audio and dismisses the interaction. Save data decides at initialization whether the
 * light, and the audio for panel B, start on.
 */
using System.Collections.Generic;
using Event;
using Event.NextRooms;
using Models;
using Models.NextRooms;
using Program.NextRooms.Cutscene;
using Program.NextRooms.Player;
using Progress;
using Progress.Puzzles;
using UnityEngine;
using Utils;

namespace Program.NextRooms.InteractableObjects.General
{
    using Audio;
    using Cysharp.Threading.Tasks;
    using Files;
    using Progress.SaveData;
    using System;

    public class BrokenCircuitsController : NextRoomsInteractable, IDESubscriber<DESketchyEvent>, INextRoomsAudioEmmiter
    {
        /// <summary>
        /// Selects the row used in the tables below. The indexer lookups in InteractableID,
        /// Initialize and InteractAction throw KeyNotFoundException for any value other than
        /// BrokenCircuitsA or BrokenCircuitsB.
        /// </summary>
        [SerializeField] private DEBrokenCircuits brokenCircuitsType;
        [SerializeField] private Animator animator;
        /// <summary>
        /// Stays lit while the panel's puzzle is unsolved; Initialize and ReceiveMessage switch it
        /// off once the puzzle is cleared.
        /// </summary>
        [SerializeField] private GameObject pointLightRef;

        /// <summary>
        /// The Interact option opens this file, incoming sketchy events are matched against it, and
        /// it is the key for finding the open window to close.
        /// </summary>
        private Dictionary<DEBrokenCircuits, string> brokenCircuitsIndexToFilepath = new()
        {
            { DEBrokenCircuits.BrokenCircuitsA, StringConstants.FileSystemPaths.CircuitsA },
            { DEBrokenCircuits.BrokenCircuitsB, StringConstants.FileSystemPaths.CircuitsB }
        };

        private static Dictionary<DEBrokenCircuits, string> brokenCircuitsIndexToInteractableId =
            new Dictionary<DEBrokenCircuits, string>
            {
                { DEBrokenCircuits.BrokenCircuitsA, "XBrokenCircuitsA" },
                { DEBrokenCircuits.BrokenCircuitsB, "XBrokenCircuitsB" }
            };

        private static Dictionary<DEBrokenCircuits, string> brokenCircuitsIndexToInitialDialogue =
            new Dictionary<DEBrokenCircuits, string>
            {
                { DEBrokenCircuits.BrokenCircuitsA, "BrokenCircuitsA_InitialDialogue" },
                { DEBrokenCircuits.BrokenCircuitsB, "BrokenCircuitsB_InitialDialogue" }
            };

        /// <summary>
        /// Both panels share one inspecting dialogue; InspectBrokenCircuits passes the
        /// panel-specific file name as its argument.
        /// </summary>
        private static Dictionary<DEBrokenCircuits, string> brokenCircuitsIndexToInspectingDialogue =
            new Dictionary<DEBrokenCircuits, string>
            {
                { DEBrokenCircuits.BrokenCircuitsA, "Generic_Interacting_PuzzleOption" },
                { DEBrokenCircuits.BrokenCircuitsB, "Generic_Interacting_PuzzleOption" }
            };

        /// <summary>
        /// Localization keys for the file name shown in the inspecting dialogue; the ".skt"
        /// extension is appended after the lookup.
        /// </summary>
        private static Dictionary<DEBrokenCircuits, string> brokenCircuitsFileNameLocKey =
            new Dictionary<DEBrokenCircuits, string>
            {
                { DEBrokenCircuits.BrokenCircuitsA, "filename_max_brokenCircuitsA" },
                { DEBrokenCircuits.BrokenCircuitsB, "filename_max_brokenCircuitsB" }
            };

        private static Dictionary<DEBrokenCircuits, string> brokenCircuitsIndexToPuzzleCompleteDialogue =
            new Dictionary<DEBrokenCircuits, string>
            {
                { DEBrokenCircuits.BrokenCircuitsA, "BrokenCircuitsA_PuzzleCompleteDialogue" },
                { DEBrokenCircuits.BrokenCircuitsB, "BrokenCircuitsB_PuzzleCompleteDialogue" }
            };

        /// <summary>
        /// Save-data puzzle ids; a cleared puzzle keeps the light off and selects the
        /// puzzle-complete dialogue instead of the initial one.
        /// </summary>
        private static Dictionary<DEBrokenCircuits, DEPuzzleId> brokenCircuitsIndexToPuzzleId =
            new Dictionary<DEBrokenCircuits, DEPuzzleId>
            {
                {DEBrokenCircuits.BrokenCircuitsA, DEPuzzleId.BrokenCircuitsA },
                {DEBrokenCircuits.BrokenCircuitsB, DEPuzzleId.BrokenCircuitsB },
            };
            
        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Directional;
        protected override NextRoomsInteractableAnimationType InteractableAnimationType => NextRoomsInteractableAnimationType.Interact;
        protected override string InteractableID => brokenCircuitsIndexToInteractableId[brokenCircuitsType];
        
        /// <summary>
        /// Maps dialogue options to handlers. It is filled once in Start and passed with every
        /// conversation this object sends, so the chosen option calls back into this class.
        /// </summary>
        private Dictionary<DENextRoomsDialogue, System.Action> dialogueActions = new Dictionary<DENextRoomsDialogue, System.Action>();
        /// <summary>
        /// Assigned only in InitializeEmmiter, for panel B. It is stopped by DestroyEmmiter or when
        /// that panel's puzzle completes.
        /// </summary>
        private FMOD.Studio.EventInstance brokenCircuitsAudioEvent;
        
        /// <summary>
        /// Subscribing and unsubscribing follow the enable state, so a disabled panel does not
        /// react to puzzle completion.
        /// </summary>
        private void OnEnable()
        {
            DESketchyObserver.Instance.AddSubscriber(this);
        }

        private void OnDisable()
        {
            DESketchyObserver.Instance.DeleteSubscriber(this);
        }

        void Start()
        {
            BindDialogueActions();
        }

        public override void Initialize()
        {
            base.Initialize();
            // The cleared state is read at each initialization, so reloading after the puzzle is
            // solved starts with the light off.
            bool isPuzzleCleared = SaveDataManager.Instance.IsPuzzleCleared(brokenCircuitsIndexToPuzzleId[brokenCircuitsType]);
            pointLightRef.SetActive(!isPuzzleCleared);
        }

        #region INextRoomsAudioEmmiter

        public void InitializeEmmiter()
        {
            // Only panel B plays audio, and only while its puzzle is unsolved; otherwise
            // brokenCircuitsAudioEvent keeps its default value.
            bool isPuzzleBCleared = SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.BrokenCircuitsB);
            if(brokenCircuitsType == DEBrokenCircuits.BrokenCircuitsB && !isPuzzleBCleared)
            {
                brokenCircuitsAudioEvent = AudioController.PlayNextRooms3DAudioEvent(FMODEvents.Instance.nr_janitorClosetBrokenCircuits, transform);
            }
        }
        
        public void DestroyEmmiter()
        {
            AudioController.Instance.StopOneShotEvent(brokenCircuitsAudioEvent);
        }

        #endregion

        private void BindDialogueActions()
        {
            DENextRoomsDialogue inspectCircuits = InteractableDialogues.GetDialogueById("Interact");
            dialogueActions.Add(inspectCircuits, InspectBrokenCircuits);

            DENextRoomsDialogue leave = InteractableDialogues.GetDialogueById("Leave");
            // Leave dismisses first and then closes the circuit window if one is open for this
            // panel's file path.
            dialogueActions.Add(leave, () =>
            {
                DismissInteractable();
                Windows.WindowController window = Windows.DEWindowManager.Instance.GetWindow(brokenCircuitsIndexToFilepath[brokenCircuitsType]);
                if (window)
                {
                    window.CloseWindow(Windows.DEWindowCloseAnimation.CloseButtonAnimation);
                }
            });
        }

        public override void OnNextRoomsMinimized()
        {
            // Does nothing unless an interaction is active. Otherwise it closes the circuit
            // window, passing true as the extra argument, and then dismisses.
            if (!IsInteracting)
            {
                return;
            }
            
            Windows.WindowController window = Windows.DEWindowManager.Instance.GetWindow(brokenCircuitsIndexToFilepath[brokenCircuitsType]);
            if (window)
            {
                window.CloseWindow(Windows.DEWindowCloseAnimation.CloseButtonAnimation, true);
            }
            DismissInteractable();
        }

        private async void InspectBrokenCircuits()
        {
            if (brokenCircuitsIndexToFilepath.TryGetValue(brokenCircuitsType, out var filePath))
            {
                DEFile fileToOpen = await FileIO.ReadFileFromFilePath(filePath, DEUser.NotSet);
                // The window opens before the dialogue is sent, with DismissInteractable passed as
                // the window recipe's callback.
                await fileToOpen.data.OpenFileAction(
                    new Windows.WindowRecipe(DEFileTypeExtensions.GetSoftwareType(fileToOpen.type), fileToOpen.GetFilepath(),
                        default(Windows.WindowSpawningType), default(Vector2), default(Vector2), Windows.TaskbarTabType.Buffer,
                        false, DESoftwareType.Mall, DismissInteractable, false)
                );

                string inspectingDialogueId = brokenCircuitsIndexToInspectingDialogue[brokenCircuitsType];
                // Example: if the key localizes to a name N, the dialogue argument becomes
                // "N.skt".
                string fileName = await LocalizationUtils.GetLocalizedFileNamesString(brokenCircuitsFileNameLocKey[brokenCircuitsType]) + ".skt";
                DENextRoomsDialogue inspectingPuzzle = InteractableDialogues.GetDialogueById(inspectingDialogueId);
                // Pairs the dialogue id with its format arguments, so only the inspecting dialogue
                // receives the file name.
                var replacements = new List<(string dialogueId, IList<object> arguments)>
                {
                    (inspectingDialogueId, new[] { fileName })
                };
                
                DEMallEvent.Sender.SendConversationEvent(inspectingPuzzle, dialogueActions, replacements);
            }
            
            // Runs even if no file path is found. For panel B, when Sketchy lacks some colors, the
            // Pizarro warning shows once; the flag is set before sending, so later inspections
            // skip it.
            if (brokenCircuitsType == DEBrokenCircuits.BrokenCircuitsB && !NextRoomsPersistenceRepository.Instance.GetSketchyHasAllColors()
                && !NextRoomsPersistenceRepository.Instance.HasShownMissingColorsPizarro())
            {
                NextRoomsPersistenceRepository.Instance.SetHasShownMissingColorsPizarro(true);
                DEPizarroEvent.Sender.SendBlockingMessageEvent(StringConstants.PizarroConstants.MaxMissingColorsBrokenCircuits, DEPizarroAnimation.Suspicious);
            }
        }

        public override void InteractAction()
        {
            base.InteractAction();
   
            // The cleared state is read on each interaction, so solving the puzzle switches to the
            // completion dialogue without reinitializing.
            bool isPuzzleCleared = SaveDataManager.Instance.IsPuzzleCleared(brokenCircuitsIndexToPuzzleId[brokenCircuitsType]);
            if (isPuzzleCleared)
            {
                string completeDialogueText = brokenCircuitsIndexToPuzzleCompleteDialogue[brokenCircuitsType];
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(completeDialogueText), dialogueActions);
            }
            else
            {
                string initialDialogueText = brokenCircuitsIndexToInitialDialogue[brokenCircuitsType];
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(initialDialogueText), dialogueActions);
            }
        }

        public void ReceiveMessage(DESketchyEvent sketchyEvent)
        {
            // Only completion events matter here; all other sketchy event types are ignored.
            if (sketchyEvent.EventType != DESketchyEventType.Complete)
            {
                return;
            }
            
            if(brokenCircuitsIndexToFilepath.TryGetValue(brokenCircuitsType, out var filePath))
            {
                // Completion of any other file, such as the other panel's, leaves this panel
                // unchanged.
                if(sketchyEvent.Filepath == filePath)
                {
                    pointLightRef.SetActive(false); 
                    
                    // Only panel B ever starts audio, so only panel B stops it here.
                    if(brokenCircuitsType == DEBrokenCircuits.BrokenCircuitsB)
                    {
                        AudioController.Instance.StopOneShotEvent(brokenCircuitsAudioEvent);
                    }
                    
                    DismissInteractable();
                }
            }
            else
            {
                Debug.LogWarning($"[BrokenCircuitsController] Couldn't find a filepath for entry: {brokenCircuitsType}");
            }
        }
    }
}
