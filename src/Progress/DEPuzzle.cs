/*
 * Defines a puzzle as an asset that checks its start, pause and complete conditions for the
 * current user and runs its setup, pause and complete action lists as coroutines. InitializePuzzle
 * starts a stopwatch and subscribes to OS events. PausePuzzle and CompletePuzzle add the elapsed
 * milliseconds to the saved time for the puzzle, and CompletePuzzle also reports that time to the
 * daemon metrics and unsubscribes. While subscribed, a file deletion in a watched folder makes the
 * puzzle scan that folder and regenerate required files that are missing and allowed for the
 * current user. Setup and completion also keep the saved list of system tip dialogues in order.
 * Subclasses override the virtual properties to supply users, dialogues, messages and animations.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Cysharp.Threading.Tasks;
using Event;
using Files;
using Models;
using OS.Daemon;
using Program;
using Program.Pizarro;
using Progress.Puzzles;
using Progress.SaveData;
using Progress.SaveData.Tower;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Progress
{
    /// <summary>
    /// With the default virtual members, a puzzle matches only DEUser.NotSet and adds no dialogues.
    /// It receives OS events only between InitializePuzzle and OnDestroy, which CompletePuzzle also
    /// calls.
    /// </summary>
    public class DEPuzzle : ScriptableObject, IDESubscriber<DEOSEvent>
    {
        [SerializeField] public DEPuzzleId puzzleId;
        [SerializeField] private SODefinitions.Puzzle.ConditionContainer startConditionContainer;
        [SerializeField] private SODefinitions.Puzzle.ConditionContainer pauseConditionContainer;
        [SerializeField] private SODefinitions.Puzzle.ConditionContainer completeConditionContainer;
        [SerializeField] private SODefinitions.Puzzle.ActionContainer setupPuzzleActionsContainer;
        [SerializeField] private SODefinitions.Puzzle.ActionContainer pausePuzzleActionsContainer;
        [SerializeField] private SODefinitions.Puzzle.ActionContainer completePuzzleActionsContainer;
        /// <summary>
        /// Each entry links a requiredFileId to the folder it must stay in and a source folder to
        /// regenerate it from. Entries are grouped by regenerationFolderId when a deletion arrives.
        /// </summary>
        [SerializeField] private List<DERequiredPuzzleFile> requiredFiles;
        /// <summary>
        /// Stays null until InitializePuzzle or CompletePuzzle creates it. PausePuzzle reads it
        /// directly, so InitializePuzzle must run before it.
        /// </summary>
        private Stopwatch puzzleStopwatch;

        public virtual DEParentPuzzleId ParentPuzzleId => DEParentPuzzleId.None;
        public virtual bool ShouldClearPreviousChildPuzzles => false;

        /// <summary>
        /// The three Evaluate methods return false unless the current user is in this list.
        /// </summary>
        public virtual List<DEUser> User => new List<DEUser> { DEUser.NotSet }; 
        public virtual List<DEPizarroTalkToMeDialogue> PizarroTalkToMeDialogues => new List<DEPizarroTalkToMeDialogue>();
        public virtual List<DEPizarroSystemTipDialogue> PizarroSystemTipDialogues => new List<DEPizarroSystemTipDialogue>();
        public virtual List<DEPizarroSystemTipDialogue> PizarroSystemTipCompletedDialogues => new List<DEPizarroSystemTipDialogue>();
        
        public virtual string PuzzleCongratsMessage => "None";
        
        public virtual DEPizarroAnimation PizarroClearAnimation => DEPizarroAnimation.PuzzleBeat;
        /// <summary>
        /// When true, CompletePuzzle sends PuzzleCongratsMessage with PizarroClearAnimation, except
        /// in debug runs.
        /// </summary>
        protected virtual bool HasPizarroPuzzleClearedMessage => false;

        public virtual DEPizarroAnimation PuzzleHintAnimation => DEPizarroAnimation.None;

        /// <summary>
        /// Removes this puzzle from the OS observer, so file deletions are no longer handled.
        /// CompletePuzzle calls this as its last step.
        /// </summary>
        public virtual void OnDestroy()
        {
            DEOSObserver.Instance.DeleteSubscriber(this);
        }

        /// <summary>
        /// Because this is async void, the sender does not wait for the folder scan or for
        /// regeneration to finish.
        /// </summary>
        public virtual async void ReceiveMessage(DEOSEvent osEvent)
        {
            // Only FileSystemReload events that report a deleted file and carry file data are
            // handled. Every other event returns at once.
            if (osEvent.FileData is null || osEvent.OSEventType != DEOSEventType.FileSystemReload || osEvent.FileOperationType != DEOSFileOperationType.FileDeleted) return;
            // Only entries whose regeneration folder is the deleted file's parent directory are
            // checked, so a deletion in any other folder does nothing.
            List<DERequiredPuzzleFile> requiredFilesForFolder = GetRequiredPuzzleFilesFromFolderId(osEvent.FileData.file.parentDirectoryID);
            if (requiredFilesForFolder.Count <= 0) return;
            
            // A set is used so that an id found both directly and inside a flattened directory
            // counts only once.
            HashSet<string> requiredFilesFound = new();

            foreach (var requiredPuzzleFile in requiredFilesForFolder)
            {
                // The folder is read again for each entry, and each read is awaited, so the
                // listing reflects the state after the deletion.
                var fileFoundInRegenFolder = await FileIO.ReadDirectoryFromIDAsync(requiredPuzzleFile.regenerationFolderId, DEUser.NotSet);
                foreach (var file in fileFoundInRegenFolder.fileList)
                {
                    // A file counts only when its requiredFileId equals the id of the entry being
                    // checked, which is why the set can only hold ids from this folder's entries.
                    if (file.requiredFileId is not null && file.requiredFileId.Equals(requiredPuzzleFile.requiredFileId))
                    {
                        requiredFilesFound.Add(file.requiredFileId);
                    }
                    
                    // A file holding DEFileFlattener data points to another location. That
                    // location is read too, so a required file stored there still counts as
                    // present.
                    if (file.data is DEFileFlattener flatDirData)
                    {
                        var filesFromFlatDir = FileIO.ReadFlattenedDirectory(flatDirData.filesLocation, DEUser.NotSet);
                        foreach (var flattenedFile in filesFromFlatDir.fileList)
                        {
                            if (flattenedFile.requiredFileId != null &&
                                flattenedFile.requiredFileId.Equals(requiredPuzzleFile.requiredFileId) && 
                                !requiredFilesFound.Contains(flattenedFile.requiredFileId))
                            {
                                requiredFilesFound.Add(flattenedFile.requiredFileId);
                            }
                        }
                    }
                }
            }

            // For example, with three entries for the folder and two ids found, at least one
            // required file is missing.
            if (requiredFilesFound.Count < requiredFilesForFolder.Count)
            {
                var missingFiles = requiredFilesForFolder.Where(requiredFile => !requiredFilesFound.Contains(requiredFile.requiredFileId)).ToList();
                DEUser currentUser = SaveDataManager.Instance.GetCurrentUser();
                if (currentUser == DEUser.Maximus)
                {
                    // For Maximus, missing files are first narrowed to those that
                    // NextRoomsPersistenceRepository reports as unlocked, whatever
                    // verifyFileHasBeenUnlocked says.
                    missingFiles = missingFiles.Where(file => NextRoomsPersistenceRepository.Instance.IsFileUnlocked(file.requiredFileId)).ToList();
                }
                
                foreach (var missingFile in missingFiles)
                {
                    // A missing file is regenerated unless verifyFileHasBeenUnlocked is set and
                    // the repository for the current user reports it locked. Halibut checks the
                    // cave repository, Maximus the next rooms repository and Admin the tower
                    // repository. Files for other users are regenerated without a check.
                    bool regenFile = true;
                    if (currentUser == DEUser.Halibut && !CavePersistenceRepository.Instance.IsFileUnlocked(missingFile.requiredFileId) && missingFile.verifyFileHasBeenUnlocked)
                    {
                        regenFile = false;
                    }
                    else if (currentUser == DEUser.Maximus && !NextRoomsPersistenceRepository.Instance.IsFileUnlocked(missingFile.requiredFileId) && missingFile.verifyFileHasBeenUnlocked)
                    {
                        regenFile = false;
                    }
                    else if (currentUser == DEUser.Admin && !TowerPersistenceRepository.Instance.IsFileUnlocked(missingFile.requiredFileId) && missingFile.verifyFileHasBeenUnlocked)
                    {
                        regenFile = false;
                    }

                    if (regenFile)
                    {
                        Debug.Log("I am regenerating!");
                        // Files are regenerated one at a time, and each is awaited. The event
                        // carries the new file's data when regeneration returns a file, and is
                        // sent without data otherwise.
                        DEFile? regeneratedFile = await FileIO.RegenerateFileFromFileName(missingFile.requiredFileId, missingFile.regenerationFolderId, missingFile.sourceFolderId);
                        if (regeneratedFile != null)
                        {
                            DEOSEvent.Sender.SendFileRegeneratedEvent(regeneratedFile.Value.data);
                        }
                        else
                        {
                            DEOSEvent.Sender.SendFileRegeneratedEvent();
                        }
                    }
                }
            }
        }

        public virtual void Update()
        {
        }

        /// <summary>
        /// These getters return the container's own list rather than a copy, so changing the result
        /// changes the asset. A missing container yields a new empty list.
        /// </summary>
        public List<DECondition> GetStartConditions()
        {
            if (startConditionContainer != null)
            {
                return startConditionContainer.conditions;
            }
            else
            {
                return new List<DECondition>();
            }
        }
        
        public List<DECondition> GetCompleteConditions()
        {
            if (completeConditionContainer != null)
            {
                return completeConditionContainer.conditions;
            }
            else
            {
                return new List<DECondition>();
            }
        }
        
        public List<DECondition> GetPausePuzzleConditions()
        {
            if (pauseConditionContainer != null)
            {
                return pauseConditionContainer.conditions;
            }
            else
            {
                return new List<DECondition>();
            }
        }

        /// <summary>
        /// Returns false when the current user is not in User or the container is missing.
        /// Otherwise it returns the awaited result of the container's own evaluation.
        /// </summary>
        public async UniTask<bool> EvaluateStartConditions()
        {
            if (User.Contains(SaveDataManager.Instance.GetCurrentUser()) && startConditionContainer != null)
            {
                return await startConditionContainer.EvaluateAsync();
            }

            return false;
        }
        
        public async UniTask<bool> EvaluatePauseConditions()
        {
            if (User.Contains(SaveDataManager.Instance.GetCurrentUser()) && pauseConditionContainer != null)
            {
                return await pauseConditionContainer.EvaluateAsync();
            }
            
            return false;
        }

        public async UniTask<bool> EvaluateCompleteConditions()
        {
            if (User.Contains(SaveDataManager.Instance.GetCurrentUser()) &&
                completeConditionContainer != null)
            {
                return await completeConditionContainer.EvaluateAsync();
            }

            return false;
        }

        /// <summary>
        /// Restarting the stopwatch here means time is counted from initialization. Subscribing is
        /// what lets ReceiveMessage react to file deletions.
        /// </summary>
        public virtual void InitializePuzzle()
        {
            puzzleStopwatch = Stopwatch.StartNew();
            Event.DEOSObserver.Instance.AddSubscriber(this, false);
        }

        /// <summary>
        /// Runs the setup actions and waits for them, then registers the talk-to-me dialogues. Next
        /// it merges this puzzle's system tips into the saved list, writing that list back once
        /// after all tips are processed.
        /// </summary>
        public virtual IEnumerator SetupPuzzle(bool isDebug = false)
        {
            if (setupPuzzleActionsContainer != null && setupPuzzleActionsContainer.actions.Any())
            {
                yield return DECoroutineRunner.Run(RunActions(setupPuzzleActionsContainer.actions, isDebug));
            }

            if (PizarroTalkToMeDialogues.Any())
            {
                SaveDataManager.Instance.AddAvailableTalkToMeDialogues(PizarroTalkToMeDialogues);
            }

            if (PizarroSystemTipDialogues.Any())
            {
                List<DEPizarroSystemTipDialogue> currentSystemTips = SaveDataManager.Instance.GetAvailableSystemTipDialogues();
                foreach (DEPizarroSystemTipDialogue puzzleSystemTip in PizarroSystemTipDialogues)
                {
                    ProcessSystemTip(puzzleSystemTip, currentSystemTips);
                }

                SaveDataManager.Instance.SetAvailableSystemTipDialogues(currentSystemTips);
            }

            yield return null;
        }

        /// <summary>
        /// Tips already in the list are ignored. A Puzzle-priority tip goes to the front, and when
        /// the list then holds more than three, the last OS tip is dropped. For example, [a, b, c]
        /// (all OS) plus Puzzle tip p gives [p, a, b, c], then [p, a, b]. With no OS tip to drop,
        /// the list stays above three. An OS tip is appended only while fewer than three are held,
        /// and other priorities are never added.
        /// </summary>
        private void ProcessSystemTip(DEPizarroSystemTipDialogue puzzleSystemTip,
            List<DEPizarroSystemTipDialogue> currentSystemTips)
        {
            if (currentSystemTips.Contains(puzzleSystemTip)) return;
            if (puzzleSystemTip.priority == DEPizarroSystemTipPriority.Puzzle)
            {
                currentSystemTips.Insert(0, puzzleSystemTip);
                if (currentSystemTips.Count > 3)
                {
                    int lastOSSystemTip =
                        currentSystemTips.FindLastIndex(tip => tip.priority == DEPizarroSystemTipPriority.OS);
                    if (lastOSSystemTip >= 0)
                        currentSystemTips.RemoveAt(lastOSSystemTip);
                }
            }
            else if (puzzleSystemTip.priority == DEPizarroSystemTipPriority.OS && currentSystemTips.Count < 3)
            {
                currentSystemTips.Add(puzzleSystemTip);
            }
        }

        /// <summary>
        /// Adds the stopwatch time to the saved total, then starts the pause actions without
        /// waiting for them.
        /// </summary>
        public virtual void PausePuzzle()
        {
            // Milliseconds are added to the saved float total, so stored times are in
            // milliseconds.
            long puzzleTimeElapsed = puzzleStopwatch.ElapsedMilliseconds;
            float currentTimeElapsed = SaveDataManager.Instance.GetTimeElapsedForPuzzle(puzzleId);
            SaveDataManager.Instance.SetTimeElapsedForPuzzle(puzzleId, currentTimeElapsed + puzzleTimeElapsed);

            if (pausePuzzleActionsContainer != null && pausePuzzleActionsContainer.actions.Any())
            {
                DECoroutineRunner.Run(RunActions(pausePuzzleActionsContainer.actions, false));
            }

        }

        /// <summary>
        /// Works in order: it records the time, reports metrics, waits for the complete actions,
        /// sends the cleared message, updates the system tips, and finally unsubscribes.
        /// </summary>
        public virtual IEnumerator CompletePuzzle(bool isDebug = false)
        {
            // Handle the case where the puzzle was completed before it was initialized
            if (puzzleStopwatch == null)
            {
                puzzleStopwatch = Stopwatch.StartNew();
            }
            
            long puzzleTimeElapsed = puzzleStopwatch.ElapsedMilliseconds;
            float currentTimeElapsed = SaveDataManager.Instance.GetTimeElapsedForPuzzle(puzzleId);
            SaveDataManager.Instance.SetTimeElapsedForPuzzle(puzzleId, currentTimeElapsed + puzzleTimeElapsed);
            
            // The entry for this puzzle is overwritten with the new total, and the whole
            // dictionary is passed back to CaptureData.
            Dictionary<DEPuzzleId, float> currDict = DaemonSystemDataController.GetPuzzleTimeSpentDictionary();
            currDict[puzzleId] = currentTimeElapsed + puzzleTimeElapsed;
            DaemonSystemDataController.CaptureData(DEDaemonMetric.TimeSpentOnPuzzles, currDict);
            
            if (completePuzzleActionsContainer != null && completePuzzleActionsContainer.actions.Any())
            {
                yield return DECoroutineRunner.Run(RunActions(completePuzzleActionsContainer.actions, isDebug));
            }

            if (!isDebug && HasPizarroPuzzleClearedMessage)
            {
                SendPuzzleClearedPizarroMessage(PizarroClearAnimation);   
            }

            // After this puzzle's completed tips are removed, tips from the other active puzzles
            // are merged again. This lets their Puzzle-priority tips take the freed places. The
            // current puzzle is skipped by its id.
            if (PizarroSystemTipCompletedDialogues.Any())
            {
                List<DEPizarroSystemTipDialogue> currentSystemTips = SaveDataManager.Instance.GetAvailableSystemTipDialogues();
                foreach (var clearedTip in PizarroSystemTipCompletedDialogues)
                {
                    if (currentSystemTips.Contains(clearedTip))
                    {
                        currentSystemTips.Remove(clearedTip);
                    }
                }

                foreach (var activePuzzle in ProgressController.Instance.GetCurrentActivePuzzles())
                {
                    if (activePuzzle.puzzleId != puzzleId)
                    {
                        foreach (var puzzleSystemTip in activePuzzle.PizarroSystemTipDialogues)
                        {
                            ProcessSystemTip(puzzleSystemTip, currentSystemTips);
                        }
                    }
                }

                SaveDataManager.Instance.SetAvailableSystemTipDialogues(currentSystemTips);
            }

            OnDestroy();
            yield return null;
        }

        /// <summary>
        /// Actions run one after another, each waited on before the next. In debug runs, actions
        /// marked IsDebugIgnorable are skipped.
        /// </summary>
        private IEnumerator RunActions(List<DEAction> actions, bool isDebug = false)
        {
            foreach (var action in actions)
            {
                if (!isDebug || (isDebug && !action.IsDebugIgnorable))
                {
                    yield return DECoroutineRunner.Run(action.Execute());   
                }
            }
        }

        /// <summary>
        /// Runs only the setup actions, without the dialogue and tip updates that SetupPuzzle
        /// performs.
        /// </summary>
        public IEnumerator RunStartActions(bool isDebug = false)
        {
            if (setupPuzzleActionsContainer != null && setupPuzzleActionsContainer.actions.Any())
            {
                yield return DECoroutineRunner.Run(RunActions(setupPuzzleActionsContainer.actions, isDebug));
            }
        }
        
        /// <summary>
        /// Runs only the complete actions, without the timing, metrics, message, tip updates or
        /// unsubscribing that CompletePuzzle performs.
        /// </summary>
        public IEnumerator RunCompleteActions(bool isDebug = false)
        {
            if (completePuzzleActionsContainer != null && completePuzzleActionsContainer.actions.Any())
            {
                yield return DECoroutineRunner.Run(RunActions(completePuzzleActionsContainer.actions, isDebug));
            }
        }

        protected void SendPuzzleClearedPizarroMessage(DEPizarroAnimation animation = DEPizarroAnimation.PuzzleBeat)
        {
            DEPizarroEvent.Sender.SendSimpleMessageEvent(PuzzleCongratsMessage, animation, false);
        }

        /// <summary>
        /// Folder ids are matched by exact string equality. With no match, the result is an empty
        /// list, which makes ReceiveMessage return early.
        /// </summary>
        private List<DERequiredPuzzleFile> GetRequiredPuzzleFilesFromFolderId(string folderId)
        {
            return requiredFiles.Where(requiredFile => requiredFile.regenerationFolderId == folderId).ToList();
        }

        /// <summary>
        /// Returns true when any required file entry has exactly this id.
        /// </summary>
        public bool ContainsRequiredFileId(string reqFileId)
        {
            return requiredFiles.Any(rf => rf.requiredFileId == reqFileId);
        }
    }
}
