/*
 * Runs the Tower program inside a booted admin desktop. Rooms, commands, parameters and
 * interactables are built in code and their private fields are set by reflection. OpenTower boots
 * the desktop and spawns the tower window. It registers a section scene, lets the caller wire the
 * window and add scene objects, then waits for SetupTower. The tests act through typed terminal
 * input, the turn and command buttons, or the interactable listener. They step the engine loop
 * until the navigation controller or the persistence repository shows the expected state, then
 * check terminal output, camera angles and animator flags.
 */
using System.Reflection;
using Audio;
using Cinemachine;
using Cysharp.Threading.Tasks;
using DEInput;
using Program;
using Program.RenderTextureSoftware;
using Program.Terminal;
using Program.Terminal.InputPrompt;
using Program.Terminal.Tower;
using Program.Tower;
using Program.Tower.Interactables;
using Program.Tower.Interactables.ChessRoom;
using Program.Tower.Interactables.Outside;
using Program.Tower.Navigation;
using Program.Tower.UI;
using Progress;
using Progress.Actions.Tower;
using Progress.Actions.Tower.CommandActions.RoomNavigation;
using Progress.SaveData;
using Progress.SaveData.Tower;
using SODefinitions.Puzzle;
using SODefinitions.TerminalSO;
using SODefinitions.Tower;
using StartBIOS;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Windows;
using Xunit;
using static Host.SceneParts;
using static Host.BootScene;
using Host;

namespace Tests;

// The Tower window as DEInitTowerAction spawns it (window, terminal, beacon, navigation, controller) over a section scene of blank rooms.
public class TowerTests
{
    /// <summary>
    /// The same name goes into the prefab's section list and into SceneManager.RegisterScene, which
    /// ties the window's first floor to the scene built in OpenTower.
    /// </summary>
    private const string SectionScene = "TowerF1Section";

    /// <summary>
    /// Handles that OpenTower returns. Interactables and Registries are the same dictionary objects
    /// handed to the TowerSceneController, so entries that buildScene adds later are the ones the
    /// scene sees.
    /// </summary>
    private sealed class Tower
    {
        public TowerController Controller;
        public TMP_InputField Input;
        public TowerIconButtonController Left, Right, Forward;
        public Transform CommandButtons;
        public TerminalTowerBeacon Beacon;
        public readonly Dictionary<DETowerRoomName, List<TowerInteractableController>> Interactables = new();
        public readonly Dictionary<DETowerRoomName, TowerNodeTransformRegistry> Registries = new();
        public CinemachineVirtualCamera Camera;
    }

    /// <summary>
    /// Steps the engine until the task leaves Pending, failing after 600 tries. A faulted or
    /// canceled task also ends the wait, so this checks that the task finished, not that it
    /// succeeded.
    /// </summary>
    private static void Run(UniTask task) => Assert.True(EngineLoop.RunUntil(() => task.Status != UniTaskStatus.Pending, 600));

    /// <summary>
    /// The command's typed word is word, and its empty- and wrong-argument output ids are
    /// CMD_&lt;word&gt;_empty and CMD_&lt;word&gt;_wrong. So "go" with an unknown argument prints
    /// CMD_go_wrong, as the first test asserts.
    /// </summary>
    private static TerminalCommandSO Command(TerminalCommandType type, string word)
    {
        var command = ScriptableObject.CreateInstance<TerminalCommandSO>();
        command.commandType = type;
        command.cmdStringLocId = word;
        command.topBarPrefixLocID = word.ToUpper();
        command.emptyArgumentOutputID = "CMD_" + word + "_empty";
        command.wrongArgumentOutputID = "CMD_" + word + "_wrong";
        return command;
    }

    /// <summary>
    /// outputs maps each command type to the output id that the parameter prints, and actions maps
    /// it to the container it runs. actions may be left null for a parameter that only prints.
    /// </summary>
    private static TerminalParameterSO Parameter(string id, Dictionary<TerminalCommandType, string> outputs,
        Dictionary<TerminalCommandType, ActionContainer> actions = null)
    {
        var parameter = ScriptableObject.CreateInstance<TerminalParameterSO>();
        parameter.parameterID = id;
        parameter.CommandOutputs = outputs;
        parameter.CommandActions = actions;
        return parameter;
    }

    /// <summary>
    /// One facing of a node. Both turn types are Turn90, and left and right control whether the
    /// matching turn button is usable from this facing, as the turn test shows for West.
    /// </summary>
    private static DETowerNodePosition Position(DETowerDirection facing, bool left = false, bool right = false)
    {
        var position = new DETowerNodePosition();
        Set(position, "facingDirection", facing);
        Set(position, "canTurnLeft", left);
        Set(position, "leftTurnType", DETowerTurnType.Turn90);
        Set(position, "canTurnRight", right);
        Set(position, "rightTurnType", DETowerTurnType.Turn90);
        return position;
    }

    /// <summary>
    /// A node holding its facings in the order given; navigation states and TowerNodeTransform
    /// entries refer to it by id.
    /// </summary>
    private static DETowerNode Node(string id, params DETowerNodePosition[] positions)
    {
        var node = new DETowerNode();
        Set(node, "nodeId", id);
        Set(node, "positions", positions.ToList());
        return node;
    }

    /// <summary>
    /// A first-floor room with a single node, which is also its start, facing North. The
    /// adjacent-room and transition dictionaries start empty, so tests fill them after creation, as
    /// with hall.AdjacentRooms.
    /// </summary>
    private static DETowerRoomSO Room(DETowerRoomName name, List<TerminalCommandSO> commands, DETowerNode node,
        List<TowerInteractableSO> interactables = null)
    {
        var room = ScriptableObject.CreateInstance<DETowerRoomSO>();
        Set(room, "roomName", name);
        Set(room, "section", DETowerSection.FirstFloor);
        Set(room, "availableCommands", commands);
        Set(room, "interactables", interactables ?? new List<TowerInteractableSO>());
        Set(room, "adjacentRooms", new Dictionary<string, DETowerRoomSO>());
        Set(room, "roomTransitionPositions", new Dictionary<DETowerRoomName, DETowerNavigationState>());
        Set(room, "navigationNodes", new List<DETowerNode> { node });
        Set(room, "startingNodeId", node.NodeId);
        Set(room, "startingDirection", DETowerDirection.North);
        return room;
    }

    /// <summary>
    /// Reads a private instance field by name. The field must exist on the runtime type, or
    /// GetField returns null and the GetValue call throws.
    /// </summary>
    private static T Get<T>(object obj, string field) => (T)obj.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(obj);

    /// <summary>Admin's desktop (the host's), the tower window (wired further by <paramref name="wire"/>) and a section scene holding the rooms
    /// (and what <paramref name="buildScene"/> adds); then SetupTower, which enters the first room.</summary>
    private static Tower OpenTower(DETowerRoomSO[] rooms, Action<Tower> wire = null, Action<Tower, GameObject> buildScene = null)
    {
        // A new temporary folder is set as UNITY_PERSISTENT_DATA_PATH before the reset and the
        // boot, so each tower opens on its own data folder.
        var dataPath = Directory.CreateTempSubdirectory("tower-tests-").FullName;
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dataPath);
        EngineLoop.Reset();
        // Right after the boot, the tower repository's cache is cleared, so no earlier test's
        // tower state is read.
        Assert.True(Boot(OS.DEScene.AdminDesktop));
        ((IChapterPersistenceRepository)TowerPersistenceRepository.Instance).ClearCache();
        // The prefab's section list is replaced with a single entry that maps the first floor to
        // SectionScene.
        Set(WindowPrefabs.Of<TowerSceneNavigationController>(DESoftwareType.Tower), "AlltowerSections",
            new List<DETowerScene> { new() { sectionId = DETowerSection.FirstFloor, sceneName = SectionScene } });
        // Blocks on the spawn task to get the window; the terminal's input field is a private
        // field of TerminalController, read by name.
        var window = WindowSpawnerController.SpawnWindow(new WindowRecipe(DESoftwareType.Tower, "soft_Tower", WindowSpawningType.Centered)).GetAwaiter().GetResult();
        var tower = new Tower
        {
            Controller = window.GetComponent<TowerController>(),
            Input = Get<TMP_InputField>(window.GetComponent<TerminalController>(), "inputFieldText"),
            Beacon = window.GetComponent<TerminalTowerBeacon>(),
        };
        // The turn buttons, the forward button and the command-button container are private fields
        // of TowerController, read by name.
        tower.Left = Get<TowerIconButtonController>(tower.Controller, "turnLeftButton");
        tower.Right = Get<TowerIconButtonController>(tower.Controller, "turnRightButton");
        tower.Forward = Get<TowerIconButtonController>(tower.Controller, "forwardButton");
        tower.CommandButtons = Get<Transform>(tower.Controller, "commandButtonContainer");

        // An empty list exists for every room before the scene loads, so buildScene can add its
        // controllers under the right room.
        foreach (var room in rooms)
        {
            tower.Interactables[room.RoomName] = new List<TowerInteractableController>();
        }
        // The builder runs when the scene is loaded. It makes a render camera with a
        // CinemachineBrain, a main virtual camera registered under the id "main", and one node
        // registry per room named after the room. It then adds a TowerSceneController wired to all
        // of them.
        SceneManager.RegisterScene(SectionScene, _ =>
        {
            var section = new GameObject("TowerSection");
            var brain = Part<CinemachineBrain>(section.transform.gameObject, "RenderCamera");
            brain.gameObject.AddComponent<Camera>();
            tower.Camera = Part<CinemachineVirtualCamera>(section.transform.gameObject, "MainCamera");
            foreach (var room in rooms)
            {
                tower.Registries[room.RoomName] = Part<TowerNodeTransformRegistry>(section.transform.gameObject, room.RoomName + "Nodes");
            }
            var sceneController = section.AddComponent<TowerSceneController>();
            Set(sceneController, "currentTowerSection", DETowerSection.FirstFloor);
            Set(sceneController, "cinemachineBrain", brain);
            Set(sceneController, "rootCameraId", "main");
            // The first room in the array is the one the tower starts in.
            Set(sceneController, "initialTowerRoom", rooms[0]);
            Set(sceneController, "towerSceneCameras", new Dictionary<string, CinemachineVirtualCamera> { ["main"] = tower.Camera });
            Set(sceneController, "interactableControllersPerRoom", tower.Interactables);
            Set(sceneController, "roomNodeRegistryDictionary", tower.Registries);
            // Runs last, so a test's extra objects can use the registries and the camera already
            // made.
            buildScene?.Invoke(tower, section);
        });
        // wire runs before the first step and before SetupTower, so beacon parameters or saved
        // state set there are already in place when the first room is entered.
        wire?.Invoke(tower);
        EngineLoop.Step();

        // Waits for SetupTower, then three more frames before the test starts to act.
        Run(tower.Controller.SetupTower(DETowerSection.FirstFloor));
        EngineLoop.RunFrames(3);
        return tower;
    }

    /// <summary>
    /// An interactable with one state, "default", whose parameter is also its default terminal
    /// parameter; parameterLocId reuses the parameter's id.
    /// </summary>
    private static TowerInteractableSO Interactable(string id, TerminalParameterSO parameter)
    {
        var interactable = ScriptableObject.CreateInstance<TowerInteractableSO>();
        interactable.interactableID = id;
        interactable.parameterLocId = parameter.parameterID;
        interactable.interactableStates = new List<TowerInteractableState> { new() { stateID = "default", stateParameter = parameter } };
        Set(interactable, "defaultTerminalParameterSO", parameter);
        return interactable;
    }

    /// <summary>
    /// Actions wrapped in a fresh ActionContainer, the form that a parameter's CommandActions take.
    /// </summary>
    private static ActionContainer Actions(params DEAction[] actions)
    {
        var container = ScriptableObject.CreateInstance<ActionContainer>();
        container.actions.AddRange(actions);
        return container;
    }

    /// <summary>
    /// Sets a private field and returns the object, so an action can be configured inline inside a
    /// dictionary initializer.
    /// </summary>
    private static T WithField<T>(T obj, string field, object value)
    {
        Set(obj, field, value);
        return obj;
    }

    /// <summary>
    /// The Unity Button behind an icon controller. Tests read its interactable flag and invoke
    /// onClick to stand in for a player's click.
    /// </summary>
    private static Button ButtonOf(TowerIconButtonController icon) =>
        (Button)typeof(TowerIconButtonController).GetField("button", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(icon);

    /// <summary>
    /// Text of the last TerminalOutputController under the window, or null when there is no output
    /// yet.
    /// </summary>
    private static string LastTerminalOutput(Tower tower) =>
        tower.Controller.GetComponentsInChildren<TerminalOutputController>().LastOrDefault()?
            .transform.Find("Output").GetComponent<TMP_Text>().text;

    [Fact]
    public void TypedGoCommandMovesTheTowerToTheAdjacentRoom()
    {
        var go = Command(TerminalCommandType.Go, "go");
        var north = Parameter("north", new() { [TerminalCommandType.Go] = "GO_north" },
            new() { [TerminalCommandType.Go] = Actions(WithField(new DETowerNavigateToRoomAction(), "direction", "north")) });
        var hall = Room(DETowerRoomName.F1MainHall, new List<TerminalCommandSO> { go }, Node("hall", Position(DETowerDirection.North)));
        var orbRoom = Room(DETowerRoomName.F1OrbRoom, new List<TerminalCommandSO> { go }, Node("orb", Position(DETowerDirection.North)));
        // Only the hall has an exit; it is named north and leads to the orb room.
        hall.AdjacentRooms["north"] = orbRoom;

        // The north parameter is placed in the beacon's default parameters, which is where the
        // terminal finds "north" as an argument for "go".
        var tower = OpenTower(new[] { hall, orbRoom }, t => Set(t.Beacon, "defaultParameters", new List<TerminalParameterSO> { north }));
        Assert.Same(hall, TowerRoomNavigationController.Instance.GetCurrentRoom());
        Assert.True(tower.Forward.gameObject.activeSelf);

        // "south" matches no parameter, so the command prints its wrong-argument text and the room
        // stays the same.
        tower.Input.onSubmit.Invoke("go south"); // no such way
        EngineLoop.RunFrames(10);
        Assert.Equal("CMD_go_wrong", LastTerminalOutput(tower));
        Assert.Same(hall, TowerRoomNavigationController.Instance.GetCurrentRoom());

        tower.Input.onSubmit.Invoke("go north");
        // Moving takes several frames, so the loop waits up to 120 steps. The move also leaves a
        // previous room and a visit record for the orb room.
        Assert.True(EngineLoop.RunUntil(() => TowerRoomNavigationController.Instance.GetCurrentRoom() == orbRoom, 120));
        Assert.True(TowerRoomNavigationController.Instance.IsThereAPreviousRoom());
        Assert.True(TowerPersistenceRepository.Instance.HasVisitedRoom(DETowerRoomName.F1OrbRoom));
        Assert.Equal("GO_north", LastTerminalOutput(tower));
    }

    [Fact]
    public void TurnButtonsTurnTheCameraAndGoBackReturnsToTheRoomsTransitionPosition()
    {
        var turn = Command(TerminalCommandType.Turn, "turn");
        var go = Command(TerminalCommandType.Go, "go");
        var north = Parameter("north", new() { [TerminalCommandType.Go] = "GO_north" },
            new() { [TerminalCommandType.Go] = Actions(WithField(new DETowerNavigateToRoomAction(), "direction", "north")) });
        var back = Parameter("back", new() { [TerminalCommandType.Go] = "GO_back" },
            new() { [TerminalCommandType.Go] = Actions(WithField(new DETowerNavigateToRoomAction(), "direction", "back")) });
        var commands = new List<TerminalCommandSO> { turn, go };
        // The hall node faces four ways: North can turn both ways, West only right, East only
        // left, and South neither way.
        var hall = Room(DETowerRoomName.F1MainHall, commands, Node("hall",
            Position(DETowerDirection.North, left: true, right: true), Position(DETowerDirection.West, right: true),
            Position(DETowerDirection.East, left: true), Position(DETowerDirection.South)));
        var orbRoom = Room(DETowerRoomName.F1OrbRoom, commands, Node("orb", Position(DETowerDirection.North)));
        hall.AdjacentRooms["north"] = orbRoom;
        // Coming back from the orb room puts the player at the hall node facing South.
        hall.RoomTransitionPositions[DETowerRoomName.F1OrbRoom] = new DETowerNavigationState("hall", DETowerDirection.South);

        // The window's turn buttons point at the turn interactables of its navigation parameters.
        var tower = OpenTower(new[] { hall, orbRoom }, t => Set(t.Beacon, "defaultParameters", new List<TerminalParameterSO> { north, back }),
            (t, section) => Set(t.Registries[DETowerRoomName.F1MainHall], "nodeTransforms",
            new[] { DETowerDirection.North, DETowerDirection.West, DETowerDirection.East }.Select(direction =>
            {
                // One transform per facing that a turn can reach, each rotated about Y by the
                // direction's enum value. After a turn the camera takes that angle: West gives 270
                // and North gives 0, as asserted below.
                var node = new GameObject("hall_" + direction).transform;
                node.SetParent(section.transform, false);
                node.rotation = Quaternion.Euler(0, (int)direction, 0);
                return new TowerNodeTransform { nodeId = "hall", nodeDirection = direction, transform = node };
            }).ToList()));
        var navigation = TowerRoomNavigationController.Instance;
        // Left is usable because the room starts facing North, which allows both turns.
        Assert.True(ButtonOf(tower.Left).interactable);

        ButtonOf(tower.Left).onClick.Invoke();
        // Turning left from North ends at West. The loop waits for the new state and for Right to
        // become usable again.
        Assert.True(EngineLoop.RunUntil(() => navigation.GetCurrentNavigationState().currentDirection == DETowerDirection.West && ButtonOf(tower.Right).interactable, 120));
        Assert.Equal(270f, tower.Camera.transform.eulerAngles.y, 1f);
        Assert.False(ButtonOf(tower.Left).interactable); // the west position only turns right

        ButtonOf(tower.Right).onClick.Invoke();
        Assert.True(EngineLoop.RunUntil(() => navigation.GetCurrentNavigationState().currentDirection == DETowerDirection.North && ButtonOf(tower.Left).interactable, 120));
        // Turning right from West returns to North, and the camera comes back to 0 degrees, within
        // 1 degree.
        Assert.Equal(0f, tower.Camera.transform.eulerAngles.y, 1f);

        tower.Input.onSubmit.Invoke("go north");
        Assert.True(EngineLoop.RunUntil(() => navigation.GetCurrentRoom() == orbRoom, 120));
        EngineLoop.RunFrames(5);
        // "back" returns to the hall at its transition position for the orb room, node hall facing
        // South, rather than at the facing the player left from. The previous room is then
        // cleared.
        tower.Input.onSubmit.Invoke("go back");
        Assert.True(EngineLoop.RunUntil(() => navigation.GetCurrentRoom() == hall, 120));
        Assert.Equal("hall", navigation.GetCurrentNavigationState().currentNodeId);
        Assert.Equal(DETowerDirection.South, navigation.GetCurrentNavigationState().currentDirection);
        Assert.False(navigation.IsThereAPreviousRoom());
    }

    [Fact]
    public void ClickingTheLeverLooksAtItThenUsesItInUseMode()
    {
        var look = Command(TerminalCommandType.Look, "look");
        var use = Command(TerminalCommandType.Use, "use");
        // The lever prints different texts for look and use, and its parameter carries no actions.
        var leverParameter = Parameter("lever", new() { [TerminalCommandType.Look] = "Look_Tower_Lever", [TerminalCommandType.Use] = "Use_Tower_Lever" });
        var leverSO = Interactable("int_outside_lever", leverParameter);
        var outside = Room(DETowerRoomName.F1MainHall, new List<TerminalCommandSO> { look, use }, Node("gate", Position(DETowerDirection.North)),
            new List<TowerInteractableSO> { leverSO });
        LeverInteractableController lever = null;
        Animator leverAnimator = null;
        var tower = OpenTower(new[] { outside }, buildScene: (t, section) =>
        {
            // The lever needs a collider and an Animator. It is added to the hall's list, which is
            // the same list the TowerSceneController holds.
            lever = Part<LeverInteractableController>(section.transform.gameObject, "Lever");
            lever.gameObject.AddComponent<BoxCollider>();
            leverAnimator = lever.gameObject.AddComponent<Animator>();
            Set(lever, "leverAnimator", leverAnimator);
            Set(lever, "towerInteractableSO", leverSO);
            t.Interactables[DETowerRoomName.F1MainHall].Add(lever);
        });
        Assert.False(lever.IsInteractableEnabled); // the lever starts out of reach

        // Setting the lever's saved state to "active" enables it within two frames, with no change
        // of room.
        TowerPersistenceRepository.Instance.SetInteractableState(leverSO.interactableID, "active");
        EngineLoop.RunFrames(2);
        Assert.True(lever.IsInteractableEnabled);
        var listener = tower.Controller.GetComponent<TowerInteractableListener>();

        // Clicking outside command mode runs Look: the repository records it, its text is printed
        // and the lever is not lowered.
        listener.DidClickOnAnObject(lever.gameObject);
        Assert.True(EngineLoop.RunUntil(() => TowerPersistenceRepository.Instance.HasCommandBeenRunOnInteractable(leverSO.interactableID, TerminalCommandType.Look), 120));
        EngineLoop.RunFrames(5);
        Assert.Equal("Look_Tower_Lever", LastTerminalOutput(tower));
        Assert.False(leverAnimator.GetBool("LeverLower"));

        // The Use button is found among the command buttons by the command asset it carries.
        var useButton = tower.CommandButtons.GetComponentsInChildren<TowerIconButtonController>().Single(b => b.command == use);
        ButtonOf(useButton).onClick.Invoke();
        EngineLoop.RunFrames(2);
        // Clicking Use turns command mode on. The next click on the lever runs Use, lowers the
        // lever, records the command and turns command mode off again.
        Assert.True(tower.Controller.IsTowerCommandModeOn());
        listener.DidClickOnAnObject(lever.gameObject);
        Assert.True(EngineLoop.RunUntil(() => leverAnimator.GetBool("LeverLower"), 120));
        Assert.True(TowerPersistenceRepository.Instance.HasCommandBeenRunOnInteractable(leverSO.interactableID, TerminalCommandType.Use));
        Assert.False(tower.Controller.IsTowerCommandModeOn());
    }

    [Fact]
    public void AGlitchObjectTransformedBeforeShowsItsSecondObjectWhenTheSectionLoads()
    {
        var look = Command(TerminalCommandType.Look, "look");
        var statueSO = Interactable("int_f7_left_object", Parameter("statue", new() { [TerminalCommandType.Look] = "Look_Tower_Statue" }));
        var chessRoom = Room(DETowerRoomName.F1MainHall, new List<TerminalCommandSO> { look }, Node("board", Position(DETowerDirection.North)),
            new List<TowerInteractableSO> { statueSO });
        GameObject statue = null, gems = null;
        // wire stores the _transformed state before SetupTower runs, as if the glitch had already
        // been done in an earlier session.
        OpenTower(new[] { chessRoom },
            _ => TowerPersistenceRepository.Instance.SetInteractableState(statueSO.interactableID, statueSO.interactableID + "_transformed"),
            (t, section) =>
            {
                // The glitch controller is set up with the statue shown and the gems hidden, and
                // with both objects and their renderers.
                var glitch = Part<F7LeftObjectInteractableController>(section, "LeftObject");
                glitch.gameObject.AddComponent<BoxCollider>();
                statue = Child(glitch.gameObject, "Statue");
                gems = Child(glitch.gameObject, "Gems");
                gems.SetActive(false);
                Set(glitch, "towerInteractableSO", statueSO);
                Set(glitch, "firstObjectReference", statue);
                Set(glitch, "secondObjectReference", gems);
                Set(glitch, "firstObjectRenderer", statue.AddComponent<MeshRenderer>());
                Set(glitch, "glitchTargetRenderers", new List<Renderer> { gems.AddComponent<MeshRenderer>() });
                t.Interactables[DETowerRoomName.F1MainHall].Add(glitch);
            });

        // Entering the room with the _transformed state swaps them: the statue is hidden and the
        // gems are shown.
        Assert.False(statue.activeSelf);
        Assert.True(gems.activeSelf);
    }
}
