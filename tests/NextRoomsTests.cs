/*
 * Drives the NextRooms mall window from Maximus's desktop and checks what it loads, shows and
 * saves. RegisterSection registers a scene builder that makes a blank section each time the mall
 * loads that scene, and stores its controller, player and cameras in Sections. Tests seed save
 * data (login, navigation, roomies, puzzles, interactable states) and open the mall through its
 * desktop icon. They then act through input actions, trigger messages sent by reflection and UI
 * button calls, and check loaded scenes, positions, cameras, dialogue labels and the repository.
 * Each instance points UNITY_PERSISTENT_DATA_PATH at its own temporary folder, and the
 * repository's cache is cleared whenever a desktop or save starts.
 */
using Audio;
using Cinemachine;
using Cutscene;
using Cutscene.NextRooms;
using Cysharp.Threading.Tasks;
using DEInput;
using Event;
using Event.NextRooms;
using Files;
using Models;
using Models.NextRooms;
using Newtonsoft.Json;
using OS;
using OS.MusicManagement;
using OS.Themes;
using Program;
using Program.FileExplorer;
using Program.Mall;
using Program.Mall.UI;
using Program.NextRooms.CameraZones;
using Program.NextRooms.Cutscene;
using Program.NextRooms.InteractableObjects.Arcade;
using Program.NextRooms.InteractableObjects.General;
using Program.NextRooms.Player;
using Program.NextRooms.Roomies;
using Program.NextRooms.Scene;
using Program.NextRooms.Section;
using Program.RenderTextureSoftware;
using Progress;
using Progress.Puzzles;
using Progress.SaveData;
using Progress.SaveData.NextRooms;
using SODefinitions.Themes;
using StringConstants;
using System.Reflection;
using TMPro;
using Taskbar;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.Localization.Settings;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.Timeline;
using UnityEngine.UI;
using Utils;
using Windows;
using Xunit;
using static Host.BootScene;
using Object = UnityEngine.Object;
using static Host.SceneParts;
using Host;

namespace Tests;

// NextRooms (the 3D mall app): its window as DEMall spawns it, over section scenes built blank (a room camera and a door
// camera, the player, the spawn points and the scene controller), on Maximus's save data in a fresh folder.
public class NextRoomsTests : IDisposable
{
    /// <summary>
    /// The variable each instance points at its own folder in the constructor, before any test code
    /// runs.
    /// </summary>
    private const string DataPathVariable = "UNITY_PERSISTENT_DATA_PATH";
    /// <summary>
    /// A new temporary folder for each instance; xUnit makes one instance per test.
    /// </summary>
    private readonly string dataFolder = Directory.CreateTempSubdirectory("nextrooms-tests-").FullName;

    public NextRoomsTests() => Environment.SetEnvironmentVariable(DataPathVariable, dataFolder);

    /// <summary>
    /// Clears the repository's cache, points the variable at a spare folder, then deletes this one
    /// with its contents; an IOException, such as from a file still open, is ignored.
    /// </summary>
    public void Dispose()
    {
        ((IChapterPersistenceRepository)NextRoomsPersistenceRepository.Instance).ClearCache();
        // The variable is moved before the delete, so anything that resolves the data path after
        // this test gets a folder that exists.
        Environment.SetEnvironmentVariable(DataPathVariable, Directory.CreateTempSubdirectory("nextrooms-spare-").FullName);
        try { Directory.Delete(dataFolder, true); } catch (IOException) { }
    }

    // ---- building blocks ----

    private static void Run(UniTask task) => Assert.True(EngineLoop.RunUntil(() => task.Status != UniTaskStatus.Pending, 900), "the task did not end");

    /// <summary>
    /// Pumps the engine loop until the task completes, up to 900 frames, then returns its result;
    /// GetResult rethrows an exception the task ended with.
    /// </summary>
    private static T Run<T>(Task<T> task)
    {
        Assert.True(EngineLoop.RunUntil(() => task.IsCompleted, 900), "the task did not end");
        return task.GetAwaiter().GetResult();
    }

    /// <summary>
    /// Adds T on a new child object with the given name and returns it after Wire.
    /// </summary>
    private static T Wired<T>(GameObject parent, string name) where T : Component => Wire(Child(parent, name).AddComponent<T>());

    /// <summary>
    /// Reads an instance field, public or not, by reflection on the object's runtime type; a name
    /// that isn't found makes GetField return null, and the call then fails with
    /// NullReferenceException.
    /// </summary>
    private static T Get<T>(object obj, string field) => (T)obj.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)!.GetValue(obj);

    /// <summary>
    /// The same wait for a UniTask with a result: the status leaves Pending on success, failure or
    /// cancel, and GetResult then returns the value or rethrows.
    /// </summary>
    private static T Run<T>(UniTask<T> task)
    {
        Assert.True(EngineLoop.RunUntil(() => task.Status != UniTaskStatus.Pending, 900), "the task did not end");
        return task.GetAwaiter().GetResult();
    }

    /// <summary>
    /// A 1x1 sprite; tests compare name-tag sprites by reference, so only identity matters.
    /// </summary>
    private static Sprite NewSprite() => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);

    // The save data manager loaded from the save folder, logged in as Maximus; the mall's repository forgets what an earlier one held.
    private static void LoadSave()
    {
        // Initialize runs to its end first, then the cache is cleared, then the user is set. The
        // persistence test calls this twice around EngineLoop.Reset, and the second load sees only
        // what reached the save file.
        Run(NewObject<SaveDataManager>("SaveDataManager").Initialize());
        ((IChapterPersistenceRepository)NextRoomsPersistenceRepository.Instance).ClearCache();
        SaveDataManager.Instance.SetCurrentUser(DEUser.Maximus);
    }

    // Maximus's desktop (the host's), where the mall opens; the mall's repository forgets what an earlier save held.
    private static void StartDesktop()
    {
        // Boot has to succeed before the desktop icons and the taskbar clock exist.
        Assert.True(Boot(DEScene.MaxDesktop));
        ((IChapterPersistenceRepository)NextRoomsPersistenceRepository.Instance).ClearCache();
        EngineLoop.RunFrames(10); // past the music's state change cooldown
    }

    // ---- the section scenes ----

    private sealed class Section
    {
        /// <summary>
        /// What a built section exposes to the tests.
        /// </summary>
        public NextRoomsSceneController Controller;
        public GameObject Player;
        public CameraZoneManager Cameras;
    }

    /// <summary>
    /// Sections by scene, filled when the mall loads a registered scene; a rebuild replaces the
    /// entry, so after a reload it points at the new objects.
    /// </summary>
    private static readonly Dictionary<DEScene, Section> Sections = new();

    /// <summary>A section scene: a room camera (live) and a door camera, the player, the spawn points "RoomEntranceStart" (0,0,-2),
    /// "RoomEntranceEnd" (origin), "Door" (4,0,4) and "LogInSpawnPoint" (-4,0,0), and the scene controller (wired further by <paramref name="build"/>).</summary>
    private static void RegisterSection(DEScene scene, DENextRoomSection section, Action<Section, GameObject> build = null)
    {
        // The builder runs each time the mall loads the scene, not at registration, so Sections is
        // read only after the mall has opened.
        SceneManager.RegisterScene(DESceneUtils.GetSceneName(scene), _ =>
        {
            var root = new GameObject(scene + "Root");
            // The Main Camera also gets the CinemachineBrain that is handed to the zone manager.
            var brain = Child(root, "Main Camera");
            brain.AddComponent<Camera>();
            Child(root, "ColorlensCamera").AddComponent<Camera>();
            Child(root, "3DUICamera").AddComponent<Camera>();
            var roomCamera = Child(root, "RoomCam").AddComponent<CinemachineVirtualCamera>();
            var doorCamera = Child(root, "DoorCam").AddComponent<CinemachineVirtualCamera>();
            // RoomCam has the higher priority, 10 to 1, so it is live at first; the zone test
            // checks these numbers swap when DoorCam takes over and swap back after.
            roomCamera.Priority = 10;
            doorCamera.Priority = 1;
            var cameras = root.AddComponent<CameraZoneManager>();
            Set(cameras, "cinemachineBrain", brain.AddComponent<CinemachineBrain>());
            Set(cameras, "camerasZones", new List<CameraZoneConfig>
            {
                new() { cameraName = "RoomCam", cameraType = CinemachineCameraType.Virtual, cinemachineCamera = roomCamera },
                new() { cameraName = "DoorCam", cameraType = CinemachineCameraType.Virtual, cinemachineCamera = doorCamera },
            });

            var player = Child(root, "Player");
            // The player carries the MallPlayer tag, and its CharacterController is the collider
            // tests pass in trigger messages.
            player.tag = "MallPlayer";
            var keys = player.AddComponent<PlayerKeyMovementController>();
            Set(keys, "characterController", player.AddComponent<CharacterController>());
            Set(keys, "animator", player.AddComponent<Animator>());
            // At 2 units a second, thirty frames of held input move the avatar about one unit, the
            // distance the walking test checks.
            keys.movementSpeed = 2f;
            keys.standardControlsRotationSpeed = 10f;
            var movement = player.AddComponent<PlayerMovementController>();
            Set(movement, "playerKeyMovementController", keys);
            // The interaction origin is the player itself, so interactables are looked for from
            // where the player stands.
            Set(player.AddComponent<PlayerInteractionController>(), "interactionOrigin", player.transform);
            var animation = player.AddComponent<NextRoomsCharacterAnimationController>();
            Set(animation, "playerAnimator", player.GetComponent<Animator>());
            Set(animation, "playerKeyMovementController", keys);

            // An empty child at the given position, used as a spawn point.
            Transform Point(string name, Vector3 position)
            {
                var point = Child(root, name).transform;
                point.position = position;
                return point;
            }

            var controller = root.AddComponent<NextRoomsSceneController>();
            Set(controller, "nextRoomScene", scene);
            Set(controller, "initialSection", section);
            // RoomCam is the default camera, which the section shows on load even when the saved
            // navigation names another camera.
            Set(controller, "defaultCameraId", "RoomCam");
            Set(controller, "backgroundTrackName", BGMTrackConstants.nr_secondFloorMusic);
            Set(controller, "playerRef", player);
            Set(controller, "playerMovementController", movement);
            // Spawn points by name; the spawn point id in the saved navigation data picks one of
            // these.
            Set(controller, "spawningPoints", new Dictionary<string, Transform>
            {
                ["RoomEntranceStart"] = Point("RoomEntranceStart", new Vector3(0, 0, -2)),
                ["RoomEntranceEnd"] = Point("RoomEntranceEnd", Vector3.zero),
                ["Door"] = Point("Door", new Vector3(4, 0, 4)),
                ["LogInSpawnPoint"] = Point("LogInSpawnPoint", new Vector3(-4, 0, 0)),
            });
            // The entry is stored before build runs, so build can reach the controller and the
            // player; a later load of the same scene replaces it.
            var built = new Section { Controller = controller, Player = player, Cameras = cameras };
            Sections[scene] = built;
            // The optional build step adds the scene's own objects and may rewire the controller.
            build?.Invoke(built, root);
        });
    }

    private static bool IsLoaded(DEScene scene) => DESceneUtils.IsSceneLoaded(scene);

    private static NextRoomsPersistenceRepository Saved => NextRoomsPersistenceRepository.Instance;

    /// <summary>Opens the shipped mall on Max's desktop (desktop/NextRooms.mall, starting in his room) as a double click does
    /// (its icon's OpenFile) and waits for the window to be set up.</summary>
    private static NextRoomWindowController OpenMall()
    {
        var desktop = Object.FindObjectOfType<DesktopBootstrapper>();
        // The desktop bootstrapper lists the shortcut icons once the desktop has loaded, within 60
        // frames.
        Assert.True(EngineLoop.RunUntil(() => desktop.SelectableFiles is { Count: > 0 }, 60), "the desktop did not load");
        // The mall opens through its icon's OpenFile, picked by the icon's file path.
        desktop.SelectableFiles.Single(icon => icon.GetSelectableFileDEFile().GetFilepath() == "desktop/NextRooms.mall").OpenFile();
        // The property pattern holds only once the Mall window exists and its softwareController
        // is the mall's own controller, which may take up to 900 frames.
        Assert.True(EngineLoop.RunUntil(() => DEWindowManager.Instance.GetWindow(DESoftwareType.Mall) is { softwareController: NextRoomWindowController }, 900),
            "the mall did not open");
        return DEWindowManager.Instance.GetWindow(DESoftwareType.Mall).GetComponent<NextRoomWindowController>();
    }

    /// <summary>
    /// Marks the user logged in and saves a navigation entry for the scene, with no section, camera
    /// RoomCam and the given spawn point, so the mall opens straight into that scene rather than on
    /// the login screen.
    /// </summary>
    private static NextRoomWindowController OpenMallAt(DEScene scene, string spawnPoint)
    {
        Saved.SetIsLoggedInIntoNextRooms(true);
        Saved.UpdateNavigationData(new DENextRoomsNavigationData(scene, DENextRoomSection.None, "RoomCam", spawnPoint));
        return OpenMall();
    }

    /// <summary>
    /// The input actions the tests press, release and trigger.
    /// </summary>
    private static PlayerControls Controls => InputController.Instance.PlayerControls;

    // The physics stand-in does not simulate: a trigger message is sent as Unity would send it.
    private static void Message(Component target, string message, Collider other) =>
        target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)!.Invoke(target, new object[] { other });

    /// <summary>
    /// The interaction label's text; in these tests it holds the dialogue keys themselves, which is
    /// what they compare it with.
    /// </summary>
    private static string Label(NextRoomWindowController mall) => mall.transform.Find("interactionLabelRef/labelText").GetComponent<TMP_Text>().text;

    /// <summary>
    /// The option buttons under the conversation options content, in hierarchy order.
    /// </summary>
    private static NextRoomsUIButtonController[] Options(NextRoomWindowController mall) =>
        mall.transform.Find("conversationOptionsContent").GetComponentsInChildren<NextRoomsUIButtonController>();

    private static string Text(NextRoomsUIButtonController option) => option.transform.Find("nextRoomsButtonText").GetComponent<TMP_Text>().text;

    /// <summary>
    /// A dialogue line shown by its own id as loc key, listing the ids of the option dialogues it
    /// offers.
    /// </summary>
    private static DENextRoomsDialogue Line(string id, params string[] options) => new() { dialogueId = id, dialogueLocKeys = new[] { id }, options = options };

    /// <summary>
    /// An option dialogue whose text is locKey and whose action binding is its own id:
    /// Option("Inspect", "Arcade_HazelDoll_Inspect") shows Arcade_HazelDoll_Inspect and binds the
    /// Inspect action.
    /// </summary>
    private static DENextRoomsDialogue Option(string id, string locKey) => new() { dialogueId = id, dialogueLocKeys = new[] { locKey }, actionBinding = id };

    /// <summary>The dialogue file the game ships under Resources/NextRoomsDialogue/(Interactables|Roomies).</summary>
    private static void ShipDialogues(string folder, string owner, params DENextRoomsDialogue[] dialogues) =>
        Resources.Register($"{FileSysConstants.NextRoomsDialoguePath}/{folder}/{owner}",
            new TextAsset(JsonConvert.SerializeObject(new DENextRoomsDialogueList { dialogueList = dialogues.ToList() })) { name = owner });

    // ---- open the app ----

    [Fact]
    public void OpeningTheMallLoadsTheSavedSectionAndPutsThePlayerAtItsSpawnPoint()
    {
        EngineLoop.Reset();
        RegisterSection(DEScene.NextRoomHallway, DENextRoomSection.Hallway);
        StartDesktop();
        Saved.SetIsLoggedInIntoNextRooms(true);
        // Saved navigation names the hallway, camera DoorCam and spawn point Door; the section
        // still comes up on its default RoomCam, with the player at Door's (4,0,4).
        Saved.UpdateNavigationData(new DENextRoomsNavigationData(DEScene.NextRoomHallway, DENextRoomSection.Hallway, "DoorCam", "Door"));

        var mall = OpenMall();

        // Only the saved scene is loaded; MaxRoom, where a new login starts, is not.
        Assert.True(IsLoaded(DEScene.NextRoomHallway));
        Assert.False(IsLoaded(DEScene.MaxRoom));
        var hallway = Sections[DEScene.NextRoomHallway];
        Assert.Same(hallway.Controller, mall.NextRoomsSceneController);
        Assert.Equal(DEScene.NextRoomHallway, mall.CurrentActiveNextRoomScene);
        Assert.Equal(new Vector3(4, 0, 4), hallway.Player.transform.position);
        Assert.Equal("RoomCam", hallway.Cameras.GetActiveCameraId());
        Assert.True(mall.HasFinishLoadedScene);
        Assert.Same(mall.GetComponent<WindowController>(), DEWindowManager.Instance.GetWindow(DESoftwareType.Mall));
        // Opening also starts the mall's track and records the hallway as visited.
        Assert.Equal(MusicPlayerState.Playing, MusicManager.Instance.GetSoftwareTrackState(DESoftwareType.Mall));
        Assert.True(Saved.HasVisitedSection(DENextRoomSection.Hallway));
    }

    // ---- login ----

    [Fact]
    public void LoggingInWithMaxsAccountTakesThePlayerToHisRoomWhereTheTutorialStarts()
    {
        EngineLoop.Reset();
        RegisterSection(DEScene.MaxRoom, DENextRoomSection.MaxRoom);
        StartDesktop();
        var mall = OpenMall();
        // Not yet logged in, so the login UI is up and no section has loaded.
        var logIn = mall.transform.Find("logInUI").gameObject;
        Assert.True(logIn.activeSelf);
        Assert.False(IsLoaded(DEScene.MaxRoom));
        var username = logIn.transform.Find("usernameInputField").GetComponent<TMP_InputField>();
        var password = logIn.transform.Find("passwordInputField").GetComponent<TMP_InputField>();

        using var warnings = new DataKit.Recorder<DENotificationEvent>(DENotificationObserver.Instance);
        username.text = "MAX";
        password.text = "password";
        // Submitting the password field runs the check, as pressing Enter in it would.
        password.onSubmit.Invoke(password.text);
        // MAX with a wrong password raises the IncorrectCredentials notification and leaves the
        // save logged out.
        Assert.Equal("IncorrectCredentialsTitle", Assert.Single(warnings.Received).AlertTitleStringId);
        Assert.False(Saved.IsLoggedInIntoNextRooms());

        password.text = "password123";
        password.onSubmit.Invoke(password.text);
        // The right password logs in and hides the login UI with both fields.
        Assert.True(Saved.IsLoggedInIntoNextRooms());
        Assert.False(logIn.activeSelf);
        Assert.False(username.gameObject.activeInHierarchy || password.gameObject.activeInHierarchy);
        // The tutorial conversation starts once MaxRoom has loaded.
        Assert.True(EngineLoop.RunUntil(() => mall.HasActiveConversation, 900));

        Assert.Same(Sections[DEScene.MaxRoom].Controller, mall.NextRoomsSceneController);
        // Login places the player at LogInSpawnPoint (-4,0,0), marks the tutorial as seen, and
        // shows its first line with a single Next option.
        Assert.Equal(new Vector3(-4, 0, 0), Sections[DEScene.MaxRoom].Player.transform.position);
        Assert.Equal("Generic_Tutorial_1", Label(mall));
        Assert.Equal(new[] { "Generic_Next_Option" }, Options(mall).Select(Text));
        Assert.True(Saved.GetHasSeenNextRoomsTutorialDialog());
    }

    // ---- move the avatar ----

    [Fact]
    public void MovementInputWalksTheAvatarAlongTheLiveCamerasViewUntilReleased()
    {
        EngineLoop.Reset();
        // RoomCam is turned 90 degrees about the vertical axis, so its forward is +X; with RoomCam
        // live, forward input (0,1) walks the avatar along +X instead of +Z.
        RegisterSection(DEScene.NextRoomHallway, DENextRoomSection.Hallway,
            (section, root) => root.transform.Find("RoomCam").rotation = Quaternion.Euler(0, 90, 0));
        StartDesktop();
        OpenMallAt(DEScene.NextRoomHallway, "Door");
        var player = Sections[DEScene.NextRoomHallway].Player.transform;

        Controls.MallPlayer.PlayerMovement.Press(new Vector2(0, 1));
        EngineLoop.RunFrames(30);
        Controls.MallPlayer.PlayerMovement.Release();
        var walked = player.position - new Vector3(4, 0, 4);
        // Thirty frames at speed 2 come to about one unit on X, allowing 0.1 either way, and no
        // drift on Z.
        Assert.InRange(walked.x, 0.9f, 1.1f);
        Assert.InRange(Mathf.Abs(walked.z), 0f, 0.01f);

        var stopped = player.position;
        // Once released, the avatar keeps still over ten more frames.
        EngineLoop.RunFrames(10);
        Assert.Equal(stopped, player.position);
    }

    // ---- camera zones ----

    [Fact]
    public void EnteringACameraZoneSwitchesToItsCameraAndLeavingItGoesBack()
    {
        EngineLoop.Reset();
        // Captured from the builder, which runs when the mall loads the hallway.
        CameraZoneTrigger zone = null;
        RegisterSection(DEScene.NextRoomHallway, DENextRoomSection.Hallway, (section, root) =>
        {
            zone = Child(root, "DoorZone").AddComponent<CameraZoneTrigger>();
            Set(zone, "cameraZoneName", "DoorCam");
            Set(zone, "spawningPointName", "Door");
            Set(zone, "nextRoomsSceneController", section.Controller);
            Set(zone, "section", DENextRoomSection.Fountain);
        });
        StartDesktop();
        OpenMallAt(DEScene.NextRoomHallway, "Door");
        var hallway = Sections[DEScene.NextRoomHallway];
        var doorCamera = hallway.Cameras.transform.Find("DoorCam").GetComponent<CinemachineVirtualCamera>();
        var roomCamera = hallway.Cameras.transform.Find("RoomCam").GetComponent<CinemachineVirtualCamera>();

        // A trigger from a collider that isn't the player's leaves RoomCam live.
        Message(zone, "OnTriggerEnter", new GameObject("Crate").AddComponent<BoxCollider>());
        Assert.Equal("RoomCam", hallway.Cameras.GetActiveCameraId());

        var player = hallway.Player.GetComponent<CharacterController>();
        // The player's entry makes DoorCam live, saves the zone's section, camera and spawn point
        // as the current navigation, and marks Fountain visited.
        Message(zone, "OnTriggerEnter", player);
        Assert.Equal("DoorCam", hallway.Cameras.GetActiveCameraId());
        Assert.Equal((10, 1), (doorCamera.Priority, roomCamera.Priority));
        var saved = Saved.GetNavigationData();
        Assert.Equal((DEScene.NextRoomHallway, DENextRoomSection.Fountain, "DoorCam", "Door"),
            (saved.startingScene, saved.currentSection, saved.cameraId, saved.spawnPointId));
        Assert.True(Saved.HasVisitedSection(DENextRoomSection.Fountain));

        // Leaving the zone goes back to RoomCam and restores the priorities.
        Message(zone, "OnTriggerExit", player);
        Assert.Equal("RoomCam", hallway.Cameras.GetActiveCameraId());
        Assert.Equal((1, 10), (doorCamera.Priority, roomCamera.Priority));
    }

    // ---- move between scenes ----

    [Fact]
    public void WalkingIntoADoorVolumeUnloadsTheRoomAndLoadsTheNextAtItsSpawnPoint()
    {
        EngineLoop.Reset();
        NextRoomVolumeSceneLoader door = null;
        RegisterSection(DEScene.NextRoomHallway, DENextRoomSection.Hallway, (section, root) =>
        {
            door = Child(root, "ToFirstFloor").AddComponent<NextRoomVolumeSceneLoader>();
            Set(door, "sceneToGo", DEScene.NextRoomsMallFirstFloor);
            Set(door, "desiredSpawnPoint", "Door");
            Set(door, "nextRoomExitPoint", root.transform.Find("RoomEntranceStart"));
            Set(door, "playerMovementController", section.Player.GetComponent<PlayerMovementController>());
        });
        RegisterSection(DEScene.NextRoomsMallFirstFloor, DENextRoomSection.MallFirstFloor);
        StartDesktop();
        var mall = OpenMallAt(DEScene.NextRoomHallway, "Door");

        // The player's entry into the door volume starts the move to the first floor; RunUntil
        // waits for the saved navigation to name it, then 120 frames let the load settle.
        Message(door, "OnTriggerEnter", Sections[DEScene.NextRoomHallway].Player.GetComponent<CharacterController>());
        Assert.True(EngineLoop.RunUntil(() => Saved.GetNavigationData().startingScene == DEScene.NextRoomsMallFirstFloor, 900));
        EngineLoop.RunFrames(120);

        // The hallway is unloaded, and the first floor is active with the player at its Door spawn
        // point (4,0,4).
        Assert.False(IsLoaded(DEScene.NextRoomHallway));
        Assert.True(IsLoaded(DEScene.NextRoomsMallFirstFloor));
        Assert.Equal(DEScene.NextRoomsMallFirstFloor, mall.CurrentActiveNextRoomScene);
        Assert.Equal(new Vector3(4, 0, 4), Sections[DEScene.NextRoomsMallFirstFloor].Player.transform.position);
        Assert.Equal("Door", Saved.GetNavigationData().spawnPointId);
        // A floor seen for the first time joins the floor menu, with a notice.
        Assert.Contains(DENextRoomSection.MallFirstFloor, Saved.GetUnlockedUISections());
        Assert.Contains("Generic_NewNavigation_Section", Label(mall));
    }

    // ---- interact with an object, its dialogue, an option's action ----

    // The mall at the hallway's door, the player standing by the Hazel plushie (its dialogue: inspect or leave) until it is the interactable.
    private static (NextRoomWindowController mall, GameObject player, HazelPlushieController plushie) MallBesideHazelPlushie()
    {
        EngineLoop.Reset();
        // The plushie's dialogue file: an opening line offering Inspect and Leave, an option entry
        // for each, and a JustOk option entry.
        ShipDialogues(FileSysConstants.InteractableDialoguePath, "XArcade_HazelPlushie", Line("Arcade_HazelDoll", "Inspect", "Leave"),
            Option("Inspect", "Arcade_HazelDoll_Inspect"), Option("Leave", "Generic_Leave_Option"), Option("JustOk", "Generic_Ok_Option"));
        HazelPlushieController plushie = null;
        RegisterSection(DEScene.NextRoomHallway, DENextRoomSection.Hallway, (section, root) =>
        {
            plushie = Child(root, "HazelPlushie").AddComponent<HazelPlushieController>();
            plushie.gameObject.AddComponent<BoxCollider>();
            // Two units ahead of the Door spawn point (4,0,4), near enough for the interaction
            // check to pick it within 60 frames.
            plushie.transform.position = new Vector3(4, 0, 6);
            Set(plushie, "playerInteractionController", section.Player.GetComponent<PlayerInteractionController>());
        });
        StartDesktop();
        var mall = OpenMallAt(DEScene.NextRoomHallway, "Door");
        var player = Sections[DEScene.NextRoomHallway].Player;
        // Returns only once the plushie is the current interactable, so Interact reaches it.
        Assert.True(EngineLoop.RunUntil(() => ReferenceEquals(player.GetComponent<PlayerInteractionController>().GetCurrentInteractable(), plushie), 60));
        return (mall, player, plushie);
    }

    /// <summary>
    /// Interact opens the plushie's dialogue and freezes movement. Inspect restores Hazel's third
    /// conversation, after which the mall shows one option; taking it closes the conversation UI
    /// and gives movement back.
    /// </summary>
    [Fact]
    public void InteractingWithAnObjectShowsItsDialogueAndAnOptionRunsItsAction()
    {
        var (mall, player, plushie) = MallBesideHazelPlushie();
        // The press-to-interact prompt shows while the plushie is the current interactable.
        Assert.True(mall.transform.Find("pressToInteract").gameObject.activeSelf);

        Controls.MallPlayer.Interact.Trigger();
        EngineLoop.RunFrames(2);
        Assert.Contains("Arcade_HazelDoll", Label(mall));
        Assert.False(player.GetComponent<PlayerMovementController>().IsMovementEnabled());
        var options = Options(mall);
        // Each option's text is its loc key, in the order the opening line lists them.
        Assert.Equal(new[] { "Arcade_HazelDoll_Inspect", "Generic_Leave_Option" }, options.Select(Text));

        // OnPointerDown is what selects an option.
        options[0].OnPointerDown();
        EngineLoop.RunFrames(2);
        Assert.True(Saved.IsConversationAvailableForRoomie(DERoomie.Hazel, "HazelThirdDialogue"));
        Assert.Contains("Generic_RoomieConversation_Restored", Label(mall));

        Options(mall).Single().OnPointerDown();
        EngineLoop.RunFrames(2);
        Assert.False(mall.HasActiveConversation);
        Assert.False(mall.transform.Find("conversationUI").gameObject.activeSelf);
        Assert.True(player.GetComponent<PlayerMovementController>().IsMovementEnabled());
    }

    // ---- roomie unlocks ----

    // The roomie menu's "+ invite" option, then the code typed into the dialog it opens.
    private static void InviteRoomie(NextRoomWindowController mall, string code)
    {
        // The roomie menu is found even while inactive; its first option opens the input dialog.
        var roomies = mall.GetNavigationButton(DENextRoomUIMenuButtonType.Roomies).GetComponentInChildren<NextRoomOptionListController>(true);
        roomies.GetOptions()[0].OnPointerDown();
        EngineLoop.RunFrames(2);
        var dialog = Object.FindObjectOfType<InputDialogController>();
        var input = dialog.transform.Find("inputField").GetComponent<TMP_InputField>();
        input.text = code;
        input.onSubmit.Invoke(code);
        // The field is submitted with the code as Enter would, and five frames let the result
        // show.
        EngineLoop.RunFrames(5);
    }

    /// <summary>
    /// A valid code adds Nicole and tells the player with one OK option, and the roomie menu grows
    /// to two options. The same code again raises the DuplicatedRoomie notification and opens no
    /// conversation.
    /// </summary>
    [Fact]
    public void ARoomieCodeFromTheRoomieMenuAddsTheRoomieOnceAndTellsThePlayer()
    {
        EngineLoop.Reset();
        RegisterSection(DEScene.NextRoomHallway, DENextRoomSection.Hallway);
        StartDesktop();
        var mall = OpenMallAt(DEScene.NextRoomHallway, "Door");

        InviteRoomie(mall, "nicole2297");
        Assert.Contains(DERoomie.Nicole, Saved.GetAvailableRoomies());
        Assert.Contains("Generic_RoomieConversation_Restored", Label(mall));
        Assert.Equal(new[] { "Generic_Ok_Option" }, Options(mall).Select(Text));
        var roomieMenu = mall.GetNavigationButton(DENextRoomUIMenuButtonType.Roomies).GetComponentInChildren<NextRoomOptionListController>(true);
        // The menu now lists two options, the invite option and one more.
        Assert.Equal(2, roomieMenu.GetOptions().Count);
        Options(mall).Single().OnPointerDown();
        EngineLoop.RunFrames(2);

        using var warnings = new DataKit.Recorder<DENotificationEvent>(DENotificationObserver.Instance);
        InviteRoomie(mall, "nicole2297");
        Assert.Equal("OS_NextRooms_DuplicatedRoomie", Assert.Single(warnings.Received).AlertDescriptionStringId);
        Assert.False(mall.HasActiveConversation);
    }

    // ---- cutscenes ----

    [Fact]
    public void EnteringTheJanitorClosetAfterTheArtStorePuzzlePlaysTheCorpseCutscene()
    {
        EngineLoop.Reset();
        RegisterSection(DEScene.NextRoomJanitorCloset, DENextRoomSection.JanitorCloset, (section, root) =>
        {
            // A timeline of one two-second clip that makes DoorCam the live camera, registered as
            // the closet's JanitorClosetDeadBody cutscene with no wrapping, so it stops at its
            // end.
            var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
            var clip = timeline.CreateTrack<PlayableTrack>().CreateClip<SwitchActiveCameraAsset>();
            clip.duration = 2;
            Set(clip.asset, "cameraId", "DoorCam");
            var cutscenes = root.AddComponent<NextRoomsCutsceneController>();
            Set(cutscenes, "playableDirector", root.AddComponent<PlayableDirector>());
            Set(cutscenes, "nextRoomCutsceneTimelines", new Dictionary<DENextRoomCutscene, DENextRoomCutsceneTimeline>
                { [DENextRoomCutscene.JanitorClosetDeadBody] = new() { playableAsset = timeline, directorWrapMode = DirectorWrapMode.None } });
            Set(section.Controller, "sceneCutsceneController", cutscenes);
        });
        StartDesktop();
        // The art store puzzle is cleared before the mall opens, which is what makes entering the
        // closet play the cutscene.
        SaveDataManager.Instance.SetPuzzleCleared(DEPuzzleId.M_XArtStore);
        using var cutscene = new DataKit.Recorder<DENextRoomCutsceneEvent>(DENextRoomCutsceneObserver.Instance);

        OpenMallAt(DEScene.NextRoomJanitorCloset, "Door");
        var closet = Sections[DEScene.NextRoomJanitorCloset];
        var movement = closet.Player.GetComponent<PlayerMovementController>();
        // The start event is already sent by the time the mall has opened.
        Assert.Equal(NextRoomCutsceneEventType.CutsceneStart, Assert.Single(cutscene.Received).CutsceneEventType);
        EngineLoop.RunFrames(2);
        // Two frames in, the clip has switched to DoorCam and movement is off.
        Assert.Equal("DoorCam", closet.Cameras.GetActiveCameraId());
        Assert.False(movement.IsMovementEnabled());

        // Up to 300 frames for the end event; both events name the corpse cutscene, movement comes
        // back and the save records it as seen.
        Assert.True(EngineLoop.RunUntil(() => cutscene.Received.Count == 2, 300));
        Assert.Equal(NextRoomCutsceneEventType.CutsceneEnd, cutscene.Received[1].CutsceneEventType);
        Assert.All(cutscene.Received, e => Assert.Equal(DENextRoomCutscene.JanitorClosetDeadBody, e.Cutscene));
        Assert.True(movement.IsMovementEnabled());
        Assert.True(Saved.GetHasSeenCorpseCutscene());
    }

    // ---- roomies ----

    // A directory of Maximus's file system as the save folder holds it.
    private static void WriteDirectory(string id, string files = "")
    {
        // The folder for Maximus's file system under the save path, made if missing.
        var folder = Path.Combine(Application.persistentDataPath, FileSysConstants.GameDataFileSysPath, DEUser.Maximus.ToString());
        Directory.CreateDirectory(folder);
        // Writes the directory as JSON with its id, parent root and the given entries;
        // WriteDirectory("Hazel") gives Hazel.json holding an empty fileList.
        File.WriteAllText(Path.Combine(folder, id + ".json"), $"{{\"id\":\"{id}\",\"parentDirectoryID\":\"root\",\"fileList\":[{files}]}}");
    }

    /// <summary>
    /// An unlocked conversation gives Hazel the new-conversation tag. Talking plays its two lines
    /// with Hazel talking and Max listening. The last option finishes the conversation, writes a
    /// chat log note into her directory and puts the tag back to offline.
    /// </summary>
    [Fact]
    public void TalkingToARoomieWithANewConversationPlaysItAndFilesItsChatLog()
    {
        EngineLoop.Reset();
        // Hazel's dialogue file: a default line, and the third conversation with two lines and a
        // conversation date.
        ShipDialogues(FileSysConstants.RoomiesDialoguePath, "Hazel", Line("HazelDefaultDialogue"),
            new DENextRoomsDialogue { dialogueId = "HazelThirdDialogue", dialogueLocKeys = new[] { "Hazel_Third_1", "Hazel_Third_2" }, roomieConversationDate = "05-14-98" });
        HazelNPCController hazel = null;
        RegisterSection(DEScene.HazelRoom, DENextRoomSection.HazelRoom, (section, root) =>
        {
            hazel = Child(root, "Hazel").AddComponent<HazelNPCController>();
            hazel.gameObject.AddComponent<BoxCollider>();
            hazel.transform.position = new Vector3(4, 0, 6);
            Set(hazel, "roomie", DERoomie.Hazel);
            var tag = Child(hazel.gameObject, "NameTag").AddComponent<RoomieNameTagController>();
            Set(tag, "spriteRenderer", tag.gameObject.AddComponent<SpriteRenderer>());
            Set(tag, "offlineSprite", NewSprite());
            Set(tag, "newConversationSprite", NewSprite());
            Set(hazel, "tagController", tag);
            Set(hazel, "playerInteractionController", section.Player.GetComponent<PlayerInteractionController>());
            Set(hazel, "conversationTransform", root.transform.Find("RoomEntranceEnd"));
            Set(hazel, "playerAnimationController", section.Player.GetComponent<NextRoomsCharacterAnimationController>());
            var talking = hazel.gameObject.AddComponent<NextRoomsCharacterAnimationController>();
            Set(talking, "playerAnimator", hazel.gameObject.AddComponent<Animator>());
            Set(hazel, "animationController", talking);
            // Wire is called after every field is set.
            Wire(hazel);
        });
        StartDesktop();
        // chatlogs holds a Hazel folder entry, and the Hazel directory starts empty, so the
        // finished conversation's log is its only file.
        WriteDirectory("chatlogs", "{\"filename\":\"Hazel\",\"type\":\".folder\",\"parentDirectoryID\":\"chatlogs\",\"data\":{}}");
        WriteDirectory("Hazel");
        LocalizationSettings.RegisterString(LocalizationSettings.DefaultLocaleCode, "nextrooms_dialogues", "RoomieName_Hazel", "Hazel");
        // Unlocking before the mall opens is what shows the new-conversation sprite on load.
        Saved.UnlockConversationForRoomie(DERoomie.Hazel, "HazelThirdDialogue");
        var mall = OpenMallAt(DEScene.HazelRoom, "Door");
        var room = Sections[DEScene.HazelRoom];
        var tagSprite = hazel.GetComponentInChildren<SpriteRenderer>();
        Assert.Same(Get<Sprite>(hazel.GetComponentInChildren<RoomieNameTagController>(), "newConversationSprite"), tagSprite.sprite);
        Assert.True(EngineLoop.RunUntil(() => ReferenceEquals(room.Player.GetComponent<PlayerInteractionController>().GetCurrentInteractable(), hazel), 60));

        Controls.MallPlayer.Interact.Trigger();
        EngineLoop.RunFrames(2);
        Assert.Equal("Hazel_Third_1", Label(mall));
        // The talk moves the player to conversationTransform, the origin.
        Assert.Equal(Vector3.zero, room.Player.transform.position);
        // Her line: she talks, Max listens.
        Assert.True(hazel.GetComponent<Animator>().GetBool("Talk"));
        Assert.True(room.Player.GetComponent<Animator>().GetBool("Listen"));
        Options(mall).Single().OnPointerDown();
        EngineLoop.RunFrames(2);
        Assert.Equal("Hazel_Third_2", Label(mall));
        // Mid conversation it is not yet finished.
        Assert.False(Saved.IsRoomieConversationFinished(DERoomie.Hazel, "HazelThirdDialogue"));

        Options(mall).Single().OnPointerDown();
        // The last option finishes it; the loop polls Hazel's directory through FileIO until the
        // chat log is there.
        Assert.True(EngineLoop.RunUntil(() => Run(FileIO.ReadDirectoryFromIDAsync("Hazel")).fileList.Count == 1, 120));
        Assert.True(Saved.IsRoomieConversationFinished(DERoomie.Hazel, "HazelThirdDialogue"));
        Assert.Empty(Saved.GetAvailableConversationsByRoomie(DERoomie.Hazel));
        var chatLog = Assert.Single(Run(FileIO.ReadDirectoryFromIDAsync("Hazel")).fileList);
        // The log is a note with each line followed by a newline, in order.
        Assert.Equal("Hazel_Third_1\nHazel_Third_2\n", Assert.IsType<DENotepage>(chatLog.data).text);
        Assert.False(mall.HasActiveConversation);
        // No conversation left, so the tag is back on the offline sprite.
        Assert.Same(Get<Sprite>(hazel.GetComponentInChildren<RoomieNameTagController>(), "offlineSprite"), tagSprite.sprite);
        Assert.True(room.Player.GetComponent<PlayerMovementController>().IsMovementEnabled());
    }

    // ---- sections: the time maze ----

    // Which way each of the maze's four doors faces at each hour the clock can show (TimeMazeController.HourShifts).
    private static readonly Dictionary<int, TimeMazeDirection[]> DoorsAt = new()
    {
        [3] = new[] { TimeMazeDirection.West, TimeMazeDirection.South, TimeMazeDirection.East, TimeMazeDirection.North },
        [9] = new[] { TimeMazeDirection.East, TimeMazeDirection.North, TimeMazeDirection.West, TimeMazeDirection.South },
        [6] = new[] { TimeMazeDirection.South, TimeMazeDirection.East, TimeMazeDirection.North, TimeMazeDirection.West },
    };

    private static TimeMazeTriggerZone[] TimeMaze(params string[] paths)
    {
        // No paths given means the single correct path North-East.
        if (paths.Length == 0) paths = new[] { "North-East" };
        var doors = new TimeMazeTriggerZone[4];
        RegisterSection(DEScene.NextRoomTimeMaze, DENextRoomSection.TimeMaze, (section, root) =>
        {
            var movement = section.Player.GetComponent<PlayerMovementController>();
            var maze = root.AddComponent<TimeMazeController>();
            // doors[0..3] start facing North, West, South and East; DoorsAt lists their facing at
            // 3, 9 and 6 o'clock in the same order, so at 3 doors[2] faces East.
            var facing = new[] { TimeMazeDirection.North, TimeMazeDirection.West, TimeMazeDirection.South, TimeMazeDirection.East };
            for (var i = 0; i < 4; i++)
            {
                doors[i] = Child(root, facing[i] + "Door").AddComponent<TimeMazeTriggerZone>();
                Set(doors[i], "initialDirection", facing[i]);
                Set(doors[i], "timeMazeController", maze);
                Set(doors[i], "exitPointTransform", root.transform.Find("RoomEntranceStart"));
                Set(doors[i], "playerMovementController", movement);
            }
            // Every correct path leads to the art store.
            Set(maze, "correctPaths", paths.ToHashSet());
            Set(maze, "pathToScene", paths.ToDictionary(p => p, _ => DEScene.NextRoomArtStore));
            Set(maze, "southEntranceSpawnPoint", root.transform.Find("RoomEntranceStart"));
            Set(maze, "southEntranceEndWalkingPoint", root.transform.Find("RoomEntranceEnd"));
            // A wrong route returns the player to LogInSpawnPoint, (-4,0,0).
            Set(maze, "wrongPathTransform", root.transform.Find("LogInSpawnPoint"));
            Set(maze, "playerMovementController", movement);
            Set(maze, "playerAnimationController", section.Player.GetComponent<NextRoomsCharacterAnimationController>());
            Set(maze, "triggerZones", doors.ToList());
            Wire(maze);
        });
        // The array fills when the maze scene is built, so its doors can be used only once the
        // mall has opened there.
        return doors;
    }

    /// <summary>
    /// The taskbar's clock, which the maze overrides.
    /// </summary>
    private static ClockDisplay TaskbarClock() => Object.FindObjectOfType<ClockDisplay>();

    /// <summary>
    /// Walks through a door as a trigger entry by the player's CharacterController.
    /// </summary>
    private static void WalkThrough(TimeMazeTriggerZone door) =>
        Message(door, "OnTriggerEnter", Sections[DEScene.NextRoomTimeMaze].Player.GetComponent<CharacterController>());

    /// <summary>
    /// Entering sets the clock to 12:30. The North door turns it to 3:45, 9:15 or 6:00, which turns
    /// the doors, and the door that then faces East finishes North-East, loads the art store and
    /// ends the override.
    /// </summary>
    [Fact]
    public void TheTimeMazeTurnsTheClockAndTheDoorFacingTheRightWayLeadsOut()
    {
        EngineLoop.Reset();
        var doors = TimeMaze();
        RegisterSection(DEScene.NextRoomArtStore, DENextRoomSection.ArtStore);
        StartDesktop();
        var clock = TaskbarClock();
        OpenMallAt(DEScene.NextRoomTimeMaze, "Door");
        Assert.True(EngineLoop.RunUntil(() => !clock.IsAnimating, 120));
        Assert.Equal((12, 30), (clock.OverridenDateTime.Hour, clock.OverridenDateTime.Minute));
        Assert.True(Saved.HasVisitedSection(DENextRoomSection.TimeMaze));

        WalkThrough(doors[0]);
        // The hour shown picks the minute expected: 3 with 45, 9 with 15, 6 with 0.
        Assert.True(EngineLoop.RunUntil(() => clock.OverridenDateTime.Hour != 12 && !clock.IsAnimating, 300));
        var hour = clock.OverridenDateTime.Hour;
        Assert.Equal(new Dictionary<int, int> { [3] = 45, [9] = 15, [6] = 0 }[hour], clock.OverridenDateTime.Minute);
        // Movement returns once the maze has turned, so the next door can be walked through.
        Assert.True(EngineLoop.RunUntil(() => Sections[DEScene.NextRoomTimeMaze].Player.GetComponent<PlayerMovementController>().IsMovementEnabled(), 600));

        // DoorsAt finds which door faces East at that hour.
        WalkThrough(doors[Array.IndexOf(DoorsAt[hour], TimeMazeDirection.East)]);
        Assert.True(EngineLoop.RunUntil(() => IsLoaded(DEScene.NextRoomArtStore) && !IsLoaded(DEScene.NextRoomTimeMaze), 600));
        Assert.False(clock.IsTimeOverriden);
    }

    // ---- persistence ----

    private static string SavedFile()
    {
        // The save file's text, or "" while it is missing or can't be read, so a wait can keep
        // polling it.
        try { return File.ReadAllText(Path.Combine(Application.persistentDataPath, FileSysConstants.SaveDataPath, FileSysConstants.SaveDataFileID + ".json")); }
        catch (IOException) { return ""; }
    }

    /// <summary>
    /// Roomies, conversations, interactable states, arcade tickets and the MineSniffer board are
    /// written, the engine restarts, and a new load brings back only what the file holds.
    /// </summary>
    [Fact]
    public void TheMallsProgressIsSavedAndComesBackAfterARestart()
    {
        EngineLoop.Reset();
        LoadSave();
        Saved.AddAvailableRoomie(DERoomie.Hazel);
        // The second add of Hazel is a duplicate, and she is kept once.
        Saved.AddAvailableRoomie(DERoomie.Hazel);
        Saved.UnlockConversationForRoomie(DERoomie.Hazel, "HazelSecondDialogue");
        Saved.UnlockConversationForRoomie(DERoomie.Hazel, "HazelThirdDialogue");
        Saved.FinishConversation(DERoomie.Hazel, "HazelSecondDialogue");
        Saved.SetInteractableState("XArtStore_MagicKey", "XArtStore_MagicKey_picked");
        Saved.AddArcadeTickets(30);
        // Tickets add up: 30 + 12 = 42.
        Saved.AddArcadeTickets(12);
        Saved.AddNewMineSnifferLeaderboardEntry("MAX", 900);
        // The file is not written by the time these calls return, so the test waits, with a large
        // frame limit, for it to hold the MineSniffer board before restarting.
        Assert.True(EngineLoop.RunUntil(() => SavedFile().Contains("MineSnifferLeaderboards"), 100000));

        EngineLoop.Reset();
        LoadSave();

        Assert.Equal(new[] { DERoomie.Hazel }, Saved.GetAvailableRoomies());
        Assert.Equal(new[] { "HazelThirdDialogue" }, Saved.GetAvailableConversationsByRoomie(DERoomie.Hazel));
        Assert.True(Saved.IsRoomieConversationFinished(DERoomie.Hazel, "HazelSecondDialogue"));
        Assert.False(Saved.IsRoomieConversationFinished(DERoomie.Hazel, "HazelThirdDialogue"));
        Assert.Equal("XArtStore_MagicKey_picked", Saved.GetInteractableState("XArtStore_MagicKey"));
        // An interactable never set reads as default.
        Assert.Equal("default", Saved.GetInteractableState("XArtStore_Canvas"));
        Assert.Equal(42, Saved.GetCurrentArcadeTickets());
        var entry = Assert.Single(Saved.GetMineSnifferLeaderboards());
        Assert.Equal(("MAX", 900), (entry.gamertag, entry.score));
    }

    /// <summary>
    /// In Guppy's mode a navigation update does not overwrite the saved place, so the arcade stays.
    /// </summary>
    [Fact]
    public void InGuppysNextRoomsTheSavedPlaceInTheMallStaysPut()
    {
        EngineLoop.Reset();
        LoadSave();
        Saved.UpdateNavigationData(new DENextRoomsNavigationData(DEScene.NextRoomArcade, DENextRoomSection.Arcade, "RoomCam", "Door"));
        Saved.SetIsGuppyNextRoomsModeOn(true);

        Saved.UpdateNavigationData(new DENextRoomsNavigationData(DEScene.GuppyMaxRoom, DENextRoomSection.GuppyMaxRoom, "RoomCam", "Door"));

        Assert.Equal(DEScene.NextRoomArcade, Saved.GetNavigationData().startingScene);
    }

    // ---- rules the jobs rest on ----

    [Fact]
    public void ASceneAskedForWhileAnotherIsLoadingIsIgnored()
    {
        // The door starts loading the pet store and, in the same frame, the floor menu asks for
        // the second floor; that request is dropped, and once the pet store is in, the menu works
        // again.
        EngineLoop.Reset();
        NextRoomVolumeSceneLoader door = null;
        RegisterSection(DEScene.NextRoomHallway, DENextRoomSection.Hallway, (section, root) =>
        {
            door = Child(root, "ToPetStore").AddComponent<NextRoomVolumeSceneLoader>();
            Set(door, "sceneToGo", DEScene.NextRoomPetStore);
            Set(door, "desiredSpawnPoint", "Door");
            Set(door, "nextRoomExitPoint", root.transform.Find("RoomEntranceStart"));
            Set(door, "playerMovementController", section.Player.GetComponent<PlayerMovementController>());
        });
        RegisterSection(DEScene.NextRoomPetStore, DENextRoomSection.PetStore);
        RegisterSection(DEScene.NextRoomsMallSecondFloor, DENextRoomSection.MallSecondFloor);
        StartDesktop();
        // Unlocking the second floor gives the floor menu its single option.
        Saved.AddUnlockedUISection(DENextRoomSection.MallSecondFloor);
        var mall = OpenMallAt(DEScene.NextRoomHallway, "Door");
        var floorMenu = mall.GetNavigationButton(DENextRoomUIMenuButtonType.Floors).GetComponentInChildren<NextRoomOptionListController>(true);
        var secondFloor = Assert.Single(floorMenu.GetOptions());

        Message(door, "OnTriggerEnter", Sections[DEScene.NextRoomHallway].Player.GetComponent<CharacterController>());
        secondFloor.OnPointerDown();
        Assert.True(EngineLoop.RunUntil(() => Saved.GetNavigationData().startingScene == DEScene.NextRoomPetStore, 900));
        EngineLoop.RunFrames(120);
        Assert.Equal(DEScene.NextRoomPetStore, mall.CurrentActiveNextRoomScene);
        Assert.False(IsLoaded(DEScene.NextRoomsMallSecondFloor));

        // Once there, the floor menu takes the player on.
        floorMenu.GetOptions().Single().OnPointerDown();
        Assert.True(EngineLoop.RunUntil(() => IsLoaded(DEScene.NextRoomsMallSecondFloor) && !IsLoaded(DEScene.NextRoomPetStore), 900));
    }

    /// <summary>
    /// With Kamarena available and the VHS store cleared, entering a room unlocks her
    /// VhsStoreEndConversation with a notice; a later scene-loaded event for the same room gives
    /// movement back with no second notice.
    /// </summary>
    [Fact]
    public void AClearedStoreUnlocksItsRoomiesNextConversationOnEnteringARoomOnlyOnce()
    {
        EngineLoop.Reset();
        RegisterSection(DEScene.NextRoomHallway, DENextRoomSection.Hallway);
        StartDesktop();
        Saved.AddAvailableRoomie(DERoomie.Kamarena);
        SaveDataManager.Instance.SetPuzzleCleared(DEPuzzleId.M_XVhsStore);

        var mall = OpenMallAt(DEScene.NextRoomHallway, "Door");
        EngineLoop.RunFrames(5);
        Assert.True(Saved.IsConversationAvailableForRoomie(DERoomie.Kamarena, "VhsStoreEndConversation"));
        Assert.Contains("Generic_RoomieConversation_Restored", Label(mall));
        Options(mall).Single().OnPointerDown();
        EngineLoop.RunFrames(2);
        Assert.False(mall.HasActiveConversation);

        // A scene-loaded event sent directly for the hallway at Door.
        DEMallEvent.Sender.SendNextRoomSceneLoadedEvent("NR_UI_Button", DEScene.NextRoomHallway, "Door");
        Assert.True(EngineLoop.RunUntil(() => Sections[DEScene.NextRoomHallway].Player.GetComponent<PlayerMovementController>().IsMovementEnabled(), 900));
        Assert.False(mall.HasActiveConversation);
    }

    /// <summary>
    /// Escape ends a conversation the way its Leave option does: Inspect's action never runs, so
    /// Hazel gets no conversation. Interact right after is ignored and works again twenty frames
    /// later.
    /// </summary>
    [Fact]
    public void EscapeLeavesAConversationByItsLeaveOptionAndInteractWaitsAMomentAfter()
    {
        var (mall, player, plushie) = MallBesideHazelPlushie();
        Controls.MallPlayer.Interact.Trigger();
        EngineLoop.RunFrames(2);
        Assert.True(mall.HasActiveConversation);

        Controls.Mall.Escape.Trigger();
        EngineLoop.RunFrames(2);
        Assert.False(mall.HasActiveConversation);
        Assert.True(player.GetComponent<PlayerMovementController>().IsMovementEnabled());
        Assert.Empty(Saved.GetAvailableConversationsByRoomie(DERoomie.Hazel));

        Assert.True(EngineLoop.RunUntil(() => ReferenceEquals(player.GetComponent<PlayerInteractionController>().GetCurrentInteractable(), plushie), 60));
        Controls.MallPlayer.Interact.Trigger();
        EngineLoop.RunFrames(2);
        Assert.False(mall.HasActiveConversation);
        EngineLoop.RunFrames(20);
        Controls.MallPlayer.Interact.Trigger();
        EngineLoop.RunFrames(2);
        Assert.True(mall.HasActiveConversation);
    }

    /// <summary>
    /// A second window taking focus stops mall input, so the avatar stays put; focusing the mall
    /// window again lets the same input move it.
    /// </summary>
    [Fact]
    public void LosingFocusStopsTheAvatarAndFocusingTheMallAgainGivesControlBack()
    {
        EngineLoop.Reset();
        RegisterSection(DEScene.NextRoomHallway, DENextRoomSection.Hallway);
        StartDesktop();
        var mall = OpenMallAt(DEScene.NextRoomHallway, "Door");
        var player = Sections[DEScene.NextRoomHallway].Player.transform;

        // Spawning an input dialog takes focus from the mall.
        Run(WindowSpawnerController.SpawnWindow(new WindowRecipe(DESoftwareType.InputDialog)));
        Controls.MallPlayer.PlayerMovement.Press(new Vector2(0, 1));
        EngineLoop.RunFrames(10);
        Controls.MallPlayer.PlayerMovement.Release();
        Assert.Equal(new Vector3(4, 0, 4), player.position);

        mall.GetComponent<WindowController>().FocusWindow();
        Controls.MallPlayer.PlayerMovement.Press(new Vector2(0, 1));
        EngineLoop.RunFrames(10);
        Controls.MallPlayer.PlayerMovement.Release();
        // Ten frames at speed 2 move the avatar past z 4.2 from 4.
        Assert.True(player.position.z > 4.2f);
    }

    /// <summary>
    /// From the start, the West door isn't the first step of North-East: the player goes back to
    /// (-4,0,0) with the clock still at 12:30, and movement stays off until Interact. The door
    /// facing South at the start, doors[2], leaves the maze for the hallway and ends the clock
    /// override.
    /// </summary>
    [Fact]
    public void AWrongMazeDoorStartsTheMazeOverAndTheSouthDoorFromTheStartLeavesIt()
    {
        EngineLoop.Reset();
        var doors = TimeMaze();
        RegisterSection(DEScene.NextRoomHallway, DENextRoomSection.Hallway);
        StartDesktop();
        var clock = TaskbarClock();
        OpenMallAt(DEScene.NextRoomTimeMaze, "Door");
        var maze = Sections[DEScene.NextRoomTimeMaze];
        var movement = maze.Player.GetComponent<PlayerMovementController>();

        WalkThrough(doors[1]);
        Assert.True(EngineLoop.RunUntil(() => maze.Player.transform.position == new Vector3(-4, 0, 0), 300));
        Assert.Equal((12, 30), (clock.OverridenDateTime.Hour, clock.OverridenDateTime.Minute));
        EngineLoop.RunFrames(30);
        Assert.False(movement.IsMovementEnabled());
        Controls.MallPlayer.Interact.Trigger();
        Assert.True(EngineLoop.RunUntil(movement.IsMovementEnabled, 180));

        WalkThrough(doors[2]);
        Assert.True(EngineLoop.RunUntil(() => IsLoaded(DEScene.NextRoomHallway) && !IsLoaded(DEScene.NextRoomTimeMaze), 600));
        Assert.False(clock.IsTimeOverriden);
    }

    /// <summary>
    /// Correct paths are North-East and West-South. North then South ends on South like West-South
    /// but is not a correct path, so the player is sent to (-4,0,0), the clock goes back to 12 and
    /// the art store doesn't load.
    /// </summary>
    [Fact]
    public void ARouteThatEndsLikeAnotherCorrectPathIsStillAWrongWay()
    {
        EngineLoop.Reset();
        var doors = TimeMaze("North-East", "West-South");
        RegisterSection(DEScene.NextRoomArtStore, DENextRoomSection.ArtStore);
        StartDesktop();
        var clock = TaskbarClock();
        OpenMallAt(DEScene.NextRoomTimeMaze, "Door");
        var maze = Sections[DEScene.NextRoomTimeMaze];

        WalkThrough(doors[0]);
        Assert.True(EngineLoop.RunUntil(() => clock.OverridenDateTime.Hour != 12 && !clock.IsAnimating, 300));
        var hour = clock.OverridenDateTime.Hour;
        Assert.True(EngineLoop.RunUntil(() => maze.Player.GetComponent<PlayerMovementController>().IsMovementEnabled(), 600));

        WalkThrough(doors[Array.IndexOf(DoorsAt[hour], TimeMazeDirection.South)]);
        Assert.True(EngineLoop.RunUntil(() => maze.Player.transform.position == new Vector3(-4, 0, 0), 300));
        Assert.True(EngineLoop.RunUntil(() => !clock.IsAnimating && clock.OverridenDateTime.Hour == 12, 300));
        Assert.False(IsLoaded(DEScene.NextRoomArtStore));
    }

    // ---- inventory ----

    [Fact]
    public void TheInventoryButtonOpensTheInventoryFolderBesideTheMall()
    {
        // The inventory button opens a FileExplorer window on the inventory, tied to the Mall
        // window and focused, listing the one file shipped there.
        EngineLoop.Reset();
        RegisterSection(DEScene.NextRoomHallway, DENextRoomSection.Hallway);
        StartDesktop();
        var mall = OpenMallAt(DEScene.NextRoomHallway, "Door");
        var inventoryButton = mall.GetNavigationButton(DENextRoomUIMenuButtonType.Inventory);

        ((UnityEngine.UI.Button)Get<UnityEngine.UI.Selectable>(inventoryButton, "selectableComponent")).onClick.Invoke();
        // Waits for the mall to hold the inventory window.
        Assert.True(EngineLoop.RunUntil(() => mall.GetInventoryInstance(), 300));
        var inventory = mall.GetInventoryInstance();
        // Up to 300 frames for the icon layout to show its one entry.
        Assert.True(EngineLoop.RunUntil(() => inventory.transform.Find("iconLayout").childCount == 1, 300));
        Assert.Equal(new[] { "CopperBox_Installer" },
            inventory.GetComponent<FileExplorerController>().SelectableFiles.Select(f => f.GetSelectableFileDEFile().filename));
        // DependsOnWindow is Mall, tying the explorer to the mall window.
        Assert.Equal((DESoftwareType.FileExplorer, DESoftwareType.Mall), (inventory.softwareType, inventory.DependsOnWindow));
        Assert.Same(inventory, DEWindowManager.Instance.GetCurrentFocusedWindow());
    }
}
