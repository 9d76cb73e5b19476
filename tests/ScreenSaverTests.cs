/*
 * Tests for the screen savers. Most tests boot the Halibut desktop and may register a screen-saver
 * scene whose builder creates the controller, sets its private fields and, for the maze, wires the
 * player, walls and exit door. The control panel is then left idle until it shows the selected
 * saver, and the tests check cameras, audio, persistence, puzzle progress and the reset that input
 * causes. The last test builds the maze key and locked door without a desktop. Trigger contacts
 * are raised through reflection, because no physics runs.
 */
using System.Reflection;
using Audio;
using DEInput;
using OS;
using OS._3D.Player;
using OS.Daemon;
using OS.MusicManagement;
using OS.ScreenSaver;
using OS.ScreenSaver.Aquarium;
using OS.ScreenSaver.Maze.Interactables;
using OS.ScreenSaver.Maze.Player;
using Program;
using Progress;
using Progress.Puzzles;
using Progress.Puzzles.Maximus.Introduction;
using Progress.SaveData;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Host.SceneParts;
using static Host.BootScene;
using Object = UnityEngine.Object;

namespace Tests;

// Screen savers over the booted desktop (host/BootScene), and the maze's own objects.
public class ScreenSaverTests
{
    /// <summary>
    /// For example, DEScreenSaver.Maze gives "Screensaver_Maze", because the enum's name is used in
    /// the concatenation.
    /// </summary>
    private static string SceneOf(DEScreenSaver screenSaver) => "Screensaver_" + screenSaver;

    // The stand-in simulates no physics: a test raises the trigger message the physics engine would send.
    private static void Enter(Component trigger, Collider other) =>
        trigger.GetType().GetMethod("OnTriggerEnter", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(trigger, new object[] { other });

    /// <summary>The maze player: a character controller that the movement controller walks, and the player's state.</summary>
    private static MazePlayerController MazePlayer(Transform parent)
    {
        // The object stays inactive while its components are added and wired. Unity delays their
        // Awake and OnEnable until activation, so those see the fields already set.
        var go = new GameObject("MazePlayer");
        go.transform.SetParent(parent, false);
        go.SetActive(false);
        // CharacterController is a Collider, and it is the collider the tests pass to trigger
        // handlers.
        go.AddComponent<CharacterController>();
        var movement = go.AddComponent<MazePlayerMovementController>();
        var player = go.AddComponent<MazePlayerController>();
        Set(movement, "playerStateController", player);
        Set(movement, "playerCamera", Part<Camera>(go.transform.gameObject, "PlayerCamera"));
        go.SetActive(true);
        return player;
    }

    /// <summary>Shows the selected screen saver as the idle desktop does: the control panel starts the transition, whose animation
    /// ends with the transitioner's event.</summary>
    private static ScreenSaverController ShowScreenSaverAfterIdling()
    {
        var controlPanel = ControlPanelController.Instance;
        // A one-unit wait time lets the idle timer expire within the bounded wait below.
        Parts.Run(controlPanel.SetScreenSaverWaitTime(1f));
        Assert.True(EngineLoop.RunUntil(() => controlPanel.isScreenSaverShowing, 120));
        var desktopCamera = Parts.Get<Camera>(controlPanel, "mainDesktopCamera").gameObject;
        // Showing is flagged before the transition ends, so this waits until the desktop camera is
        // turned off as well.
        Assert.True(EngineLoop.RunUntil(() => !desktopCamera.activeSelf, 120));
        // Returns the controller the panel is actually showing, read from its private field.
        return Parts.Get<ScreenSaverController>(controlPanel, "currentScreenSaverController");
    }

    [Fact]
    public void IdleDesktopShowsTheScreenSaverAndInputClearsIt()
    {
        Parts.BootDesktop(DEScene.HalibutDesktop);
        var controlPanel = ControlPanelController.Instance;
        var screenSaver = Object.FindObjectOfType<ScreenSaverController>();
        var content = Parts.Get<GameObject>(screenSaver, "mainScreenSaverGO");
        // The saver's content stays hidden until the desktop has been idle.
        Assert.False(content.activeSelf);

        Assert.Same(screenSaver, ShowScreenSaverAfterIdling());
        Assert.True(content.activeSelf);
        Assert.True(Parts.Get<Camera>(screenSaver, "screenSaverCamera").gameObject.activeSelf);
        var desktopCamera = Parts.Get<Camera>(controlPanel, "mainDesktopCamera");
        Assert.False(desktopCamera.gameObject.activeSelf);

        // Thirty shown frames let time on screen savers build up before input ends the saver.
        EngineLoop.RunFrames(30);
        // The reset stands for user input, and it clears the saver at once, without any further
        // engine steps.
        controlPanel.ResetTimeElapsedSinceInteraction();
        Assert.False(content.activeSelf);
        Assert.False(controlPanel.isScreenSaverShowing);
        Assert.True(desktopCamera.gameObject.activeSelf);
        Assert.True(Convert.ToSingle(DaemonSystemDataController.GetData(DEDaemonMetric.TimeSpentOnScreenSavers)) > 0f);
    }

    [Fact]
    public void AquariumPlaysBubblesAndItsMusicWhileShown()
    {
        // The builder runs when the aquarium scene loads. It creates the controller with its
        // content and camera parts.
        Parts.BootDesktop(DEScene.HalibutDesktop, () => SceneManager.RegisterScene(SceneOf(DEScreenSaver.Aquarium), _ =>
        {
            var aquarium = new GameObject("Aquarium").AddComponent<AquariumScreenSaverController>();
            Set(aquarium, "mainScreenSaverGO", Part<Transform>(aquarium.gameObject, "Content").gameObject);
            Set(aquarium, "screenSaverCamera", Part<Camera>(aquarium.gameObject, "Camera"));
        }));
        Parts.Run(ControlPanelController.Instance.SetScreenSaver(DEScreenSaver.Aquarium));
        // FMODEvents gets its event ids before the saver is shown, so the bubbles event can be
        // created.
        Parts.GiveEventIds(FMODEvents.Instance);

        var aquarium = Assert.IsType<AquariumScreenSaverController>(ShowScreenSaverAfterIdling());
        var bubbles = Parts.Get<FMOD.Studio.EventInstance>(aquarium, "currentBubblesEventInstance");
        Assert.True(bubbles.isValid());
        Assert.Equal(MusicPlayerState.Playing, MusicManager.Instance.GetSoftwareTrackState(DESoftwareType.AquariumScreenSaver));

        ControlPanelController.Instance.ResetTimeElapsedSinceInteraction();
        // The bubbles instance is released and the aquarium track is stopped by the reset itself,
        // with no frames in between.
        Assert.False(bubbles.isValid());
        Assert.Equal(MusicPlayerState.Stopped, MusicManager.Instance.GetSoftwareTrackState(DESoftwareType.AquariumScreenSaver));
    }

    [Fact]
    public void MazeRaisesItsWallsWalksThePlayerAndItsExitDoorEndsIt()
    {
        // These are assigned inside the scene builder, so they are only usable after the saver is
        // shown.
        MazePlayerController player = null;
        Transform walls = null;
        MazeDoorController exit = null;
        Parts.BootDesktop(DEScene.HalibutDesktop, () => SceneManager.RegisterScene(SceneOf(DEScreenSaver.Maze), _ =>
        {
            var root = new GameObject("Maze");
            // The maze root stays inactive until every reference is set, for the same reason as
            // the player object.
            root.SetActive(false);
            var maze = root.AddComponent<MazeScreenSaverController>();
            Set(maze, "mainScreenSaverGO", Part<Transform>(maze.gameObject, "Content").gameObject);
            Set(maze, "screenSaverCamera", Part<Camera>(maze.gameObject, "Camera"));
            walls = Part<Transform>(maze.gameObject, "Walls");
            player = MazePlayer(root.transform);
            // The start position is what the player is expected to return to when the saver ends.
            player.transform.position = new Vector3(1, 4, 1);
            Set(maze, "wallsPrefab", walls.gameObject);
            Set(maze, "playerPrefab", player.gameObject);
            Set(maze, "playerMovementController", player.GetComponent<MazePlayerMovementController>());
            exit = Part<MazeDoorController>(maze.gameObject, "ExitDoor");
            Set(exit, "mazeScreenSaverController", maze);
            Set(exit, "animator", exit.gameObject.AddComponent<Animator>());
            Set(exit, "playerTransform", player.transform);
            root.SetActive(true);
        }));
        Parts.Run(ControlPanelController.Instance.SetScreenSaver(DEScreenSaver.Maze));
        // The player starts locked in the maze; leaving through the exit door should clear this
        // flag.
        NextRoomsPersistenceRepository.Instance.SetPlayerLockedInScreenSaverMaze(true);
        var mazePuzzle = ScriptableObject.CreateInstance<DEPuzzleMazeScreenSaver>();
        mazePuzzle.puzzleId = DEPuzzleId.M_MazeScreenSaver;
        // The maze puzzle is the controller's only puzzle, so its completion can be checked in the
        // save.
        Set(ProgressController.Instance, "allPuzzles", new List<DEPuzzle> { mazePuzzle });

        Assert.IsType<MazeScreenSaverController>(ShowScreenSaverAfterIdling());
        EngineLoop.RunFrames(60);
        // After sixty frames the walls are partway up and the player has not moved yet.
        Assert.InRange(walls.localPosition.y, 1f, 9f); // rising
        Assert.Equal(new Vector3(1, 4, 1), player.transform.position);
        // Once the walls are at full height, the player walks more than five units from the start.
        Assert.True(EngineLoop.RunUntil(() => Vector3.Distance(player.transform.position, new Vector3(1, 4, 1)) > 5f, 120)); // then walking
        Assert.Equal(10f, walls.localPosition.y);

        // The player reaching the exit door ends the saver, unlocks the player, and resets the
        // positions of the player and the walls.
        Enter(exit, player.GetComponent<Collider>());
        Assert.True(EngineLoop.RunUntil(() => !ControlPanelController.Instance.isScreenSaverShowing, 120));
        Assert.False(NextRoomsPersistenceRepository.Instance.IsPlayerLockedInScreenSaverMaze());
        Assert.Equal(new Vector3(1, 4, 1), player.transform.position);
        Assert.Equal(0f, walls.localPosition.y);
        Assert.True(EngineLoop.RunUntil(() => SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.M_MazeScreenSaver), 120));
        // The maze scene is loaded again after the saver ends.
        Assert.True(SceneManager.GetSceneByName(SceneOf(DEScreenSaver.Maze)).isLoaded); // reloaded for the next time
        mazePuzzle.OnDestroy();
    }

    [Fact]
    public void MazeKeyOpensTheLockedDoor()
    {
        // This test creates its own data folder and objects instead of booting a desktop.
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Directory.CreateTempSubdirectory("screensaver-tests-").FullName);
        EngineLoop.Reset();
        SceneManager.RegisterScene(SceneOf(DEScreenSaver.Maze), null);
        SceneManager.LoadScene(SceneOf(DEScreenSaver.Maze));
        Parts.Run(new GameObject("SaveDataManager").AddComponent<SaveDataManager>().Initialize());
        var audio = new GameObject("AudioController");
        Parts.GiveEventIds(audio.AddComponent<FMODEvents>());
        audio.AddComponent<AudioController>();
        new GameObject("InputController").AddComponent<InputController>();
        var maze = new GameObject("Maze").transform;
        var player = MazePlayer(maze);
        var key = Part<MazeKeyController>(maze.gameObject, "Key");
        Set(key, "playerController", player);
        var door = Part<Animator>(maze.gameObject, "LockedDoor");
        var lockedDoor = door.gameObject.AddComponent<MazeLockedDoorController>();
        // Two frames let the new components finish their start-up before any trigger is raised.
        EngineLoop.RunFrames(2);
        var playerCollider = player.GetComponent<Collider>();

        Enter(lockedDoor, playerCollider);
        // Without the key, touching the locked door does not open it.
        Assert.False(door.GetCurrentAnimatorStateInfo(0).IsName("OpenDoor"));

        Enter(key, playerCollider);
        // Taking the key destroys its object. Unity finishes a Destroy at the end of a frame, so
        // one step is needed before the destroyed key compares as false.
        EngineLoop.Step();
        Assert.True(player.HasKey());
        Assert.False(key); // taken

        Enter(lockedDoor, playerCollider);
        // With the key held, the same contact now starts the door's OpenDoor state.
        Assert.True(door.GetCurrentAnimatorStateInfo(0).IsName("OpenDoor"));
    }
}
