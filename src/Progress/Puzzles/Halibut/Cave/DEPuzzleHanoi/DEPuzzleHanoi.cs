/*
 * Tracks image-collider overlaps between the three stone image windows and, once a
 * large-under-medium stack and a medium-under-small stack share the same medium window, runs a
 * one-time merge. The merge locks the stone windows and input, raises a glitch effect, writes
 * `stacked_stones.img` into `puzzle9`, opens it where the large stone was, lowers the glitch on
 * the new window, then closes and deletes the stones and completes the step. Overlap state lives
 * in a dictionary keyed by collider instance ids and is reset on initialisation.
 * `hasRunMergingStonesCoroutine` stops a second merge from starting; every early exit before the
 * stones are locked clears it so a later event can retry. The next three steps each complete when
 * the correct password is submitted for `puzzle9/puzzle9.folder`.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using DEInput;
using Event;
using Files;
using FMODUnity;
using JetBrains.Annotations;
using Models;
using Program;
using Program.Pizarro;
using UnityEngine;
using UnityEngine.Scripting.APIUpdating;
using UnityEngine.UI;
using Windows;
using Audio;
using Utils;

namespace Progress.Puzzles.Halibut.Cave.DEPuzzleHanoi
{
    #region Hanoi Step 1
    
    /// <summary>
    /// First step: it listens to collider events itself instead of waiting for an OS event.
    /// </summary>
    [CreateAssetMenu(fileName = "9Hanoi_Step1", menuName = "DEPuzzle/Halibut/Cave/9Hanoi_Step1", order = 9)]
    public class DEPuzzleHanoiStep1 : DEPuzzle, IDESubscriber<DEImageColliderEvent>
    {
        /// <summary>
        /// Length of each glitch ramp, used both as the loop bound and as the divisor that turns
        /// elapsed time into a 0–1 lerp factor.
        /// </summary>
        [SerializeField] public float glitchDurationInSeconds;
        /// <summary>
        /// Compared with the event's NormalizedOverlap; a pair below this value is dropped from the
        /// active set even on Enter or Stay.
        /// </summary>
        [SerializeField] public float minimumOverlapForStones;
        /// <summary>
        /// Start and end of the noise ramp pushed into the glitch shader. With 0 and 500 over 2
        /// seconds, 0.5 seconds in gives 125.
        /// </summary>
        [SerializeField] private float noiseMinValue;
        [SerializeField] private float noiseMaxValue = 500f;
        /// <summary>
        /// Template only: each image gets its own copy, so the asset itself is never assigned to an
        /// image.
        /// </summary>
        [SerializeField] private Material glitchMaterial;
        /// <summary>
        /// Stone paths are matched exactly against event file paths, used to find the stone windows
        /// and used to delete the stone files.
        /// </summary>
        [SerializeField] private string mergedStonesSpritePath;
        [SerializeField] private string smallStoneFilePath;
        [SerializeField] private string largeStoneFilePath;
        [SerializeField] private string mediumStoneFilePath;
        
        /// <summary>
        /// Serves as the directory ID for writing the merged file and as the path prefix when
        /// checking whether that file already exists.
        /// </summary>
        private readonly string mergedStonesDirectory = "puzzle9";
        
        /// <summary>
        /// Shader property ids are cached once per type instead of being looked up by string each
        /// frame.
        /// </summary>
        private static readonly int MainTex = Shader.PropertyToID("_MainTex");
        private static readonly int Noise = Shader.PropertyToID("_Noise");
        
        /// <summary>
        /// Set before the async merge starts so further Stay events cannot start a second one. It
        /// is cleared on every failure before the windows are locked, but not after a successful
        /// merge.
        /// </summary>
        private bool hasRunMergingStonesCoroutine;

        // Key: "BottomInstanceId->TopInstanceId" (unique instance overlapping state)
        // Value: The state info (File paths)
        private Dictionary<string, OverlapInstanceState> activeOverlapInstances = new ();

       /// <summary>
       /// One stored bottom/top pair. Entries are only stored with IsActive true; pairs that end
       /// are removed instead of flagged.
       /// </summary>
       private class OverlapInstanceState
        {
            public string BottomFilePath;
            public string TopFilePath;
            public int BottomInstanceId;
            public int TopInstanceId;
            public bool IsActive;
        }

        /// <summary>
        /// Steps are built as new lists on every read.
        /// </summary>
        public override List<DEUser> User =>
            new() { DEUser.Halibut };

        public override List<DEPizarroTalkToMeDialogue> PizarroTalkToMeDialogues => new ()
        {
            new DEPizarroTalkToMeDialogue(
                dialogueId: "HAL_TalkToMe_Puzzle9",
                pizarroAnimation: DEPizarroAnimation.None)
        };

        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipDialogues => new()
        {
            new DEPizarroSystemTipDialogue(
                dialogueId: "HAL_Tip_Puzzle9_1",
                priority: DEPizarroSystemTipPriority.Puzzle,
                pizarroAnimation: DEPizarroAnimation.None),
            new DEPizarroSystemTipDialogue(
                dialogueId: "HAL_Tip_General_9",
                priority: DEPizarroSystemTipPriority.OS,
                pizarroAnimation: DEPizarroAnimation.None),
            new DEPizarroSystemTipDialogue(
                dialogueId: "HAL_Tip_General_10",
                priority: DEPizarroSystemTipPriority.OS,
                pizarroAnimation: DEPizarroAnimation.None)
        };
        
        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipCompletedDialogues => new()
        {
            new DEPizarroSystemTipDialogue(
                dialogueId: "HAL_Tip_Puzzle9_1",
                priority: DEPizarroSystemTipPriority.Puzzle,
                pizarroAnimation: DEPizarroAnimation.None)
        };

        /// <summary>
        /// Subscribing here pairs with the unsubscribe in OnDestroy. Resetting the flag and
        /// dictionary drops overlap state left from an earlier run.
        /// </summary>
        public override void InitializePuzzle()
        {
            base.InitializePuzzle();
            DEImageColliderObserver.Instance.AddSubscriber(this);

            hasRunMergingStonesCoroutine = false;
            activeOverlapInstances = new Dictionary<string, OverlapInstanceState>();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            DEImageColliderObserver.Instance.DeleteSubscriber(this);
        }

        /// <summary>
        /// Called for each collider event. It filters to the two valid stack shapes, updates the
        /// pair set, then tests for a win. Any exception is logged instead of being thrown back to
        /// the observer.
        /// </summary>
        public void ReceiveMessage(DEImageColliderEvent imageColliderEvent)
        {
            try
            {
                string bottomImageFilePath = imageColliderEvent.BottomImageFilePath;
                string topImageFilePath = imageColliderEvent.TopImageFilePath;
                // Zero stands in for a missing or destroyed collider reference, and such events
                // are ignored without touching the state.
                var bottomColliderInstanceId = imageColliderEvent.BottomColliderRef ? imageColliderEvent.BottomColliderRef.GetInstanceID() : 0;
                var topColliderInstanceId = imageColliderEvent.TopColliderRef ? imageColliderEvent.TopColliderRef.GetInstanceID() : 0;

                if (bottomColliderInstanceId == 0 || topColliderInstanceId == 0)
                {
                    return;
                }
                
                // 1. Identify the Overlap Type
                bool isLargeOnMedium = bottomImageFilePath == largeStoneFilePath && topImageFilePath == mediumStoneFilePath;
                // Only these two exact path pairs count as solution stacks. Any other pairing,
                // such as small directly on large, returns below without changing state unless it
                // is one of the two reverse cases.
                bool isMediumOnSmall = bottomImageFilePath == mediumStoneFilePath && topImageFilePath == smallStoneFilePath;

                if (!isLargeOnMedium && !isMediumOnSmall)
                {
                    // Check for reverse (Invalid) configurations
                    bool isMediumOnLarge = bottomImageFilePath == mediumStoneFilePath && topImageFilePath == largeStoneFilePath;
                    // Each reverse case is one of the solution stacks with bottom and top swapped.
                    bool isSmallOnMedium = bottomImageFilePath == smallStoneFilePath && topImageFilePath == mediumStoneFilePath;

                    // If an invalid stack is formed (e.g., Medium underneath Large), invalidate the pair.
                    if (isMediumOnLarge || isSmallOnMedium)
                    {
                        // Ids are passed in event order; the helper swaps them to build the key of
                        // the forward pair.
                        InvalidateReverseOverlap(bottomColliderInstanceId, topColliderInstanceId);
                    }
                    return; 
                }
                
                // 2. Update State using Instance IDs
                string overlapPairKey = $"{bottomColliderInstanceId}->{topColliderInstanceId}";

                // Exit, or an overlap below threshold, drops the pair. With a threshold of 0.5, a
                // Stay event at 0.3 removes the key, so a stack that slides apart stops counting.
                // Removing an absent key does nothing.
                if (imageColliderEvent.ImageColliderEventType == DEImageColliderEventType.Exit || 
                    imageColliderEvent.NormalizedOverlap < minimumOverlapForStones)
                {
                    activeOverlapInstances.Remove(overlapPairKey);
                }
                else // ENTER or STAY
                {
                    // The indexer overwrites, so repeated Stay events for one pair keep a single
                    // entry.
                    activeOverlapInstances[overlapPairKey] = new OverlapInstanceState
                    {
                        BottomFilePath = bottomImageFilePath,
                        TopFilePath = topImageFilePath,
                        BottomInstanceId = bottomColliderInstanceId,
                        TopInstanceId = topColliderInstanceId,
                        IsActive = true
                    };
                }

                // 3. Check Win Condition: We need one LM overlap AND one MS overlap.
                if (hasRunMergingStonesCoroutine)
                {
                    // Skips a merge that is already running or finished; the overlap state above
                    // has still been updated.
                    return;
                }
                
                // Type checks alone are not enough: the medium window under the small one must be
                // the same instance that sits on the large one.
                if (!AreAllStonesOverlappedBySameInstances())
                {
                    return;
                }
                
                // The flag is set before the async check so that events arriving during the await
                // cannot start a second merge.
                hasRunMergingStonesCoroutine = true;
                // Fire-and-forget: its failures are logged inside the method rather than surfacing
                // here.
                CheckFileAndStartMerging().Forget();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }
        
        /// <summary>
        /// Pairs every large-medium stack with every medium-small stack and succeeds when one
        /// shares its middle collider. For example, LM {bottom 10, top 20} and MS {bottom 20, top
        /// 30} match on 20. With two medium windows, LM top 20 and MS bottom 21 do not match.
        /// </summary>
        private bool AreAllStonesOverlappedBySameInstances()
        {
            // 1. Get all active Large-Medium instances/windows
            var activeLMStacks = activeOverlapInstances.Values
                .Where(
                    s => s.IsActive 
                    && s.BottomFilePath == largeStoneFilePath 
                    && s.TopFilePath == mediumStoneFilePath
                 )
                .ToList();

            // 2. Get all active Medium-Small instances/windows
            var activeMSStacks = activeOverlapInstances.Values
                .Where(
                    s => s.IsActive 
                    && s.BottomFilePath == mediumStoneFilePath 
                    && s.TopFilePath == smallStoneFilePath
                )
                .ToList();

            // Must have active stacks of both types
            if (activeLMStacks.Count == 0 || activeMSStacks.Count == 0)
            {
                return false;
            }

            foreach (var LMStack in activeLMStacks)
            {
                foreach (var MSStack in activeMSStacks)
                {
                    // The medium collider is the LM top and the MS bottom, so equal ids mean one
                    // window sits in both stacks.
                    if (LMStack.TopInstanceId == MSStack.BottomInstanceId)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Keys are "bottom-&gt;top". A reverse event with bottom medium 20 and top large 10
        /// removes "10-&gt;20", the key stored when large 10 was under medium 20.
        /// </summary>
        private void InvalidateReverseOverlap(int bottomId, int topId)
        {
            // e.g., If Top=Large, Bottom=Medium, the stack is now Medium (bottom), Large (top).
            // This is an invalid solution state, so we remove the forward key if it exists.
            
            string reverseOverlapKey = $"{topId}->{bottomId}";
            activeOverlapInstances.Remove(reverseOverlapKey);
        }

        /// <summary>
        /// Guards against merging again when the merged file is already present; if it is, the flag
        /// is cleared so a later event repeats the check.
        /// </summary>
        private async UniTaskVoid CheckFileAndStartMerging()
        {
            try
            {
                var isStackedStonesImgInHandler = await FileIO.FileExists($"{mergedStonesDirectory}/stacked_stones.img");
                if (isStackedStonesImgInHandler)
                {
                    hasRunMergingStonesCoroutine = false;
                    return;
                }
                
                // The sound plays before the coroutine is handed to DECoroutineRunner.
                AudioController.PlayOneShot(FMODEvents.Instance.hanoiStonesSFX);
            
                DECoroutineRunner.Run(MergingStones());
            }
            catch (Exception e)
            {
                Debug.LogError($"[Hanoi] CheckFileAndStartMerging failed: {e}");
                hasRunMergingStonesCoroutine = false;
            }
        }

        public override IEnumerator SetupPuzzle(bool isDebug = false)
        {
            // The message depends on whether P7Sanctum is among the cleared puzzles. This method
            // has no yield, so the message is sent at call time, before the base enumerator is
            // run.
            if (SaveDataManager.Instance.GetClearedPuzzles().Contains(DEPuzzleId.P7Sanctum))
            {
                DEPizarroEvent.Sender.SendSimpleMessageEvent(
                    "HAL_P8DeadEnd_EndMessage",
                    DEPizarroAnimation.None);
            }
            else
            {
                DEPizarroEvent.Sender.SendSimpleMessageEvent(
                    "HAL_P8DeadEnd_SequenceBreakEndMessage",
                    DEPizarroAnimation.Suspicious);   
            }
            
            return base.SetupPuzzle(isDebug);
        }

        public override IEnumerator CompletePuzzle(bool isDebug = false)
        {
            // Written as an iterator, so the base completion only runs when the caller enumerates
            // this step.
            yield return base.CompletePuzzle(isDebug); 
        }

        /// <summary>
        /// Each of the three lookups fails fast: it clears the flag and stops before anything is
        /// locked or changed. Because of this, none of these exits need the cleanup in the finally
        /// block.
        /// </summary>
        private IEnumerator MergingStones()
        {
            var smallStoneWindowController =
                DEWindowManager.Instance.GetWindow(smallStoneFilePath);
            if (!smallStoneWindowController)
            {
                Debug.LogWarning($"Couldn't find SmallStone WindowController");
                hasRunMergingStonesCoroutine = false;
                yield break;
            }

            if (!smallStoneWindowController.gameObject.TryGetComponent(out ImageViewerController smallStoneImageViewerController))
            {
                Debug.LogWarning($"Couldn't find SmallStone ImageViewerController");
                hasRunMergingStonesCoroutine = false;
                yield break;
            }

            var smallStoneImage = smallStoneImageViewerController.GetImage();

            var mediumStoneWindowController = DEWindowManager.Instance.GetWindow(mediumStoneFilePath);
            if (!mediumStoneWindowController)
            {
                Debug.LogWarning($"Couldn't find MediumStone WindowController");
                hasRunMergingStonesCoroutine = false;
                yield break;
            }

            if (!mediumStoneWindowController.gameObject.TryGetComponent(out ImageViewerController mediumStoneImageViewerController))
            {
                Debug.LogWarning($"Couldn't find MediumStone ImageViewerController");
                hasRunMergingStonesCoroutine = false;
                yield break;
            }

            var mediumStoneImage = mediumStoneImageViewerController.GetImage();
            
            var largeStoneWindowController = DEWindowManager.Instance.GetWindow(largeStoneFilePath);
            if (!largeStoneWindowController)
            {
                Debug.LogWarning($"Couldn't find LargeStone WindowController");
                hasRunMergingStonesCoroutine = false;
                yield break;
            }

            if (!largeStoneWindowController.gameObject.TryGetComponent(out ImageViewerController largeStoneImageViewerController))
            {
                Debug.LogWarning($"Couldn't find LargeStone ImageViewerController");
                hasRunMergingStonesCoroutine = false;
                yield break;
            }
            
            var largeStoneImage = largeStoneImageViewerController.GetImage();
            
            // Taken now because the stone windows are closed in the finally block, but the large
            // stone's position is still needed to place the merged window.
            var largeStoneRectTransform =
                largeStoneWindowController.gameObject.GetComponent<RectTransform>();

            // We lock our motherfuckers in here
            smallStoneWindowController.SetWindowDraggable(false);
            mediumStoneWindowController.SetWindowDraggable(false);
            largeStoneWindowController.SetWindowDraggable(false);

            // Locking dragging, closing and all input means no window can move or disappear while
            // the effect and file write run. Input is turned back on only in the finally block.
            smallStoneWindowController.SetCanCloseWindow(false);
            mediumStoneWindowController.SetCanCloseWindow(false);
            largeStoneWindowController.SetCanCloseWindow(false);

            // Now we close the door
            InputController.Instance.SetInputInteractable(false);

            // Separate copies give each image its own material. HideAndDontSave keeps the copies
            // out of the hierarchy and unsaved, and they are destroyed after the ramp.
            var glitchMaterialCopy1 = new Material(glitchMaterial) { hideFlags = HideFlags.HideAndDontSave };
            var glitchMaterialCopy2 = new Material(glitchMaterial) { hideFlags = HideFlags.HideAndDontSave };
            var glitchMaterialCopy3 = new Material(glitchMaterial) { hideFlags = HideFlags.HideAndDontSave };
            
            smallStoneImage.material = glitchMaterialCopy1;
            mediumStoneImage.material = glitchMaterialCopy2;
            largeStoneImage.material = glitchMaterialCopy3;

            // The stone sprite's texture is fed in as the main texture so the glitch shader still
            // draws the stone.
            glitchMaterialCopy1.SetTexture(MainTex, smallStoneImage.sprite.texture);
            glitchMaterialCopy2.SetTexture(MainTex, mediumStoneImage.sprite.texture);
            glitchMaterialCopy3.SetTexture(MainTex, largeStoneImage.sprite.texture);

            try
            {
                Debug.Log($"[Hanoi] Starting Glitch Loop...");
                float elapsedTime = 0f;
                // Glitch loop up
                while (elapsedTime < glitchDurationInSeconds)
                {
                    // Stops the ramp early if any stone image has been destroyed.
                    if (!smallStoneImage || !mediumStoneImage || !largeStoneImage) break;

                    // Noise rises from min to max as elapsed time reaches the duration.
                    var currentNoise =
                        Mathf.Lerp(noiseMinValue, noiseMaxValue, elapsedTime / glitchDurationInSeconds);

                    glitchMaterialCopy1.SetFloat(Noise, currentNoise);
                    glitchMaterialCopy2.SetFloat(Noise, currentNoise);
                    glitchMaterialCopy3.SetFloat(Noise, currentNoise);

                    // Unscaled time keeps the ramp running at normal speed whatever the time
                    // scale.
                    elapsedTime += Time.unscaledDeltaTime;
                    yield return null;
                }
                
                // Materials are detached before the copies are destroyed.
                smallStoneImage.material = null;
                mediumStoneImage.material = null;
                largeStoneImage.material = null;

                Destroy(glitchMaterialCopy1);
                Destroy(glitchMaterialCopy2);
                Destroy(glitchMaterialCopy3);
                
                Debug.Log($"[Hanoi] Glitch Loop Finished. Localizing...");
                // Builds the merged image from the configured sprite path; it is combined with the
                // date and localized author into the file record.
                var mergedImage = DEImage.CreateDEImageFromImagePath(mergedStonesSpritePath);

                var todayDate = SaveDataManager.Instance.GetCurrentDateTime().GetAsFormattedString();

                var locTask = LocalizationUtils.GetLocalizedSoftwareString(
                    "DesktopExplorer_Title");
                // Waits on the localization task inside the coroutine; GetResult then reads the
                // finished value.
                yield return locTask.ToCoroutine();
                var author = locTask.GetAwaiter().GetResult();
                
                Debug.Log($"[Hanoi] Localization Finished. Writing File...");
                var imageFile = new DEFile
                {
                    type = DEFileType.img,
                    filename = "stacked_stones",
                    fileNameLocKey = "filename_hal_stackedStones",
                    data = mergedImage,
                    parentDirectoryID = mergedStonesDirectory,
                    author = author,
                    createdDate = todayDate
                };
                // Links the image data back to its file record before the file is written and
                // opened.
                mergedImage.file = imageFile;
                
                // Writing the file
                var writeMergedImageFileTask = FileIO.WriteFileOnDirectoryByIDAsync(
                    mergedStonesDirectory,
                    imageFile,
                    DEOSFileOperationType.FileWritten);
                // The window is opened only after the write completes, so the recipe's file path
                // refers to a written file.
                yield return writeMergedImageFileTask.ToCoroutine();
                
                Debug.Log($"[Hanoi] File Write Completed. Opening Window...");
                var largeStonePos = largeStoneRectTransform.anchoredPosition;
                
                // The y value is negated. A large stone at anchored (300, -200) gives (300, 200)
                // for the TopLeft spawning type.
                var mergedImageWindowRecipe = new WindowRecipe(
                    DESoftwareType.ImageViewer,
                    imageFile.GetFilepath(),
                    WindowSpawningType.TopLeft,
                    new Vector2(largeStonePos.x, largeStonePos.y * -1f),
                    Vector2.zero,
                    TaskbarTabType.Buffer);

                var mergedImageTask = imageFile.data.OpenFileAction(mergedImageWindowRecipe);
                // Polls for up to 8 seconds, advancing with Time.deltaTime. If the task has not
                // finished by then, the controller stays null and the glitch-down is skipped, but
                // the finally block still completes the step.
                float timeout = 8f;
                float timer = 0f;
                while (!mergedImageTask.IsCompleted && timer < timeout)
                {
                    timer += Time.deltaTime;
                    yield return null;
                }

                WindowController mergedImageController = null;
                
                // A completed but faulted task is treated like a timeout, so Result is read only
                // from a successful task.
                if (mergedImageTask.IsCompleted && !mergedImageTask.IsFaulted)
                {
                    Debug.Log($"[Hanoi] Window Opened Successfully.");
                    mergedImageController = mergedImageTask.Result;
                }
                else
                {
                    Debug.LogError("DEPuzzleHanoiStep1 - Spawning task timed out or failed. IsCompleted: " + mergedImageTask.IsCompleted);
                }
                
                // Glitch loop down to distort the current window
                if (mergedImageController)
                {
                    var mergedImageActualImage = mergedImageController
                        .GetComponent<ImageViewerController>().GetImage();

                    elapsedTime = 0f;
                    
                    // A fresh copy for the merged window, set up like the stone copies.
                    Material mergedTransitionMaterial = new Material(glitchMaterial)
                    {
                        hideFlags = HideFlags.HideAndDontSave
                    };
                    
                    mergedImageActualImage.material = mergedTransitionMaterial;
                    mergedTransitionMaterial.SetTexture(MainTex, mergedImageActualImage.sprite.texture);
                    
                    while (elapsedTime < glitchDurationInSeconds)
                    {
                        // The lerp bounds are swapped so the noise falls. With 500 to 0 over 2
                        // seconds, 0.5 seconds in gives 375.
                        var currentNoise =
                            Mathf.Lerp(noiseMaxValue, noiseMinValue, elapsedTime / glitchDurationInSeconds);

                        mergedTransitionMaterial.SetFloat(Noise, currentNoise);

                        elapsedTime += Time.deltaTime;
                        yield return null;
                    }

                    mergedImageActualImage.material = null;
                    Destroy(mergedTransitionMaterial);
                }
                else
                {
                    Debug.LogError("DEPuzzleHanoiStep1 - Could not open merged stone window, mergedImageTask failed");
                }
            }
            finally
            {
                // Runs after the glitch and file steps end, including when one of them throws. The
                // stones are removed and the step completes even if the merged window never
                // opened.
                Debug.Log($"[Hanoi] Cleaning up and restoring input.");
                CloseAllStoneWindowInstances();

                // Deletes the three stone files by path once their windows are closed.
                DeleteStoneFiles();

                InputController.Instance.SetInputInteractable(true);
                // The step completes here, and the merge flag is left set.
                ProgressController.Instance.SelfCompletePuzzle(this, isPuzzleStep: true);
            }
        }

        /// <summary>
        /// Every open window of each stone path is closed, not only the ones in the winning stack.
        /// </summary>
        private void CloseAllStoneWindowInstances()
        {
            CloseAllImageFilepaths(smallStoneFilePath);
            CloseAllImageFilepaths(mediumStoneFilePath);
            CloseAllImageFilepaths(largeStoneFilePath);
        }
        
        private void CloseAllImageFilepaths(string imageFilePath)
        {
            var windowInstances = DEWindowManager.Instance.GetAllWindowInstancesForFilepath(imageFilePath);

            // Counting down keeps the remaining indices valid if closing a window removes it from
            // the returned list.
            for (int i = windowInstances.Count - 1; i >= 0; i--)
            {
                windowInstances[i].CloseWindow();
            }
        }
        
        private void DeleteStoneFiles()
        {
            FileIO.DeleteFileByFilepath(smallStoneFilePath);
            FileIO.DeleteFileByFilepath(mediumStoneFilePath);
            FileIO.DeleteFileByFilepath(largeStoneFilePath);
        }
    }

    #endregion

    #region Hanoi Step 2

    /// <summary>
    /// Completes on the security-question folder's correct password event and has no system tip
    /// after completion.
    /// </summary>
    [CreateAssetMenuAttribute(fileName = "9Hanoi_Step2", menuName = "DEPuzzle/Halibut/Cave/9Hanoi_Step2", order = 10)]
    public class DEPuzzleHanoiStep2 : DEPuzzle
    {
        /// <summary>
        /// Compared with the path of the file carried by the OS event.
        /// </summary>
        private const string SecurityQuestionFolderFilepath = "puzzle9/puzzle9.folder";
        
        public override List<DEUser> User =>
            new() { DEUser.Halibut };

        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipDialogues => new()
        {
            new DEPizarroSystemTipDialogue(
                dialogueId: "HAL_Tip_Puzzle9_2",
                priority: DEPizarroSystemTipPriority.Puzzle,
                pizarroAnimation: DEPizarroAnimation.None)
        };
        
        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipCompletedDialogues => new();

        public override void ReceiveMessage(DEOSEvent osEvent)
        {
            base.ReceiveMessage(osEvent);

            // Base handling runs first. Completion needs both the event type and an exact path
            // match, so passwords for other files are ignored.
            if (osEvent.OSEventType == DEOSEventType.CorrectPasswordSubmitted 
                && osEvent.FileData.file.GetFilepath() == SecurityQuestionFolderFilepath)
            {
                ProgressController.Instance.SelfCompletePuzzle(this, isPuzzleStep: true);
            }
        }
    }

    #endregion
    
    #region Hanoi Step 3
    
    /// <summary>
    /// Same completion trigger as step 2, plus a check on initialisation for a folder that is
    /// already unlocked.
    /// </summary>
    [CreateAssetMenuAttribute(fileName = "9Hanoi_Step3", menuName = "DEPuzzle/Halibut/Cave/9Hanoi_Step3", order = 11)]
    public class DEPuzzleHanoiStep3 : DEPuzzle
    {
        private const string SecurityQuestionFolderFilepath = "puzzle9/puzzle9.folder";
        /// <summary>
        /// Actions run when this step starts with the folder already unlocked.
        /// </summary>
        [SerializeField] private SODefinitions.Puzzle.ActionContainer step2SoftlockActions;

        public override List<DEUser> User =>
            new() { DEUser.Halibut };

        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipDialogues => new();
        
        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipCompletedDialogues => new();

        // If the security question folder is already unlocked, run the softlock actions
        public async override void InitializePuzzle()
        {
            // The base setup runs before the await, so it is not delayed by the file read.
            base.InitializePuzzle();
            
            // The `as` cast yields null if the read file's data is not a folder, and then the
            // actions are skipped.
            var securityQuestionFolder = (await FileIO.ReadFileFromFilePath(SecurityQuestionFolderFilepath)).data as DEFolder;
            if (securityQuestionFolder != null && securityQuestionFolder.state == FolderState.Unlocked)
            {
                step2SoftlockActions.RunActions();
            }
        }

        /// <summary>
        /// The same password event that completed step 2 also completes this step when it arrives
        /// while this step is active.
        /// </summary>
        public override void ReceiveMessage(DEOSEvent osEvent)
        {
            base.ReceiveMessage(osEvent);
            if (osEvent.OSEventType == DEOSEventType.CorrectPasswordSubmitted
                && osEvent.FileData.file.GetFilepath() == SecurityQuestionFolderFilepath)
            {
                ProgressController.Instance.SelfCompletePuzzle(this, isPuzzleStep: true);
            }
        }
    }

    #endregion
    
    #region Hanoi Step 4

    /// <summary>
    /// Mirrors step 3, with its own action container.
    /// </summary>
    [CreateAssetMenuAttribute(fileName = "9Hanoi_Step4", menuName = "DEPuzzle/Halibut/Cave/9Hanoi_Step4", order = 12)]
    public class DEPuzzleHanoiStep4 : DEPuzzle
    {
        private const string SecurityQuestionFolderFilepath = "puzzle9/puzzle9.folder";
        [SerializeField] private SODefinitions.Puzzle.ActionContainer step3SoftlockActions;

        public override List<DEUser> User =>
            new() { DEUser.Halibut };

        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipDialogues => new();
        
        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipCompletedDialogues => new();
        
        // If the security question folder is already unlocked, run the softlock actions
        public async override void InitializePuzzle()
        {
            base.InitializePuzzle();
            
            // The folder is read and checked in the same way as in step 3.
            var securityQuestionFolder = (await FileIO.ReadFileFromFilePath(SecurityQuestionFolderFilepath)).data as DEFolder;
            if (securityQuestionFolder != null && securityQuestionFolder.state == FolderState.Unlocked)
            {
                step3SoftlockActions.RunActions();
            }
        }

        /// <summary>
        /// Completes on the same folder password event as steps 2 and 3.
        /// </summary>
        public override void ReceiveMessage(DEOSEvent osEvent)
        {
            base.ReceiveMessage(osEvent);

            if (osEvent.OSEventType == DEOSEventType.CorrectPasswordSubmitted 
                && osEvent.FileData.file.GetFilepath() == SecurityQuestionFolderFilepath)
            {
                ProgressController.Instance.SelfCompletePuzzle(this, isPuzzleStep: true);
            }
        }
    }

    #endregion
}
