/*
 * Tests for the progress engine. Puzzles are built as ScriptableObject instances, and their
 * private condition and action fields are filled through Set. A ProgressController is then driven
 * either by progress-evaluation events or by calling puzzle methods directly. Results are checked
 * in the save data, the cave persistence repository and the progress and Pizarro observers. Every
 * test first points the data path at a fresh temporary folder, then resets the engine loop, then
 * creates a new save, in that order. Async calls are made synchronous by stepping the engine loop
 * until their UniTask leaves Pending.
 */
using Cysharp.Threading.Tasks;
using Event;
using Event.Progress;
using Files;
using Progress;
using Progress.Puzzles;
using Progress.SaveData;
using SODefinitions.Puzzle;
using StringConstants;
using UnityEngine;
using Utils;
using Xunit;
using static Host.SceneParts;
using static Host.BootScene;

namespace Tests;

// The progress engine: puzzles started, completed, paused and resumed by their conditions, their actions, the files they
// keep, and the debug jump to a puzzle.
public class ProgressTests
{
    /// <summary>
    /// Records the type and puzzle id of each progress event in arrival order, so a test can
    /// compare the exact sequence, as in the complete-then-start check.
    /// </summary>
    private class ProgressListener : IDESubscriber<DEProgressEvent>
    {
        public readonly List<(DEProgressEventType, DEPuzzleId)> Received = new();
        public void ReceiveMessage(DEProgressEvent message) => Received.Add((message.Type, message.PuzzleId));
    }

    /// <summary>
    /// Records the event type and dialogue id of each Pizarro event in arrival order.
    /// </summary>
    internal class PizarroListener : IDESubscriber<DEPizarroEvent>
    {
        public readonly List<(DEPizarroEventType, string)> Received = new();
        public void ReceiveMessage(DEPizarroEvent message) => Received.Add((message.EventType, message.DialogueId));
    }

    // Each test keeps its save data and file system in a folder of its own.
    internal static void FreshDataFolder() =>
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Directory.CreateTempSubdirectory("t-progress-").FullName);

    /// <summary>
    /// Steps the engine loop until the task is no longer Pending, at most 600 times, and fails the
    /// test if it is still pending after that.
    /// </summary>
    internal static void Run(UniTask task) => Assert.True(EngineLoop.RunUntil(() => task.Status != UniTaskStatus.Pending, 600));

    /// <summary>
    /// Same bounded wait as Run, but it then returns the task's bool result.
    /// </summary>
    internal static bool Evaluate(UniTask<bool> task)
    {
        Assert.True(EngineLoop.RunUntil(() => task.Status != UniTaskStatus.Pending, 600));
        // The wait above guarantees the task has finished, so GetResult does not block here; it
        // rethrows if the task faulted.
        return task.GetAwaiter().GetResult();
    }

    // A new save for `user`, with the chapter cache of an earlier save dropped, as deleting the save data does.
    internal static void NewSaveData(DEUser user = DEUser.NotSet)
    {
        // Each call creates a new SaveDataManager object and runs its Initialize to completion
        // before anything reads save data.
        Run(NewObject<SaveDataManager>("SaveDataManager").Initialize());
        ((IChapterPersistenceRepository)CavePersistenceRepository.Instance).ClearCache();
        // With NotSet, the user stays whatever Initialize left it as; otherwise the user is
        // switched after the cache is cleared.
        if (user != DEUser.NotSet) SaveDataManager.Instance.SetCurrentUser(user);
    }

    /// <summary>
    /// The conditions are appended in the order given. With no arguments the container is empty,
    /// and the container test shows an empty container evaluates to true.
    /// </summary>
    internal static ConditionContainer Conditions(params DECondition[] conditions)
    {
        var container = ScriptableObject.CreateInstance<ConditionContainer>();
        container.conditions.AddRange(conditions);
        return container;
    }

    /// <summary>
    /// The actions are appended in the order given.
    /// </summary>
    internal static ActionContainer Actions(params DEAction[] actions)
    {
        var container = ScriptableObject.CreateInstance<ActionContainer>();
        container.actions.AddRange(actions);
        return container;
    }

    /// <summary>
    /// Any container left out is written as null into the puzzle's private field. A puzzle with a
    /// null start container never starts, as the user test checks.
    /// </summary>
    internal static DEPuzzle Puzzle(DEPuzzleId id, ConditionContainer start = null, ConditionContainer complete = null,
        ActionContainer setup = null, ActionContainer completeActions = null, ConditionContainer pause = null)
    {
        var puzzle = ScriptableObject.CreateInstance<DEPuzzle>();
        puzzle.puzzleId = id;
        Set(puzzle, "startConditionContainer", start);
        Set(puzzle, "pauseConditionContainer", pause);
        Set(puzzle, "completeConditionContainer", complete);
        Set(puzzle, "setupPuzzleActionsContainer", setup);
        Set(puzzle, "completePuzzleActionsContainer", completeActions);
        return puzzle;
    }

    /// <summary>
    /// The puzzle list is placed in the private allPuzzles field through NewObject's callback.
    /// Initialize then runs to completion, and one extra engine step runs before the controller is
    /// returned.
    /// </summary>
    internal static ProgressController NewProgressController(params DEPuzzle[] puzzles)
    {
        var controller = NewObject<ProgressController>("ProgressController", c => Set(c, "allPuzzles", puzzles.ToList()));
        Run(controller.Initialize());
        EngineLoop.Step();
        return controller;
    }

    // Sends a progress evaluation, as the game's actions and trackers do, and lets it finish.
    internal static void EvaluateProgress()
    {
        DEOSEvent.Sender.SendProgressEvaluationEvent();
        // Ten frames is enough for the handling to finish, even when it completes one puzzle and
        // starts the next, as in the first test.
        EngineLoop.RunFrames(10);
    }

    /// <summary>
    /// Every listed puzzle must be cleared. In the container test, clearing P1 alone leaves it
    /// false and clearing P2 as well makes it true.
    /// </summary>
    internal static DECondition PuzzlesCompleted(params DEPuzzleId[] ids)
    {
        var condition = new DEPuzzleCompletedCondition();
        Set(condition, "requiredCompletedPuzzles", ids.ToList());
        return condition;
    }

    /// <summary>
    /// Holds while the cave repository's HasFinishedCave flag equals value, so CaveFinished(false)
    /// is the opposite test of CaveFinished(true).
    /// </summary>
    internal static DECondition CaveFinished(bool value)
    {
        var condition = new DECheckBoolPersistenceValueCondition();
        Set(condition, "repository", DEPersistenceRepository.Cave);
        Set(condition, "cavePersistenceKey", DECavePersistenceKeys.HasFinishedCave);
        Set(condition, "value", value);
        return condition;
    }

    /// <summary>
    /// Writes a bool into the cave repository under the given key; it is used as a setup or
    /// complete action.
    /// </summary>
    internal static DEAction SetCaveValue(DECavePersistenceKeys key, bool value)
    {
        var action = new DESetBoolPersistenceValueAction();
        Set(action, "repository", DEPersistenceRepository.Cave);
        Set(action, "cavePersistenceKey", key);
        Set(action, "value", value);
        return action;
    }

    /// <summary>
    /// For example, NoteJson("d", "hint") gives
    /// {"filename":"hint","type":".npg","parentDirectoryID":"d","data":{"text":""}}. A
    /// requiredFileId is added before data only when one is given. Tests address the note as
    /// directory + "/" + name + ".npg".
    /// </summary>
    internal static string NoteJson(string directory, string name, string requiredFileId = null) =>
        $"{{\"filename\":\"{name}\",\"type\":\".npg\",\"parentDirectoryID\":\"{directory}\"" +
        (requiredFileId == null ? "" : $",\"requiredFileId\":\"{requiredFileId}\"") + ",\"data\":{\"text\":\"\"}}";

    /// <summary>
    /// The directory is always parented to the root directory. Its fileList joins the given file
    /// JSON strings with commas, so passing no files gives an empty list.
    /// </summary>
    private static string DirectoryJson(string id, string[] files) =>
        $"{{\"id\":\"{id}\",\"parentDirectoryID\":\"{FileSysConstants.RootDirectory}\",\"fileList\":[{string.Join(",", files)}]}}";

    // A directory of the user's file system as the game keeps it in the data folder.
    internal static void WriteDirectory(DEUser user, string id, params string[] files)
    {
        // Each user has a folder under the data path, and each directory is stored there as
        // <id>.json.
        var folder = Path.Combine(Application.persistentDataPath, FileSysConstants.GameDataFileSysPath, user.ToString());
        // CreateDirectory does nothing if the folder already exists, so several directories of one
        // user can share it.
        Directory.CreateDirectory(folder);
        // The file is overwritten, which the unlock test relies on to list the deleted note again.
        File.WriteAllText(Path.Combine(folder, id + ".json"), DirectoryJson(id, files));
    }

    // The original of a directory, as the game ships it in Resources.
    private static void RegisterOriginalDirectory(DEUser user, string id, params string[] files) =>
        Resources.Register(FileSysConstants.FileSysDirectory + "/" + user + "/" + id, new TextAsset(DirectoryJson(id, files)) { name = id });

    /// <summary>
    /// This steps the engine loop itself, so calling it inside a RunUntil predicate advances the
    /// loop on each check.
    /// </summary>
    internal static bool FileExists(string filepath) => Evaluate(FileIO.FileExists(filepath));

    [Fact]
    public void ProgressEvaluationCompletesTheStartedPuzzleThenStartsTheOneItUnlocks()
    {
        // These three calls run in this order in every test, so the new save and any written
        // directories land in this test's own folder.
        FreshDataFolder();
        EngineLoop.Reset();
        NewSaveData();
        var first = Puzzle(DEPuzzleId.P1Inanna, complete: Conditions(CaveFinished(true)));
        var second = Puzzle(DEPuzzleId.P2Elephant, start: Conditions(PuzzlesCompleted(DEPuzzleId.P1Inanna)));
        // The first puzzle is stored as started before the controller exists. The next assertions
        // show the controller takes it up as active from the save.
        SaveDataManager.Instance.SetStartedPuzzles(new[] { first });
        var progress = NewProgressController(first, second);
        var events = new ProgressListener();
        DEProgressObserver.Instance.AddSubscriber(events);
        try
        {
            // HasFinishedCave is still unset, so the complete condition fails: no events are sent
            // and the first puzzle stays the only active one.
            EvaluateProgress();
            Assert.Empty(events.Received);
            Assert.Same(first, Assert.Single(progress.GetCurrentActivePuzzles()));

            CavePersistenceRepository.Instance.SetHasFinishedCave(true);
            // A single evaluation both completes the first puzzle and then starts the second,
            // whose start condition is that first completion.
            EvaluateProgress();

            Assert.Equal(new[] { (DEProgressEventType.PuzzleCompleted, DEPuzzleId.P1Inanna), (DEProgressEventType.PuzzleStarted, DEPuzzleId.P2Elephant) },
                events.Received);
            // On completion the puzzle moves from the started list to the cleared list, and the
            // newly started puzzle replaces it in the started list.
            Assert.Equal(new[] { DEPuzzleId.P1Inanna }, SaveDataManager.Instance.GetClearedPuzzles());
            Assert.Equal(new[] { DEPuzzleId.P2Elephant }, SaveDataManager.Instance.GetStartedPuzzles());
            Assert.Same(second, Assert.Single(progress.GetCurrentActivePuzzles()));
        }
        finally
        {
            // The observer keeps its subscribers across tests, so the listener is removed even
            // when an assertion fails.
            DEProgressObserver.Instance.DeleteSubscriber(events);
        }
    }

    [Fact]
    public void PuzzleRunsItsSetupWhenStartedAndItsCompleteActionsAndPizarroMessageWhenCompleted()
    {
        FreshDataFolder();
        EngineLoop.Reset();
        NewSaveData(DEUser.Halibut);
        // The Elephant subclass is used because the assertions expect its Halibut dialogues, its
        // tip and its end message, which a plain DEPuzzle is not shown to produce.
        var puzzle = ScriptableObject.CreateInstance<DEPuzzleElephant>();
        puzzle.puzzleId = DEPuzzleId.P2Elephant;
        // An empty start container holds, so the first evaluation starts the puzzle.
        Set(puzzle, "startConditionContainer", Conditions());
        Set(puzzle, "completeConditionContainer", Conditions(CaveFinished(true)));
        // The setup action sets exactly the flag the complete condition checks. Completion
        // therefore happens on the next evaluation, not on the start evaluation itself.
        Set(puzzle, "setupPuzzleActionsContainer", Actions(SetCaveValue(DECavePersistenceKeys.HasFinishedCave, true)));
        Set(puzzle, "completePuzzleActionsContainer", Actions(SetCaveValue(DECavePersistenceKeys.HasUnlockedGuppysJournal, true)));
        NewProgressController(puzzle);
        var pizarro = new PizarroListener();
        DEPizarroObserver.Instance.AddSubscriber(pizarro);
        try
        {
            EvaluateProgress();
            Assert.True(CavePersistenceRepository.Instance.GetHasFinishedCave());
            // The complete actions have not run yet, which shows starting and completing do not
            // happen in the same evaluation.
            Assert.False(CavePersistenceRepository.Instance.GetHasUnlockedGuppysJournal());
            Assert.Equal(new[] { DEPuzzleId.P2Elephant }, SaveDataManager.Instance.GetStartedPuzzles());
            Assert.Contains("HAL_TalkToMe_Puzzle2", SaveDataManager.Instance.GetAvailableTalkToMeDialogues().Select(d => d.dialogueId));
            Assert.Equal("HAL_Tip_Puzzle2", SaveDataManager.Instance.GetAvailableSystemTipDialogues()[0].dialogueId);

            // Now the complete condition holds, so the complete actions run, the puzzle is
            // cleared, its system tip goes away and one end message is sent.
            EvaluateProgress();
            Assert.True(CavePersistenceRepository.Instance.GetHasUnlockedGuppysJournal());
            Assert.Equal(new[] { DEPuzzleId.P2Elephant }, SaveDataManager.Instance.GetClearedPuzzles());
            Assert.Empty(SaveDataManager.Instance.GetStartedPuzzles());
            Assert.Empty(SaveDataManager.Instance.GetAvailableSystemTipDialogues());
            Assert.Equal((DEPizarroEventType.SimpleMessage, "HAL_P2Elephant_EndMessage"), Assert.Single(pizarro.Received));
        }
        finally
        {
            DEPizarroObserver.Instance.DeleteSubscriber(pizarro);
        }
    }

    [Fact]
    public void PuzzleWhosePauseConditionsHoldIsPausedUntilItsStartConditionsHoldAgain()
    {
        FreshDataFolder();
        EngineLoop.Reset();
        NewSaveData();
        // The start and pause conditions are exact opposites of the same flag, so exactly one of
        // them holds at any time.
        var puzzle = Puzzle(DEPuzzleId.P1Inanna, start: Conditions(CaveFinished(true)), pause: Conditions(CaveFinished(false)));
        var progress = NewProgressController(puzzle);
        CavePersistenceRepository.Instance.SetHasFinishedCave(true);
        EvaluateProgress();
        Assert.Equal(new[] { DEPuzzleId.P1Inanna }, SaveDataManager.Instance.GetStartedPuzzles());

        // With the flag false the pause condition holds: the puzzle leaves the active list and is
        // saved as paused.
        CavePersistenceRepository.Instance.SetHasFinishedCave(false);
        EvaluateProgress();
        Assert.Empty(progress.GetCurrentActivePuzzles());
        Assert.Equal(new[] { DEPuzzleId.P1Inanna }, SaveDataManager.Instance.GetPausedPuzzles());
        // A second evaluation keeps it paused, because its start condition is still false.
        EvaluateProgress();
        Assert.Empty(progress.GetCurrentActivePuzzles());

        // With the start condition true again, the paused puzzle resumes: it is taken off the
        // paused list and becomes the only active puzzle.
        CavePersistenceRepository.Instance.SetHasFinishedCave(true);
        EvaluateProgress();
        Assert.Same(puzzle, Assert.Single(progress.GetCurrentActivePuzzles()));
        Assert.Empty(SaveDataManager.Instance.GetPausedPuzzles());
        Assert.Equal(new[] { DEPuzzleId.P1Inanna }, SaveDataManager.Instance.GetStartedPuzzles());
    }

    [Fact]
    public void OpeningTheFileAPuzzleWaitsForStartsIt()
    {
        FreshDataFolder();
        EngineLoop.Reset();
        NewSaveData();
        NewObject<FileFactory>("FileFactory");
        // No EvaluateProgress follows the file-opened event below, so the final start depends on
        // how that event is handled once these objects exist.
        NewObject<InteractionTracker>("InteractionTracker");
        WriteDirectory(DEUser.NotSet, FileSysConstants.DesktopDirectory, NoteJson(FileSysConstants.DesktopDirectory, "hint"));
        var filepath = FileSysConstants.DesktopDirectory + "/hint.npg";
        var opened = new DEFileOpenedCondition();
        Set(opened, "openedFilepath", filepath);
        var exists = new DEFileExistsCondition();
        Set(exists, "filePath", filepath);
        // The file already exists, so only the opened condition keeps the puzzle from starting at
        // the first evaluation.
        var puzzle = Puzzle(DEPuzzleId.P1Inanna, start: Conditions(exists, opened));
        var progress = NewProgressController(puzzle);
        EvaluateProgress();
        Assert.Empty(progress.GetCurrentActivePuzzles());

        // The note is read through FileIO, and its data is sent as a file-opened event, as opening
        // the file would.
        var read = FileIO.ReadFileFromFilePath(filepath);
        Assert.True(EngineLoop.RunUntil(() => read.Status != UniTaskStatus.Pending, 600));
        DEOSEvent.Sender.SendFileOpenedEvent(read.GetAwaiter().GetResult().data);
        EngineLoop.RunFrames(10);

        Assert.Same(puzzle, Assert.Single(progress.GetCurrentActivePuzzles()));
    }

    [Fact]
    public void ConditionContainerHoldsOnlyWhileEveryConditionHolds()
    {
        FreshDataFolder();
        EngineLoop.Reset();
        NewSaveData();
        NewObject<FileFactory>("FileFactory");
        WriteDirectory(DEUser.NotSet, FileSysConstants.DesktopDirectory, NoteJson(FileSysConstants.DesktopDirectory, "key"));
        var exists = new DEFileExistsCondition();
        Set(exists, "filePath", FileSysConstants.DesktopDirectory + "/key.npg");
        var missing = new DEFileExistsCondition();
        Set(missing, "filePath", FileSysConstants.DesktopDirectory + "/lock.npg");
        var opened = new DEFileOpenedCondition();
        Set(opened, "openedFilepath", FileSysConstants.DesktopDirectory + "/key.npg");
        // This container holds only when the key file exists, both puzzles are cleared and the
        // cave is finished.
        var container = Conditions(exists, PuzzlesCompleted(DEPuzzleId.P1Inanna, DEPuzzleId.P2Elephant), CaveFinished(true));

        Assert.True(Evaluate(Conditions().EvaluateAsync()));
        Assert.True(Evaluate(Conditions(exists).EvaluateAsync()));
        Assert.False(Evaluate(Conditions(missing).EvaluateAsync()));
        // No file-opened event is ever sent in this test, so the opened condition stays false even
        // though the file exists.
        Assert.False(Evaluate(Conditions(opened).EvaluateAsync()));
        SaveDataManager.Instance.SetPuzzleCleared(DEPuzzleId.P1Inanna);
        CavePersistenceRepository.Instance.SetHasFinishedCave(true);
        // P1 is cleared and the cave is finished, but P2 is not yet cleared, so the container is
        // false.
        Assert.False(Evaluate(container.EvaluateAsync()));
        SaveDataManager.Instance.SetPuzzleCleared(DEPuzzleId.P2Elephant);
        Assert.True(Evaluate(container.EvaluateAsync()));
        // Resetting the flag turns the result back to false, which shows each evaluation reads the
        // current state.
        CavePersistenceRepository.Instance.SetHasFinishedCave(false);
        Assert.False(Evaluate(container.EvaluateAsync()));
    }

    [Fact]
    public void PuzzleStartsOnlyForItsUsersAndOnlyWithAStartContainer()
    {
        FreshDataFolder();
        EngineLoop.Reset();
        NewSaveData();
        // With no start container, this puzzle cannot start even though nothing else blocks it.
        var withoutConditions = Puzzle(DEPuzzleId.P1Inanna);
        var unconditional = Puzzle(DEPuzzleId.P2Elephant, start: Conditions());
        var halibutPuzzle = ScriptableObject.CreateInstance<DEPuzzleElephant>();
        halibutPuzzle.puzzleId = DEPuzzleId.P3FakeWall;
        Set(halibutPuzzle, "startConditionContainer", Conditions());

        Assert.False(Evaluate(withoutConditions.EvaluateStartConditions()));
        Assert.True(Evaluate(unconditional.EvaluateStartConditions()));
        // For the NotSet user, the plain puzzle with an empty container starts but the Elephant
        // puzzle does not. After switching to Halibut the results reverse.
        Assert.False(Evaluate(halibutPuzzle.EvaluateStartConditions()));

        SaveDataManager.Instance.SetCurrentUser(DEUser.Halibut);
        Assert.False(Evaluate(unconditional.EvaluateStartConditions()));
        Assert.True(Evaluate(halibutPuzzle.EvaluateStartConditions()));
    }

    [Fact]
    public void DeletingARequiredFileOfAStartedPuzzleRegeneratesIt()
    {
        FreshDataFolder();
        EngineLoop.Reset();
        NewSaveData();
        NewObject<FileFactory>("FileFactory");
        NewObject<Audio.FMODEvents>("FMODEvents");
        var desktop = FileSysConstants.DesktopDirectory;
        // The saved directory and its shipped original both list the required map note (id
        // req_map) and an ordinary note.
        WriteDirectory(DEUser.NotSet, desktop, NoteJson(desktop, "map", "req_map"), NoteJson(desktop, "other"));
        RegisterOriginalDirectory(DEUser.NotSet, desktop, NoteJson(desktop, "map", "req_map"), NoteJson(desktop, "other"));
        var puzzle = Puzzle(DEPuzzleId.P1Inanna, start: Conditions());
        Set(puzzle, "requiredFiles", new List<DERequiredPuzzleFile> { new() { requiredFileId = "req_map", regenerationFolderId = desktop, sourceFolderId = "" } });
        NewProgressController(puzzle);
        // The empty start container lets the puzzle start here, so its required files are watched
        // from now on.
        EvaluateProgress();

        // Deleting a note that is not required leaves it deleted.
        Run(FileIO.DeleteFileByFilepath(desktop + "/other.npg"));
        EngineLoop.RunFrames(5);
        Assert.False(FileExists(desktop + "/other.npg"));

        Run(FileIO.DeleteFileByFilepath(desktop + "/map.npg"));
        // After the required note is deleted, it reappears within the bound. Each FileExists check
        // also steps the loop.
        Assert.True(EngineLoop.RunUntil(() => FileExists(desktop + "/map.npg"), 60));
        // Only the required note is restored, not the whole directory, so the other note stays
        // gone.
        Assert.False(FileExists(desktop + "/other.npg"));
    }

    [Fact]
    public void RequiredFileThatMustBeUnlockedFirstIsRegeneratedOnlyOnceUnlocked()
    {
        FreshDataFolder();
        EngineLoop.Reset();
        NewSaveData(DEUser.Halibut);
        NewObject<FileFactory>("FileFactory");
        NewObject<Audio.FMODEvents>("FMODEvents");
        var desktop = FileSysConstants.DesktopDirectory;
        WriteDirectory(DEUser.Halibut, desktop, NoteJson(desktop, "map", "req_map"));
        RegisterOriginalDirectory(DEUser.Halibut, desktop, NoteJson(desktop, "map", "req_map"));
        var puzzle = ScriptableObject.CreateInstance<DEPuzzleElephant>();
        puzzle.puzzleId = DEPuzzleId.P2Elephant;
        Set(puzzle, "requiredFiles", new List<DERequiredPuzzleFile>
            { new() { requiredFileId = "req_map", regenerationFolderId = desktop, sourceFolderId = "", verifyFileHasBeenUnlocked = true } });
        // No controller is created here; the puzzle is initialized directly so its required-file
        // handling is in place.
        puzzle.InitializePuzzle();
        try
        {
            // The note is not yet unlocked, so deleting it leaves it deleted.
            Run(FileIO.DeleteFileByFilepath(desktop + "/map.npg"));
            EngineLoop.RunFrames(10);
            Assert.False(FileExists(desktop + "/map.npg"));

            // After the unlock, the directory is written again so the note exists before it is
            // deleted a second time.
            CavePersistenceRepository.Instance.AddFileUnlocked("req_map");
            WriteDirectory(DEUser.Halibut, desktop, NoteJson(desktop, "map", "req_map"));
            Run(FileIO.DeleteFileByFilepath(desktop + "/map.npg"));
            Assert.True(EngineLoop.RunUntil(() => FileExists(desktop + "/map.npg"), 60));
        }
        finally
        {
            // Runs in finally, so the puzzle's teardown happens even when an assertion fails.
            puzzle.OnDestroy();
        }
    }

    [Fact]
    public void DebugJumpToAPuzzleClearsThePuzzlesOnItsPathAndStartsIt()
    {
        FreshDataFolder();
        EngineLoop.Reset();
        NewSaveData();
        var first = Puzzle(DEPuzzleId.P1Inanna, start: Conditions(CaveFinished(true)),
            setup: Actions(SetCaveValue(DECavePersistenceKeys.HasUnlockedGuppysJournal, true)));
        var second = Puzzle(DEPuzzleId.P2Elephant, start: Conditions(PuzzlesCompleted(DEPuzzleId.P1Inanna)));
        var target = Puzzle(DEPuzzleId.P3FakeWall, start: Conditions(PuzzlesCompleted(DEPuzzleId.P2Elephant)));
        // This puzzle also depends on P1 but lies on no path to the target, so the jump must leave
        // it alone.
        var aside = Puzzle(DEPuzzleId.P4Portonus, start: Conditions(PuzzlesCompleted(DEPuzzleId.P1Inanna)));
        var progress = NewProgressController(first, second, target, aside);

        // The path follows start conditions backwards: the target needs P2 and P2 needs P1. It is
        // returned earliest first and leaves out the side puzzle.
        Assert.Equal(new[] { first, second, target }, progress.ResolvePuzzlePath(target));
        Run(DesktopExplorerUtils.ResetProgressToPuzzle(DEPuzzleId.P3FakeWall));

        // The first puzzle's start condition now holds and its setup action has run, so the jump
        // satisfied the conditions along the path and ran the setup.
        Assert.True(CavePersistenceRepository.Instance.GetHasFinishedCave());
        Assert.True(CavePersistenceRepository.Instance.GetHasUnlockedGuppysJournal());
        // Only the puzzles before the target are cleared; the target itself is started and is the
        // only active puzzle.
        Assert.Equal(new[] { DEPuzzleId.P1Inanna, DEPuzzleId.P2Elephant }, SaveDataManager.Instance.GetClearedPuzzles());
        Assert.Same(target, Assert.Single(progress.GetCurrentActivePuzzles()));
    }
}
