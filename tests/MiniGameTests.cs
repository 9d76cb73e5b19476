/*
 * Drives each of the desktop's minigames the way a player reaches it, then checks what the game
 * shows and saves. Every test resets the engine loop, ships directories into its own data folder,
 * boots Maximus's desktop with shortcuts and adjusts fields of the window prefab. It then opens
 * the window and plays it through its buttons, simulated clicks, direct calls or sent events.
 * WormHoleWaves, MineSnifferBoard and SlidingTileShuffles are called before the window opens, so
 * the window is built with their values. Outcomes are read from fields through Get, from the saved
 * leaderboards in NextRoomsPersistenceRepository, and from event recorders.
 */
using Audio;
using Cinemachine;
using Cysharp.Threading.Tasks;
using DavidFDev.DevConsole;
using Event;
using Event.MiniGames;
using Event.NextRooms;
using Files;
using Models;
using Models.NextRooms;
using OS;
using OS.MusicManagement;
using Program;
using Program.Minigames.MineSnifferV2;
using Program.Minigames.SlidingTile;
using Program.Minigames.SlowSpace;
using Program.Minigames.SlowSpace.Projectiles;
using Program.Minigames.SlowSpace.Tickets;
using Program.Minigames.SlowSpace.Wave;
using Program.NextRooms.CameraZones;
using Program.NextRooms.Player;
using Progress;
using Progress.SaveData;
using Progress.SaveData.NextRooms;
using StringConstants;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utils;
using Windows;
using Xunit;
using static Host.BootScene;
using static Host.SceneParts;
using Host;

namespace Tests;

// The minigames (WormHole, arcade tickets, MineSniffer, SlidingTile), each opened where the game opens it, on Maximus's
// desktop services and save data in a fresh folder, with windows built blank as their prefabs would be.
public class MiniGameTests : IDisposable
{
    /// <summary>
    /// One new data folder per instance; xUnit builds a new instance of the class for each test, so
    /// each test starts from its own empty save data.
    /// </summary>
    private readonly string dataFolder = DataKit.NewDataFolder();

    /// <summary>
    /// Removes the folder once the test ends, so files this test wrote are gone before the next one
    /// runs.
    /// </summary>
    public void Dispose() => DataKit.DropDataFolders(new[] { dataFolder });

    // The arcade membership card, where the game keeps items before giving them.
    private static void ShipMembershipCard() => DataKit.ShipDirectory(DEUser.Maximus, "inventory_progress",
        DataKit.File("arcadeCard", "img", "{}", "inventory_progress"));

    /// <summary>
    /// Adds the card to the inventory directory with the same DEFileAddAction the game runs, taking
    /// it from inventory_progress where ShipMembershipCard put it. The action runs as a UniTask on
    /// the given MonoBehaviour, and DataKit.Run waits for it. The cabinet tests call this only
    /// after a first start attempt, which shows the card is checked when a run starts rather than
    /// when the window opens.
    /// </summary>
    private static void GiveMembershipCard(MonoBehaviour runner) => DataKit.Run(
        new DEFileAddAction { filepathToAdd = "inventory_progress/arcadeCard.img", directoryID = "inventory" }.Execute().ToUniTask(runner));

    // Maximus's desktop (the host's) holding a shortcut to each given program and his empty inventory.
    private static void MaxDesktop(params DESoftwareType[] programs)
    {
        // One shortcut file per program, named after the enum value, with JSON data naming the
        // software: for SlowSpace the file is "SlowSpace" with data
        // {"shortcutSoftware":"SlowSpace"}, the name OpenShortcut later looks for. Doubled braces
        // are how an interpolated string writes literal braces.
        DataKit.ShipDirectory(DEUser.Maximus, FileSysConstants.DesktopDirectory,
            programs.Select(s => DataKit.File(s.ToString(), "shortcut", $"{{\"shortcutSoftware\":\"{s}\"}}")).ToArray());
        // The inventory starts empty, so after GiveMembershipCard it holds only the card, and the
        // ticket test can expect exactly one entry there.
        DataKit.ShipDirectory(DEUser.Maximus, "inventory");
        // Boots only after the directories are shipped; the assertion stops the test at once if
        // the desktop scene fails to boot.
        Assert.True(Boot(DEScene.MaxDesktop));
        Parts.GiveEventIds(FMODEvents.Instance);
    }

    // Double-clicks the program's desktop shortcut.
    private static T OpenShortcut<T>(DESoftwareType software) where T : Component
    {
        // Finds the shortcut in the desktop directory by the name MaxDesktop gave it, so the
        // program must have been passed to MaxDesktop.
        var shortcut = DataKit.FileOf(DataKit.Read(FileSysConstants.DesktopDirectory), software.ToString());
        // Opens the shortcut through its file data's OpenFileAction, with a recipe built from the
        // shortcut's software type and path, the route a double click takes, and waits for the
        // window it returns.
        var window = DataKit.Run(shortcut.data.OpenFileAction(new WindowRecipe(shortcut.type.GetSoftwareType(), shortcut.GetFilepath())));
        // Two frames let the new window finish its setup before the caller reads its components.
        EngineLoop.RunFrames(2);
        return window.GetComponent<T>();
    }

    /// <summary>
    /// Reads a field by name through Parts.Get; the tests use it to reach screens, labels, the grid
    /// and other state the classes keep in fields.
    /// </summary>
    private static T Get<T>(object obj, string field) => Parts.Get<T>(obj, field);



    // ---- WormHole (SlowSpace) ----

    private static NextRoomsPersistenceRepository Saved => NextRoomsPersistenceRepository.Instance;

    // The host's WormHole window playing the given waves as its initial level.
    private static void WormHoleWaves(params WormHoleWaveMetadata[] waves) =>
        Get<List<WormHoleLevelMetadata>>(WindowPrefabs.Of<SlowSpaceGameManager>(DESoftwareType.SlowSpace), "initialLevels")[0].waves = waves.ToList();

    /// <summary>
    /// A wave of straight projectiles: enemyCount of them over waveDuration seconds. Wave(0, 2f) is
    /// two seconds with nothing fired, the quiet start of the first test.
    /// </summary>
    private static WormHoleWaveMetadata Wave(int enemies, float duration) =>
        new() { projectileType = SSProjectileType.Straight, enemyCount = enemies, waveDuration = duration };

    /// <summary>
    /// The saved WormHole board as "gamertag score" strings, in the order the repository returns
    /// them. A fresh save reads as seven "COL 321" rows, which the tests check before playing.
    /// </summary>
    private static string[] Board() => Saved.GetWormHoleLeaderboards().Select(e => $"{e.gamertag} {e.score}").ToArray();

    /// <summary>
    /// No input moves the ship, so the single projectile of the second wave ends the run. At 1000
    /// points a second, after two quiet seconds, the score lands between 2000 and 5000, above every
    /// 321-point row. MAX takes rank 1, the other rows shift down and the last COL row drops off,
    /// so the board keeps seven rows.
    /// </summary>
    [Fact]
    public void WormHoleRunEndsWhenAProjectileHitsTheShipAndItsScoreTakesItsRankOnTheSavedLeaderboard()
    {
        // Two quiet seconds, then one straight projectile from an edge of the play area, where the ship flies.
        EngineLoop.Reset();
        MaxDesktop(DESoftwareType.SlowSpace);
        // Written into the first initial level of the prefab before the window opens, so this run
        // plays exactly these two waves.
        WormHoleWaves(Wave(0, 2f), Wave(1, 10f));
        var wormHole = OpenShortcut<SlowSpaceWindowController>(DESoftwareType.SlowSpace);
        var game = Get<SlowSpaceGameManager>(wormHole, "gameManager");
        // Score grows by 1000 for each second of play; the quiet wave alone is worth about 2000,
        // the lower bound checked below.
        Set(game, "scorePerSecond", 1000);
        Assert.Equal(Enumerable.Repeat("COL 321", 7), Board());
        // Collects every DESlowSpaceEvent sent from here on; the using declaration disposes the
        // recorder when the test ends.
        using var events = new DataKit.Recorder<DESlowSpaceEvent>(DESlowSpaceObserver.Instance);

        wormHole.StartGame();
        // One step lets StartGame swap the main menu for the ship and the game UI.
        EngineLoop.Step();
        Assert.False(Get<GameObject>(wormHole, "maineMenuUI").activeSelf);
        Assert.True(Get<SpaceshipController>(wormHole, "spaceshipController").gameObject.activeSelf);
        Assert.True(Get<GameObject>(game, "gameUI").activeSelf);

        // Up to 600 frames for the run to end; the only event sent is the GameOver carrying the
        // score and the ticket count.
        Assert.True(EngineLoop.RunUntil(() => events.Received.Count > 0, 600), "the run did not end");
        var gameOver = Assert.Single(events.Received);
        Assert.Equal(SlowSpaceEventType.GameOver, gameOver.SlowSpaceEventType);
        Assert.InRange(gameOver.LastRoundScore, 2000, 5000);
        // Outside cabinet mode a run earns no tickets.
        Assert.Equal(0, gameOver.LastRoundTickets);

        Assert.Equal(new[] { "MAX " + gameOver.LastRoundScore }.Concat(Enumerable.Repeat("COL 321", 6)), Board());
        Assert.True(Get<GameObject>(wormHole, "leaderboardUI").activeSelf);
        Assert.True(Get<GameObject>(wormHole, "retryButton").activeSelf);
        var rows = Get<List<TMP_Text>>(wormHole, "leaderboardLabels");
        // A ranked row reads rank, a position tag at 60, the score padded to four digits, a tag at
        // 220 and the gamertag: a score of 2345 would show as 1.<pos=60>2345<pos=220>MAX.
        Assert.Equal($"1.<pos=60>{gameOver.LastRoundScore:0000}<pos=220>MAX", rows[0].text);
        // One step after the leaderboard shows, the game UI is hidden and the projectiles root is
        // empty.
        EngineLoop.Step();
        Assert.False(Get<GameObject>(game, "gameUI").activeSelf);
        Assert.Equal(0, Get<Transform>(game, "projectilesRoot").childCount);
    }

    /// <summary>
    /// 300 is below all seven 321-point rows, so the save is untouched. The game-over board then
    /// shows a dash row in the sixth label, the round's score without a rank in the seventh, the
    /// new-high-score ship indicator and the retry button.
    /// </summary>
    [Fact]
    public void WormHoleRoundBelowEveryRankLeavesTheLeaderboardAndIsShownUnderIt()
    {
        EngineLoop.Reset();
        MaxDesktop(DESoftwareType.SlowSpace);
        // The "sp" dev console command opens the WormHole window, which the test then finds as the
        // only open window of its software.
        Assert.True(DevConsole.RunCommand("sp"));
        EngineLoop.RunFrames(2);
        var wormHole = Assert.Single(DEWindowManager.Instance.GetAllWindowsOfSoftware(DESoftwareType.SlowSpace)).GetComponent<SlowSpaceWindowController>();
        // A window opened by the command accepts input: its canvas group is interactable.
        Assert.True(Get<CanvasGroup>(wormHole.GetComponent<WindowController>(), "canvasGroup").interactable);
        var rows = Get<List<TMP_Text>>(wormHole, "leaderboardLabels");
        var indicator = Get<RectTransform>(wormHole, "newHighScoreShipIndicator");

        // Sends the GameOver event directly, with score 300 and no tickets, without playing a
        // round.
        DESlowSpaceEvent.Sender.SendGameOver(300, 0);
        Assert.Equal(Enumerable.Repeat("COL 321", 7), Board());
        Assert.Equal("<pos=60>----<pos=220>---", rows[5].text);
        // The unranked score is padded like ranked ones: 300 shows as 0300.
        Assert.Equal("<pos=60>0300", rows[6].text);
        Assert.True(indicator.gameObject.activeSelf);
        Assert.True(Get<GameObject>(wormHole, "retryButton").activeSelf);

        // From the main menu the board is shown as saved, without the round or a retry.
        wormHole.OpenMainMenu();
        // Reopening the board from the main menu fills the labels from the save alone, so the
        // sixth label is the ranked COL row again and the ship indicator and retry button are
        // hidden.
        wormHole.OpenLeaderBoards();
        Assert.Equal("6.<pos=60>0321<pos=220>COL", rows[5].text);
        Assert.False(indicator.gameObject.activeSelf);
        Assert.False(Get<GameObject>(wormHole, "retryButton").activeSelf);
    }

    /// <summary>
    /// In cabinet mode a start checks for the membership card. Without it the IncorrectCredentials
    /// notification is raised and the menu stays. With it the run starts holding one ticket and
    /// dodges add more. Closing the window pays the session's tickets as a single UpdateTickets
    /// event.
    /// </summary>
    [Fact]
    public void WormHoleCabinetNeedsTheMembershipCardAndPaysItsTicketsWhenClosed()
    {
        EngineLoop.Reset();
        ShipMembershipCard();
        MaxDesktop(DESoftwareType.SlowSpace);
        var wormHole = OpenShortcut<SlowSpaceWindowController>(DESoftwareType.SlowSpace);
        var game = Get<SlowSpaceGameManager>(wormHole, "gameManager");
        // With no score per second only dodges score, and a ticket every 10 points keeps the count
        // easy to follow.
        Set(game, "scorePerSecond", 0);
        Set(game, "pointsForTicket", 10f);
        // Switching to cabinet mode before starting is what brings in the card check and the
        // ticket label.
        wormHole.IsArcadeCabinetMode(true);
        Assert.True(Get<TMP_Text>(game, "ticketLabel").gameObject.activeSelf);
        using var notifications = new DataKit.Recorder<DENotificationEvent>(DENotificationObserver.Instance);
        using var events = new DataKit.Recorder<DESlowSpaceEvent>(DESlowSpaceObserver.Instance);

        wormHole.StartGame();
        // Three frames give the start attempt time to check the inventory and raise its
        // notification.
        EngineLoop.RunFrames(3);
        Assert.Equal("IncorrectCredentialsTitle", Assert.Single(notifications.Received).AlertTitleStringId);
        Assert.True(Get<GameObject>(wormHole, "maineMenuUI").activeSelf);
        Assert.False(Get<SpaceshipController>(wormHole, "spaceshipController").gameObject.activeSelf);

        // The card is given after the refused attempt, so the second StartGame finds it.
        GiveMembershipCard(game);
        wormHole.StartGame();
        EngineLoop.RunFrames(3);
        Assert.False(Get<GameObject>(wormHole, "maineMenuUI").activeSelf);
        // A cabinet run begins with one ticket before anything is scored.
        Assert.Equal(1, game.SessionTickets);

        // Each dodged projectile scores; a ticket comes with each pointsForTicket scored since the last one.
        game.AddToScore(SSProjectileType.Straight);
        // One Straight dodge stays under the 10-point threshold, so the count is still 1; the
        // second reaches it and makes 2.
        Assert.Equal(1, game.SessionTickets);
        game.AddToScore(SSProjectileType.Straight);
        Assert.Equal(2, game.SessionTickets);

        wormHole.GetComponent<WindowController>().CloseWindow();
        // Waits, up to 120 frames, until the destroyed window compares as false under Unity's
        // object equality.
        Assert.True(EngineLoop.RunUntil(() => !wormHole, 120), "the window did not close");
        var paid = Assert.Single(events.Received);
        // Closing sends the session's 2 tickets in one UpdateTickets event and nothing else.
        Assert.Equal((SlowSpaceEventType.UpdateTickets, 2), (paid.SlowSpaceEventType, paid.LastRoundTickets));
    }

    // ---- arcade tickets ----

    /// <summary>The mall's player (animator, movement, item animations) facing away from the room's camera, and the ticket manager.</summary>
    private static ArcadeTicketManager ArcadeWithPlayer()
    {
        // Each object is built inactive, wired, then activated, so its components already hold
        // their fields when Unity runs their activation callbacks.
        var cameras = new GameObject("Cameras");
        cameras.SetActive(false);
        // The virtual camera handed to the zone manager as its only zone, under the id RoomCam.
        var camera = Part<CinemachineVirtualCamera>(cameras, "RoomCam");
        camera.transform.position = new Vector3(0, 0, -5);
        Set(cameras.AddComponent<CameraZoneManager>(), "camerasZones", new List<CameraZoneConfig>
            { new() { cameraName = "RoomCam", cameraType = CinemachineCameraType.Virtual, cinemachineCamera = camera } });
        cameras.SetActive(true);

        var player = new GameObject("Player");
        player.SetActive(false);
        var keys = player.AddComponent<PlayerKeyMovementController>();
        Set(keys, "characterController", player.AddComponent<CharacterController>());
        Set(keys, "animator", player.AddComponent<Animator>());
        var animation = player.AddComponent<NextRoomsCharacterAnimationController>();
        Set(animation, "playerAnimator", player.GetComponent<Animator>());
        Set(animation, "playerKeyMovementController", keys);
        // One null entry for each DENextRoomsPlayerAvailableItems value, so the list has as many
        // entries as there are items, with no item models.
        Set(animation, "playerItemsReferences", Enum.GetValues<DENextRoomsPlayerAvailableItems>().Select(_ => (GameObject)null).ToList());
        player.SetActive(true);
        // Built last, holding the player's animation controller; the test keeps no reference and
        // reaches the manager only through the events it answers.
        return NewObject<ArcadeTicketManager>("ArcadeTicketManager", c => Set(c, "playerAnimationController", animation));
    }

    /// <summary>
    /// The first tickets make an arcadeTickets folder in the inventory, put one ticket file per
    /// ticket in it and send the mall the folder-created dialogue with the count. Later tickets add
    /// to the same folder, and the mall gets the granted dialogue instead.
    /// </summary>
    [Fact]
    public void TicketsWonAtTheArcadeGoInATicketFolderMadeTheFirstTimeThenTheGameSaysHowMany()
    {
        EngineLoop.Reset();
        // The folder and the ticket image are shipped in inventory_progress, where the game keeps
        // items before giving them; the arcadeTickets directory itself starts empty.
        DataKit.ShipDirectory(DEUser.Maximus, "inventory_progress",
            DataKit.File("arcadeTickets", "folder", "{\"displayName\":\"Tickets\"}", "inventory_progress"),
            DataKit.File("ticket", "img", "{}", "inventory_progress"));
        DataKit.ShipDirectory(DEUser.Maximus, "arcadeTickets");
        MaxDesktop();
        ArcadeWithPlayer();
        // One step lets the new objects start before any event is sent.
        EngineLoop.Step();
        using var mall = new DataKit.Recorder<DEMallEvent>(DEMallObserver.Instance);

        // Three tickets; the test waits for the mall dialogue, which comes once the files are in
        // place.
        DESlowSpaceEvent.Sender.SendUpdateTickets(3);
        Assert.True(EngineLoop.RunUntil(() => mall.Received.Count > 0, 600), "no dialogue followed the tickets");
        // The inventory, empty before, now holds only the arcadeTickets folder, and the folder
        // holds three ticket files.
        Assert.Equal(new[] { "arcadeTickets" }, DataKit.Names(DataKit.Read("inventory")));
        Assert.Equal(3, DataKit.Read("arcadeTickets").fileList.Count);
        var dialogue = Assert.Single(mall.Received);
        Assert.Equal("ArcadeTicketsFolderCreated_Dialogue", dialogue.NextRoomsDialogue.dialogueId);
        // The count reaches the dialogue as the first argument of its first replacement, here "3".
        Assert.Equal(("ArcadeTicketsFolderCreated_Dialogue", "3"), (dialogue.Replacements[0].textId, dialogue.Replacements[0].args[0]));
        Assert.Equal("Generic_Ok_Option", Assert.Single(dialogue.DialogueBindings.Keys).dialogueId);

        // The GameOver with 2 tickets adds no files; only the UpdateTickets after it does, taking
        // the folder from 3 to 5 files.
        DESlowSpaceEvent.Sender.SendGameOver(100, 2);
        DESlowSpaceEvent.Sender.SendUpdateTickets(2);
        Assert.True(EngineLoop.RunUntil(() => mall.Received.Count > 1, 600), "no dialogue followed the tickets");
        Assert.Equal(5, DataKit.Read("arcadeTickets").fileList.Count);
        // The folder is not made twice: the inventory still has one entry.
        Assert.Single(DataKit.Read("inventory").fileList);
        Assert.Equal("ArcadeTicketsGranted_Dialogue", mall.Received[1].NextRoomsDialogue.dialogueId);
        // One dialogue per UpdateTickets, two in all.
        Assert.Equal(2, mall.Received.Count);
    }

    // ---- MineSniffer ----

    private static string Shown(MineSnifferDisplayPanel panel) => string.Concat(Get<Image[]>(panel, "digitImages").Select(i => i.sprite?.name));

    // The host's MineSniffer window with a board of the given size, mines and secret cells.
    private static void MineSnifferBoard(int width, int height, int mines, params Vector2Int[] secretCells)
    {
        // Changes the prefab the MineSniffer window is built from, so it has to run before
        // OpenMineSniffer.
        var game = WindowPrefabs.Of<MineSnifferGameLogic>(DESoftwareType.MineSniffer);
        Set(game, "width", width);
        Set(game, "height", height);
        Set(game, "mineCount", mines);
        // The secret cells, in the order the player has to click them.
        Set(game, "mineSnifferSpecialIndexes", secretCells.ToList());
    }

    private static MineSnifferGameLogic OpenMineSniffer()
    {
        var window = OpenShortcut<MineSnifferWindowController>(DESoftwareType.MineSniffer);
        // The game logic is reached through the window controller's gameLogic field.
        return Get<MineSnifferGameLogic>(window, "gameLogic");
    }

    private static void Press(MineSnifferGameLogic game, string button)
    {
        // Invokes the button the window controller holds in the field named after the argument
        // plus "Button", so "startGame" means startGameButton and "aiko" means aikoButton, then
        // runs two frames for the response.
        Get<Button>(game.GetComponentInParent<MineSnifferWindowController>(), button + "Button").onClick.Invoke();
        EngineLoop.RunFrames(2);
    }

    private static MineSnifferCellV2[,] Grid(MineSnifferGameLogic game) => Get<MineSnifferCellV2[,]>(game, "grid");

    // Clicks the cell as the host's click does: the pointer over it, then its button down and up, through the game's InputController.
    private static void Click(MineSnifferCellV2 cell, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
    {
        var board = cell.transform.parent;
        // The cell's 1-based position among the board's children: the third child gives 3, so the
        // device script targets "Cell(Clone)#3".
        var n = Enumerable.Range(0, board.childCount).First(i => board.GetChild(i) == cell.transform) + 1;
        // Devices.RunNextFrame plays a left or right click on that object next frame; four frames
        // cover the pointer entering, the button going down and up, and the game's response.
        Devices.RunNextFrame($"{(button == PointerEventData.InputButton.Left ? "click" : "right-click")} Cell(Clone)#{n}");
        EngineLoop.RunFrames(4);
    }

    private static string Icon(MineSnifferCellV2 cell)
    {
        var icon = Get<Image>(cell, "iconImage");
        // A disabled icon reads as "", which is how a hidden, unflagged cell shows.
        return icon.enabled ? icon.sprite.name : "";
    }

    /// <summary>
    /// Whether the named screen object, such as titleScreen or highScoreScreen, is active.
    /// </summary>
    private static bool Screen(MineSnifferGameLogic game, string screen) => Get<GameObject>(game, screen).activeSelf;

    /// <summary>
    /// Seeding Random right before the first click fixes where the three mines go; the checks after
    /// it show the mines are in place and the clicked cell is free of one. Right-clicks flag, a
    /// flagged cell ignores left clicks, and a mine loses the round without saving a score.
    /// </summary>
    [Fact]
    public void MineSnifferRevealsFromASafeFirstClickFlagsAndLosesOnAMine()
    {
        EngineLoop.Reset();
        MaxDesktop(DESoftwareType.MineSniffer);
        MineSnifferBoard(5, 5, 3);
        var game = OpenMineSniffer();
        Assert.True(Screen(game, "titleScreen"));
        // A fresh save holds six MineSniffer entries, and a lost round leaves it at six.
        Assert.Equal(6, Saved.GetMineSnifferLeaderboards().Count);

        Press(game, "startGame");
        Assert.False(Screen(game, "titleScreen"));
        var grid = Grid(game);
        // A 5x5 board builds 25 cells under boardParent, and the flag display starts at the mine
        // count, 003.
        Assert.Equal(25, Get<Transform>(game, "boardParent").childCount);
        Assert.Equal("003", Shown(Get<MineSnifferDisplayPanel>(game, "flagDisplay")));

        UnityEngine.Random.InitState(7);
        Click(grid[2, 2]);
        var cells = grid.Cast<MineSnifferCellV2>().ToList();
        Assert.Equal(3, cells.Count(c => c.IsMine));
        Assert.False(grid[2, 2].IsMine);
        Assert.True(grid[2, 2].IsRevealed);
        foreach (var cell in cells.Where(c => c.IsRevealed))
        {
            Assert.False(cell.IsMine);
            // A revealed cell with no mines around it shows the "revealed" sprite; one with
            // neighbours shows the count as its sprite name, e.g. two mines show "2".
            Assert.Equal(cell.AdjacentMines == 0 ? "revealed" : cell.AdjacentMines.ToString(), Icon(cell));
        }

        var hidden = cells.First(c => !c.IsRevealed && !c.IsMine);
        Click(hidden, PointerEventData.InputButton.Right);
        // Flagging shows the flag icon and lowers the flag counter from 003 to 002.
        Assert.Equal(("flag", "002"), (Icon(hidden), Shown(Get<MineSnifferDisplayPanel>(game, "flagDisplay"))));
        Click(hidden);
        // A left click on a flagged cell does not reveal it.
        Assert.False(hidden.IsRevealed);

        var mine = cells.First(c => c.IsMine);
        Click(mine);
        // The clicked mine explodes, every other mine is shown, and Aiko's animator switches to
        // losing.
        Assert.Equal("explode", Icon(mine));
        Assert.All(cells.Where(c => c.IsMine && c != mine), c => Assert.Equal("mine", Icon(c)));
        Assert.True(Get<Animator>(game, "aikoAnimator").GetBool("SetAikoLose"));
        Assert.Equal(6, Saved.GetMineSnifferLeaderboards().Count);

        // Any click after the end shows the high scores, the lost round last.
        Click(hidden);
        EngineLoop.Step();
        Assert.True(Screen(game, "highScoreScreen"));
        var rows = Get<Transform>(game, "rowContainer").GetComponentsInChildren<MineSnifferLeaderboardRow>();
        Assert.Equal(6, rows.Length);
        // The lost round is listed sixth as MAX, with XXX for its score and the explosion icon
        // where the rank would be.
        Assert.Equal(("MAX", "XXX", "explosion"), (Get<TMP_Text>(rows[5], "nameText").text, Get<TMP_Text>(rows[5], "scoreText").text,
            Get<Image>(rows[5], "positionIcon").sprite.name));
    }

    /// <summary>
    /// A 3x1 board with one mine: the first click on the middle cell is safe, 130 frames pass so
    /// the timer reads 2, and clicking the last safe cell wins. The time is ranked as MAX 2, one
    /// ticket is earned in cabinet mode, and closing the window pays it.
    /// </summary>
    [Fact]
    public void MineSnifferClearingEverySafeCellWinsAndRanksTheTimeAndTheCabinetPaysTheTicketWhenClosed()
    {
        EngineLoop.Reset();
        ShipMembershipCard();
        MaxDesktop(DESoftwareType.MineSniffer);
        MineSnifferBoard(3, 1, 1);
        var game = OpenMineSniffer();
        game.GetComponentInParent<MineSnifferWindowController>().IsArcadeCabinetMode(true);
        // Cabinet mode turns on the ticket row.
        Assert.True(Screen(game, "ticketRow"));
        using var notifications = new DataKit.Recorder<DENotificationEvent>(DENotificationObserver.Instance);
        using var events = new DataKit.Recorder<DESlowSpaceEvent>(DESlowSpaceObserver.Instance);

        Press(game, "startGame");
        // Without the card the start is refused with the IncorrectCredentials notification and the
        // title screen stays.
        Assert.Equal("IncorrectCredentialsTitle", Assert.Single(notifications.Received).AlertTitleStringId);
        Assert.True(Screen(game, "titleScreen"));

        GiveMembershipCard(game);
        Press(game, "startGame");
        Assert.False(Screen(game, "titleScreen"));
        var grid = Grid(game);
        Click(grid[1, 0]);
        // Enough frames for the timer display to reach 002 before the round ends.
        EngineLoop.RunFrames(130);
        // Clicks each hidden safe cell left; the foreach over the 2D grid visits every cell.
        foreach (var cell in grid) if (!cell.IsMine && !cell.IsRevealed) Click(cell);

        Assert.True(Get<Animator>(game, "aikoAnimator").GetBool("SetAikoWin"));
        Assert.Equal("001", Shown(Get<MineSnifferDisplayPanel>(game, "ticketDisplay")));
        Assert.Equal("002", Shown(Get<MineSnifferDisplayPanel>(game, "timerDisplay")));
        // The win is saved as a leaderboard entry of MAX with time 2.
        Assert.Contains(Saved.GetMineSnifferLeaderboards(), e => (e.gamertag, e.score) == ("MAX", 2));

        Press(game, "aiko");
        var rows = Get<Transform>(game, "rowContainer").GetComponentsInChildren<MineSnifferLeaderboardRow>();
        // After a win the high score screen lists five rows, MAX first with 0002, rank icon "1"
        // and the icon that marks the player's own score.
        Assert.Equal(5, rows.Length);
        Assert.Equal(("MAX", "0002", "1"), (Get<TMP_Text>(rows[0], "nameText").text, Get<TMP_Text>(rows[0], "scoreText").text,
            Get<Image>(rows[0], "positionIcon").sprite.name));
        Assert.True(Get<Image>(rows[0], "myScoreIcon").enabled);

        game.GetComponentInParent<WindowController>().CloseWindow();
        Assert.True(EngineLoop.RunUntil(() => !game, 120), "the window did not close");
        var paid = Assert.Single(events.Received);
        // Closing pays the one ticket in a single UpdateTickets event.
        Assert.Equal((SlowSpaceEventType.UpdateTickets, 1), (paid.SlowSpaceEventType, paid.LastRoundTickets));
    }

    /// <summary>
    /// Once the vending machine is seen, Aiko starts in secret mode. Clicking the secret cells in
    /// order marks each secretFound with no mines laid, and the last one opens the secret screen.
    /// In the next round a cell out of order ends the secret and counts as a normal first click:
    /// that cell is revealed and safe, with two mines on the board.
    /// </summary>
    [Fact]
    public void MineSnifferSecretModeRevealsTheVendingMachineCellsInOrderAndAWrongCellStartsAPlainGame()
    {
        EngineLoop.Reset();
        var secret = new[] { new Vector2Int(0, 0), new Vector2Int(3, 1), new Vector2Int(1, 3) };
        MaxDesktop(DESoftwareType.MineSniffer);
        MineSnifferBoard(4, 4, 2, secret);
        // This saved interactable state turns on secret mode, which shows as Aiko's SetAikoSecret
        // flag.
        Saved.SetInteractableState("XVendingMachine_vendingMachine", "XVendingMachine_vendingMachine_seen");
        var game = OpenMineSniffer();
        Assert.True(Get<Animator>(game, "aikoAnimator").GetBool("SetAikoSecret"));

        Press(game, "startGame");
        var grid = Grid(game);
        Click(grid[0, 0]);
        Click(grid[3, 1]);
        // Two of three found: both show secretFound, the third is still blank and the secret
        // screen stays hidden.
        Assert.Equal(("secretFound", "secretFound", ""), (Icon(grid[0, 0]), Icon(grid[3, 1]), Icon(grid[1, 3])));
        Assert.False(Screen(game, "secretScreen"));
        // No mines are laid while the secret sequence is in progress.
        Assert.DoesNotContain(grid.Cast<MineSnifferCellV2>(), c => c.IsMine);
        Click(grid[1, 3]);
        Assert.True(Screen(game, "secretScreen"));

        // Aiko starts a new round; a cell out of order leaves the secret and plays it as a normal first click.
        Press(game, "aiko");
        // Aiko's button starts a new round with a new grid, so the array is read again.
        grid = Grid(game);
        Click(grid[0, 0]);
        // (0,0) is the right first cell, but (2,2) is not the next one, which is (3,1).
        Click(grid[2, 2]);
        Assert.False(Screen(game, "secretScreen"));
        // The out-of-order click rebuilds the board, so the grid is read once more.
        grid = Grid(game);
        Assert.True(grid[2, 2].IsRevealed);
        Assert.False(grid[2, 2].IsMine);
        Assert.NotEqual("secretFound", Icon(grid[0, 0]));
        Assert.Equal(2, grid.Cast<MineSnifferCellV2>().Count(c => c.IsMine));
    }

    // ---- SlidingTile ----

    private static void SlidingTileShuffles(int moves) => Set(WindowPrefabs.Of<SlidingTileMiniGameController>(DESoftwareType.SlidingTile), "shuffleMoves", moves);

    private static SlidingTileMiniGameController OpenSlidingTile()
    {
        // The "sliding-game" dev console command opens the puzzle, then the only open SlidingTile
        // window.
        Assert.True(DevConsole.RunCommand("sliding-game"));
        EngineLoop.RunFrames(2);
        return Assert.Single(DEWindowManager.Instance.GetAllWindowsOfSoftware(DESoftwareType.SlidingTile)).GetComponent<SlidingTileMiniGameController>();
    }

    // Each tile by its number, with the cell it stands on once its slide has ended.
    private static Dictionary<string, Vector2> Tiles(SlidingTileMiniGameController puzzle) =>
        puzzle.GetComponentsInChildren<SlidingTileController>().ToDictionary(t => Get<TMP_Text>(t, "positionLabel").text,
            t => ((RectTransform)t.transform).anchoredPosition / 50f);

    /// <summary>
    /// Clicks by invoking the onClick of the single tile whose label reads the number, the route a
    /// mouse click takes.
    /// </summary>
    private static void ClickTile(SlidingTileMiniGameController puzzle, string number) =>
        puzzle.GetComponentsInChildren<SlidingTileController>().Single(t => Get<TMP_Text>(t, "positionLabel").text == number)
            .GetComponent<Button>().onClick.Invoke();

    /// <summary>
    /// Unshuffled, the nine tiles stand in order on a 3x3 grid of 50-unit cells with y going down,
    /// tile n at ((n-1) % 3, -((n-1) / 3)), so tile 8 is at (1,-2). The ninth tile is fully
    /// transparent and marks the gap at (2,-2); the eighth shows the sprite "8".
    /// </summary>
    [Fact]
    public void SlidingTileOpensOnItsDevCommandAndATileNextToTheGapSlidesIntoIt()
    {
        EngineLoop.Reset();
        MaxDesktop(DESoftwareType.SlidingTile);
        // No shuffle moves, so the puzzle opens solved.
        SlidingTileShuffles(0);
        var puzzle = OpenSlidingTile();
        var tiles = Tiles(puzzle);
        Assert.Equal(9, tiles.Count);
        Assert.Equal(new Vector2(1, -2), tiles["8"]);
        Assert.Equal(new Color(0, 0, 0, 0), puzzle.GetComponentsInChildren<SlidingTileController>()[8].GetComponent<Image>().color);
        Assert.Equal("8", Get<Image>(puzzle.GetComponentsInChildren<SlidingTileController>()[7], "image").sprite.name);

        ClickTile(puzzle, "8");
        // Thirty frames let the slide finish before positions are read.
        EngineLoop.RunFrames(30);
        // Tile 8 slid right into the gap, which now sits at (1,-2).
        Assert.Equal(new Vector2(2, -2), Tiles(puzzle)["8"]);

        // The gap is now where 8 stood: 6 is only diagonal to it and stays, 7 is beside it and slides.
        ClickTile(puzzle, "6");
        ClickTile(puzzle, "7");
        EngineLoop.RunFrames(30);
        // 6 stays at (2,-1), while 7 slides from (0,-2) to (1,-2).
        Assert.Equal((new Vector2(2, -1), new Vector2(1, -2)), (Tiles(puzzle)["6"], Tiles(puzzle)["7"]));
    }

    /// <summary>
    /// A shuffle of 100 random slides, seeded with 3 before the window opens, keeps the eight
    /// numbered tiles on eight different cells of the 3x3 grid and leaves them out of solved order.
    /// </summary>
    [Fact]
    public void SlidingTileShuffleOnlySlidesTilesSoEveryCellButOneHoldsATile()
    {
        EngineLoop.Reset();
        MaxDesktop(DESoftwareType.SlidingTile);
        SlidingTileShuffles(100);
        UnityEngine.Random.InitState(3);
        var puzzle = OpenSlidingTile();
        EngineLoop.RunFrames(30);

        // Tile "9" is the gap and is left out.
        var cells = Tiles(puzzle).Where(t => t.Key != "9").Select(t => t.Value).ToList();
        Assert.Equal(8, cells.Distinct().Count());
        Assert.All(cells, c => Assert.True(c.x is 0 or 1 or 2 && c.y is 0 or -1 or -2, $"{c} is off the grid"));
        // Solved order puts index i at (i % 3, -(i / 3)), e.g. index 4 at (1,-1); the shuffled
        // list must differ from it.
        Assert.NotEqual(Enumerable.Range(0, 8).Select(i => new Vector2(i % 3, -(i / 3))), cells);
    }
}
