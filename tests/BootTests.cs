/*
 * Boots a scene through the host's boot path and checks which singleton systems exist afterwards,
 * by scene type. BootAndCountCompletions resets the engine loop and counts bootstrap-complete
 * events around the boot, and both tests expect exactly one. The desktop test then checks the
 * global and desktop systems, the current user and the copied desktop file. The title screen test
 * checks that the desktop-only controllers are absent and that no session was loaded.
 */
using Audio;
using Cutscene;
using DebugMenu;
using DEInput;
using Files;
using Host;
using OS;
using OS.Daemon;
using OS.MusicManagement;
using OS.Themes;
using Program;
using Program.FileExplorer;
using Progress;
using StringConstants;
using UnityEngine;
using UnityEngine.SceneManagement;
using Windows;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests;

public class BootTests
{
    /// <summary>
    /// Returns how often OnBootstrapComplete fired during the boot and the five frames after it, so
    /// a second completion raised after Boot returns is also counted. The handler is removed in
    /// finally because the event is static: a failed boot would otherwise leave it counting in
    /// later tests.
    /// </summary>
    private static int BootAndCountCompletions(DEScene scene)
    {
        EngineLoop.Reset();
        int completions = 0;
        Action onComplete = () => completions++;
        SceneBootstrapper.OnBootstrapComplete += onComplete;
        try
        {
            Assert.True(BootScene.Boot(scene), "the boot did not complete");
            EngineLoop.RunFrames(5);
        }
        finally
        {
            SceneBootstrapper.OnBootstrapComplete -= onComplete;
        }
        return completions;
    }

    [Fact]
    public void DesktopBootCreatesAndInitializesItsSystemsThenLoadsTheSession()
    {
        Assert.Equal(1, BootAndCountCompletions(DEScene.HalibutDesktop));

        Assert.True(SceneBootstrapper.HasBootstrapCompleted);
        Assert.True(BootScene.SessionLoaded);
        Assert.Equal("HalibutDesktopScene", SceneManager.GetActiveScene().name);

        // Global systems, kept across scenes.
        Assert.True(AudioController.Instance);
        // Assert.True on a Unity object uses its bool conversion, which is false for a null object
        // and for a destroyed one.
        Assert.True(PostProcessingVFXController.Instance);
        Assert.True(InputController.Instance);
        Assert.True(SaveDataManager.Instance);
        Assert.True(OSBootstrapper.Instance);
        Assert.True(DebugMenuManager.Instance);
        Assert.Equal("DontDestroyOnLoad", AudioController.Instance.gameObject.scene.name);

        // Desktop systems.
        Assert.True(CutsceneController.Instance);
        Assert.True(InteractionTracker.Instance);
        Assert.True(SelectableIconPool.Instance);
        Assert.True(DEWindowManager.Instance);
        Assert.True(DEThemeManager.Instance);
        Assert.True(ControlPanelController.Instance);
        Assert.True(MusicManager.Instance);
        Assert.True(ProgressController.Instance);
        Assert.True(ActiveFolderTracker.Instance);
        Assert.True(SessionController.Instance);
        // FindObjectsOfType searches every loaded scene, including the one kept across loads, so
        // exactly one SaveDataManager means the boot made no duplicate.
        Assert.Single(Object.FindObjectsOfType<SaveDataManager>());

        // Initialized: the user comes from the scene, the file system was copied into the data folder.
        Assert.Equal(DEUser.Halibut, SaveDataManager.Instance.GetCurrentUser());
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, FileSysConstants.GameDataFileSysPath,
            nameof(DEUser.Halibut), FileSysConstants.DesktopDirectory + ".json")));
    }

    [Fact]
    public void TitleScreenBootCreatesOnlyTheSystemsOfItsSceneType()
    {
        Assert.Equal(1, BootAndCountCompletions(DEScene.TitleScreen));

        Assert.True(AudioController.Instance);
        Assert.True(SaveDataManager.Instance);
        Assert.True(OSBootstrapper.Instance);
        Assert.True(MusicManager.Instance);
        // FindObjectOfType returns null when no active instance exists, so these checks pass only
        // if the title screen boot never created these controllers.
        Assert.Null(Object.FindObjectOfType<ProgressController>());
        Assert.Null(Object.FindObjectOfType<SessionController>());
        Assert.Null(Object.FindObjectOfType<ControlPanelController>());
        Assert.False(BootScene.SessionLoaded);
    }
}
