/*
 * Checks each desktop program end to end on a booted Halibut desktop. Every test first calls
 * Desktop or Reset, which gives it a new temporary data folder, a new engine and the loop's
 * synchronization context. Files are then written as JSON straight into that folder, and windows
 * are opened with Open or OpenFile. Each program is driven through its public methods or by
 * invoking its buttons' onClick, and private fields are read through Get. Every wait is a bounded
 * RunUntil or RunFrames, so a program that never reaches the expected state fails rather than
 * hangs. Dispose puts back the context the test started with.
 */
using System.Reflection;
using Audio;
using Cysharp.Threading.Tasks;
using DavidFDev.DevConsole;
using DEInput;
using Event;
using Event.Chronolog;
using Event.WebSurfer;
using Files;
using Models;
using OS;
using OS.MusicManagement;
using OS.Themes;
using OS.UI;
using Program;
using Program.Chronolog;
using Program.Colorlens;
using Program.Installer;
using Program.Mall;
using Program.Notepage;
using Program.Pizarro;
using Program.Playtest;
using Program.Settings;
using Program.Sketchy;
using Program.StoryTellerPlus;
using Program.WebSurfer;
using Progress;
using Progress.Puzzles.Guppy.GHalibut;
using Progress.SaveData;
using Progress.SaveData.Tower;
using SODefinitions.Themes;
using Steam;
using StringConstants;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Windows;
using Windows.Collision;
using Xunit;
using static Host.BootScene;
using Object = UnityEngine.Object;
using static Host.SceneParts;
using Host;

namespace Tests;

// The jobs of the desktop's programs, each started where the game starts it, on windows built blank as their prefabs would be.
public class ProgramTests : IDisposable
{
    /// <summary>
    /// Captured when xUnit builds the class for a test, before Reset swaps in the loop's context;
    /// Dispose restores it.
    /// </summary>
    private readonly SynchronizationContext previousContext = SynchronizationContext.Current;
    /// <summary>
    /// The current test's temporary folder. It is static so the next Reset can find and delete it.
    /// </summary>
    private static string dataFolder;

    public void Dispose() => SynchronizationContext.SetSynchronizationContext(previousContext);

    private static void Run(UniTask task)
    {
        // Waits at most 600 frames, then GetResult rethrows the task's exception, so a faulted
        // task fails the test right here.
        Assert.True(EngineLoop.RunUntil(() => task.Status != UniTaskStatus.Pending, 600));
        task.GetAwaiter().GetResult();
    }

    private static T Result<T>(UniTask<T> task)
    {
        // Same bounded wait as Run, then returns the task's value or rethrows its exception.
        Assert.True(EngineLoop.RunUntil(() => task.Status != UniTaskStatus.Pending, 600));
        return task.GetAwaiter().GetResult();
    }

    /// <summary>
    /// Reads an instance field by name, public or not. Type.GetField does not return a private
    /// field declared on a base class; the null FieldInfo then makes GetValue throw
    /// NullReferenceException.
    /// </summary>
    private static object Get(object obj, string field) =>
        obj.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(obj);

    /// <summary>
    /// Captured once, from inside the loop, and reused by every later Reset.
    /// </summary>
    private static SynchronizationContext loopContext;

    // A fresh engine over an empty data folder. The test thread takes the loop's context, as Unity's main thread has it, until
    // the test ends: what the game awaits from a call made here resumes on the loop, not on a pool thread.
    private static void Reset()
    {
        var previousFolder = dataFolder;
        // Each test gets its own directory with the t-programs- prefix under the system temp
        // folder.
        dataFolder = Directory.CreateTempSubdirectory("t-programs-").FullName;
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dataFolder);
        EngineLoop.Reset(); // the last test's objects save into its folder as they go
        // Deleted only after the engine reset has stopped the old objects. A file still held open
        // throws IOException, which is ignored so a leftover folder does not fail the test.
        if (previousFolder != null) try { Directory.Delete(previousFolder, true); } catch (IOException) { }
        if (loopContext == null)
        {
            // The handler runs inside the loop's EarlyUpdate, so SynchronizationContext.Current
            // there is the loop's own. It is unhooked right after the single Step.
            Action grab = () => loopContext = SynchronizationContext.Current;
            EngineLoop.EarlyUpdate += grab;
            EngineLoop.Step();
            EngineLoop.EarlyUpdate -= grab;
        }
        SynchronizationContext.SetSynchronizationContext(loopContext);
    }

    // Halibut's desktop (the host's) over an empty data folder, with the assets a test registers first; the chapter repositories,
    // static caches of the save data, read it afresh.
    private static void Desktop(Action assets = null)
    {
        Reset();
        // Assets are registered before Boot so the desktop that boots can load them, such as the
        // images an image viewer test needs.
        assets?.Invoke();
        Assert.True(Boot(DEScene.HalibutDesktop));
        foreach (IChapterPersistenceRepository repository in new IChapterPersistenceRepository[] { CavePersistenceRepository.Instance,
                     NextRoomsPersistenceRepository.Instance, TowerPersistenceRepository.Instance, GuppyPersistenceRepository.Instance })
            repository.ClearCache();
    }

    // Halibut's directory on disk, holding the files given as JSON.
    private static void WriteDirectory(string id, params string[] files)
    {
        // nameof gives the folder name Halibut; every directory written by this helper belongs to
        // that user.
        var folder = Path.Combine(Application.persistentDataPath, FileSysConstants.GameDataFileSysPath, nameof(DEUser.Halibut));
        Directory.CreateDirectory(folder);
        // The files are joined with commas into fileList as raw JSON. With none given, the
        // directory is written empty.
        File.WriteAllText(Path.Combine(folder, id + ".json"),
            $"{{\"id\":\"{id}\",\"parentDirectoryID\":\"root\",\"fileList\":[{string.Join(",", files)}]}}");
    }

    /// <summary>
    /// One file entry as JSON text. dataJson is inserted raw, so it must be a JSON object;
    /// directory becomes parentDirectoryID and defaults to desktop.
    /// </summary>
    private static string FileJson(string filename, string type, string dataJson, string directory = "desktop") =>
        $"{{\"filename\":\"{filename}\",\"type\":\"{type}\",\"author\":\"Halibut\",\"parentDirectoryID\":\"{directory}\",\"data\":{dataJson}}}";

    /// <summary>
    /// Spawns a window for the software type and waits on the spawn through the loop. filepath
    /// stays empty when no file is opened.
    /// </summary>
    private static WindowController Open(DESoftwareType type, string filepath = "") =>
        Result(WindowSpawnerController.SpawnWindow(new WindowRecipe(type, filepath)));

    // Opens a file of Halibut's file system as a double click on its icon does; the window its program shows it in.
    private static WindowController OpenFile(string filepath, DESoftwareType software)
    {
        // Reads the file's data and calls its OpenFileAction with a recipe for software. The
        // window returned can be null, as the installer tests expect when nothing opens.
        var open = Result(FileIO.ReadFileFromFilePath(filepath)).data.OpenFileAction(new WindowRecipe(software));
        // The open action gets at most 60 frames before its result is read.
        Assert.True(EngineLoop.RunUntil(() => open.IsCompleted, 60));
        return open.GetAwaiter().GetResult();
    }

    // The program has finalized its window: the window shows and takes input.
    private static bool IsShown(Component program) => ((CanvasGroup)Get(program.GetComponent<WindowController>(), "canvasGroup")).interactable;

    // ---- Calculator ----

    [Fact]
    public void CalculatorComputesWhatItsButtonsEnter()
    {
        Desktop();
        var window = Open(DESoftwareType.Calculator);
        var calculator = window.GetComponent<CalculatorController>();
        calculator.ConfigureDefaultState();
        // IsShown turns true only once the window's canvas group is interactable after
        // ConfigureDefaultState.
        Assert.True(EngineLoop.RunUntil(() => IsShown(calculator), 10));
        var display = (TMP_Text)Get(calculator, "displayText");
        Assert.Equal("0", display.text);

        calculator.OnNumberButtonPressed("1");
        calculator.OnNumberButtonPressed("2");
        calculator.OnOperatorButtonPressed("+");
        calculator.OnNumberButtonPressed("3");
        // While the second operand is entered, the display shows only that operand, not the whole
        // expression.
        Assert.Equal("3", display.text);
        calculator.OnEqualsButtonPressed();

        // 12 + 3 gives 15, the title reads NextSum_Title and the calculator keeps focus.
        Assert.Equal("15", display.text);
        Assert.Equal("NextSum_Title", window.GetWindowTitle());
        Assert.Same(window, DEWindowManager.Instance.GetCurrentFocusedWindow());
    }

    [Fact]
    public void CalculatorChainsOperatorsReadsExponentsAndGivesZeroForDivisionByZero()
    {
        Desktop();
        var calculator = Open(DESoftwareType.Calculator).GetComponent<CalculatorController>();
        EngineLoop.Step();
        var display = (TMP_Text)Get(calculator, "displayText");
        // Maps each character to one button: digits, '.', 'E' for the exponent, '=' and 'C' for
        // clear. Any other character is sent as an operator.
        void Press(string keys)
        {
            foreach (var key in keys)
                if (char.IsDigit(key)) calculator.OnNumberButtonPressed(key.ToString());
                else if (key == '.') calculator.OnDecimalPointPressed();
                else if (key == 'E') calculator.OnEButtonPressed();
                else if (key == '=') calculator.OnEqualsButtonPressed();
                else if (key == 'C') calculator.OnClearButtonPressed();
                else calculator.OnOperatorButtonPressed(key.ToString());
        }

        // A second operator evaluates the pending one first: 1 + 2 shows 3 when the second + is
        // pressed.
        Press("1+2+");
        Assert.Equal("3", display.text);
        // Evaluation runs left to right with no precedence: 3 + 4 becomes 7 when * is pressed,
        // then 7 * 2 = 14.
        Press("4*2=");
        Assert.Equal("14", display.text);
        // 2E3 is read as 2000 and a leading decimal point as 0.5, so 2000 + 0.5 = 2000.5.
        Press("C2E3+.5=");
        Assert.Equal("2000.5", display.text);
        // Both operands may carry exponents: 2000 + 400 = 2400.
        Press("C2E3+4E2=");
        Assert.Equal("2400", display.text);
        // Division by zero shows 0 rather than an error text.
        Press("C7/0=");
        Assert.Equal("0", display.text);
        // 1 / 3 is shown rounded to six decimal places.
        Press("C1/3=");
        Assert.Equal("0.333333", display.text);
    }

    // ---- Pizarro ----

    private const string PizarroTable = "pizarro_dialogue_contents";

    /// <summary>
    /// The speech text is found through its typewriter component. It is null once the bubble is
    /// gone, which the tests use as the bubble-closed check.
    /// </summary>
    private static TMP_Text SpeechText(WindowController pizarro) => pizarro.GetComponentInChildren<Febucci.UI.TypewriterByCharacter>()?.GetComponent<TMP_Text>();

    private static PizarroReplyButtonController[] Replies(WindowController pizarro) =>
        pizarro.GetComponentsInChildren<PizarroReplyButtonController>();

    /// <summary>
    /// Reply labels in child order, read from each button's private replyText.
    /// </summary>
    private static string[] ReplyTexts(WindowController pizarro) => Replies(pizarro).Select(r => ((TMP_Text)Get(r, "replyText")).text).ToArray();

    /// <summary>
    /// Invokes the private replyButton's onClick, as a click on the reply would.
    /// </summary>
    private static void Press(PizarroReplyButtonController reply) => ((Button)Get(reply, "replyButton")).onClick.Invoke();

    [Fact]
    public void PizarroTypesAMessageInHisWindowThenItsReplyButtonClosesTheBubble()
    {
        Desktop();
        // The message key is registered in the Pizarro table before it is sent, so the bubble
        // shows the English text.
        LocalizationSettings.RegisterString("en-US", PizarroTable, "Test_Hello", "Hello there, friend.");
        using var finished = new DataKit.Recorder<DEOSEvent>(DEOSObserver.Instance);
        DEPizarroEvent.Sender.SendSimpleMessageEvent("Test_Hello", DEPizarroAnimation.Sassy);
        EngineLoop.RunFrames(3);

        var window = Assert.Single(DEWindowManager.Instance.GetAllWindowsOfSoftware(DESoftwareType.Pizarro));
        Assert.Equal("Pizarro_Title", window.GetWindowTitle());
        var text = SpeechText(window);
        Assert.Equal("Hello there, friend.", text.text);
        // Three frames in, the full text is already set, but only its first 1 to 10 characters are
        // visible. No reply is offered while it types.
        Assert.InRange(text.maxVisibleCharacters, 1, 10);
        Assert.Empty(Replies(window));

        // Replies appear only after the typewriter finishes, together with the
        // PizarroDialogueFinished event. A simple message offers a single generic reply.
        Assert.True(EngineLoop.RunUntil(() => Replies(window).Length > 0, 300));
        Assert.Contains(finished.Received, e => e.OSEventType == DEOSEventType.PizarroDialogueFinished);
        Assert.Equal(new[] { PizarroConstants.DialogReplyGenericDialogLocKey }, ReplyTexts(window));

        Press(Replies(window)[0]);
        // Pressing that one reply closes the bubble within 60 frames.
        Assert.True(EngineLoop.RunUntil(() => SpeechText(window) == null, 60));
    }

    [Fact]
    public void PizarrosLightbulbOffersATipWhoseReplyGivesTheNextTip()
    {
        Desktop();
        LocalizationSettings.RegisterString("en-US", PizarroTable, "Tip_A", "Tip A.");
        LocalizationSettings.RegisterString("en-US", PizarroTable, "Tip_B", "Tip B.");
        // Two OS-priority tips and one talk-to-me line are made available. The message sent next
        // only serves to open the window.
        SaveDataManager.Instance.SetAvailableSystemTipDialogues(new List<DEPizarroSystemTipDialogue>
        {
            new("Tip_A", DEPizarroSystemTipPriority.OS), new("Tip_B", DEPizarroSystemTipPriority.OS)
        });
        SaveDataManager.Instance.AddAvailableTalkToMeDialogues(new DEPizarroTalkToMeDialogue("TalkToMe_1"));
        DEPizarroEvent.Sender.SendSimpleMessageEvent("Test_Hello", DEPizarroAnimation.Sassy);
        EngineLoop.RunFrames(3);
        var window = DEWindowManager.Instance.GetWindow(DESoftwareType.Pizarro);
        var pizarro = window.GetComponent<PizarroController>();
        // The bubble click ends the typing and the reply press closes that opening message before
        // the lightbulb is used.
        pizarro.OnClickPizarroSpeechBubble();
        Press(Replies(window)[0]);
        EngineLoop.RunFrames(30);

        ((Button)Get(pizarro, "pizarroButton")).onClick.Invoke();
        // The lightbulb, invoked through the private pizarroButton, offers a system tip first and
        // a talk-to-me line second.
        Assert.True(EngineLoop.RunUntil(() => ReplyTexts(window).Length == 2, 300));
        Assert.Equal(new[] { PizarroConstants.SystemTipLocKey, PizarroConstants.TalkToMeLocKey }, ReplyTexts(window));

        Press(Replies(window)[0]);
        // The first tip shown is Tip_A, and it is recorded as seen. Its replies then ask for
        // another tip or give thanks for it.
        Assert.True(EngineLoop.RunUntil(() => SpeechText(window)?.text == "Tip A.", 60));
        Assert.Contains("Tip_A", SaveDataManager.Instance.GetSeenSystemTipDialogues());
        Assert.True(EngineLoop.RunUntil(() => Replies(window).Length == 2, 300));
        Assert.Equal(new[] { "Generic_AskForAnotherSystemTip", "Generic_ThankForTip" }, ReplyTexts(window));

        Press(Replies(window)[0]);
        // Asking for another shows Tip_B in the same window rather than opening a second Pizarro
        // window.
        Assert.True(EngineLoop.RunUntil(() => SpeechText(window)?.text == "Tip B.", 60));
        Assert.Single(DEWindowManager.Instance.GetAllWindowsOfSoftware(DESoftwareType.Pizarro));
    }

    [Fact]
    public void PizarrosTalkToMeLinesAreUsedUpThenHeFallsBackOnTheUsersExhaustedLines()
    {
        Desktop();
        SaveDataManager.Instance.AddAvailableTalkToMeDialogues(new DEPizarroTalkToMeDialogue("TalkToMe_1"));
        DEPizarroEvent.Sender.SendSimpleMessageEvent("Test_Hello", DEPizarroAnimation.Sassy);
        EngineLoop.RunFrames(3);
        var window = DEWindowManager.Instance.GetWindow(DESoftwareType.Pizarro);
        var pizarro = window.GetComponent<PizarroController>();
        var lightbulb = (Button)Get(pizarro, "pizarroButton");
        pizarro.OnClickPizarroSpeechBubble();

        lightbulb.onClick.Invoke();
        Assert.True(EngineLoop.RunUntil(() => ReplyTexts(window).Length == 2, 300));
        // Index 1 is the talk-to-me reply. With no string registered for TalkToMe_1, the bubble
        // shows the key itself.
        Press(Replies(window)[1]);
        Assert.True(EngineLoop.RunUntil(() => SpeechText(window)?.text == "TalkToMe_1", 60));
        Assert.Contains("TalkToMe_1", SaveDataManager.Instance.GetSeenTalkToMeDialogues());
        // Once spoken, the line moves from available to seen, leaving no available lines.
        Assert.Empty(SaveDataManager.Instance.GetAvailableTalkToMeDialogues());

        pizarro.OnClickPizarroSpeechBubble();
        lightbulb.onClick.Invoke();
        Assert.True(EngineLoop.RunUntil(() => ReplyTexts(window).Length == 2, 300));
        Press(Replies(window)[1]);
        // With none left, the reply gives one of the three exhausted lines; the test accepts any
        // of them.
        var exhausted = new[] { PizarroConstants.ExhaustedTalkToMe1, PizarroConstants.ExhaustedTalkToMe2, PizarroConstants.ExhaustedTalkToMe3 };
        Assert.True(EngineLoop.RunUntil(() => exhausted.Contains(SpeechText(window)?.text), 60));
    }

    [Fact]
    public void PizarrosBlockingMessageHoldsTheInputUntilItIsShownAndAClickSkipsTheTyping()
    {
        Desktop();
        LocalizationSettings.RegisterString("en-US", PizarroTable, "Test_Long", "A long message that takes a while to type out.");
        DEPizarroEvent.Sender.SendBlockingMessageEvent("Test_Long", DEPizarroAnimation.Sassy);
        EngineLoop.RunFrames(3);
        var window = DEWindowManager.Instance.GetWindow(DESoftwareType.Pizarro);
        // A blocking message turns input interactivity off while it types and offers no reply yet.
        Assert.False(InputController.Instance.GetInputInteractivity());
        Assert.Empty(Replies(window));

        // One click on the bubble reveals every character at once, gives input back and shows the
        // single reply.
        window.GetComponent<PizarroController>().OnClickPizarroSpeechBubble();

        Assert.True(InputController.Instance.GetInputInteractivity());
        Assert.True(SpeechText(window).maxVisibleCharacters >= SpeechText(window).text.Length);
        Assert.Single(Replies(window));
    }

    // ---- StoryTeller+ ----

    [Fact]
    public void StoryTellerOpensAStoryTypesItThenSaysItHasShownIt()
    {
        Desktop();
        using var events = new DataKit.Recorder<DEOSEvent>(DEOSObserver.Instance);
        var window = OpenFile("desktop/tale.stp", DESoftwareType.Storyteller);
        var reader = window.GetComponent<StoryReaderController>();
        var text = (TMP_Text)Get(reader, "textField");
        Assert.Equal("tale", window.GetWindowTitle());
        Assert.Equal("desktop/tale.stp", window.Filepath);
        // The whole text is set on open, but HasTextShown stays false and no finished event is
        // sent until the typewriter completes.
        Assert.Equal("Once upon a time.", text.text);
        Assert.False(reader.HasTextShown);
        Assert.DoesNotContain(events.Received, e => e.OSEventType == DEOSEventType.StorytellerTypewriterFinished);

        Assert.True(EngineLoop.RunUntil(() => reader.HasTextShown, 300));
        // Exactly one finished event is sent, carrying the opened file, and a ProgressEval event
        // is sent as well.
        var shown = Assert.Single(events.Received, e => e.OSEventType == DEOSEventType.StorytellerTypewriterFinished);
        Assert.Equal("desktop/tale.stp", shown.FileData.file.GetFilepath());
        Assert.Contains(events.Received, e => e.OSEventType == DEOSEventType.ProgressEval);
    }

    [Fact]
    public void StoryTellerShowsTheLocalizedStoryWithoutItsAuthorsCommentsAndStripsAFloodOfEffectTags()
    {
        Desktop();
        // The localized text keeps rich-text tags such as <b>, but its <?-- ... --> author comment
        // is removed.
        LocalizationSettings.RegisterString("en-US", "stp_contents", "Stp_Tale", "Hello <b>reader</b>.<?-- author note --> The end.");
        var window = Open(DESoftwareType.Storyteller);
        var reader = window.GetComponent<StoryReaderController>();
        var text = (TMP_Text)Get(reader, "textField");

        var localized = new DEStoryteller { textLocKey = "Stp_Tale" };
        Run(reader.PopulateWithData(localized));
        // The comment and the space after it become a blank line.
        Assert.Equal("Hello <b>reader</b>.\n\nThe end.", text.text);
        // Populating from a loc key clears textLocKey on the data object once the text is
        // resolved.
        Assert.Null(localized.textLocKey);

        // Eleven <shake> tags in a row are removed entirely, leaving the plain text.
        WriteDirectory("desktop", FileJson("flood", ".stp", "{\"text\":\"Boo" + string.Concat(Enumerable.Repeat("<shake>", 11)) + "!\"}"));
        var flood = (DEStoryteller)Result(FileIO.ReadFileFromFilePath("desktop/flood.stp")).data;
        Run(reader.PopulateWithData(flood));
        Assert.Equal("Boo!", text.text);
        // Reading the file back also gives the stripped text, not only the display.
        Assert.Equal("Boo!", ((DEStoryteller)Result(FileIO.ReadFileFromFilePath("desktop/flood.stp")).data).text);
    }

    // ---- Chronolog ----

    private static ChronologController OpenChronolog()
    {
        return Open(DESoftwareType.Chronolog).GetComponent<ChronologController>();
    }

    /// <summary>
    /// Serializes the entries with Newtonsoft.Json into the user's chronolog entries file,
    /// replacing any earlier one. With no entries it writes an empty list.
    /// </summary>
    private static void WriteChronolog(ChronologUser user, params DEChronologEntry[] entries)
    {
        var folder = Path.Combine(Application.persistentDataPath, FileSysConstants.GameDataFileSysPath, user.ToString());
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, FileSysConstants.ChronologEntriesFileID + ".json"),
            Newtonsoft.Json.JsonConvert.SerializeObject(new DEChronologEntries { fileList = entries.ToList() }));
    }

    private static EntryController[] Entries(ChronologController chronolog) =>
        chronolog.GetComponentsInChildren<EntryController>();

    /// <summary>
    /// Entry buttons are titled with their date, read from the private entryTitleText.
    /// </summary>
    private static string EntryTitle(EntryController entry) => ((TMP_Text)Get(entry, "entryTitleText")).text;

    [Fact]
    public void ChronologShowsTheUsersJournalTabsAndEntriesAndSelectingAnEntryShowsIt()
    {
        Desktop();
        NextRoomsPersistenceRepository.Instance.SetHasUnlockedMaxsJournal(true);
        WriteChronolog(ChronologUser.Halibut,
            new DEChronologEntry { filepath = "chrono/first.res", content = "The first day.", date = "01-02-1999" },
            new DEChronologEntry { filepath = "chrono/second.res", content = "The second day.", date = "03-04-1999" });
        // Maximus and Admin get empty entry files, so every user the chronolog reads has one.
        WriteChronolog(ChronologUser.Maximus);
        WriteChronolog(ChronologUser.Admin);
        using var selected = new DataKit.Recorder<DEChronologEvent>(DEChronologObserver.Instance);
        var chronolog = OpenChronolog();
        chronolog.ConfigureDefaultState();
        Assert.True(EngineLoop.RunUntil(() => IsShown(chronolog), 120));

        var window = chronolog.GetComponent<WindowController>();
        Assert.Equal("Chronolog_Title", window.GetWindowTitle());
        // With Max's journal unlocked, only the first two of the four journal tabs are active.
        Assert.Equal(new[] { true, true, false, false }, chronolog.GetComponentsInChildren<JournalTabController>(true).Select(t => t.gameObject.activeSelf));
        Assert.Equal(new[] { "01-02-1999", "03-04-1999" }, Entries(chronolog).Select(EntryTitle));
        var journal = (TMP_Text)Get(chronolog, "journalSectionText");
        // Before any selection, the journal area shows its default text key.
        Assert.Equal("Chronolog_DefaultText", journal.text);

        ((Button)Get(Entries(chronolog)[1], "entryButton")).onClick.Invoke();

        // Clicking the second entry shows its content and sends one EntrySelected event naming its
        // file path and the Halibut user; its indicator turns on.
        Assert.Equal("The second day.", journal.text);
        var entrySelected = Assert.Single(selected.Received, e => e.Type == DEChronologEventType.EntrySelected);
        Assert.Equal("chrono/second.res", entrySelected.SelectedEntryFilepath);
        Assert.Equal(ChronologUser.Halibut, entrySelected.ChronoUser);
        Assert.True(((GameObject)Get(Entries(chronolog)[1], "selectedIndicator")).activeSelf);
    }

    [Fact]
    public void ChronologWarnsOfACorruptEntryInsteadOfShowingIt()
    {
        Desktop();
        // This entry has a date but no content.
        WriteChronolog(ChronologUser.Halibut, new DEChronologEntry { filepath = "chrono/torn.res", date = "01-02-1999" });
        WriteChronolog(ChronologUser.Maximus);
        WriteChronolog(ChronologUser.Admin);
        using var notifications = new DataKit.Recorder<DENotificationEvent>(DENotificationObserver.Instance);
        using var chronologEvents = new DataKit.Recorder<DEChronologEvent>(DEChronologObserver.Instance);
        var chronolog = OpenChronolog();
        chronolog.ConfigureDefaultState();
        Assert.True(EngineLoop.RunUntil(() => IsShown(chronolog), 120));
        var torn = Entries(chronolog)[0];
        // Its title is the placeholder instead of its date.
        Assert.Equal("??-??-????", EntryTitle(torn));

        ((Button)Get(torn, "entryButton")).onClick.Invoke();

        // The click raises one Warning notification with the corruption body text. It sends no
        // EntrySelected event and leaves the entry unselected.
        var warning = Assert.Single(notifications.Received);
        Assert.Equal(DENotificationEventType.Warning, warning.NotificationEventType);
        Assert.Equal("ChronologDataCorruptionBody", warning.AlertDescriptionStringId);
        Assert.DoesNotContain(chronologEvents.Received, e => e.Type == DEChronologEventType.EntrySelected);
        Assert.False(((GameObject)Get(torn, "selectedIndicator")).activeSelf);
    }

    [Fact]
    public void ChronologSortsByTheChosenDateKeepsTheChoiceAndShowsAnotherUsersTab()
    {
        Desktop();
        NextRoomsPersistenceRepository.Instance.SetHasUnlockedMaxsJournal(true);
        // Entries b, a, c are written in that order. Their obtained dates rise in the same order,
        // and their creation dates order as a, b, c.
        WriteChronolog(ChronologUser.Halibut,
            new DEChronologEntry { filepath = "chrono/b.res", content = "B", date = "05-01-1999", obtainedDate = "01-01-2000" },
            new DEChronologEntry { filepath = "chrono/a.res", content = "A", date = "01-01-1998", obtainedDate = "02-01-2000" },
            new DEChronologEntry { filepath = "chrono/c.res", content = "C", date = "12-24-1999", obtainedDate = "03-01-2000" });
        WriteChronolog(ChronologUser.Maximus, new DEChronologEntry { filepath = "maxChrono/m.res", content = "M", date = "07-07-2001" });
        WriteChronolog(ChronologUser.Admin);
        var chronolog = OpenChronolog();
        chronolog.ConfigureDefaultState();
        Assert.True(EngineLoop.RunUntil(() => IsShown(chronolog), 120));
        EngineLoop.RunFrames(2);
        // By default the list is sorted by obtained date, newest first: c, a, b.
        Assert.Equal(new[] { "12-24-1999", "01-01-1998", "05-01-1999" }, Entries(chronolog).Select(EntryTitle));

        chronolog.SortOrderByCreationDate(isAscending: false);
        // Creation date descending gives c, b, a. Each sort is applied through the loop, hence
        // RunUntil.
        Assert.True(EngineLoop.RunUntil(() => Entries(chronolog).Select(EntryTitle).SequenceEqual(new[] { "12-24-1999", "05-01-1999", "01-01-1998" }), 120));
        chronolog.SortOrderByObtainedDate(isAscending: true);
        Assert.True(EngineLoop.RunUntil(() => Entries(chronolog).Select(EntryTitle).SequenceEqual(new[] { "05-01-1999", "01-01-1998", "12-24-1999" }), 120));
        // Obtained date ascending gives b, a, c, and the chosen mode is written into Halibut's
        // entries file.
        Assert.Equal(nameof(ChronologSortingMode.ObtainedDateAscending), Result(FileIO.ReadChronologEntriesForUserAsync(ChronologUser.Halibut)).sortingMode);

        var maxTab = chronolog.GetComponentsInChildren<JournalTabController>().Single(t => t.userForTab == ChronologUser.Maximus);
        // Selecting Max's tab through the tab group reloads the list with his single entry.
        Run(((TabGroupController)Get(chronolog, "tabGroupController")).OnTabSelected(maxTab.TabButton));
        Assert.True(EngineLoop.RunUntil(() => Entries(chronolog).Select(EntryTitle).SequenceEqual(new[] { "07-07-2001" }), 120));
    }

    // ---- WebSurfer ----

    // The browser window, its page prefabs linked as the test asks.
    private static WebSurferController OpenWebSurfer(Action<WebSurferController> linkPages = null)
    {
        linkPages?.Invoke(WindowPrefabs.Of<WebSurferController>(DESoftwareType.Browser));
        return Open(DESoftwareType.Browser, "soft_WebSurfer").GetComponent<WebSurferController>();
    }

    /// <summary>
    /// The content area must hold exactly one page. Its name without Unity's (Clone) suffix
    /// identifies the page prefab shown.
    /// </summary>
    private static string ShownPage(WebSurferController webSurfer) =>
        Assert.Single(((RectTransform)Get(webSurfer, "contentArea")).Cast<Transform>()).name.Replace("(Clone)", "");

    private static string AddressBar(WebSurferController webSurfer) => ((ToolbarAddressController)Get(webSurfer, "toolbarAddressBar")).addressBarInput.text;

    [Fact]
    public void WebSurferNavigatesToAPageShowsItsAddressAndRecordsTheVisit()
    {
        Desktop();
        using var webEvents = new DataKit.Recorder<DEWebSurferEvent>(DEWebSurferObserver.Instance);
        using var osEvents = new DataKit.Recorder<DEOSEvent>(DEOSObserver.Instance);
        var webSurfer = OpenWebSurfer();
        // A visited-website condition set on one URL. Here it is false before the navigation and
        // true after it.
        static bool Visited(string url) { var condition = new DEVisitedWebsiteCondition(); Set(condition, "websiteUrl", url); return Result(condition.Completed()); }
        Assert.False(Visited("http://thefiddler.com"));
        Assert.False(Visited("http://helpusfind.com/021299mfs"));

        Run(webSurfer.DidNavigate("www.HelpUsFind.com/021299mfs/"));
        EngineLoop.Step();

        Assert.Equal("helpUsFindWebpage", ShownPage(webSurfer));
        Assert.Equal("http://helpusfind.com/021299mfs", AddressBar(webSurfer));
        Assert.True(CavePersistenceRepository.Instance.GetWebSurferHistory()["http://helpusfind.com/021299mfs"].hasBeenVisited);
        Assert.True(Visited("http://helpusfind.com/021299mfs"));
        Assert.Contains(osEvents.Received, e => e.OSEventType == DEOSEventType.WebsiteVisited);
        var navigated = Assert.Single(webEvents.Received);
        Assert.Equal(DEWebSurferEventType.DidNavigateToUrl, navigated.Type);
        // The navigation event carries the address exactly as typed, and a WebsiteVisited OS event
        // is also sent.
        Assert.Equal("www.HelpUsFind.com/021299mfs/", navigated.Url);
        Assert.True(IsShown(webSurfer));
    }

    [Fact]
    public void WebSurferAddressBarAndHyperlinksBuildTheBackAndForwardHistory()
    {
        Desktop();
        // A link child is added to the home page prefab before the browser opens, so the spawned
        // page has it. Its button is mapped to the address it navigates to.
        var page = (GameObject)Get(WindowPrefabs.Of<WebSurferController>(DESoftwareType.Browser), "storytellerWebpage");
        var link = Child(page, "Link");
        link.AddComponent<Image>();
        Set(page.GetComponent<WebsiteController>(), "websiteButtonInitialDictionary",
            new Dictionary<Button, string> { [link.AddComponent<Button>()] = "cmaa.com/mainpage" });
        // Opening the browser shows its home page, with nothing to go back to.
        var webSurfer = OpenFile("desktop/webSurfer.browser", DESoftwareType.Browser).GetComponent<WebSurferController>();
        var back = (Button)Get(webSurfer, "backButton");
        var forward = (Button)Get(webSurfer, "forwardButton");
        Assert.Equal("storytellerWebpage", ShownPage(webSurfer));
        Assert.False(back.interactable);

        ((ToolbarAddressController)Get(webSurfer, "toolbarAddressBar")).addressBarInput.onSubmit.Invoke("helpusfind.com/021299mfs");
        // Submitting an address adds a history entry, so back becomes usable.
        EngineLoop.Step();
        Assert.Equal("helpUsFindWebpage", ShownPage(webSurfer));
        Assert.True(back.interactable);

        back.onClick.Invoke();
        EngineLoop.Step();
        Assert.Equal("storytellerWebpage", ShownPage(webSurfer));
        // Going back shows the home page with its full address and enables forward.
        Assert.Equal("http://storytellerplus.com/about", AddressBar(webSurfer));
        Assert.False(back.interactable);
        Assert.True(forward.interactable);

        webSurfer.GetComponentInChildren<WebsiteController>().GetComponentInChildren<Button>().onClick.Invoke();
        EngineLoop.Step();
        Assert.Equal("cmaaWebpage", ShownPage(webSurfer));
        Assert.True(back.interactable);
        // Following a link from the home page drops the forward entry, so forward is disabled
        // again.
        Assert.False(forward.interactable);
    }

    [Fact]
    public void WebSurferShowsNoInternetForAnUnknownAddressAndKeepsItOutOfTheHistory()
    {
        Desktop();
        var webSurfer = OpenWebSurfer();

        Run(webSurfer.DidNavigate("thefiddler.com/nowhere"));
        EngineLoop.Step();

        // An unknown address shows the no-internet page and its normalized form, but is kept out
        // of the history.
        Assert.Equal("noInternetWebPage", ShownPage(webSurfer));
        Assert.Equal("http://thefiddler.com/nowhere", AddressBar(webSurfer));
        Assert.DoesNotContain("http://thefiddler.com/nowhere", CavePersistenceRepository.Instance.GetWebSurferHistory().Keys);
    }

    // ---- Sketchy ----

    private static readonly string SketchyFolder = Path.Combine(FileSysConstants.GameDataFileSysPath, nameof(DEUser.Halibut), StringConstants.FileSysConstants.SketchyDataPath);

    // The Sketchy window, to point at with the desktop's virtual cursor.
    private static SketchyController OpenSketchy(string filename)
    {
        // Saved images are read from this folder by the tests, so it is created first.
        Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, SketchyFolder));
        var sketchy = OpenFile("desktop/" + filename, DESoftwareType.Sketchy).GetComponent<SketchyController>();
        Assert.True(EngineLoop.RunUntil(() => IsShown(sketchy), 60));
        EngineLoop.Step();
        return sketchy;
    }

    // Chooses red and the fill tool in the toolbox, then clicks the drawing surface at a point (pixels from its top left).
    private static void FillAt(SketchyController sketchy, int x, int y)
    {
        var toolbox = (SketchyToolboxController)Get(sketchy, "toolboxController");
        ((SketchyColorButtonController)Get(toolbox, "redButton")).GetButton().onClick.Invoke();
        ((Button)Get(toolbox, "fillTool")).onClick.Invoke();
        // The red button and the fill tool are chosen through the toolbox's private fields before
        // the canvas is found.
        var canvas = (SketchyCanvasController)Get(sketchy, "canvasController");
        // The pointer enters the surface, then clicks at the point (entering sets the tool's cursor, which puts the cursor back where the input controller last had it).
        var cursor = GameObject.FindWithTag("VirtualCursor").transform;
        // The point is in the canvas's local space with y negated, so (30, 40) is 30 right of and
        // 40 below the local origin. This treats one local unit as one pixel.
        var point = canvas.transform.TransformPoint(new Vector3(x, -y, 0f));
        cursor.position = point;
        canvas.OnPointerEnter(InputController.Instance.GetCurrentVirtualPointerData());
        cursor.position = point;
        var click = InputController.Instance.PlayerControls.Gameplay.Click;
        click.Press();
        click.Release();
    }

    private static Color32 PixelFromTop(byte[] png, int x, int y)
    {
        // LoadImage resizes the 1 by 1 texture to the PNG's own size.
        var texture = new Texture2D(1, 1);
        Assert.True(texture.LoadImage(png));
        // GetPixel counts rows from the bottom, so the row is flipped: in a 100-pixel-high image,
        // 20 from the top is row 79.
        return texture.GetPixel(x, texture.height - 1 - y);
    }

    [Fact]
    public void SketchyFillsTheDrawingWhereItIsClickedAndSavesIt()
    {
        Desktop();
        var sketchy = OpenSketchy("picture.skt");
        var window = sketchy.GetComponent<WindowController>();
        Assert.Equal("picture", window.GetWindowTitle());

        FillAt(sketchy, 30, 40);

        // An unsaved fill adds * to the title, and nothing is written to disk yet.
        Assert.Equal("picture*", window.GetWindowTitle());
        var saved = Path.Combine(Application.persistentDataPath, SketchyFolder, "picture_tex.png");
        Assert.False(File.Exists(saved));

        sketchy.FileSaveMenuAction();
        Assert.True(EngineLoop.RunUntil(() => window.GetWindowTitle() == "picture", 60));
        // After saving, the title loses its *, and the saved PNG is red at (50, 50), a point away
        // from the one clicked.
        Assert.Equal((Color32)Color.red, PixelFromTop(File.ReadAllBytes(saved), 50, 50));
    }

    [Fact]
    public void SketchyMannequinFillsOnlyInsideItsMaskAndReportsEachFill()
    {
        Desktop();
        // The left half (x below 50) is black and the right half white. The split depends only on
        // x, so the texture's bottom-up row order does not matter.
        var mask = new Texture2D(100, 100);
        for (int y = 0; y < 100; y++)
            for (int x = 0; x < 100; x++)
                mask.SetPixel(x, y, x < 50 ? Color.black : Color.white);
        // Registered under the Sketchy/ resource path that the file's textureMask names.
        Resources.Register("Sketchy/mannequin_mask", Sprite.Create(mask, new Rect(0, 0, 100, 100), new Vector2(0.5f, 0.5f)));
        WriteDirectory("desktop", FileJson("mannequin", ".skt", "{\"texturePath\":\"mannequin\",\"textureMask\":\"mannequin_mask\",\"sketchyMode\":5}"));
        using var events = new DataKit.Recorder<DESketchyEvent>(DESketchyObserver.Instance);
        var sketchy = OpenSketchy("mannequin.skt");
        var copy = ((DESketchy)Result(FileIO.ReadFileFromFilePath("desktop/mannequin.skt")).data).texturePath;
        // Opening the mannequin rewrites texturePath to a name of its own copy, different from the
        // original.
        Assert.NotEqual("mannequin", copy);

        FillAt(sketchy, 20, 20);
        // A fill in the black half reports nothing.
        Assert.Empty(events.Received);

        FillAt(sketchy, 80, 20);
        // A fill in the white half sends one MannequinUpdate, and the pixel is saved red into the
        // copy's PNG.
        Assert.Equal(DESketchyEventType.MannequinUpdate, Assert.Single(events.Received).EventType);
        Assert.Equal((Color32)Color.red, PixelFromTop(File.ReadAllBytes(Path.Combine(Application.persistentDataPath, SketchyFolder, copy + ".png")), 80, 20));
    }

    // ---- Image viewer ----

    private static Sprite RegisterImage(string imagePath, int width, int height)
    {
        // A blank texture of the given size at one pixel per unit, registered under the ImgViewer/
        // path that a file's imagePath names.
        var sprite = Sprite.Create(new Texture2D(width, height), new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f), 1f);
        Resources.Register("ImgViewer/" + imagePath, sprite);
        return sprite;
    }

    private static ImageViewerController OpenImage(string filepath)
    {
        return OpenFile(filepath, DESoftwareType.ImageViewer).GetComponent<ImageViewerController>();
    }

    [Fact]
    public void ImageViewerShowsTheImageOfTheFileItOpensSizedToIt()
    {
        Sprite sprite = null;
        Desktop(() => sprite = RegisterImage("cave/torch", 64, 48));

        var viewer = OpenImage("desktop/torch.img");

        Assert.Same(sprite, viewer.GetImage().sprite);
        // The viewer is sized to the image plus a fixed frame of 4 by 32: 64 by 48 becomes 68 by
        // 80.
        Assert.Equal(new Vector2(64 + 4, 48 + 32), ((RectTransform)viewer.transform).sizeDelta);
        var window = viewer.GetComponent<WindowController>();
        Assert.Equal("torch", window.GetWindowTitle());
        Assert.Equal("desktop/torch.img", window.Filepath);
        // The subtitle container stays hidden, and the window shows and takes input.
        Assert.False(((GameObject)Get(viewer, "subtitleContainer")).activeSelf);
        Assert.True(IsShown(viewer));
    }

    [Fact]
    public void ImageViewerCollidersReportImagesMovedOntoAndOffEachOther()
    {
        Desktop();
        RegisterImage("cave/rubicon", 64, 64);
        RegisterImage("cave/torch", 64, 64);
        // Each image file gets one box collider carrying the given tag.
        string Image(string name, string tag) => FileJson(name, ".img",
            $"{{\"imagePath\":\"cave/{name}\",\"colliderType\":\"Box\",\"colliders\":[{{\"tag\":\"{tag}\",\"x\":64,\"y\":64}}]}}");
        WriteDirectory("desktop", Image("rubicon", "newRubiconBMP"), Image("torch", "Torch_On"));
        using var events = new DataKit.Recorder<DEImageColliderEvent>(DEImageColliderObserver.Instance);
        OpenImage("desktop/rubicon.img");
        // The torch opens last, so it is the top image of the pair.
        var torch = OpenImage("desktop/torch.img");
        EngineLoop.RunFrames(2);

        var start = events.Received.First();
        Assert.Equal(DEImageColliderEventType.Start, start.ImageColliderEventType);
        // The first collider event is Start, and every later one up to here is Stay.
        Assert.All(events.Received.Skip(1), e => Assert.Equal(DEImageColliderEventType.Stay, e.ImageColliderEventType));
        Assert.Equal(("desktop/torch.img", "Torch_On"), (start.TopImageFilePath, start.TopImageTag));
        Assert.Equal(("desktop/rubicon.img", "newRubiconBMP"), (start.BottomImageFilePath, start.BottomImageTag));
        // NormalizedOverlap lies between 0.01 and 1 for the stacked pair.
        Assert.InRange(start.NormalizedOverlap, 0.01f, 1f);

        // Moving the torch 500 units right separates the images.
        torch.transform.position += new Vector3(500f, 0f, 0f);
        EngineLoop.RunFrames(2);

        var exit = events.Received.Last();
        Assert.Equal(DEImageColliderEventType.Exit, exit.ImageColliderEventType);
        Assert.Equal("Torch_On", exit.TopImageTag);
        // The separation sends Exit with the top image's tag, and no second Start appears.
        Assert.DoesNotContain(events.Received.Skip(1), e => e.ImageColliderEventType == DEImageColliderEventType.Start);
    }

    // ---- ColorLens ----

    private static ColorLensController OpenColorLens()
    {
        var colorLens = Open(DESoftwareType.ColorLens).GetComponent<ColorLensController>();
        // The lens is configured before the wait for its window to show.
        colorLens.ConfigureDefaultState();
        Assert.True(EngineLoop.RunUntil(() => IsShown(colorLens), 60));
        return colorLens;
    }

    /// <summary>
    /// A submenu row counts as toggled when its toggle image is fully opaque.
    /// </summary>
    private static bool IsToggled(Component program, string row) => ((Image)Get(((Dictionary<string, ListMenuRowController>)Get(program.GetComponent<WindowController>(), "submenuActionDictionary"))[row], "toggleImage")).color.a == 1f;

    [Fact]
    public void ColorLensRedFilterIsSentAndLensesOnlyTheRedLayerOfOpenImages()
    {
        Desktop();
        RegisterImage("cave/wall", 64, 64);
        RegisterImage("cave/wall_red", 64, 64);
        // The image file names a separate red-masked image for its red layer.
        WriteDirectory("desktop", FileJson("wall", ".img", "{\"imagePath\":\"cave/wall\",\"redMaskedImagePath\":\"cave/wall_red\"}"));
        var viewer = OpenImage("desktop/wall.img");
        using var events = new DataKit.Recorder<DEColorLensEvent>(DEColorLensObserver.Instance);
        var colorLens = OpenColorLens();
        var redLayer = viewer.GetColorLensImage(ColorLensFilter.Red);
        // The red layer's material is an instance named with the Lens_Instance_ prefix.
        Assert.StartsWith("Lens_Instance_", redLayer.material.name);
        Assert.True(IsToggled(colorLens, "CL_Filter_None"));
        // Events from opening the lens are dropped, so only the switch below is counted.
        events.Received.Clear();

        colorLens.SwitchLensFilter("Red");
        EngineLoop.Step();

        var sent = Assert.Single(events.Received);
        // Switching to Red sends one UpdatedFilter event for Red and swaps the lens sprite for the
        // red one.
        Assert.Equal((ColorLensEventType.UpdatedFilter, ColorLensFilter.Red), (sent.ColorLensEventType, sent.FilterColor));
        Assert.Same(((Dictionary<ColorLensFilter, Sprite>)Get(colorLens, "lensImages"))[ColorLensFilter.Red], ((Image)Get(colorLens, "lensImage")).sprite);
        // The window canvas camera's culling mask becomes 2, and the toggle moves from None to
        // Red.
        Assert.Equal(2, GameObject.Find("WindowCanvas").GetComponent<Canvas>().worldCamera.cullingMask);
        Assert.True(IsToggled(colorLens, "CL_Filter_Red"));
        Assert.False(IsToggled(colorLens, "CL_Filter_None"));
        // The red layer's lens centre moves off (-1, -1, 0, 0), while the blue layer keeps that
        // value.
        Assert.NotEqual(new Vector4(-1f, -1f, 0f, 0f), redLayer.material.GetVector(Shader.PropertyToID("_LensCenter")));
        Assert.Equal(new Vector4(-1f, -1f, 0f, 0f), viewer.GetColorLensImage(ColorLensFilter.Blue).material.GetVector(Shader.PropertyToID("_LensCenter")));
    }

    [Fact]
    public void ColorLensDiscoversTheFakeWallOnlyThroughTheFilterItNeeds()
    {
        Desktop();
        // The mall's cameras: the detector renders through the zone manager's brain (its Instance is set anew here, not left from another test).
        var cameras = new GameObject("Cameras");
        // Kept inactive while its fields are set, because Unity runs a component's Awake only once
        // its GameObject becomes active. The wall below is built the same way.
        cameras.SetActive(false);
        var zones = cameras.AddComponent<Program.NextRooms.CameraZones.CameraZoneManager>();
        Set(zones, "cinemachineBrain", new GameObject("RenderCamera", typeof(Camera)).AddComponent<Cinemachine.CinemachineBrain>());
        Set(zones, "camerasZones", new List<Program.NextRooms.CameraZones.CameraZoneConfig> { new() { cameraName = "RoomCam",
            cameraType = Program.NextRooms.CameraZones.CinemachineCameraType.Virtual, cinemachineCamera = Child(cameras, "RoomCam").AddComponent<Cinemachine.CinemachineVirtualCamera>() } });
        cameras.SetActive(true);
        var view = (RawImage)Get(Open(DESoftwareType.Mall).GetComponent<NextRoomWindowController>(), "mainRawImage");
        // The lens opens after the mall view, and its lens rect is then placed over the view's
        // image.
        var colorLens = OpenColorLens();
        ((RectTransform)Get(colorLens, "lensRect")).position = view.transform.position;
        // The wall sits 10 units ahead on the Water layer, with a 100 by 100 collider.
        var wall = new GameObject("FakeWall") { layer = LayerMask.NameToLayer("Water") };
        wall.SetActive(false);
        wall.transform.position = new Vector3(0f, 0f, 10f);
        var wallCollider = wall.AddComponent<BoxCollider>();
        wallCollider.size = new Vector3(100f, 100f, 1f);
        var fakeWall = wall.AddComponent<Program.NextRooms.InteractableObjects.SecondFloor.UnderConstruction.FakeWallController>();
        Set(fakeWall, "fakeWallColliders", new List<Collider> { wallCollider });
        Set(fakeWall, "underConstructionExitVolume", Child(wall, "ExitVolume"));
        wall.SetActive(true);

        colorLens.SwitchLensFilter("Red");
        EngineLoop.RunFrames(2);
        // The red filter does not reveal the wall.
        Assert.False(NextRoomsPersistenceRepository.Instance.GetHasSeenUnderConstructionFakeWall());

        colorLens.SwitchLensFilter("Blue");
        EngineLoop.RunFrames(2);
        // The blue filter marks it seen, turns off its collider and activates its exit volume.
        Assert.True(NextRoomsPersistenceRepository.Instance.GetHasSeenUnderConstructionFakeWall());
        Assert.False(wallCollider.enabled);
        Assert.True(wall.transform.Find("ExitVolume").gameObject.activeSelf);
    }

    // ---- Installer ----

    private static void InstallerDesktop()
    {
        Desktop();
        var copperBox = ScriptableObject.CreateInstance<InstallerSO>();
        copperBox.installerTitleLocKey = "CopperBox_Installer_Title";
        copperBox.installersLocKeys = new List<string> { "Installer_Step1", "Installer_Step2" };
        // The CopperBox installer data is set on the installer prefab before any window is spawned
        // from it.
        Set(WindowPrefabs.Of<InstallerController>(DESoftwareType.DEInstaller), "copperBoxInstallerSo", copperBox);
        // The installer file sits in the inventory directory and names CopperBox as the software
        // it installs.
        WriteDirectory("inventory", FileJson("CopperBox_Installer", ".exe", $"{{\"softwareInstallType\":\"{DESoftwareType.CopperBox}\"}}", "inventory"));
    }

    [Fact]
    public void InstallerFillsItsProgressThenMarksTheSoftwareInstalledAndAnnouncesIt()
    {
        InstallerDesktop();
        LocalizationSettings.RegisterString("en-US", "OS_misc_contents", "Installer_Step1", "Copying files");
        using var events = new DataKit.Recorder<DEOSEvent>(DEOSObserver.Instance);
        var installer = OpenFile("inventory/CopperBox_Installer.exe", DESoftwareType.DEInstaller);
        EngineLoop.Step();
        Assert.Equal("CopperBox_Installer_Title", installer.GetWindowTitle());
        var controller = installer.GetComponent<InstallerController>();
        Assert.Equal("Copying files", ((TMP_Text)Get(controller, "flavorText")).text);
        // The progress label reads a whole number followed by %.
        Assert.Matches("^[0-9]+%$", ((TMP_Text)Get(controller, "percentageText")).text);
        // Nothing is installed until the progress completes.
        Assert.DoesNotContain(DESoftwareType.CopperBox, SaveDataManager.Instance.GetSoftwareInstalled());

        Assert.True(EngineLoop.RunUntil(() => events.Received.Any(e => e.OSEventType == DEOSEventType.ProgramInstalled), 20, 0.5f));

        Assert.Equal(DESoftwareType.CopperBox, events.Received.Single(e => e.OSEventType == DEOSEventType.ProgramInstalled).SoftwareType);
        Assert.Contains(DESoftwareType.CopperBox, SaveDataManager.Instance.GetSoftwareInstalled());
        // Once installed, CopperBox is saved as installed and the installer file is deleted. The
        // window is gone within 60 more frames.
        Assert.False(Result(FileIO.FileExists("inventory/CopperBox_Installer.exe")));
        EngineLoop.RunFrames(60);
        Assert.Empty(DEWindowManager.Instance.GetAllWindowsOfSoftware(DESoftwareType.DEInstaller));
    }

    [Fact]
    public void InstalledDesktopExplorersInstallerPutsBackItsMissingFolderAndOtherwiseWarns()
    {
        InstallerDesktop();
        SaveDataManager.Instance.SetSoftwareInstalled(DESoftwareType.HalibutDesktopExplorer);
        WriteDirectory("desktop", FileJson("DE_Installer", ".exe", $"{{\"softwareInstallType\":\"{DESoftwareType.HalibutDesktopExplorer}\"}}"));
        using var notifications = new DataKit.Recorder<DENotificationEvent>(DENotificationObserver.Instance);
        // An installer for an already installed explorer opens no window. The first run recreates
        // the missing explorer folder without a notification.
        Assert.Null(OpenFile("desktop/DE_Installer.exe", DESoftwareType.DEInstaller));
        Assert.True(Result(FileIO.FileExists("desktop/desktopExplorer.folder")));
        Assert.Empty(notifications.Received);

        // With the folder back, a second run raises one existing-installation warning instead, and
        // still opens no window.
        Assert.Null(OpenFile("desktop/DE_Installer.exe", DESoftwareType.DEInstaller));
        Assert.Equal("InstallerDEExistingInstallationAlertBody", Assert.Single(notifications.Received).AlertDescriptionStringId);
        Assert.Empty(DEWindowManager.Instance.GetAllWindowsOfSoftware(DESoftwareType.DEInstaller));
    }

    // ---- Notepage ----

    private static NoteReaderController OpenNote(string filepath)
    {
        var note = OpenFile(filepath, DESoftwareType.NotePage).GetComponent<NoteReaderController>();
        EngineLoop.RunFrames(2);
        return note;
    }

    [Fact]
    public void NotepageOpensANoteMarksItsEditsAndSavesThem()
    {
        Desktop();
        WriteDirectory("desktop", FileJson("letter", ".npg", "{\"text\":\"Dear Leila,\"}"));
        var note = OpenNote("desktop/letter.npg");
        var window = note.GetComponent<WindowController>();
        var field = (TMP_InputField)Get(note, "textField");
        Assert.Equal("Dear Leila,", field.text);
        Assert.Equal("letter", window.GetWindowTitle());
        Assert.True(IsShown(note));

        field.text = "Dear Leila, see you at the cave.";
        // Editing the field marks the title with *.
        Assert.Equal("letter*", window.GetWindowTitle());

        note.FileSaveMenuAction();
        // Saving removes the * and writes the new text into the note's file data.
        Assert.True(EngineLoop.RunUntil(() => window.GetWindowTitle() == "letter", 60));
        Assert.Equal("Dear Leila, see you at the cave.", ((DENotepage)Result(FileIO.ReadFileFromFilePath("desktop/letter.npg")).data).text);
    }

    [Fact]
    public void NotepageAsksBeforeClosingOnlyWhileItHasUnsavedEdits()
    {
        Desktop();
        WriteDirectory("desktop", FileJson("letter", ".npg", "{\"text\":\"Dear Leila,\"}"));
        var note = OpenNote("desktop/letter.npg");
        var window = note.GetComponent<WindowController>();
        var field = (TMP_InputField)Get(note, "textField");
        using var notifications = new DataKit.Recorder<DENotificationEvent>(DENotificationObserver.Instance);
        // A note with no edits may close at once and raises no notification.
        Assert.True(Result(window.OnBeforeCloseCheck()));
        Assert.Empty(notifications.Received);

        field.text = "Dear Leila, wait.";
        // With edits, the check raises one ConfirmAction notification and waits; declining it
        // answers false.
        var check = window.OnBeforeCloseCheck();
        EngineLoop.Step();
        var confirm = Assert.Single(notifications.Received);
        Assert.Equal((DENotificationEventType.ConfirmAction, "UnsavedChangesBody"), (confirm.NotificationEventType, confirm.AlertDescriptionStringId));
        confirm.DeclineAction();
        Assert.False(Result(check));

        field.text = "Dear Leila,";
        // Typing the saved text back removes the *, so the note is compared with its saved text
        // rather than counted by edits. Closing is allowed again with no new prompt.
        Assert.Equal("letter", window.GetWindowTitle());
        Assert.True(Result(window.OnBeforeCloseCheck()));
        Assert.Single(notifications.Received);
    }

    [Fact]
    public void NotepageSavedAsOverItsOwnFileInTheFileDialogNoLongerHasUnsavedEdits()
    {
        Desktop();
        var note = OpenNote("desktop/notes.npg");
        var window = note.GetComponent<WindowController>();
        ((TMP_InputField)Get(note, "textField")).text = "buy milk and eggs";
        using var notifications = new DataKit.Recorder<DENotificationEvent>(DENotificationObserver.Instance);

        // Save As opens a file dialog window, in which the same name saves over the note's own
        // file.
        note.FileSaveAsMenuAction();
        Assert.True(EngineLoop.RunUntil(() => DEWindowManager.Instance.GetAllWindowsOfSoftware(DESoftwareType.FileDialog).Count == 1, 60));
        var dialog = DEWindowManager.Instance.GetAllWindowsOfSoftware(DESoftwareType.FileDialog)[0].GetComponent<FileDialogController>();
        EngineLoop.RunFrames(5);
        ((TMP_InputField)Get(dialog, "fileNameInputField")).text = "notes";
        ((Button)Get(dialog, "saveButton")).onClick.Invoke();
        // !dialog uses Unity's null check, which is true once the dialog has been destroyed.
        Assert.True(EngineLoop.RunUntil(() => !dialog, 120));

        Assert.Equal("buy milk and eggs", ((DENotepage)Result(FileIO.ReadFileFromFilePath("desktop/notes.npg")).data).text);
        var check = window.OnBeforeCloseCheck();
        EngineLoop.Step();
        Assert.Empty(notifications.Received);
        // After saving over its own file the note has no unsaved edits, so the close check passes
        // with no prompt.
        Assert.True(Result(check));
    }

    // ---- Playtest feedback ----

    [Fact]
    public void PlaytestFeedbackIsCheckedThenPostedToTheNotionPagesApiAndFailsOfflineWithoutAHost()
    {
        Desktop();
        // The key, database id and categories are set on the form prefab before the console
        // command opens it.
        var form = WindowPrefabs.Of<PlaytestFeedbackController>(DESoftwareType.PlaytestFeedbackForm);
        Set(form, "notionApiKey", "test-key");
        Set(form, "databaseId", "test-db");
        Set(form, "categoryOptions", new List<string> { "Bug", "Idea" });
        Assert.True(DevConsole.RunCommand("pr"));
        EngineLoop.RunFrames(2);
        // The form opened by the command takes focus.
        var feedback = DEWindowManager.Instance.GetCurrentFocusedWindow().GetComponent<PlaytestFeedbackController>();
        Assert.True(IsShown(feedback));
        var error = (TMP_Text)Get(feedback, "errorLabel");
        var title = (TMP_InputField)Get(feedback, "feedbackTitleInputField");
        var summary = (TMP_InputField)Get(feedback, "feedbackSummaryInputField");

        // Sending with an empty title only sets the error label.
        feedback.SendIntakeForm();
        Assert.Equal("Please add a Title to your report", error.text);

        var previousHost = Environment.GetEnvironmentVariable("UNITY_WEB_HOST");
        // Binding to port 0 lets the system pick a free port. It is released at once and the HTTP
        // listener takes it.
        var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        probe.Start();
        var port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        using var server = new System.Net.HttpListener();
        server.Prefixes.Add($"http://127.0.0.1:{port}/");
        server.Start();
        var console = Console.Out;
        var log = new StringWriter();
        try
        {
            // The request goes to the local listener while this variable names it.
            Environment.SetEnvironmentVariable("UNITY_WEB_HOST", "127.0.0.1:" + port);
            (string method, string path, string authorization, string body) request = default;
            // Records the first request, then answers 200; it runs on a pool thread.
            var received = server.GetContextAsync().ContinueWith(t =>
            {
                var context = t.Result;
                request = (context.Request.HttpMethod, context.Request.Url.AbsolutePath, context.Request.Headers["Authorization"],
                    new StreamReader(context.Request.InputStream).ReadToEnd());
                context.Response.StatusCode = 200;
                context.Response.Close();
            });
            ((DEDropdownController)Get(feedback, "feedbackCategoryDropdown")).tmpDropdown.value = 1;
            // Dropdown index 1 picks Idea from the categories set above, and the quotes and
            // newline in the summary must survive JSON escaping.
            title.text = "Door stuck";
            summary.text = "The \"cave\" door\ndoes not open.";

            feedback.SendIntakeForm();
            // Each check sleeps 5 ms so the listener thread can answer. The label reads Feedback
            // Sent once the 200 arrives.
            Assert.True(EngineLoop.RunUntil(() => { Thread.Sleep(5); return error.text == "Feedback Sent"; }, 1000));

            Assert.True(received.IsCompletedSuccessfully);
            // The page is POSTed to /v1/pages with the API key as a Bearer token and the database
            // id as its parent.
            Assert.Equal(("POST", "/v1/pages", "Bearer test-key"), (request.method, request.path, request.authorization));
            var page = Newtonsoft.Json.Linq.JObject.Parse(request.body);
            Assert.Equal("test-db", (string)page["parent"]["database_id"]);
            Assert.Equal("Door stuck", (string)page["properties"]["Title"]["title"][0]["text"]["content"]);
            Assert.Equal("The \"cave\" door\ndoes not open.", (string)page["properties"]["Content"]["rich_text"][0]["text"]["content"]);
            Assert.Equal("Idea", (string)page["properties"]["Category"]["select"]["name"]);

            // Without the host variable the request does not reach the listener. The failure text
            // goes to the console, which is captured here.
            Environment.SetEnvironmentVariable("UNITY_WEB_HOST", null);
            var unanswered = server.GetContextAsync();
            Console.SetOut(log);
            feedback.SendIntakeForm();
            EngineLoop.RunFrames(5);
            Console.SetOut(console);
            Assert.Contains("Cannot resolve destination host", log.ToString());
            // The listener receives nothing, and the send button is usable again after the
            // failure.
            Assert.False(EngineLoop.RunUntil(() => { Thread.Sleep(5); return unanswered.IsCompleted; }, 20));
            Assert.True(((Button)Get(feedback, "sendFeedbackButton")).interactable);
        }
        finally
        {
            // The console, the host variable and the listener are restored even when an assertion
            // fails.
            Console.SetOut(console);
            Environment.SetEnvironmentVariable("UNITY_WEB_HOST", previousHost);
            server.Stop();
        }
    }

    // ---- NextSocial chat ----

    private static NextSocialController NextSocialPage()
    {
        // The typing status text is a format with one {0} slot.
        LocalizationSettings.RegisterString("en-US", "Websurfer_contents", "NextSoc_Typing", "Max is typing{0}");
        LocalizationSettings.RegisterString("en-US", "Websurfer_contents", "NextSoc_GupMessage4", "I miss you");
        return NewObject<NextSocialController>("NextSocialChat", c => ((TMP_Text)Get(Wire(c), "typingStatusLabel")).gameObject.SetActive(false));
    }

    private static bool IsActive(Component component, string field) => ((GameObject)Get(component, field)).activeSelf;

    [Fact]
    public void NextSocialPlaysMaxsTypingThenTypesTheReplyThatItsSendButtonSends()
    {
        Desktop();
        var chat = NextSocialPage();
        var typingStatus = (TMP_Text)Get(chat, "typingStatusLabel");
        var typing = (TMP_Text)Get(chat, "typingLabel");
        using var clicks = new DataKit.Recorder<DEWebSurferEvent>(DEWebSurferObserver.Instance);
        EngineLoop.Step();
        Assert.False(IsActive(chat, "maxMessageContainer"));

        var conversation = chat.StartMaxConversation();
        // The conversation takes the input away while it plays.
        Assert.False(InputController.Instance.GetInputInteractivity());
        Assert.True(EngineLoop.RunUntil(() => typingStatus.gameObject.activeSelf && typingStatus.text.StartsWith("Max is typing"), 100, 0.1f));
        // The typing status appears first. Then Max's message shows, the status hides and the
        // today marker appears.
        Assert.True(EngineLoop.RunUntil(() => IsActive(chat, "maxMessageContainer"), 200, 0.1f));
        Assert.False(typingStatus.gameObject.activeSelf);
        Assert.True(IsActive(chat, "todayMarker"));

        // The conversation ends with the reply typed into the input line, the written flag saved
        // and input given back.
        Run(conversation);
        Assert.Equal("I miss you", typing.text);
        Assert.True(GuppyPersistenceRepository.Instance.HasWrittenNextSocialMessage());
        Assert.True(InputController.Instance.GetInputInteractivity());

        // Sending clears the input, shows Guppy's message and sends a hyperlink click event for
        // gameend.
        chat.OnSendButtonClicked();
        Assert.Equal("", typing.text);
        Assert.True(IsActive(chat, "guppyMessageContainer"));
        var send = Assert.Single(clicks.Received);
        Assert.Equal((DEWebSurferEventType.DidClickOnHyperlink, "gameend"), (send.Type, send.Url));
    }

    [Fact]
    public void NextSocialReopenedAfterTheReplyWasWrittenShowsItAtOnceAndFreesTheInput()
    {
        Desktop();
        GuppyPersistenceRepository.Instance.SetHasWrittenNextSocialMessage(true);
        var chat = NextSocialPage();

        // As when the browser navigates to the page: the conversation is asked for before the page's Start.
        var conversation = chat.StartMaxConversation();
        // With the flag already saved, the task finished synchronously, before the page's Start.
        Assert.Equal(UniTaskStatus.Succeeded, conversation.Status);
        EngineLoop.RunFrames(2);

        // Two frames later the page shows Max's message, the today marker and the reply all at
        // once, with no typing status and with input free.
        Assert.True(IsActive(chat, "maxMessageContainer"));
        Assert.True(IsActive(chat, "todayMarker"));
        Assert.Equal("I miss you", ((TMP_Text)Get(chat, "typingLabel")).text);
        Assert.False(((TMP_Text)Get(chat, "typingStatusLabel")).gameObject.activeSelf);
        Assert.True(InputController.Instance.GetInputInteractivity());
    }
}
