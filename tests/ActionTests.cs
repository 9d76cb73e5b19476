/*
 * Runs narrative actions through action containers and checks what they leave behind. Each test
 * starts from a fresh data folder and a reset engine loop, then builds Halibut's save with a
 * hidden letter and subscribes listeners to the singleton observers. It then runs the actions and
 * pumps the loop for a number of frames. The asserts check the captured events and the saved
 * state. The listeners are removed in finally blocks, so a failing test does not leave subscribers
 * behind for later tests.
 */
using Cysharp.Threading.Tasks;
using Event;
using Event.Progress;
using Files;
using Progress;
using Progress.Actions;
using Progress.Puzzles;
using Progress.SaveData;
using StringConstants;
using UnityEngine;
using Xunit;
using static Host.SceneParts;
using static Host.BootScene;
using static Tests.ProgressTests;

namespace Tests;

// Narrative actions, run by an ActionContainer as puzzles, terminal commands and interactables run them.
public class ActionTests
{
    private class NotificationListener : IDESubscriber<DENotificationEvent>
    {
        /// <summary>
        /// Each notification is kept as a (type, title id, description id) tuple, so a test can
        /// compare one received event to a tuple literal with Assert.Single.
        /// </summary>
        public readonly List<(DENotificationEventType, string, string)> Received = new();
        public void ReceiveMessage(DENotificationEvent message) =>
            Received.Add((message.NotificationEventType, message.AlertTitleStringId, message.AlertDescriptionStringId));
    }

    private class SysNotificationListener : IDEAsyncSubscriber<DESysNotificationEvent>
    {
        public readonly List<DESysNotificationEvent> Received = new();
        /// <summary>
        /// Returns an already completed task, so the observer never waits on this subscriber.
        /// </summary>
        public UniTask ReceiveMessage(DESysNotificationEvent message)
        {
            Received.Add(message);
            return UniTask.CompletedTask;
        }
    }

    private class ProgressListener : IDESubscriber<DEProgressEvent>
    {
        public readonly List<DEPuzzleId> Completed = new();
        public void ReceiveMessage(DEProgressEvent message)
        {
            // Only PuzzleCompleted events are kept, so the list counts how often each puzzle
            // completion was announced.
            if (message.Type == DEProgressEventType.PuzzleCompleted) Completed.Add(message.PuzzleId);
        }
    }

    private static readonly string Desktop = FileSysConstants.DesktopDirectory;

    // Halibut's save, with a letter kept out of sight that actions can add to the desktop.
    private static void HalibutWithAHiddenLetter()
    {
        NewSaveData(DEUser.Halibut);
        NewObject<FileFactory>("FileFactory");
        // The third NoteJson argument is the key that IsFileUnlocked checks once an action adds
        // the letter with markAsFileUnlocked.
        WriteDirectory(DEUser.Halibut, "hidden", NoteJson("hidden", "letter", "req_letter"));
        // The desktop starts empty, so DesktopFiles lists only what the actions add.
        WriteDirectory(DEUser.Halibut, Desktop);
    }

    private static DEAction PizarroMessage(string dialogueId, bool blocking = false, int copies = 1, bool skipWait = false)
    {
        var action = new DEPizarroSimpleMessageAction { dialogueID = dialogueId };
        // In the first test, the default isBlocking of false arrives as a SimpleMessage; in the
        // third, true arrives as a BlockingMessage.
        Set(action, "isBlocking", blocking);
        Set(action, "spawnCount", copies);
        Set(action, "skipWaitToFinish", skipWait);
        return action;
    }

    private static DEAction Warning(string title, string message)
    {
        var action = new DENotificationAction();
        Set(action, "notificationType", DENotificationEventType.Warning);
        Set(action, "notificationTitle", title);
        Set(action, "notificationMessage", message);
        return action;
    }

    private static DEAction CompletePuzzle(DEPuzzleId id)
    {
        var action = new DECompletePuzzleAction();
        Set(action, "puzzleId", id);
        return action;
    }

    private static List<string> DesktopFiles()
    {
        var read = FileIO.ReadDirectoryFromIDAsync(Desktop);
        // The loop is pumped for up to 600 frames until the read leaves Pending; GetResult then
        // rethrows if the read failed.
        Assert.True(EngineLoop.RunUntil(() => read.Status != UniTaskStatus.Pending, 600));
        // The asserts show that names come back without the .npg extension, e.g.
        // "hidden/letter.npg" is listed as "letter".
        return read.GetAwaiter().GetResult().fileList.Select(f => f.filename).ToList();
    }

    [Fact]
    public void ActionContainerRunsItsActionsOneAfterAnother()
    {
        FreshDataFolder();
        EngineLoop.Reset();
        HalibutWithAHiddenLetter();
        var puzzle = Puzzle(DEPuzzleId.P1Inanna);
        NewProgressController(puzzle);
        var container = Actions(
            new DEFileAddAction { filepathToAdd = "hidden/letter.npg", directoryID = Desktop, markAsFileUnlocked = true },
            SetCaveValue(DECavePersistenceKeys.HasFinishedCave, true),
            Warning("LetterTitle", "LetterBody"),
            PizarroMessage("HAL_Letter"),
            CompletePuzzle(DEPuzzleId.P1Inanna));
        var notifications = new NotificationListener();
        var pizarro = new PizarroListener();
        DENotificationObserver.Instance.AddSubscriber(notifications);
        DEPizarroObserver.Instance.AddSubscriber(pizarro);
        try
        {
            // RunActions is not awaited; twenty frames carry the container as far as the Pizarro
            // message, which waits for its dialogue to finish.
            container.RunActions();
            EngineLoop.RunFrames(20);

            Assert.Equal(new[] { "letter" }, DesktopFiles());
            Assert.True(CavePersistenceRepository.Instance.IsFileUnlocked("req_letter"));
            Assert.True(CavePersistenceRepository.Instance.GetHasFinishedCave());
            Assert.Equal((DENotificationEventType.Warning, "LetterTitle", "LetterBody"), Assert.Single(notifications.Received));
            Assert.Equal((DEPizarroEventType.SimpleMessage, "HAL_Letter"), Assert.Single(pizarro.Received));
            // The CompletePuzzle action has not run yet, because the Pizarro message before it is
            // still waiting.
            Assert.False(SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.P1Inanna));

            // The Pizarro window reports the end of its dialogue; the next action runs.
            DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.PizarroDialogueFinished));
            Assert.True(EngineLoop.RunUntil(() => SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.P1Inanna), 60));
            // Five more frames let whatever follows the completion run while the listeners are
            // still subscribed.
            EngineLoop.RunFrames(5);
        }
        finally
        {
            // The observers are singletons, so a subscriber that stays registered would record
            // events from later tests.
            DENotificationObserver.Instance.DeleteSubscriber(notifications);
            DEPizarroObserver.Instance.DeleteSubscriber(pizarro);
        }
    }

    [Fact]
    public void FileAddGivesACopyAFreeNameUnlessItMustNotDuplicateAndCanAnnounceIt()
    {
        FreshDataFolder();
        EngineLoop.Reset();
        HalibutWithAHiddenLetter();
        var notifications = new SysNotificationListener();
        DESystemNotificationObserver.Instance.AddSubscriber(notifications);
        try
        {
            // The first add gives "letter" and the second finds that name taken and gives
            // "letter(1)". The third, with verifyIfFileExists, adds nothing because the file
            // exists. Only the second announces the file, and its argument is the full name in
            // bold.
            Run(Actions(
                new DEFileAddAction { filepathToAdd = "hidden/letter.npg", directoryID = Desktop },
                new DEFileAddAction { filepathToAdd = "hidden/letter.npg", directoryID = Desktop, sendSystemNotification = true },
                new DEFileAddAction { filepathToAdd = "hidden/letter.npg", directoryID = Desktop, verifyIfFileExists = true }).RunActionsAsUniTask());
            EngineLoop.RunFrames(5);

            Assert.Equal(new[] { "letter", "letter(1)" }, DesktopFiles());
            var notification = Assert.Single(notifications.Received);
            Assert.Equal("SystemNotificationNewFileAdded", notification.NotificationDescriptionStringId);
            Assert.Equal("<b>letter.npg</b>", Assert.Single(notification.AlertDescriptionArguments));
        }
        finally
        {
            DESystemNotificationObserver.Instance.DeleteSubscriber(notifications);
        }
    }

    [Fact]
    public void PizarroMessageActionSendsEachCopyAsItsKindAndWaitsOnlyWhenAsked()
    {
        FreshDataFolder();
        EngineLoop.Reset();
        HalibutWithAHiddenLetter();
        var pizarro = new PizarroListener();
        DEPizarroObserver.Instance.AddSubscriber(pizarro);
        try
        {
            // With skipWait, the container succeeds within ten frames even though no
            // PizarroDialogueFinished is sent. With spawnCount 2, the message is sent twice, both
            // times as a BlockingMessage.
            var run = Actions(PizarroMessage("HAL_Blocked", blocking: true, copies: 2, skipWait: true)).RunActionsAsUniTask();
            Assert.True(EngineLoop.RunUntil(() => run.Status == UniTaskStatus.Succeeded, 10));

            Assert.Equal(new[] { (DEPizarroEventType.BlockingMessage, "HAL_Blocked"), (DEPizarroEventType.BlockingMessage, "HAL_Blocked") }, pizarro.Received);
        }
        finally
        {
            DEPizarroObserver.Instance.DeleteSubscriber(pizarro);
        }
    }

    [Fact]
    public void CompletePuzzleActionSkipsTheDebugIgnorableCompleteActionsAndCompletesOnlyOnce()
    {
        FreshDataFolder();
        EngineLoop.Reset();
        HalibutWithAHiddenLetter();
        // Both puzzles share one container of complete actions: a warning and the cave flag.
        var completeActions = Actions(Warning("ClearedTitle", "ClearedBody"), SetCaveValue(DECavePersistenceKeys.HasFinishedCave, true));
        var puzzle = Puzzle(DEPuzzleId.P1Inanna, completeActions: completeActions);
        var played = Puzzle(DEPuzzleId.P2Elephant, completeActions: completeActions);
        var progress = NewProgressController(puzzle, played);
        var notifications = new NotificationListener();
        var completions = new ProgressListener();
        DENotificationObserver.Instance.AddSubscriber(notifications);
        DEProgressObserver.Instance.AddSubscriber(completions);
        try
        {
            Run(Actions(CompletePuzzle(DEPuzzleId.P1Inanna)).RunActionsAsUniTask());
            EngineLoop.RunFrames(10);
            // Completing through the action sets the cave flag but shows no warning, so only part
            // of the complete actions ran.
            Assert.True(CavePersistenceRepository.Instance.GetHasFinishedCave());
            Assert.Empty(notifications.Received);
            Assert.Equal(new[] { DEPuzzleId.P1Inanna }, completions.Completed);

            // The puzzle is already cleared, so this second completion announces nothing more.
            Run(Actions(CompletePuzzle(DEPuzzleId.P1Inanna)).RunActionsAsUniTask());
            EngineLoop.RunFrames(10);
            Assert.Equal(new[] { DEPuzzleId.P1Inanna }, completions.Completed);

            // Played to its end, the same actions all run.
            Run(progress.CompletePuzzle(played));
            Assert.Equal((DENotificationEventType.Warning, "ClearedTitle", "ClearedBody"), Assert.Single(notifications.Received));
        }
        finally
        {
            DENotificationObserver.Instance.DeleteSubscriber(notifications);
            DEProgressObserver.Instance.DeleteSubscriber(completions);
        }
    }
}
