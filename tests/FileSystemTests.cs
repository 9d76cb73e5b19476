/*
 * Tests the file system and save data against a fresh data folder for each test. The cases cover
 * copying the shipped directories into the save folder, the round trip of each file kind,
 * render-flag filtering and free names. They also cover the waste bin, duplication, flattening,
 * locked folders, renaming and shortcuts. DataKit holds the shared steps: register shipped
 * directories, boot the file system, log a user in, open window services when an action needs
 * windows, and drive async calls with Run or InFrame. Results are then read back from the save
 * folder.
 */
using Audio;
using Cysharp.Threading.Tasks;
using DEInput;
using Event;
using Files;
using Models;
using OS;
using OS.MusicManagement;
using OS.Themes;
using Program;
using Program.Sketchy;
using Progress;
using Progress.Migrations;
using Progress.SaveData;
using Progress.SaveData.ShowcaseDemo;
using Progress.SaveData.Tower;
using SODefinitions.Themes;
using Program.FileExplorer;
using Settings;
using StringConstants;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using Windows;
using Xunit;
using static Host.BootScene;
using static Host.SceneParts;
using Host;

namespace Tests;

// What the data tests share: a fresh save folder for each test, and the few live objects that file and save code reaches.
internal static class DataKit
{
    /// <summary>
    /// The environment variable that sets the data path. NewDataFolder and DropDataFolders change
    /// it to move the next test to another folder.
    /// </summary>
    private const string DataPathVariable = "UNITY_PERSISTENT_DATA_PATH";

    /// <summary>Points Application.persistentDataPath at a new empty folder (picked up by the next EngineLoop.Reset).</summary>
    public static string NewDataFolder()
    {
        // Makes a new temporary folder on each call, so no test sees another test's files.
        var dir = Directory.CreateTempSubdirectory("t-data-").FullName;
        Environment.SetEnvironmentVariable(DataPathVariable, dir);
        return dir;
    }

    /// <summary>
    /// Created once, on first use, and shared by every run that sets no folder of its own.
    /// </summary>
    private static readonly Lazy<string> SpareFolder = new(() => Directory.CreateTempSubdirectory("t-data-spare-").FullName);

    /// <summary>
    /// Deletes the test's folders and lets go of the static state the test filled (chapter caches, migration record, and if asked
    /// the settings, loaded back to their defaults); whoever runs next without a folder of its own gets a spare one.
    /// </summary>
    public static void DropDataFolders(IEnumerable<string> dirs, bool resetSettings = false)
    {
        // The chapter repositories are cleared only while a save data manager exists.
        if (SaveDataManager.Instance is not null)
            foreach (var repository in Repositories) repository.ClearCache();
        MigrationDataManager.ClearCache();
        if (resetSettings)
        {
            // Settings go back to their defaults by loading them from a new, empty folder after a
            // reset loop. That folder is then added to the folders deleted below.
            Environment.SetEnvironmentVariable(DataPathVariable, NewDataFolder());
            EngineLoop.Reset();
            Run(DESettingsProvider.LoadSettings());
            dirs = dirs.Append(Application.persistentDataPath);
        }
        // The spare folder is set before any deletion, so the variable never points at a folder
        // removed here. DirectoryNotFoundException derives from IOException, so a folder that is
        // already gone is skipped.
        Environment.SetEnvironmentVariable(DataPathVariable, SpareFolder.Value);
        foreach (var dir in dirs)
            try { Directory.Delete(dir, true); } catch (IOException) { }
    }

    /// <summary>
    /// Builds a new array of the five chapter repository singletons on each read. DropDataFolders
    /// and LoadSaveData both clear these repositories.
    /// </summary>
    private static IEnumerable<IChapterPersistenceRepository> Repositories => new IChapterPersistenceRepository[]
    {
        CavePersistenceRepository.Instance, NextRoomsPersistenceRepository.Instance, TowerPersistenceRepository.Instance,
        GuppyPersistenceRepository.Instance, ShowcaseDemoPersistenceRepository.Instance
    };

    public static void Run(UniTask task)
    {
        // Steps frames until the task leaves Pending, and fails after 600 frames. GetResult then
        // rethrows a fault or a cancellation, so a failed task fails the test here.
        Assert.True(EngineLoop.RunUntil(() => task.Status != UniTaskStatus.Pending, 600), "the task did not end");
        task.GetAwaiter().GetResult();
    }

    public static T Run<T>(UniTask<T> task)
    {
        Assert.True(EngineLoop.RunUntil(() => task.Status != UniTaskStatus.Pending, 600), "the task did not end");
        return task.GetAwaiter().GetResult();
    }

    public static T Run<T>(Task<T> task)
    {
        // Works the same way for a Task: IsCompleted is also true when the task faulted or was
        // cancelled, and GetResult rethrows.
        Assert.True(EngineLoop.RunUntil(() => task.IsCompleted, 600), "the task did not end");
        return task.GetAwaiter().GetResult();
    }

    /// <summary>Runs an action inside a frame, where the game's async code finds the loop's context.</summary>
    public static void InFrame(Action action)
    {
        void Once()
        {
            // The handler removes itself before running the action, so the action runs exactly
            // once, even if it throws or steps the loop again.
            EngineLoop.EarlyUpdate -= Once;
            action();
        }
        EngineLoop.EarlyUpdate += Once;
        EngineLoop.Step();
    }

    /// <summary>The save data manager loaded from the save folder; the chapter repositories forget what an earlier one held.</summary>
    public static SaveDataManager LoadSaveData()
    {
        // The repositories are cleared after Initialize, not before, so anything cached during it
        // is dropped as well.
        var manager = NewObject<SaveDataManager>("SaveDataManager");
        Run(manager.Initialize());
        foreach (var repository in Repositories) repository.ClearCache();
        return manager;
    }

    public static SaveDataManager LogIn(DEUser user)
    {
        var manager = LoadSaveData();
        manager.SetCurrentUser(user);
        return manager;
    }

    /// <summary>A directory of the user's file system as the game ships it under Resources/FileSys.</summary>
    public static void ShipDirectory(DEUser user, string id, params string[] files) =>
        Resources.Register($"{FileSysConstants.FileSysDirectory}/{user}/{id}", new TextAsset(
            $"{{\"id\":\"{id}\",\"parentDirectoryID\":\"{FileSysConstants.RootDirectory}\",\"fileList\":[{string.Join(",", files)}]}}") { name = id });

    /// <summary>
    /// Builds one file object for a directory's fileList. The more text is spliced in just before
    /// data, so it must end with a comma, as in "renderFlag":"dev",. Every file gets author Halibut
    /// and the same created date. A more that repeats author leaves that key twice in the JSON, and
    /// the higher-user test relies on its Admin value.
    /// </summary>
    public static string File(string filename, string type, string data, string directory = FileSysConstants.DesktopDirectory, string more = "") =>
        $"{{\"filename\":\"{filename}\",\"type\":\"{type}\",\"parentDirectoryID\":\"{directory}\",\"author\":\"Halibut\",\"createdDate\":\"01/06/1998\",{more}\"data\":{data}}}";

    /// <summary>What the session saves of a window's program.</summary>
    public static DEOpenSoftwareData SessionData(WindowController window) => (DEOpenSoftwareData)typeof(SoftwareController)
        .GetField("SoftwareSessionData", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!.GetValue(window.GetComponent<SoftwareController>());

    public static string SavedPath(DEUser user, string id) =>
        Path.Combine(Application.persistentDataPath, FileSysConstants.GameDataFileSysPath, user.ToString(), id + ".json");

    /// <summary>
    /// Reads through FileIO rather than the raw file, so render flags and the current user apply.
    /// An unknown id gives null, as the free-name test expects.
    /// </summary>
    public static DEDirectory Read(string id) => Run(FileIO.ReadDirectoryFromIDAsync(id));

    /// <summary>
    /// Single throws if the name is missing or appears more than once, so a duplicated name fails
    /// the test here.
    /// </summary>
    public static DEFile FileOf(DEDirectory directory, string filename) => directory.fileList.Single(f => f.filename == filename);

    public static string[] Names(DEDirectory directory) => directory.fileList.Select(f => f.filename).ToArray();

    /// <summary>Records what an event observer sends while it lives.</summary>
    public sealed class Recorder<T> : IDESubscriber<T>, IDisposable where T : DEEvent
    {
        private readonly IDEObserver<T> observer;
        public readonly List<T> Received = new();

        /// <summary>
        /// Subscribes in the constructor and unsubscribes in Dispose, so a using declaration limits
        /// recording to the rest of the test.
        /// </summary>
        public Recorder(IDEObserver<T> observer)
        {
            this.observer = observer;
            observer.AddSubscriber(this);
        }

        public void ReceiveMessage(T message) => Received.Add(message);
        public void Dispose() => observer.DeleteSubscriber(this);
    }

    /// <summary>The window services of a desktop, from the host's prefabs (sounds, input, the themes, the window manager, the music,
    /// the spawner with the host's window prefabs, and those named), and the canvas.</summary>
    public static void OpenDesktop(params string[] more)
    {
        // Each prefab named in the list, or passed in more, is instantiated in order before the
        // canvas is added.
        var prefabs = BuildPrefabs();
        foreach (var prefab in new[] { "audioControllerPrefab", "inputControllerPrefab", "deThemeManager", "deWindowManager", "musicManager", "windowSpawnerController" }.Concat(more))
            UnityEngine.Object.Instantiate(prefabs[prefab]);
        new GameObject("WindowCanvas").AddComponent<Canvas>();
    }
}

public class FileSystemTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own folder, which Dispose
    /// removes.
    /// </summary>
    private readonly string dataFolder = DataKit.NewDataFolder();

    public void Dispose() => DataKit.DropDataFolders(new[] { dataFolder });

    private static void BootFileSystem(DEUser user)
    {
        // The shipped directories are copied to the save folder before the file factory starts and
        // the user logs in. A saved file is not replaced later, so ShipDirectory calls must come
        // before this.
        Run(FileSysBootstrap.Initialize());
        NewObject<FileFactory>("FileFactory");
        DataKit.LogIn(user);
    }

    private static void Run(UniTask task) => DataKit.Run(task);

    [Fact]
    public void BootstrapCopiesTheShippedFileSystemIntoTheSaveFolderAndKeepsWhatIsSaved()
    {
        EngineLoop.Reset();

        Run(FileSysBootstrap.Initialize());

        var userFolder = Path.Combine(Application.persistentDataPath, FileSysConstants.GameDataFileSysPath);
        var desktop = DataKit.SavedPath(DEUser.Halibut, FileSysConstants.DesktopDirectory);
        // The saved desktop must match the text of the shipped resource exactly.
        Assert.Equal(Resources.Load<TextAsset>("FileSys/Halibut/desktop").text, System.IO.File.ReadAllText(desktop));
        Assert.True(System.IO.File.Exists(Path.Combine(userFolder, "Halibut", "UserSession", "session.json")));
        Assert.True(System.IO.File.Exists(Path.Combine(userFolder, "Halibut", "FileFlattener", "ffiles_1.json")));
        // Each user but Guppy and the Guppy desktops starts with default settings.
        Assert.True(System.IO.File.Exists(Path.Combine(userFolder, "Admin", "UserSettings", "userSettings.json")));
        Assert.False(System.IO.File.Exists(Path.Combine(userFolder, "Guppy", "UserSettings", "userSettings.json")));
        Assert.False(System.IO.File.Exists(Path.Combine(userFolder, "GHalibut", "UserSettings", "userSettings.json")));

        // A second bootstrap leaves an existing saved file as it is instead of copying the shipped
        // one over it.
        System.IO.File.WriteAllText(desktop, "saved");
        Run(FileSysBootstrap.Initialize());
        Assert.Equal("saved", System.IO.File.ReadAllText(desktop));
    }

    [Fact]
    public void DirectoryWrittenAndReadBackKeepsTheDataOfEachFileKind()
    {
        EngineLoop.Reset();
        DataKit.ShipDirectory(DEUser.Halibut, FileSysConstants.DesktopDirectory,
            DataKit.File("note", "npg", "{\"text\":\"hello\",\"customWidth\":300}"),
            DataKit.File("story", "stp", "{\"setting\":\"cave\",\"text\":\"Once\",\"textColor\":\"#FF0000\",\"customHeight\":20,\"maskedLabels\":[{\"text\":\"x\",\"filter\":\"Red\",\"w\":4}]}"),
            DataKit.File("photo", "img", "{\"imagePath\":\"img/a\",\"spriteMode\":\"Multiple\",\"spriteModeIndex\":2,\"subtitleContainerColor\":\"#112233\",\"colliderType\":\"Box\",\"colliders\":[{\"tag\":\"door\",\"x\":5}]}"),
            DataKit.File("vault", "folder", "{\"displayName\":\"Vault\",\"state\":\"Locked\",\"password\":\"1234\",\"passwordType\":\"Number\"}"),
            DataKit.File("mines", "shortcut", "{\"shortcutSoftware\":\"MineSniffer\"}"),
            DataKit.File("boot", "nosShell", "{\"startupCommand\":\"help\",\"noCloseMode\":true}"),
            DataKit.File("setup", "installer", "{\"softwareInstallType\":\"Sketchy\"}"),
            DataKit.File("mall", "mall", "{\"startingScene\":\"NextRoomMall\"}"),
            DataKit.File("draw", "skt", "{\"texturePath\":\"t.png\",\"textureMask\":\"mask\",\"sketchyMode\":\"BrokenCircuits\",\"cableColors\":[\"#FF0000\"]}"),
            DataKit.File("flat", "cmp", "{\"filesLocation\":\"ffiles_1\"}"),
            DataKit.File("entry", "res", "{\"Content\":\"It began\",\"Date\":\"06/01/1998\"}"),
            DataKit.File("web", "browser", "{}"),
            DataKit.File("bin", "wastebin", "{}"),
            DataKit.File("broken", "corrupted", "{}"));
        BootFileSystem(DEUser.Halibut);

        var desktop = DataKit.Read(FileSysConstants.DesktopDirectory);
        Run(FileIO.WriteOnDirectoryAsync(desktop));
        desktop = DataKit.Read(FileSysConstants.DesktopDirectory);

        // After the round trip, each file's data must point back through its file to itself and
        // must be of the expected kind.
        T Data<T>(string filename) where T : DEFileData
        {
            var file = DataKit.FileOf(desktop, filename);
            Assert.Same(file.data, file.data.file.data);
            return Assert.IsType<T>(file.data);
        }
        // All 14 files survive the write and the second read.
        Assert.Equal(14, desktop.fileList.Count);
        Assert.Equal((300f, "hello"), (Data<DENotepage>("note").customWidth, Data<DENotepage>("note").text));
        var story = Data<DEStoryteller>("story");
        Assert.Equal(("cave", "Once", "#FF0000", 20f), (story.setting, story.text, story.textColor, story.customHeight));
        Assert.Equal(("x", "Red", 4f), (story.maskedLabels.Single().text, story.maskedLabels.Single().filter, story.maskedLabels.Single().w));
        var photo = Data<DEImage>("photo");
        Assert.Equal(("img/a", DESpriteMode.Multiple, 2, DEImageColliderType.Box), (photo.imagePath, photo.spriteMode, photo.spriteModeIndex, photo.colliderType));
        // #112233 is read as a colour whose three channels are each byte value divided by 255.
        Assert.Equal(new Color(0x11 / 255f, 0x22 / 255f, 0x33 / 255f), photo.subtitleContainerColor);
        Assert.Equal(("door", 5f), (photo.colliders.Single().tag, photo.colliders.Single().x));
        var vault = Data<DEFolder>("vault");
        Assert.Equal(("Vault", FolderState.Locked, FolderPasswordType.Number), (vault.displayName, vault.state, vault.passwordType));
        // A single password string in the JSON is read back as a one-item array.
        Assert.Equal(new[] { "1234" }, vault.password);
        Assert.Equal(DESoftwareType.MineSniffer, Data<DEShortcut>("mines").shortcutSoftware);
        Assert.Equal(("help", true), (Data<DENosShell>("boot").StartupCommand, Data<DENosShell>("boot").NoCloseMode));
        Assert.Equal(DESoftwareType.Sketchy, Data<DEInstaller>("setup").softwareInstallType);
        Assert.Equal(DEScene.NextRoomMall, Data<DEMall>("mall").startingScene);
        var drawing = Data<DESketchy>("draw");
        Assert.Equal(("t.png", "mask", DESketchyMode.BrokenCircuits), (drawing.texturePath, drawing.textureMask, drawing.sketchyMode));
        // cableColors in the JSON is read into brokenCircuitsColors, with #FF0000 becoming
        // Color.red.
        Assert.Equal(new[] { Color.red }, drawing.brokenCircuitsColors);
        Assert.Equal("ffiles_1", Data<DEFileFlattener>("flat").filesLocation);
        Assert.Equal(("It began", "06/01/1998"), (Data<DEEntryRestore>("entry").Content, Data<DEEntryRestore>("entry").Date));
        Data<DEBrowser>("web");
        Data<DEWasteBin>("bin");
        Data<DECorruptedFile>("broken");
        // Every file keeps the author, created date and parent directory that DataKit.File wrote.
        Assert.All(desktop.fileList, file => Assert.Equal(("Halibut", "01/06/1998", FileSysConstants.DesktopDirectory), (file.author, file.createdDate, file.parentDirectoryID)));
    }

    [Fact]
    public void FilesFlaggedForDevBuildsOrAnUnmetPersistenceFlagAreLeftOutOfTheirDirectory()
    {
        EngineLoop.Reset();
        DataKit.ShipDirectory(DEUser.Guppy, FileSysConstants.DesktopDirectory,
            DataKit.File("plain", "npg", "{}"),
            DataKit.File("devOnly", "npg", "{}", more: "\"renderFlag\":\"dev\","),
            DataKit.File("traversal", "npg", "{}", more: "\"renderFlag\":\"PER_Guppy_HasUnlockedDesktopTraversal\","),
            DataKit.File("otherFlag", "npg", "{}", more: "\"renderFlag\":\"chapter2\","));
        BootFileSystem(DEUser.Guppy);

        // The dev file is left out, and the traversal file waits for its persistence flag.
        // otherFlag, whose flag is neither of these, stays in. The shipped order of the rest is
        // kept.
        Assert.Equal(new[] { "plain", "otherFlag" }, DataKit.Names(DataKit.Read(FileSysConstants.DesktopDirectory)));

        // Once the Guppy repository's flag is set, the next read includes the traversal file, in
        // its shipped position.
        GuppyPersistenceRepository.Instance.SetHasUnlockedDesktopTraversal(true);
        Assert.Equal(new[] { "plain", "traversal", "otherFlag" }, DataKit.Names(DataKit.Read(FileSysConstants.DesktopDirectory)));
    }

    [Fact]
    public void WrittenFilesGetAFreeNameAndMissingDirectoriesOrFilesAreReported()
    {
        EngineLoop.Reset();
        DataKit.ShipDirectory(DEUser.Halibut, FileSysConstants.DesktopDirectory, DataKit.File("note", "npg", "{\"text\":\"first\"}"));
        BootFileSystem(DEUser.Halibut);
        var note = DataKit.FileOf(DataKit.Read(FileSysConstants.DesktopDirectory), "note");

        // The shipped note is written back three times. The two npg writes get note(1) and
        // note(2). The stp write keeps the plain name, since the only existing "note" is an npg.
        // The copy written with recentlyAdded is marked as such.
        Run(FileIO.WriteFileOnDirectoryByIDAsync(FileSysConstants.DesktopDirectory, note, recentlyAdded: true));
        Run(FileIO.WriteFileOnDirectoryByIDAsync(FileSysConstants.DesktopDirectory, note));
        // Changing type and data after the earlier writes must not alter those writes: note(2) is
        // expected to still be a notepage with the text "first".
        var story = note;
        story.type = DEFileType.stp;
        story.data = new DEStoryteller();
        Run(FileIO.WriteFileOnDirectoryByIDAsync(FileSysConstants.DesktopDirectory, story));

        var desktop = DataKit.Read(FileSysConstants.DesktopDirectory);
        Assert.Equal(new[] { "note", "note(1)", "note(2)", "note" }, DataKit.Names(desktop));
        Assert.True(desktop.fileList[1].wasRecentlyAdded);
        Assert.Equal("first", ((DENotepage)desktop.fileList[2].data).text);
        // A missing directory reads as null. For a missing file path, FileExists reports false and
        // reading it throws.
        Assert.Null(DataKit.Read("nowhere"));
        Assert.False(DataKit.Run(FileIO.FileExists("desktop/missing.npg")));
        Assert.ThrowsAny<Exception>(() => DataKit.Run(FileIO.ReadFileFromFilePath("desktop/missing.npg")));
    }

    [Fact]
    public void DeletedFileGoesToTheWasteBinAndIsRestoredToItsFolder()
    {
        EngineLoop.Reset();
        DataKit.ShipDirectory(DEUser.Halibut, FileSysConstants.DesktopDirectory,
            DataKit.File("note", "npg", "{\"text\":\"keep me\"}"), DataKit.File("other", "npg", "{}"));
        // The waste bin already holds a note that came from the desktop, so the deleted note must
        // take a free name there.
        DataKit.ShipDirectory(DEUser.Halibut, FileSysConstants.WasteBinDirectory, DataKit.File("note", "npg", "{}", FileSysConstants.DesktopDirectory));
        BootFileSystem(DEUser.Halibut);
        DataKit.OpenDesktop();

        Run(DataKit.FileOf(DataKit.Read(FileSysConstants.DesktopDirectory), "note").data.DeleteAction());

        Assert.Equal(new[] { "other" }, DataKit.Names(DataKit.Read(FileSysConstants.DesktopDirectory)));
        var wasteBin = DataKit.Read(FileSysConstants.WasteBinDirectory);
        // The deleted file becomes note(1) in the waste bin and keeps desktop as its parent, which
        // is where RestoreFile sends it.
        Assert.Equal(new[] { "note", "note(1)" }, DataKit.Names(wasteBin));
        var deleted = DataKit.FileOf(wasteBin, "note(1)");
        Assert.Equal(FileSysConstants.DesktopDirectory, deleted.parentDirectoryID);

        Run(FileIO.RestoreFile(deleted));

        Assert.Equal(new[] { "note" }, DataKit.Names(DataKit.Read(FileSysConstants.WasteBinDirectory)));
        // It comes back under its waste-bin name, note(1), with its text, and is marked as
        // recently added. The older note stays in the bin.
        var restored = DataKit.FileOf(DataKit.Read(FileSysConstants.DesktopDirectory), "note(1)");
        Assert.Equal("keep me", ((DENotepage)restored.data).text);
        Assert.True(restored.wasRecentlyAdded);
    }

    [Fact]
    public void DuplicateIsAPlayerCopyUnderAFreeNameButFoldersAndProgramsCannotBeCopiedOrDeleted()
    {
        EngineLoop.Reset();
        DataKit.ShipDirectory(DEUser.Maximus, FileSysConstants.DesktopDirectory,
            DataKit.File("note", "npg", "{\"text\":\"copy me\"}"),
            DataKit.File("vault", "folder", "{\"displayName\":\"Vault\"}"),
            DataKit.File("setup", "installer", "{\"softwareInstallType\":\"Sketchy\"}"));
        BootFileSystem(DEUser.Maximus);
        DataKit.OpenDesktop();
        var desktop = DataKit.Read(FileSysConstants.DesktopDirectory);
        // The recorder collects, in order, the notification events sent by the refused actions.
        using var warnings = new DataKit.Recorder<DENotificationEvent>(DENotificationObserver.Instance);

        // The duplicates are started inside frames and not awaited; the five frames after the
        // delete give their writes time to land.
        DataKit.InFrame(() => DataKit.FileOf(desktop, "note").data.DuplicateAction());
        DataKit.InFrame(() => DataKit.FileOf(desktop, "vault").data.DuplicateAction());
        DataKit.InFrame(() => DataKit.FileOf(desktop, "setup").data.DuplicateAction());
        Run(DataKit.FileOf(desktop, "vault").data.DeleteAction());
        EngineLoop.RunFrames(5);

        desktop = DataKit.Read(FileSysConstants.DesktopDirectory);
        // Only the note is copied. The folder and the installer cannot be copied, and the folder's
        // delete is refused, each with its own warning in call order.
        Assert.Equal(new[] { "note", "vault", "setup", "note(1)" }, DataKit.Names(desktop));
        var copy = DataKit.FileOf(desktop, "note(1)");
        // The copy is player-created and authored by the logged-in user, Maximus, even though the
        // original's author is Halibut.
        Assert.Equal(("copy me", true, "Maximus"), (((DENotepage)copy.data).text, copy.playerCreated, copy.author));
        Assert.Equal(new[] { "DuplicateFolderAlertBody", "DuplicateExecutableAlertBody", "InvalidAccessEditBody" },
            warnings.Received.Select(w => w.AlertDescriptionStringId));
    }

    [Fact]
    public void FlatteningPacksTheFilesIntoOneAndOpeningItUnpacksThem()
    {
        EngineLoop.Reset();
        DataKit.ShipDirectory(DEUser.Halibut, FileSysConstants.DesktopDirectory,
            DataKit.File("note", "npg", "{\"text\":\"packed\"}"), DataKit.File("story", "stp", "{\"text\":\"also\"}"), DataKit.File("other", "npg", "{}"));
        BootFileSystem(DEUser.Halibut);
        DataKit.OpenDesktop();
        var desktop = DataKit.Read(FileSysConstants.DesktopDirectory);

        // Only note and story are passed in. other stays on the desktop, and the flattened file is
        // added after it.
        DataKit.InFrame(() => FileFlattener.CompressFiles(new List<DEFile> { DataKit.FileOf(desktop, "note"), DataKit.FileOf(desktop, "story") }));
        EngineLoop.RunFrames(5);

        desktop = DataKit.Read(FileSysConstants.DesktopDirectory);
        Assert.Equal(new[] { "other", FileSysConstants.FileFlattenerDefaultName }, DataKit.Names(desktop));
        var flattened = DataKit.FileOf(desktop, FileSysConstants.FileFlattenerDefaultName);
        Assert.Equal((DEFileType.cmp, true, "Halibut"), (flattened.type, flattened.playerCreated, flattened.author));
        // The packed files are kept in a separate flattened directory, named by the file's
        // filesLocation.
        var packed = FileIO.ReadFlattenedDirectory(((DEFileFlattener)flattened.data).filesLocation);
        Assert.Equal(new[] { "note", "story" }, DataKit.Names(packed));

        // Opening the flattened file unpacks its files onto the desktop after other, and removes
        // the stored flattened directory, as the checks below expect.
        DataKit.Run(flattened.data.OpenFileAction(new WindowRecipe(DESoftwareType.Unknown, flattened.GetFilepath())));
        EngineLoop.RunFrames(5);

        desktop = DataKit.Read(FileSysConstants.DesktopDirectory);
        Assert.Equal(new[] { "other", "note", "story" }, DataKit.Names(desktop));
        Assert.Equal("packed", ((DENotepage)DataKit.FileOf(desktop, "note").data).text);
        Assert.False(System.IO.File.Exists(Path.Combine(Application.persistentDataPath, FileSysConstants.GameDataFileSysPath, "Halibut", FileSysConstants.FileFlattenerPath,
            ((DEFileFlattener)flattened.data).filesLocation + ".json")));
    }

    [Fact]
    public void FlatteningIsRefusedWhenAFileBelongsToAHigherUser()
    {
        EngineLoop.Reset();
        DataKit.ShipDirectory(DEUser.Halibut, FileSysConstants.DesktopDirectory,
            DataKit.File("note", "npg", "{}"), DataKit.File("secret", "npg", "{}", more: "\"author\":\"Admin\","));
        BootFileSystem(DEUser.Halibut);
        DataKit.OpenDesktop();
        var desktop = DataKit.Read(FileSysConstants.DesktopDirectory);
        using var warnings = new DataKit.Recorder<DENotificationEvent>(DENotificationObserver.Instance);

        // Every desktop file is passed, including one authored by Admin. Nothing is packed, and a
        // single warning is sent, whose only argument is 1.
        DataKit.InFrame(() => FileFlattener.CompressFiles(desktop.fileList));
        EngineLoop.RunFrames(5);

        Assert.Equal(new[] { "note", "secret" }, DataKit.Names(DataKit.Read(FileSysConstants.DesktopDirectory)));
        var warning = Assert.Single(warnings.Received);
        Assert.Equal(("FileFlattenerNoAccessBody", 1), (warning.AlertDescriptionStringId, (int)warning.AlertDescriptionArguments.Single()));
    }

    // The desktop or a file explorer, as far as an opened icon reaches it.
    private sealed class OpenedFiles : IFileContainer
    {
        /// <summary>
        /// Records the names of the files opened through this container, which the locked-folder
        /// test checks.
        /// </summary>
        public readonly List<string> Opened = new();
        public WindowController Window => null;
        public DEFileContainerType ContainerType => DEFileContainerType.Explorer;
        public List<SelectableFile> SelectableFiles { get; set; }
        public List<DEFile> CurrentSelectedFiles { get; set; }
        public void FileSelectCallback(DEFile file) { }
        public void FileDeselectCallback() { }
        public void FileOpenCallback(DEFile file, SelectableFile selectableFile) => Opened.Add(file.filename);
        public int GetSortingOrder() => 0;
    }

    private static SelectableFile Icon(DEFile file, IFileContainer container)
    {
        // Builds an icon with the four child parts whose fields are set here (image, title,
        // selection and recently-added marker). InitializeIcon then fills them from the file.
        var icon = NewObject<SelectableFile>(file.filename, c =>
        {
            Set(c, "iconImage", Child(c.gameObject, "Icon").AddComponent<Image>());
            Set(c, "iconTitle", Child(c.gameObject, "Title").AddComponent<TextMeshProUGUI>());
            Set(c, "selectionImage", Child(c.gameObject, "Selection").AddComponent<Image>());
            Set(c, "recentlyAddedIcon", Child(c.gameObject, "RecentlyAdded").AddComponent<Image>());
        });
        icon.InitializeIcon(file, FileRenderType.Default);
        icon.SetFileContainer(container);
        return icon;
    }

    /// <summary>
    /// Reads the folder's data back from the saved desktop, so the state checks see what was
    /// written rather than the object in memory.
    /// </summary>
    private static DEFolder SavedFolder(string filename) => (DEFolder)DataKit.FileOf(DataKit.Read(FileSysConstants.DesktopDirectory), filename).data;

    [Fact]
    public void LockedFolderAsksForItsPasswordAndOpensOnceUnlocked()
    {
        EngineLoop.Reset();
        DataKit.ShipDirectory(DEUser.Halibut, FileSysConstants.DesktopDirectory,
            DataKit.File("vault", "folder", "{\"displayName\":\"Vault\",\"state\":\"Locked\",\"password\":[\"1234\",\"4321\"],\"passwordType\":\"Number\"}"));
        BootFileSystem(DEUser.Halibut);
        DataKit.OpenDesktop();
        var vault = DataKit.FileOf(DataKit.Read(FileSysConstants.DesktopDirectory), "vault");
        var container = new OpenedFiles();
        var icon = Icon(vault, container);

        // The folder's password list has two entries, and the test unlocks it with the second one,
        // 4321.
        DataKit.InFrame(() => ((DEFolder)vault.data).OpenPasswordLockedFolder(icon));
        EngineLoop.RunFrames(3);
        var dialog = Assert.Single(DEWindowManager.Instance.GetAllWindowsOfSoftware(DESoftwareType.InputDialog));
        // The dialog's title is the folder's displayName.
        Assert.Equal("Vault", dialog.GetWindowTitle());
        var input = dialog.GetComponentInChildren<TMP_InputField>();

        input.text = "0000";
        dialog.GetComponent<InputDialogController>().Submit();
        EngineLoop.RunFrames(3);
        // A wrong password leaves the dialog open, the saved folder locked and nothing opened.
        Assert.False(dialog.isClosing);
        Assert.Equal(FolderState.Locked, SavedFolder("vault").state);
        Assert.Empty(container.Opened);

        input.text = "4321";
        dialog.GetComponent<InputDialogController>().Submit();
        EngineLoop.RunFrames(3);
        Assert.True(dialog.isClosing);
        Assert.Equal(FolderState.Unlocked, SavedFolder("vault").state);
        // The right password closes the dialog, saves the folder as unlocked and opens it through
        // the icon's container.
        Assert.Equal(new[] { "vault" }, container.Opened);
    }

    [Fact]
    public void RenameDialogSavesTheFileUnderItsNewName()
    {
        EngineLoop.Reset();
        DataKit.ShipDirectory(DEUser.Halibut, FileSysConstants.DesktopDirectory, DataKit.File("note", "npg", "{\"text\":\"same text\"}"));
        BootFileSystem(DEUser.Halibut);
        DataKit.OpenDesktop();
        using var osEvents = new DataKit.Recorder<DEOSEvent>(DEOSObserver.Instance);

        DataKit.InFrame(() => DataKit.FileOf(DataKit.Read(FileSysConstants.DesktopDirectory), "note").data.RenameAction());
        EngineLoop.RunFrames(3);
        var dialog = Assert.Single(DEWindowManager.Instance.GetAllWindowsOfSoftware(DESoftwareType.InputDialog));
        var input = dialog.GetComponentInChildren<TMP_InputField>();
        // The rename dialog starts out holding the current filename.
        Assert.Equal("note", input.text);
        input.text = "letter";
        dialog.GetComponent<InputDialogController>().Submit();
        EngineLoop.RunFrames(3);

        var renamed = Assert.Single(DataKit.Read(FileSysConstants.DesktopDirectory).fileList);
        // The renamed file keeps its type and text, is saved as player-created, and is the only
        // file left in the directory.
        Assert.Equal(("letter", DEFileType.npg, "same text", true), (renamed.filename, renamed.type, ((DENotepage)renamed.data).text, renamed.playerCreated));
        Assert.Contains(osEvents.Received, e => e.OSEventType == DEOSEventType.FileRenamed);
    }

    [Fact]
    public void ShortcutOpensTheProgramItPointsToOrAsksBeforeRecoveringTheWasteBin()
    {
        EngineLoop.Reset();
        DataKit.ShipDirectory(DEUser.Halibut, FileSysConstants.DesktopDirectory,
            DataKit.File("mines", "shortcut", "{\"shortcutSoftware\":\"MineSniffer\"}"), DataKit.File("bin", "shortcut", "{\"shortcutSoftware\":\"WasteBin\"}"));
        BootFileSystem(DEUser.Halibut);
        DataKit.OpenDesktop();
        var desktop = DataKit.Read(FileSysConstants.DesktopDirectory);
        using var notifications = new DataKit.Recorder<DENotificationEvent>(DENotificationObserver.Instance);

        WindowController Open(string filename)
        {
            var file = DataKit.FileOf(desktop, filename);
            // The recipe is built from the software mapped to the file's type and from the file's
            // path. Run returns the window that the action produced.
            return DataKit.Run(file.data.OpenFileAction(new WindowRecipe(file.type.GetSoftwareType(), file.GetFilepath())));
        }

        var window = Open("mines");
        // A shortcut opens the program it points to, not a file window. Its path is the program's
        // soft_ path, and its session data names the shortcut file.
        Assert.Equal((DESoftwareType.MineSniffer, "soft_MineSniffer"), (window.softwareType, window.Filepath));
        Assert.Same(window, DEWindowManager.Instance.GetCurrentFocusedWindow());
        Assert.Equal("mines", DataKit.SessionData(window).filename);

        // The waste bin shortcut opens no window. Instead it sends one confirm notification about
        // recovering the waste bin, and the MineSniffer window stays the only window.
        Assert.Null(Open("bin"));
        Assert.Single(DEWindowManager.Instance.GetAllWindows());
        var ask = Assert.Single(notifications.Received);
        Assert.Equal((DENotificationEventType.ConfirmAction, "RecoverWasteBinTitle"), (ask.NotificationEventType, ask.AlertTitleStringId));
    }
}
