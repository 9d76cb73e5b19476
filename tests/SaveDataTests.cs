/*
 * Checks that game state survives a reboot. A test writes progress, chapter repositories or an
 * open window, resets the engine, loads the same save folder again and asserts what comes back.
 * The migration tests build an OSBootstrapper whose MigrationRunner reads a registry of
 * DEMigration assets. Each one seeds the migration JSON with a chosen version, then checks which
 * steps ran and what was recorded. Every test calls EngineLoop.Reset first. xUnit builds a new
 * instance per test, so each test gets its own data folder, which Dispose drops with a settings
 * reset.
 */
using System.Collections;
using Files;
using Models;
using Newtonsoft.Json.Linq;
using OS;
using Program;
using Program.NextRooms.Scene;
using Progress;
using Progress.Actions;
using Progress.Migrations;
using Progress.Puzzles;
using Settings;
using Windows;
using Event;
using Progress.SaveData;
using Progress.SaveData.NextRooms;
using SODefinitions.Puzzle;
using StringConstants;
using UnityEngine;
using Xunit;
using static Host.BootScene;
using static Host.SceneParts;

namespace Tests;

public class SaveDataTests : IDisposable
{
    /// <summary>
    /// Each test instance asks DataKit for its own folder, and Dispose hands that same folder back
    /// with resetSettings set to true.
    /// </summary>
    private readonly string dataFolder = DataKit.NewDataFolder();

    public void Dispose() => DataKit.DropDataFolders(new[] { dataFolder }, resetSettings: true);

    /// <summary>
    /// The folder holding the save JSON and the migration JSON, under Unity's persistentDataPath.
    /// </summary>
    private static string SaveFolder => Path.Combine(Application.persistentDataPath, FileSysConstants.SaveDataPath);

    /// <summary>
    /// A bare DEPuzzle asset that carries only its id, which is all SetStartedPuzzles needs here;
    /// the ids are what the test reads back.
    /// </summary>
    private static DEPuzzle Puzzle(DEPuzzleId id)
    {
        var puzzle = ScriptableObject.CreateInstance<DEPuzzle>();
        puzzle.puzzleId = id;
        return puzzle;
    }

    // The next boot: the engine starts over on the same save folder.
    private static SaveDataManager Reboot()
    {
        EngineLoop.Reset();
        return DataKit.LoadSaveData();
    }

    [Fact]
    public void ProgressIsSavedAndLoadedBackOnTheNextBoot()
    {
        EngineLoop.Reset();
        var save = DataKit.LogIn(DEUser.Maximus);
        // The started puzzles are passed as assets and come back as ids, in the same order.
        save.SetStartedPuzzles(new[] { Puzzle(DEPuzzleId.A_1AOrb), Puzzle(DEPuzzleId.BrokenCircuitsA) });
        save.SetPuzzleCleared(DEPuzzleId.PXPodium);
        save.SetSoftwareInstalled(DESoftwareType.Sketchy);
        // Installing Sketchy twice is deliberate: after the reboot the installed list holds it
        // only once.
        save.SetSoftwareInstalled(DESoftwareType.Sketchy);
        save.SetTimeElapsedForPuzzle(DEPuzzleId.PXPodium, 1500f);

        // The manager written above is replaced, so every assertion below reads what the reboot
        // loaded from disk.
        save = Reboot();

        Assert.Equal(new[] { DEPuzzleId.A_1AOrb, DEPuzzleId.BrokenCircuitsA }, save.GetStartedPuzzles());
        Assert.True(save.IsPuzzleCleared(DEPuzzleId.PXPodium));
        Assert.False(save.IsPuzzleCleared(DEPuzzleId.A_1AOrb));
        Assert.Equal(new[] { DESoftwareType.Sketchy }, save.GetSoftwareInstalled());
        Assert.Equal(1500f, save.GetTimeElapsedForPuzzle(DEPuzzleId.PXPodium));
        // Logging in as Maximus also sets the Maximus permission level, and both come back
        // together.
        Assert.Equal((DEUser.Maximus, DEPermissionLevel.Maximus), (save.GetLastLoginUser(), save.GetPermissionLevel()));
    }

    [Fact]
    public void ChapterRepositoriesKeepEachValueUnderItsUserChapterAndKeyAcrossABoot()
    {
        EngineLoop.Reset();
        DataKit.LogIn(DEUser.Halibut);
        CavePersistenceRepository.Instance.AddFileUnlocked("cave_map");
        CavePersistenceRepository.Instance.SetSolvedTemplePathsCount(2);
        CavePersistenceRepository.Instance.SetHasFinishedCave(true);
        NextRoomsPersistenceRepository.Instance.AddVisitedSection(DENextRoomSection.Fountain);
        NextRoomsPersistenceRepository.Instance.UpdateNavigationData(
            new DENextRoomsNavigationData(DEScene.NextRoomMall, DENextRoomSection.Fountain, "cam1", "spawn1"));

        // Reads the raw save file to check its layout: chapterPersistence is keyed by user name,
        // then chapter name, then field name.
        var saved = JObject.Parse(File.ReadAllText(Path.Combine(SaveFolder, FileSysConstants.SaveDataFileID + ".json")))["chapterPersistence"];
        Assert.Equal(new[] { "cave_map" }, saved["Halibut"]["Cave"]["FilesUnlocked"].Values<string>());
        // SetSolvedTemplePathsCount(2) is stored under the key PodiumTrackState, not under a key
        // named after the method.
        Assert.Equal(2, (int)saved["Halibut"]["Cave"]["PodiumTrackState"]);
        // The Mall data lands under Maximus, even though Halibut is the user who logged in, while
        // the cave data lands under Halibut.
        Assert.Equal(new[] { "Fountain" }, saved["Maximus"]["Mall"]["VisitedSections"].Values<string>());

        Reboot();

        Assert.True(CavePersistenceRepository.Instance.IsFileUnlocked("cave_map"));
        Assert.Equal(2, CavePersistenceRepository.Instance.GetSolvedTemplePathsCount());
        Assert.True(CavePersistenceRepository.Instance.GetHasFinishedCave());
        // A flag that was never set reads back as false after the boot.
        Assert.False(CavePersistenceRepository.Instance.GetHasChosenTemplePath());
        Assert.True(NextRoomsPersistenceRepository.Instance.HasVisitedSection(DENextRoomSection.Fountain));
        var navigation = NextRoomsPersistenceRepository.Instance.GetNavigationData();
        Assert.Equal((DEScene.NextRoomMall, DENextRoomSection.Fountain, "cam1", "spawn1"),
            (navigation.startingScene, navigation.currentSection, navigation.cameraId, navigation.spawnPointId));
    }

    // A migration's content: counts its runs, or fails as a broken migration would.
    private sealed class MigrationStep : DEAction
    {
        /// <summary>
        /// Incremented only after a successful run, so a test can count how many times the
        /// migration really ran.
        /// </summary>
        public int Runs;
        public bool Fails;
        public DEActionId ActionId => default;
        public bool IsDebugIgnorable => false;

        public IEnumerator Execute()
        {
            // Throws before Runs++, so a failing run is never counted.
            if (Fails) throw new InvalidOperationException("migration step failed");
            Runs++;
            yield return null;
        }
    }

    /// <summary>
    /// Wraps the given actions in a fresh ActionContainer under one DEMigration tagged with
    /// gameVersion; the tests compare this tag with the version recorded for the save.
    /// </summary>
    private static DEMigration Migration(string gameVersion, params DEAction[] actions)
    {
        var migration = ScriptableObject.CreateInstance<DEMigration>();
        migration.gameVersion = gameVersion;
        migration.actionContainer = ScriptableObject.CreateInstance<ActionContainer>();
        migration.actionContainer.actions.AddRange(actions);
        return migration;
    }

    /// <summary>
    /// Clears MigrationDataManager's cache first, so the next run reads the migration file again.
    /// The OSBootstrapper's MigrationRunner is then wired by reflection to a registry that holds
    /// only these migrations.
    /// </summary>
    private static OSBootstrapper OSWithMigrations(params DEMigration[] migrations)
    {
        MigrationDataManager.ClearCache();
        var registry = ScriptableObject.CreateInstance<MigrationRegistry>();
        registry.Migrations.AddRange(migrations);
        return NewObject<OSBootstrapper>("OSBootstrapper", os =>
        {
            var runner = os.gameObject.AddComponent<MigrationRunner>();
            Set(runner, "migrationRegistry", registry);
            Set(os, "migrationRunner", runner);
        });
    }

    private static string MigrationsFile => Path.Combine(SaveFolder, FileSysConstants.MigrationDataFileID + ".json");

    /// <summary>
    /// Writes the migration file by hand, as if the save had been created at version with no
    /// migrations completed. The folder is created first, because a fresh test folder need not have
    /// one yet.
    /// </summary>
    private static void SaveMadeAt(string version)
    {
        Directory.CreateDirectory(SaveFolder);
        File.WriteAllText(MigrationsFile, $"{{\"saveDataCreatedAtVersion\":\"{version}\",\"gameVersion\":\"{version}\",\"completedMigrations\":[]}}");
    }

    /// <summary>
    /// Reads the migration file straight from disk with Json.NET instead of going through
    /// MigrationDataManager.
    /// </summary>
    private static MigrationData SavedMigrations() => Newtonsoft.Json.JsonConvert.DeserializeObject<MigrationData>(File.ReadAllText(MigrationsFile));

    [Fact]
    public void PendingMigrationRunsOnceOnAnOlderSaveAndIsRecorded()
    {
        EngineLoop.Reset();
        // Ships two desktop files for Halibut; the migration deletes one of them, and the other
        // shows that nothing else was touched.
        DataKit.ShipDirectory(DEUser.Halibut, FileSysConstants.DesktopDirectory, DataKit.File("old", "npg", "{}"), DataKit.File("kept", "npg", "{}"));
        // The file system and a FileFactory are started so that the delete action has real files
        // to act on.
        DataKit.Run(Files.FileSysBootstrap.Initialize());
        NewObject<FileFactory>("FileFactory");
        DataKit.LogIn(DEUser.Halibut);
        // The save was made at 0.9.0, which is older than the migration's 1.0.0, so the migration
        // is pending.
        SaveMadeAt("0.9.0");
        var os = OSWithMigrations(Migration("1.0.0", new DEFileDeleteAction { filepathToDelete = "desktop/old.npg", user = DEUser.Halibut }));

        DataKit.Run(os.RunPendingMigrations());

        Assert.Equal(new[] { "kept" }, DataKit.Names(DataKit.Read(FileSysConstants.DesktopDirectory)));
        var recorded = SavedMigrations();
        // The migration built here sets no id, so the completed list holds the name of
        // DEMigrationId.None.
        Assert.Equal(new[] { nameof(DEMigrationId.None) }, recorded.completedMigrations);
        // gameVersion moves up to the running version, while saveDataCreatedAtVersion keeps 0.9.0.
        Assert.Equal((Application.version, "0.9.0"), (recorded.gameVersion, recorded.saveDataCreatedAtVersion));

        // Recreates old.npg by writing a copy of kept under the name old, then runs the migrations
        // again: the migration is recorded as done, so this time old survives.
        var old = DataKit.FileOf(DataKit.Read(FileSysConstants.DesktopDirectory), "kept");
        old.filename = "old";
        DataKit.Run(FileIO.WriteFileOnDirectoryByIDAsync(FileSysConstants.DesktopDirectory, old));
        MigrationDataManager.ClearCache();
        DataKit.Run(os.RunPendingMigrations());
        Assert.Equal(new[] { "kept", "old" }, DataKit.Names(DataKit.Read(FileSysConstants.DesktopDirectory)));
    }

    [Fact]
    public void MigrationsSkipFreshAndUpToDateSavesAndAFailedOneIsRetriedOnTheNextBoot()
    {
        EngineLoop.Reset();
        var step = new MigrationStep();

        // No login and no migration file, so nothing runs and no migration file is written.
        DataKit.Run(OSWithMigrations(Migration("", step)).RunPendingMigrations());
        Assert.Equal(0, step.Runs);
        Assert.False(File.Exists(MigrationsFile));

        DataKit.LogIn(DEUser.Halibut);
        // A save already at the running version has nothing pending, even when a migration is
        // tagged with that same version.
        SaveMadeAt(Application.version);
        DataKit.Run(OSWithMigrations(Migration(Application.version, step)).RunPendingMigrations());
        Assert.Equal(0, step.Runs);

        SaveMadeAt("0.9.0");
        // A failing step leaves the completed list empty and gameVersion at 0.9.0, so the
        // migration stays pending for the next run.
        step.Fails = true;
        var os = OSWithMigrations(Migration("1.0.0", step));
        DataKit.Run(os.RunPendingMigrations());
        Assert.Equal((0, "0.9.0"), (SavedMigrations().completedMigrations.Count, SavedMigrations().gameVersion));

        step.Fails = false;
        // After clearing the cache, the retry reads the file again; the step runs once and
        // gameVersion moves to the running version.
        MigrationDataManager.ClearCache();
        DataKit.Run(os.RunPendingMigrations());
        Assert.Equal((1, Application.version), (step.Runs, SavedMigrations().gameVersion));
    }

    [Fact]
    public void ASaveFromBeforeMigrationsRunsTheShippedOnesAndRetriesAFailedOne()
    {
        EngineLoop.Reset();
        // After login no migration file exists, yet a migration tagged with the running version
        // still runs; its first attempt here fails.
        var step = new MigrationStep { Fails = true };
        DataKit.LogIn(DEUser.Halibut);
        var os = OSWithMigrations(Migration(Application.version, step));

        DataKit.Run(os.RunPendingMigrations());
        step.Fails = false;
        MigrationDataManager.ClearCache();
        DataKit.Run(os.RunPendingMigrations());

        // Counting the failed first attempt and the retry, the step succeeded exactly once, and
        // the file created on this path records the running version as the creation version.
        Assert.Equal((1, Application.version), (step.Runs, SavedMigrations().saveDataCreatedAtVersion));
    }

    [Fact]
    public void NewGameForgetsTheSaveButKeepsGeneralSettingsAndRestoresTheShippedFiles()
    {
        EngineLoop.Reset();
        DataKit.Run(FileSysBootstrap.Initialize());
        NewObject<FileFactory>("FileFactory");
        var save = DataKit.LogIn(DEUser.Halibut);
        save.SetPuzzleCleared(DEPuzzleId.PXPodium);
        CavePersistenceRepository.Instance.SetHasFinishedCave(true);
        // A general setting is changed before the new game so the test can check that it survives.
        DataKit.Run(DESettingsProvider.SELECTED_LANGUAGE.SetNewValue("fr-FR"));
        // Deletes a shipped desktop file so the test can see RestartSaveData bring it back.
        DataKit.Run(FileIO.DeleteFileByFilepath("desktop/notes.npg"));
        // No migrations are registered; the bootstrapper serves here only as the entry point for
        // RestartSaveData.
        var os = OSWithMigrations();

        DataKit.Run(os.RestartSaveData());

        // Only the general-settings file and the migration file remain; the names are sorted so
        // the comparison does not depend on the order Directory.GetFiles returns.
        Assert.Equal(new[] { FileSysConstants.GeneralSettingsDataFileId + ".json", FileSysConstants.MigrationDataFileID + ".json" },
            Directory.GetFiles(SaveFolder).Select(Path.GetFileName).OrderBy(f => f));
        Assert.Equal(Application.version, SavedMigrations().saveDataCreatedAtVersion);
        Assert.Contains("notes", DataKit.Names(DataKit.Read(FileSysConstants.DesktopDirectory)));
        // The old manager and the cave repository both read as cleared right away, with no reboot
        // in between.
        Assert.False(save.IsPuzzleCleared(DEPuzzleId.PXPodium));
        Assert.False(CavePersistenceRepository.Instance.GetHasFinishedCave());
        // The language is loaded again from disk before the check that it kept fr-FR.
        DataKit.Run(DESettingsProvider.SELECTED_LANGUAGE.Load());
        Assert.Equal("fr-FR", DESettingsProvider.SELECTED_LANGUAGE.GetValue());
    }

    [Fact]
    public void SessionSavedOnQuitReopensItsWindowsWhereTheyWereOnTheNextBoot()
    {
        EngineLoop.Reset();
        // Boot reports whether the scene came up, and the desktop starts with no windows.
        Assert.True(Boot(DEScene.HalibutDesktop));
        Assert.Empty(DEWindowManager.Instance.GetAllWindows());
        var mines = DataKit.FileOf(DataKit.Read(FileSysConstants.DesktopDirectory), "mines");
        // Opens the mines file as the desktop would, then moves and resizes its window so the
        // saved layout can be checked after the reboot.
        var window = DataKit.Run(mines.data.OpenFileAction(new WindowRecipe(mines.type.GetSoftwareType(), mines.GetFilepath())));
        window.GetComponent<RectTransform>().anchoredPosition = new Vector2(200f, -120f);
        window.GetComponent<RectTransform>().sizeDelta = new Vector2(400f, 300f);

        Application.Quit();
        // Two frames run after Quit before the engine resets, and the second boot finds the window
        // saved.
        EngineLoop.RunFrames(2);
        EngineLoop.Reset();
        // The recorder is attached before the second boot so it catches SessionFinishedLoading.
        using var osEvents = new DataKit.Recorder<DEOSEvent>(DEOSObserver.Instance);
        Assert.True(Boot(DEScene.HalibutDesktop));

        var reopened = Assert.Single(DEWindowManager.Instance.GetAllWindows());
        // The reopened window has the MineSniffer type and the software's path, while the name of
        // the file it had open is kept in its session data.
        Assert.Equal((DESoftwareType.MineSniffer, "soft_MineSniffer"), (reopened.softwareType, reopened.Filepath));
        var placed = reopened.GetComponent<RectTransform>();
        // The pivot comes back as the top-left corner (0, 1), with the position and size that were
        // set before quitting.
        Assert.Equal((new Vector2(0f, 1f), new Vector2(200f, -120f), new Vector2(400f, 300f)), (placed.pivot, placed.anchoredPosition, placed.sizeDelta));
        Assert.Equal("mines", DataKit.SessionData(reopened).filename);
        Assert.Contains(osEvents.Received, e => e.OSEventType == DEOSEventType.SessionFinishedLoading);
    }
}
