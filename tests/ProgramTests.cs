using System.Reflection;
using Audio;
using Cysharp.Threading.Tasks;
using DEInput;
using Event;
using Files;
using OS;
using OS.Themes;
using Program;
using Program.Chronolog;
using Program.Pizarro;
using Program.Settings;
using Event.Chronolog;
using OS.MusicManagement;
using Progress.SaveData;
using Steam;
using Program.StoryTellerPlus;
using Program.WebSurfer;
using Event.WebSurfer;
using Models;
using Progress;
using SODefinitions.Themes;
using StringConstants;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Windows;
using Xunit;
using static Host.BootScene;
using Object = UnityEngine.Object;

namespace Tests;

// The jobs of the desktop's programs, each started where the game starts it, on windows built blank as their prefabs would be.
public class ProgramTests
{
    private class Listener<T> : IDESubscriber<T> where T : DEEvent
    {
        public readonly List<T> Received = new();
        public void ReceiveMessage(T message) => Received.Add(message);
    }

    private static T NewObject<T>(string name, Action<T> wire = null) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        var component = go.AddComponent<T>();
        wire?.Invoke(component);
        go.SetActive(true);
        return component;
    }

    private static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    // Gives each empty serialized reference to a GameObject or an engine component a child object of its own, as the prefab would.
    private static T Wire<T>(T component) where T : Component
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (var type = component.GetType(); type.Assembly != typeof(GameObject).Assembly; type = type.BaseType)
            foreach (var f in type.GetFields(flags).Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !(f.GetValue(component) as Object)))
            {
                var fieldType = f.FieldType == typeof(TMP_Text) ? typeof(TextMeshProUGUI) : f.FieldType;
                if (fieldType == typeof(GameObject)) f.SetValue(component, Child(component.gameObject, f.Name));
                else if (typeof(Transform).IsAssignableFrom(fieldType)) f.SetValue(component, Child(component.gameObject, f.Name).transform);
                else if (typeof(Component).IsAssignableFrom(fieldType) && !fieldType.IsAbstract && fieldType.Assembly == typeof(GameObject).Assembly)
                {
                    var child = Child(component.gameObject, f.Name);
                    if (typeof(Selectable).IsAssignableFrom(fieldType)) child.AddComponent<Image>();
                    f.SetValue(component, child.AddComponent(fieldType));
                }
            }
        return component;
    }

    private static void Run(UniTask task)
    {
        Assert.True(EngineLoop.RunUntil(() => task.Status != UniTaskStatus.Pending, 600));
        task.GetAwaiter().GetResult();
    }

    private static T Result<T>(UniTask<T> task)
    {
        Assert.True(EngineLoop.RunUntil(() => task.Status != UniTaskStatus.Pending, 600));
        return task.GetAwaiter().GetResult();
    }

    private static object Get(object obj, string field) =>
        obj.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(obj);

    private static SynchronizationContext loopContext;

    // A fresh engine over an empty data folder. The test thread takes the loop's context, as Unity's main thread has it:
    // what the game awaits from a call made here resumes on the loop, not on a pool thread.
    private static void Reset()
    {
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Directory.CreateTempSubdirectory("t-programs-").FullName);
        EngineLoop.Reset();
        if (loopContext == null)
        {
            Action grab = () => loopContext = SynchronizationContext.Current;
            EngineLoop.EarlyUpdate += grab;
            EngineLoop.Step();
            EngineLoop.EarlyUpdate -= grab;
        }
        SynchronizationContext.SetSynchronizationContext(loopContext);
    }

    // What every window leans on: the save data, the sound events, the theme, the window manager and the canvas windows go under.
    private static void Desktop()
    {
        Reset();
        SceneManager.RegisterScene("HalibutDesktopScene", _ => { });
        SceneManager.LoadScene("HalibutDesktopScene");
        Run(NewObject<SaveDataManager>("SaveDataManager").Initialize());
        SaveDataManager.Instance.SetCurrentUser(DEUser.Halibut);
        // The chapter repositories are static caches of the save data: they read the new save afresh.
        foreach (IChapterPersistenceRepository repository in new IChapterPersistenceRepository[] { CavePersistenceRepository.Instance,
                     NextRoomsPersistenceRepository.Instance, Progress.SaveData.Tower.TowerPersistenceRepository.Instance, Progress.SaveData.Tower.GuppyPersistenceRepository.Instance })
            repository.ClearCache();
        NewObject<FileFactory>("FileFactory");
        NewObject<FMODEvents>("FMODEvents");
        NewObject<DEThemeManager>("DEThemeManager", c => Set(c, "themes", Enum.GetValues<DEThemeId>()
            .Select(id => new DEThemeMetadata { themeIdId = id, deThemeScriptableObject = ScriptableObject.CreateInstance<DETheme>() }).ToList()));
        NewObject<TaskbarController>("Taskbar", c => Wire(c));
        Run(NewObject<DEWindowManager>("DEWindowManager").Initialize());
        new GameObject("WindowCanvas").AddComponent<Canvas>();
    }

    // The input controller, without its Start (which binds the cursor to a desktop scene's canvas).
    private static void Input() => NewObject<InputController>("InputController", c => c.enabled = false);

    // Halibut's directory on disk, holding the files given as JSON.
    private static void WriteDirectory(string id, params string[] files)
    {
        var folder = Path.Combine(Application.persistentDataPath, FileSysConstants.GameDataFileSysPath, nameof(DEUser.Halibut));
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, id + ".json"),
            $"{{\"id\":\"{id}\",\"parentDirectoryID\":\"root\",\"fileList\":[{string.Join(",", files)}]}}");
    }

    private static string FileJson(string filename, string type, string dataJson, string directory = "desktop") =>
        $"{{\"filename\":\"{filename}\",\"type\":\"{type}\",\"parentDirectoryID\":\"{directory}\",\"data\":{dataJson}}}";

    // A menu button of a window's menu bar, with its list of rows.
    private static GameObject MenuButtonPrefab()
    {
        var row = EngineLoop.MarkAsPrefab(new GameObject("MenuRow"));
        row.AddComponent<LayoutElement>();
        Wire(row.AddComponent<ListMenuRowController>());
        var button = EngineLoop.MarkAsPrefab(new GameObject("MenuButton"));
        button.AddComponent<LayoutElement>();
        var list = Child(button, "ListMenu");
        Set(list.AddComponent<ListMenuController>(), "listMenuButtonGameObject", row);
        Wire(list.GetComponent<ListMenuController>());
        Set(button.AddComponent<MenuButtonController>(), "listMenuGameObject", list);
        Wire(button.GetComponent<MenuButtonController>());
        return button;
    }

    // A window prefab holding the program's controller, wired with blank parts (and a menu of the given rows); the spawner instantiates it.
    private static GameObject WindowPrefab<T>(string name, Action<T> wire = null, bool uniqueInstance = false, params string[] menuRows) where T : Component
    {
        var prefab = EngineLoop.MarkAsPrefab(new GameObject(name));
        var window = prefab.AddComponent<WindowController>();
        Set(window, "menuGameObject", MenuButtonPrefab());
        Set(window, "menus", menuRows.Length == 0 ? new List<Menu>() : new List<Menu> { new() { title = "Menu", submenus = menuRows.Select(id => new SubmenuAction { title = id, submenuActionID = id, action = new UnityEngine.Events.UnityEvent() }).ToList() } });
        Wire(window);
        ((GameObject)Get(window, "menuBarContainer")).AddComponent<MenuBarController>();
        var canvasGroup = (CanvasGroup)Get(window, "canvasGroup");
        canvasGroup.interactable = false; // shown when its program finalizes it
        canvasGroup.alpha = 0f;
        Set(window, "uniqueInstance", uniqueInstance);
        var program = prefab.AddComponent<T>();
        if (program is SoftwareController && typeof(T).GetField("windowController", BindingFlags.Instance | BindingFlags.NonPublic) != null)
            Set(program, "windowController", window);
        wire?.Invoke(program);
        Wire(program);
        return prefab;
    }

    private static void Spawner(params (DESoftwareType type, GameObject prefab)[] prefabs) =>
        NewObject<WindowSpawnerController>("WindowSpawnerController",
            c => Set(c, "windowPrefabs", prefabs.ToDictionary(p => p.type, p => p.prefab)));

    private static WindowController Open(DESoftwareType type, string filepath = "") =>
        Result(WindowSpawnerController.SpawnWindow(new WindowRecipe(type, filepath)));

    // ---- Calculator ----

    [Fact]
    public void CalculatorComputesWhatItsButtonsEnter()
    {
        Desktop();
        Spawner((DESoftwareType.Calculator, WindowPrefab<CalculatorController>("NextSum")));
        var window = Open(DESoftwareType.Calculator);
        var calculator = window.GetComponent<CalculatorController>();
        calculator.ConfigureDefaultState();
        Assert.True(EngineLoop.RunUntil(() => IsShown(calculator), 10));
        var display = (TMP_Text)Get(calculator, "displayText");
        Assert.Equal("0", display.text);

        calculator.OnNumberButtonPressed("1");
        calculator.OnNumberButtonPressed("2");
        calculator.OnOperatorButtonPressed("+");
        calculator.OnNumberButtonPressed("3");
        Assert.Equal("3", display.text);
        calculator.OnEqualsButtonPressed();

        Assert.Equal("15", display.text);
        Assert.Equal("NextSum_Title", window.GetWindowTitle());
        Assert.Same(window, DEWindowManager.Instance.GetCurrentFocusedWindow());
    }

    [Fact]
    public void CalculatorChainsOperatorsReadsExponentsAndGivesZeroForDivisionByZero()
    {
        Desktop();
        Spawner((DESoftwareType.Calculator, WindowPrefab<CalculatorController>("NextSum")));
        var calculator = Open(DESoftwareType.Calculator).GetComponent<CalculatorController>();
        EngineLoop.Step();
        var display = (TMP_Text)Get(calculator, "displayText");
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

        Press("1+2+");
        Assert.Equal("3", display.text);
        Press("4*2=");
        Assert.Equal("14", display.text);
        Press("C2E3+.5=");
        Assert.Equal("2000.5", display.text);
        Press("C7/0=");
        Assert.Equal("0", display.text);
        Press("C1/3=");
        Assert.Equal("0.333333", display.text);
    }

    // ---- Pizarro ----

    private const string PizarroTable = "pizarro_dialogue_contents";

    // The desktop parts Pizarro talks to, his factory, and his window prefab: a speech bubble typed by the typewriter and a reply bubble of buttons.
    private static void PizarroDesktop()
    {
        Desktop();
        Input();
        NewObject<ControlPanelController>("ControlPanelController", c => c.enabled = false); // its Start applies display settings
        NewObject<Cutscene.CutsceneController>("CutsceneController",
            c => Set(c, "playableDirector", c.gameObject.AddComponent<UnityEngine.Playables.PlayableDirector>()));
        NewObject<PizarroFactory>("PizarroFactory");

        var speechBubble = EngineLoop.MarkAsPrefab(new GameObject("SpeechBubble"));
        var text = Child(speechBubble, "Text");
        text.AddComponent<TextMeshProUGUI>();
        text.AddComponent<Febucci.UI.TypewriterByCharacter>();
        var replyButton = EngineLoop.MarkAsPrefab(new GameObject("ReplyButton"));
        Wire(replyButton.AddComponent<PizarroReplyButtonController>());
        var replyBubble = EngineLoop.MarkAsPrefab(new GameObject("ReplyBubble"));
        var replies = replyBubble.AddComponent<ReplySpeechBubbleController>();
        Set(replies, "replyButtonPrefab", replyButton);
        Wire(replies);
        Spawner((DESoftwareType.Pizarro, WindowPrefab<PizarroController>("Pizarro", c =>
        {
            Set(c, "speechBubblePrefab", speechBubble);
            Set(c, "replySpeechBubblePrefab", replyBubble);
            Set(c, "normalSpeechSpeed", 1f);
        }, uniqueInstance: true)));
        EngineLoop.Step();
    }

    private static TMP_Text SpeechText(WindowController pizarro) => pizarro.GetComponentInChildren<Febucci.UI.TypewriterByCharacter>()?.GetComponent<TMP_Text>();

    private static PizarroReplyButtonController[] Replies(WindowController pizarro) =>
        pizarro.GetComponentsInChildren<PizarroReplyButtonController>();

    private static string[] ReplyTexts(WindowController pizarro) => Replies(pizarro).Select(r => ((TMP_Text)Get(r, "replyText")).text).ToArray();

    private static void Press(PizarroReplyButtonController reply) => ((Button)Get(reply, "replyButton")).onClick.Invoke();

    [Fact]
    public void PizarroTypesAMessageInHisWindowThenItsReplyButtonClosesTheBubble()
    {
        PizarroDesktop();
        LocalizationSettings.RegisterString("en-US", PizarroTable, "Test_Hello", "Hello there, friend.");
        var finished = new Listener<DEOSEvent>();
        DEOSObserver.Instance.AddSubscriber(finished);
        try
        {
            DEPizarroEvent.Sender.SendSimpleMessageEvent("Test_Hello", DEPizarroAnimation.Sassy);
            EngineLoop.RunFrames(3);

            var window = Assert.Single(DEWindowManager.Instance.GetAllWindowsOfSoftware(DESoftwareType.Pizarro));
            Assert.Equal("Pizarro_Title", window.GetWindowTitle());
            var text = SpeechText(window);
            Assert.Equal("Hello there, friend.", text.text);
            Assert.InRange(text.maxVisibleCharacters, 1, 10);
            Assert.Empty(Replies(window));

            Assert.True(EngineLoop.RunUntil(() => Replies(window).Length > 0, 300));
            Assert.Contains(finished.Received, e => e.OSEventType == DEOSEventType.PizarroDialogueFinished);
            Assert.Equal(new[] { PizarroConstants.DialogReplyGenericDialogLocKey }, ReplyTexts(window));

            Press(Replies(window)[0]);
            Assert.True(EngineLoop.RunUntil(() => SpeechText(window) == null, 60));
        }
        finally
        {
            DEOSObserver.Instance.DeleteSubscriber(finished);
        }
    }

    [Fact]
    public void PizarrosLightbulbOffersATipWhoseReplyGivesTheNextTip()
    {
        PizarroDesktop();
        LocalizationSettings.RegisterString("en-US", PizarroTable, "Tip_A", "Tip A.");
        LocalizationSettings.RegisterString("en-US", PizarroTable, "Tip_B", "Tip B.");
        SaveDataManager.Instance.SetAvailableSystemTipDialogues(new List<DEPizarroSystemTipDialogue>
        {
            new("Tip_A", DEPizarroSystemTipPriority.OS), new("Tip_B", DEPizarroSystemTipPriority.OS)
        });
        SaveDataManager.Instance.AddAvailableTalkToMeDialogues(new DEPizarroTalkToMeDialogue("TalkToMe_1"));
        DEPizarroEvent.Sender.SendSimpleMessageEvent("Test_Hello", DEPizarroAnimation.Sassy);
        EngineLoop.RunFrames(3);
        var window = DEWindowManager.Instance.GetWindow(DESoftwareType.Pizarro);
        var pizarro = window.GetComponent<PizarroController>();
        pizarro.OnClickPizarroSpeechBubble();
        Press(Replies(window)[0]);
        EngineLoop.RunFrames(30);

        ((Button)Get(pizarro, "pizarroButton")).onClick.Invoke();
        Assert.True(EngineLoop.RunUntil(() => ReplyTexts(window).Length == 2, 300));
        Assert.Equal(new[] { PizarroConstants.SystemTipLocKey, PizarroConstants.TalkToMeLocKey }, ReplyTexts(window));

        Press(Replies(window)[0]);
        Assert.True(EngineLoop.RunUntil(() => SpeechText(window)?.text == "Tip A.", 60));
        Assert.Contains("Tip_A", SaveDataManager.Instance.GetSeenSystemTipDialogues());
        Assert.True(EngineLoop.RunUntil(() => Replies(window).Length == 2, 300));
        Assert.Equal(new[] { "Generic_AskForAnotherSystemTip", "Generic_ThankForTip" }, ReplyTexts(window));

        Press(Replies(window)[0]);
        Assert.True(EngineLoop.RunUntil(() => SpeechText(window)?.text == "Tip B.", 60));
        Assert.Single(DEWindowManager.Instance.GetAllWindowsOfSoftware(DESoftwareType.Pizarro));
    }

    [Fact]
    public void PizarrosTalkToMeLinesAreUsedUpThenHeFallsBackOnTheUsersExhaustedLines()
    {
        PizarroDesktop();
        SaveDataManager.Instance.AddAvailableTalkToMeDialogues(new DEPizarroTalkToMeDialogue("TalkToMe_1"));
        DEPizarroEvent.Sender.SendSimpleMessageEvent("Test_Hello", DEPizarroAnimation.Sassy);
        EngineLoop.RunFrames(3);
        var window = DEWindowManager.Instance.GetWindow(DESoftwareType.Pizarro);
        var pizarro = window.GetComponent<PizarroController>();
        var lightbulb = (Button)Get(pizarro, "pizarroButton");
        pizarro.OnClickPizarroSpeechBubble();

        lightbulb.onClick.Invoke();
        Assert.True(EngineLoop.RunUntil(() => ReplyTexts(window).Length == 2, 300));
        Press(Replies(window)[1]);
        Assert.True(EngineLoop.RunUntil(() => SpeechText(window)?.text == "TalkToMe_1", 60));
        Assert.Contains("TalkToMe_1", SaveDataManager.Instance.GetSeenTalkToMeDialogues());
        Assert.Empty(SaveDataManager.Instance.GetAvailableTalkToMeDialogues());

        pizarro.OnClickPizarroSpeechBubble();
        lightbulb.onClick.Invoke();
        Assert.True(EngineLoop.RunUntil(() => ReplyTexts(window).Length == 2, 300));
        Press(Replies(window)[1]);
        var exhausted = new[] { PizarroConstants.ExhaustedTalkToMe1, PizarroConstants.ExhaustedTalkToMe2, PizarroConstants.ExhaustedTalkToMe3 };
        Assert.True(EngineLoop.RunUntil(() => exhausted.Contains(SpeechText(window)?.text), 60));
    }

    [Fact]
    public void PizarrosBlockingMessageHoldsTheInputUntilItIsShownAndAClickSkipsTheTyping()
    {
        PizarroDesktop();
        LocalizationSettings.RegisterString("en-US", PizarroTable, "Test_Long", "A long message that takes a while to type out.");
        DEPizarroEvent.Sender.SendBlockingMessageEvent("Test_Long", DEPizarroAnimation.Sassy);
        EngineLoop.RunFrames(3);
        var window = DEWindowManager.Instance.GetWindow(DESoftwareType.Pizarro);
        Assert.False(InputController.Instance.GetInputInteractivity());
        Assert.Empty(Replies(window));

        window.GetComponent<PizarroController>().OnClickPizarroSpeechBubble();

        Assert.True(InputController.Instance.GetInputInteractivity());
        Assert.True(SpeechText(window).maxVisibleCharacters >= SpeechText(window).text.Length);
        Assert.Single(Replies(window));
    }

    // ---- StoryTeller+ ----

    private static void StorytellerDesktop()
    {
        Desktop();
        Input();
        Spawner((DESoftwareType.Storyteller, WindowPrefab<StoryReaderController>("StoryTeller", c =>
        {
            var text = Child(c.gameObject, "Text");
            Set(c, "textField", text.AddComponent<TextMeshProUGUI>());
            Set(c, "typewriter", text.AddComponent<Febucci.UI.TypewriterByCharacter>());
        })));
    }

    private static T FileOf<T>(T data, string filename, DEFileType type, string directory = "desktop") where T : DEFileData
    {
        data.file = new DEFile { data = data, filename = filename, type = type, parentDirectoryID = directory, fileNameLocKey = "" };
        return data;
    }

    [Fact]
    public void StoryTellerOpensAStoryTypesItThenSaysItHasShownIt()
    {
        StorytellerDesktop();
        var story = FileOf(new DEStoryteller { text = "Once upon a time." }, "tale", DEFileType.stp);
        var events = new Listener<DEOSEvent>();
        DEOSObserver.Instance.AddSubscriber(events);
        try
        {
            var open = story.OpenFileAction(new WindowRecipe(DESoftwareType.Storyteller));
            Assert.True(EngineLoop.RunUntil(() => open.IsCompleted, 60));
            var window = open.Result;
            var reader = window.GetComponent<StoryReaderController>();
            var text = (TMP_Text)Get(reader, "textField");
            Assert.Equal("tale", window.GetWindowTitle());
            Assert.Equal("desktop/tale.stp", window.Filepath);
            Assert.Equal("Once upon a time.", text.text);
            Assert.False(reader.HasTextShown);
            Assert.DoesNotContain(events.Received, e => e.OSEventType == DEOSEventType.StorytellerTypewriterFinished);

            Assert.True(EngineLoop.RunUntil(() => reader.HasTextShown, 300));
            Assert.Same(story, Assert.Single(events.Received, e => e.OSEventType == DEOSEventType.StorytellerTypewriterFinished).FileData);
            Assert.Contains(events.Received, e => e.OSEventType == DEOSEventType.ProgressEval);
        }
        finally
        {
            DEOSObserver.Instance.DeleteSubscriber(events);
        }
    }

    [Fact]
    public void StoryTellerShowsTheLocalizedStoryWithoutItsAuthorsCommentsAndStripsAFloodOfEffectTags()
    {
        StorytellerDesktop();
        LocalizationSettings.RegisterString("en-US", "stp_contents", "Stp_Tale", "Hello <b>reader</b>.<?-- author note --> The end.");
        var window = Open(DESoftwareType.Storyteller);
        var reader = window.GetComponent<StoryReaderController>();
        var text = (TMP_Text)Get(reader, "textField");

        var localized = FileOf(new DEStoryteller { textLocKey = "Stp_Tale" }, "tale", DEFileType.stp);
        Run(reader.PopulateWithData(localized));
        Assert.Equal("Hello <b>reader</b>.\n\nThe end.", text.text);
        Assert.Null(localized.textLocKey);

        WriteDirectory("desktop", FileJson("flood", ".stp", "{\"text\":\"Boo" + string.Concat(Enumerable.Repeat("<shake>", 11)) + "!\"}"));
        var flood = (DEStoryteller)Result(FileIO.ReadFileFromFilePath("desktop/flood.stp")).data;
        Run(reader.PopulateWithData(flood));
        Assert.Equal("Boo!", text.text);
        Assert.Equal("Boo!", ((DEStoryteller)Result(FileIO.ReadFileFromFilePath("desktop/flood.stp")).data).text);
    }

    // ---- Chronolog ----

    private static readonly string[] ChronologSortRows = { "CHR_ascending_sort", "CHR_descending_sort", "CHR_sort_obtained_date_asc", "CHR_sort_obtained_date_desc" };

    // The Chronolog window: a tab group of the four users' journal tabs (the Halibut one shown) and an entry list.
    private static ChronologController OpenChronolog()
    {
        Input();
        NewObject<MusicManager>("MusicManager");
        NewObject<SteamAchievementService>("SteamAchievementService");
        NewObject<Cutscene.CutsceneController>("CutsceneController",
            c => Set(c, "playableDirector", c.gameObject.AddComponent<UnityEngine.Playables.PlayableDirector>()));
        var entry = EngineLoop.MarkAsPrefab(new GameObject("Entry"));
        Wire(entry.AddComponent<EntryController>());
        Spawner((DESoftwareType.Chronolog, WindowPrefab<ChronologController>("Chronolog", c =>
        {
            Set(c, "entryPrefab", entry);
            var group = Child(c.gameObject, "Tabs").AddComponent<TabGroupController>();
            var tabs = new List<TabButtonController>();
            foreach (var user in new[] { ChronologUser.Halibut, ChronologUser.Maximus, ChronologUser.Admin, ChronologUser.Guppy })
            {
                var tab = Child(group.gameObject, user + "Tab");
                tab.SetActive(user == ChronologUser.Halibut);
                var button = Wire(tab.AddComponent<TabButtonController>());
                button.tabGroup = group;
                tabs.Add(button);
                var journalTab = tab.AddComponent<JournalTabController>();
                journalTab.userForTab = user;
                Set(journalTab, "tabButton", button);
                Wire(journalTab);
                Set(c, user switch { ChronologUser.Halibut => "halibutJournalTab", ChronologUser.Maximus => "maxJournalTab", ChronologUser.Admin => "adminJournalTab", _ => "guppyJournalTab" }, journalTab);
            }
            Set(group, "tabs", tabs);
            Wire(group);
            Set(c, "tabGroupController", group);
        }, menuRows: ChronologSortRows)));
        var window = Open(DESoftwareType.Chronolog);
        return window.GetComponent<ChronologController>();
    }

    private static void WriteChronolog(ChronologUser user, params DEChronologEntry[] entries)
    {
        var folder = Path.Combine(Application.persistentDataPath, FileSysConstants.GameDataFileSysPath, user.ToString());
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, FileSysConstants.ChronologEntriesFileID + ".json"),
            Newtonsoft.Json.JsonConvert.SerializeObject(new DEChronologEntries { fileList = entries.ToList() }));
    }

    private static bool IsShown(Component program) => ((CanvasGroup)Get(program.GetComponent<WindowController>(), "canvasGroup")).interactable;

    private static EntryController[] Entries(ChronologController chronolog) =>
        chronolog.GetComponentsInChildren<EntryController>();

    private static string EntryTitle(EntryController entry) => ((TMP_Text)Get(entry, "entryTitleText")).text;

    [Fact]
    public void ChronologShowsTheUsersJournalTabsAndEntriesAndSelectingAnEntryShowsIt()
    {
        Desktop();
        NextRoomsPersistenceRepository.Instance.SetHasUnlockedMaxsJournal(true);
        WriteChronolog(ChronologUser.Halibut,
            new DEChronologEntry { filepath = "chrono/first.res", content = "The first day.", date = "01-02-1999" },
            new DEChronologEntry { filepath = "chrono/second.res", content = "The second day.", date = "03-04-1999" });
        WriteChronolog(ChronologUser.Maximus);
        WriteChronolog(ChronologUser.Admin);
        var selected = new Listener<DEChronologEvent>();
        DEChronologObserver.Instance.AddSubscriber(selected);
        try
        {
            var chronolog = OpenChronolog();
            chronolog.ConfigureDefaultState();
            Assert.True(EngineLoop.RunUntil(() => IsShown(chronolog), 120));

            var window = chronolog.GetComponent<WindowController>();
            Assert.Equal("Chronolog_Title", window.GetWindowTitle());
            Assert.Equal(new[] { true, true, false, false }, chronolog.GetComponentsInChildren<JournalTabController>(true).Select(t => t.gameObject.activeSelf));
            Assert.Equal(new[] { "01-02-1999", "03-04-1999" }, Entries(chronolog).Select(EntryTitle));
            var journal = (TMP_Text)Get(chronolog, "journalSectionText");
            Assert.Equal("Chronolog_DefaultText", journal.text);

            ((Button)Get(Entries(chronolog)[1], "entryButton")).onClick.Invoke();

            Assert.Equal("The second day.", journal.text);
            var entrySelected = Assert.Single(selected.Received, e => e.Type == DEChronologEventType.EntrySelected);
            Assert.Equal("chrono/second.res", entrySelected.SelectedEntryFilepath);
            Assert.Equal(ChronologUser.Halibut, entrySelected.ChronoUser);
            Assert.True(((GameObject)Get(Entries(chronolog)[1], "selectedIndicator")).activeSelf);
        }
        finally
        {
            DEChronologObserver.Instance.DeleteSubscriber(selected);
        }
    }

    [Fact]
    public void ChronologWarnsOfACorruptEntryInsteadOfShowingIt()
    {
        Desktop();
        WriteChronolog(ChronologUser.Halibut, new DEChronologEntry { filepath = "chrono/torn.res", date = "01-02-1999" });
        WriteChronolog(ChronologUser.Maximus);
        WriteChronolog(ChronologUser.Admin);
        var notifications = new Listener<DENotificationEvent>();
        var chronologEvents = new Listener<DEChronologEvent>();
        DENotificationObserver.Instance.AddSubscriber(notifications);
        DEChronologObserver.Instance.AddSubscriber(chronologEvents);
        try
        {
            var chronolog = OpenChronolog();
            chronolog.ConfigureDefaultState();
            Assert.True(EngineLoop.RunUntil(() => IsShown(chronolog), 120));
            var torn = Entries(chronolog)[0];
            Assert.Equal("??-??-????", EntryTitle(torn));

            ((Button)Get(torn, "entryButton")).onClick.Invoke();

            var warning = Assert.Single(notifications.Received);
            Assert.Equal(DENotificationEventType.Warning, warning.NotificationEventType);
            Assert.Equal("ChronologDataCorruptionBody", warning.AlertDescriptionStringId);
            Assert.DoesNotContain(chronologEvents.Received, e => e.Type == DEChronologEventType.EntrySelected);
            Assert.False(((GameObject)Get(torn, "selectedIndicator")).activeSelf);
        }
        finally
        {
            DENotificationObserver.Instance.DeleteSubscriber(notifications);
            DEChronologObserver.Instance.DeleteSubscriber(chronologEvents);
        }
    }

    [Fact]
    public void ChronologSortsByTheChosenDateKeepsTheChoiceAndShowsAnotherUsersTab()
    {
        Desktop();
        NextRoomsPersistenceRepository.Instance.SetHasUnlockedMaxsJournal(true);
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
        Assert.Equal(new[] { "12-24-1999", "01-01-1998", "05-01-1999" }, Entries(chronolog).Select(EntryTitle));

        chronolog.SortOrderByCreationDate(isAscending: false);
        Assert.True(EngineLoop.RunUntil(() => Entries(chronolog).Select(EntryTitle).SequenceEqual(new[] { "12-24-1999", "05-01-1999", "01-01-1998" }), 120));
        chronolog.SortOrderByObtainedDate(isAscending: true);
        Assert.True(EngineLoop.RunUntil(() => Entries(chronolog).Select(EntryTitle).SequenceEqual(new[] { "05-01-1999", "01-01-1998", "12-24-1999" }), 120));
        Assert.Equal(nameof(ChronologSortingMode.ObtainedDateAscending), Result(FileIO.ReadChronologEntriesForUserAsync(ChronologUser.Halibut)).sortingMode);

        var maxTab = chronolog.GetComponentsInChildren<JournalTabController>().Single(t => t.userForTab == ChronologUser.Maximus);
        Run(((TabGroupController)Get(chronolog, "tabGroupController")).OnTabSelected(maxTab.TabButton));
        Assert.True(EngineLoop.RunUntil(() => Entries(chronolog).Select(EntryTitle).SequenceEqual(new[] { "07-07-2001" }), 120));
    }

    // ---- WebSurfer ----

    // The browser window: a page prefab (a WebsiteController) for each of its websites, back and forward buttons of its own toolbar.
    private static WebSurferController OpenWebSurfer(Action<Dictionary<string, GameObject>> linkPages = null)
    {
        NewObject<SteamAchievementService>("SteamAchievementService");
        Spawner((DESoftwareType.Browser, WindowPrefab<WebSurferController>("WebSurfer", c =>
        {
            var pages = new Dictionary<string, GameObject>();
            foreach (var f in typeof(WebSurferController).GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                         .Where(f => f.FieldType == typeof(GameObject) && f.Name != "websurferNoInternetSection"))
            {
                var page = EngineLoop.MarkAsPrefab(new GameObject(f.Name));
                page.AddComponent<WebsiteController>();
                f.SetValue(c, pages[f.Name] = page);
            }
            linkPages?.Invoke(pages);
            var navigation = c.gameObject.AddComponent<NavigationController>();
            Set(navigation, "isCustomToolbar", true);
            foreach (var name in new[] { "Back", "Forward" })
            {
                var button = Child(c.gameObject, name);
                button.AddComponent<Image>();
                var toolbarButton = Wire(button.AddComponent<ToolbarButtonController>());
                toolbarButton.button = button.AddComponent<Button>();
                Set(navigation, "custom" + name + "Button", toolbarButton.button);
                Set(c, name.ToLower() + "Button", toolbarButton.button);
            }
            Set(c, "navigationController", navigation);
            var addressBar = Child(c.gameObject, "AddressBar").AddComponent<ToolbarAddressController>();
            addressBar.addressBarInput = Child(addressBar.gameObject, "Input").AddComponent<TMP_InputField>();
            Wire(addressBar);
            Set(c, "toolbarAddressBar", addressBar);
        }, menuRows: new[] { "WS_Back", "WS_Forward" })));
        return Open(DESoftwareType.Browser, "soft_WebSurfer").GetComponent<WebSurferController>();
    }

    private static string ShownPage(WebSurferController webSurfer) =>
        Assert.Single(((RectTransform)Get(webSurfer, "contentArea")).Cast<Transform>()).name.Replace("(Clone)", "");

    private static string AddressBar(WebSurferController webSurfer) => ((ToolbarAddressController)Get(webSurfer, "toolbarAddressBar")).addressBarInput.text;

    [Fact]
    public void WebSurferNavigatesToAPageShowsItsAddressAndRecordsTheVisit()
    {
        Desktop();
        var webEvents = new Listener<DEWebSurferEvent>();
        var osEvents = new Listener<DEOSEvent>();
        DEWebSurferObserver.Instance.AddSubscriber(webEvents);
        DEOSObserver.Instance.AddSubscriber(osEvents);
        try
        {
            var webSurfer = OpenWebSurfer();

            Run(webSurfer.DidNavigate("www.HelpUsFind.com/021299mfs/"));
            EngineLoop.Step();

            Assert.Equal("helpUsFindWebpage", ShownPage(webSurfer));
            Assert.Equal("http://helpusfind.com/021299mfs", AddressBar(webSurfer));
            Assert.True(CavePersistenceRepository.Instance.GetWebSurferHistory()["http://helpusfind.com/021299mfs"].hasBeenVisited);
            Assert.Contains(osEvents.Received, e => e.OSEventType == DEOSEventType.WebsiteVisited);
            var navigated = Assert.Single(webEvents.Received);
            Assert.Equal(DEWebSurferEventType.DidNavigateToUrl, navigated.Type);
            Assert.Equal("www.HelpUsFind.com/021299mfs/", navigated.Url);
            Assert.True(IsShown(webSurfer));
        }
        finally
        {
            DEWebSurferObserver.Instance.DeleteSubscriber(webEvents);
            DEOSObserver.Instance.DeleteSubscriber(osEvents);
        }
    }

    [Fact]
    public void WebSurferAddressBarAndHyperlinksBuildTheBackAndForwardHistory()
    {
        Desktop();
        var webSurfer = OpenWebSurfer(pages =>
        {
            var link = Child(pages["storytellerWebpage"], "Link");
            link.AddComponent<Image>();
            Set(pages["storytellerWebpage"].GetComponent<WebsiteController>(), "websiteButtonInitialDictionary",
                new Dictionary<Button, string> { [link.AddComponent<Button>()] = "cmaa.com/mainpage" });
        });
        var back = (Button)Get(webSurfer, "backButton");
        var forward = (Button)Get(webSurfer, "forwardButton");
        Run(webSurfer.DidNavigate("storytellerplus.com/about"));
        Assert.False(back.interactable);

        ((ToolbarAddressController)Get(webSurfer, "toolbarAddressBar")).addressBarInput.onSubmit.Invoke("helpusfind.com/021299mfs");
        EngineLoop.Step();
        Assert.Equal("helpUsFindWebpage", ShownPage(webSurfer));
        Assert.True(back.interactable);

        back.onClick.Invoke();
        EngineLoop.Step();
        Assert.Equal("storytellerWebpage", ShownPage(webSurfer));
        Assert.Equal("http://storytellerplus.com/about", AddressBar(webSurfer));
        Assert.False(back.interactable);
        Assert.True(forward.interactable);

        webSurfer.GetComponentInChildren<WebsiteController>().GetComponentInChildren<Button>().onClick.Invoke();
        EngineLoop.Step();
        Assert.Equal("cmaaWebpage", ShownPage(webSurfer));
        Assert.True(back.interactable);
        Assert.False(forward.interactable);
    }

    [Fact]
    public void WebSurferShowsNoInternetForAnUnknownAddressAndKeepsItOutOfTheHistory()
    {
        Desktop();
        var webSurfer = OpenWebSurfer();

        Run(webSurfer.DidNavigate("thefiddler.com/nowhere"));
        EngineLoop.Step();

        Assert.Equal("noInternetWebPage", ShownPage(webSurfer));
        Assert.Equal("http://thefiddler.com/nowhere", AddressBar(webSurfer));
        Assert.DoesNotContain("http://thefiddler.com/nowhere", CavePersistenceRepository.Instance.GetWebSurferHistory().Keys);
    }
}
