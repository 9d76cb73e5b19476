/*
 * Runs the G-Admin chess puzzle, in which files in the chessboard directory stand for white pieces
 * and the player places a piece by renaming its file to a board square such as A2. On setup it
 * subscribes to window events and opens a Tower window that cannot be closed. Each file-system
 * event goes through CheckOSEventValidation, which supplies the chessboard controller.
 * ReceiveMessage then undoes renames to squares outside the six allowed ones or onto an occupied
 * square, deletes duplicates that break the piece limits, and resyncs the physical chessboard.
 * After each white-piece rename, ValidateSolvedState checks whether all six squares hold the
 * pieces in solutionBoard; if so it plays the checkmate animation, saves the magic circle's new
 * state, closes chessboard windows and raises the desktop glitch level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using DEInput;
using Event;
using Files;
using Models;
using OS.Daemon;
using Program;
using Program.Pizarro;
using Program.Terminal;
using Program.Terminal.Tower;
using Program.Tower;
using Program.Tower.Interactables.ChessRoom;
using Program.Tower.Navigation;
using Progress.SaveData.Tower;
using SODefinitions.TerminalSO;
using Steam;
using UnityEngine;
using Windows;
using Utils;

namespace Progress.Puzzles.Guppy
{
    [CreateAssetMenu(fileName = "G-Admin", menuName = "DEPuzzle/Guppy/G-Admin", order = 1)]
    public class DEPuzzleGuppyAdmin : DEPuzzle, IDESubscriber<DEWindowEvent>
    {
        /// <summary>
        /// Interactable id and state id written together in ValidateSolvedState once the board is
        /// solved.
        /// </summary>
        private const string magicCircleInteractableId = "int_GChessRoom_circle";
        private const string magicCircleAfterCheckmateStateId = "int_GChessRoom_circle_afterCheckmate";
        
        /// <summary>
        /// Maps each white piece's requiredFileId to the localization key of its default filename.
        /// The keys decide which files count as white pieces, and the values let a rejected rename
        /// restore the piece's localized name.
        /// </summary>
        private readonly Dictionary<string, string> whitePieces = new Dictionary<string, string>()
        {
            // Unique Id : Localized Filename Key
            {PawnId, "filename_gadm_whitePawn"}, // Should be 6
            {KingId, "filename_gadm_whiteKing"}, // Should be 1
            {KnightId, "filename_gadm_whiteKnight"}, // Should be 2
            {RookId, "filename_gadm_whiteRook"}, // Should be 2
        };
        
        /// <summary>
        /// These ids are consts, so the dictionaries above can reference them even though they are
        /// declared later.
        /// </summary>
        private const string PawnId = "gadmin-pawn";
        private const string KingId = "gadmin-king";
        private const string KnightId = "gadmin-knight";
        private const string RookId = "gadmin-rook";
        
        /// <summary>
        /// The six squares a white piece may be renamed to; a file counts as placed on the board
        /// only when its filename matches one of these, ignoring case.
        /// </summary>
        private readonly List<string> possibleBoardPositions = new List<string>()
        {
            A2PosFilename, A3PosFilename, B1PosFilename, B2PosFilename, C1PosFilename, C2PosFilename,
        };

        /// <summary>
        /// Squares that may not be duplicated; when the original file of a FileDuplicated event has
        /// one of these names, the copy is deleted and the black-pieces warning is sent.
        /// </summary>
        private readonly List<string> restrictedBoardPositions = new List<string>()
        {
            A1PosFilename, B3PosFilename, C3PosFilename,
        };
        

        private const string A2PosFilename = "A2";
        private const string A3PosFilename = "A3";
        private const string B1PosFilename = "B1";
        private const string B2PosFilename = "B2";
        private const string C1PosFilename = "C1";
        private const string C2PosFilename = "C2";

        private const string A1PosFilename = "A1";
        private const string B3PosFilename = "B3";
        private const string C3PosFilename = "C3";
        
       /// <summary>
       /// Target layout checked by CheckSolvedState, one piece id per allowed square. It uses 1
       /// pawn, 1 king, 2 knights and 2 rooks, which stays within the caps in
       /// CheckWhitePieceCountValid.
       /// </summary>
       private readonly Dictionary<string, string> solutionBoard = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase)
       {
           // Position : UniqueId
           {A2PosFilename, PawnId},
           {A3PosFilename, RookId},
           {B1PosFilename, KingId},
           {B2PosFilename, KnightId},
           {C1PosFilename, RookId},
           {C2PosFilename, KnightId}
       };
       
       /// <summary>
       /// Localization keys for the greeting printed in the Tower terminal; SpawnUnclosableTower
       /// picks the whitePawn variant when the chessboard's saved state is the after-pawn one.
       /// </summary>
       private readonly string towerGuppyWelcomeText = "TowerGuppy_welcomeText";
       private readonly string towerGuppyWelcomeTextWhitePawn = "TowerGuppy_welcomeText_whitePawn";
       
       /// <summary>
       /// Id used to look up the chessboard controller in the tower scene and to read its saved
       /// state.
       /// </summary>
       private readonly string chessboardInteractableId = "int_GChessRoom_chessboard";

        /// <summary>
        /// Command run through the tower's TerminalTowerBeacon whenever the chessboard folder
        /// window closes.
        /// </summary>
        [SerializeField] private TerminalCommandSO exitCmd;
        
        public override List<DEUser> User => new List<DEUser>() { DEUser.GAdmin };

        public override List<DEPizarroTalkToMeDialogue> PizarroTalkToMeDialogues => new List<DEPizarroTalkToMeDialogue>()
        {
            new("Guppy_TalkToMe_AdminDesktop", DEPizarroAnimation.None),
            new("Guppy_GenericTalkToMe_3", DEPizarroAnimation.None),
        };
        
        public override async void InitializePuzzle()
        {
            base.InitializePuzzle();
            // Subscribing before the await means window events are received even while the Tower
            // window is still spawning.
            DEWindowObserver.Instance.AddSubscriber(this);
            await SpawnUnclosableTower();
        }
        
        public override void OnDestroy()
        {
            base.OnDestroy();
            // Removes the subscription added in InitializePuzzle so the observer stops sending
            // window events to this destroyed puzzle.
            DEWindowObserver.Instance.DeleteSubscriber(this);
        }


        /// <summary>
        /// Handles file-system events for the chessboard directory. Each branch ends with
        /// chessboard.ValidateBoardPieces, so the physical board follows whatever files remain
        /// after any rename or deletion made here.
        /// </summary>
        public override async void ReceiveMessage(DEOSEvent osEvent)
        {
            base.ReceiveMessage(osEvent);

            // A null controller means the puzzle is already solved, the event is outside the
            // chessboard directory, or the tower scene is not open; in any of these cases the
            // event is ignored.
            var chessboard = CheckOSEventValidation(osEvent);
            if (!chessboard)
                return;
            switch (osEvent.OSEventType)
            {
                // Only deletions resync the board; other reload kinds fall through to the return
                // without changes.
                case DEOSEventType.FileSystemReload:
                    if (osEvent.FileOperationType == DEOSFileOperationType.FileDeleted)
                    {
                        chessboard.ValidateBoardPieces();
                    }
                    return;
                
                case DEOSEventType.FileRenamed:
                    // Renames of files that are not white pieces (no matching requiredFileId) are
                    // left alone.
                    if (!whitePieces.Keys.Contains(osEvent.FileData.file.requiredFileId))
                        return;
                    var renamedChessPieceFile = osEvent.FileData.file;
                    // Looked up before any check so either rejection path below can restore the
                    // piece's default name, for example the localized text of
                    // filename_gadm_whiteKing.
                    var localizedOriginalFilename = 
                        await LocalizationUtils.GetLocalizedFileNamesString(whitePieces[renamedChessPieceFile.requiredFileId]);
                    
                    // Comparison ignores case, so "b1" is accepted as B1. There is no return after
                    // the revert, so the occupancy check, resync and solved check below still run.
                    if (!possibleBoardPositions.Contains(renamedChessPieceFile.filename, System.StringComparer.OrdinalIgnoreCase))
                    {
                        DENotificationEvent.Sender.SendWarning(
                            "GAdminInvalidChessboardPositionAlertTitle",
                            "GAdminInvalidChessboardPositionAlertBody");
                        
                        await RenameFileBack(renamedChessPieceFile, localizedOriginalFilename);
                    }

                    // Rejects a rename onto a square another white piece already holds; for
                    // example, a second file renamed to A2 is renamed back.
                    if (!await CheckBoardValidState())
                    {
                        await RenameFileBack(renamedChessPieceFile, localizedOriginalFilename);
                    }
                    
                    //Update physical chessboard state:
                    //Chessboard pieces already in valid places should still be valid
                    //Pieces removed from valid places should be invalidated
                    //Pieces added to valid places should be validated
                    
                    chessboard.ValidateBoardPieces();
                    // Runs after every white-piece rename, including reverted ones; it does
                    // nothing unless all six squares are filled.
                    await ValidateSolvedState();
                    return;
                
                case DEOSEventType.FileRegenerated:
                    chessboard.ValidateBoardPieces();
                    return;
                
                case DEOSEventType.FileDuplicated:
                    // The restricted check uses the original's filename, while the deletion
                    // targets the new copy in FileData.
                    if (restrictedBoardPositions.Contains(osEvent.OriginalFileData.file.filename, System.StringComparer.OrdinalIgnoreCase))
                    {
                        await FileIO.DeleteFileByFilepath(osEvent.FileData.file.GetFilepath(), DEUser.NotSet, DEOSFileOperationType.FileDeleted);
                        
                        DENotificationEvent.Sender.SendWarning(
                            "GAdminInvalidChessboardPiecesAlertTitle",
                            "GAdminInvalidChessboardBlackPiecesAlertBody");
                        
                        return;
                    }
                    
                    // check adding another copy of a great piece
                    if (!await CheckWhitePieceCountValid())
                    {
                        // A copy that pushes any piece type over its cap is deleted;
                        // CheckWhitePieceCountValid has already sent the matching warning.
                        await FileIO.DeleteFileByFilepath(osEvent.FileData.file.GetFilepath(), DEUser.NotSet, DEOSFileOperationType.FileDeleted);
                    }
                    chessboard.ValidateBoardPieces();
                    return;
                
                default:
                    return;
            }
        }

        /// <summary>
        /// Returns the chessboard controller only when the event should be handled. Once the
        /// chessboard's saved state is the checkmate state, every later event is ignored, which
        /// freezes the solved board.
        /// </summary>
        private ChessboardInteractableController CheckOSEventValidation(DEOSEvent osEvent)
        {
            // Status: Solved || Reward Claimed
            if (TowerPersistenceRepository.Instance.GetInteractableState("int_GChessRoom_chessboard") == "int_GChessRoom_chessboard_checkmate")
                return null;

            // FileRegenerated events pass this check whatever their FileData; every other type
            // must carry a file whose parent is the chessboard directory.
            if (osEvent.OSEventType != DEOSEventType.FileRegenerated && (osEvent.FileData == null || osEvent.FileData.file.parentDirectoryID != StringConstants.FileSysConstants.GAdmin.ChessboardFileDirectory))
                return null;
            
            var roomNav = TowerSceneNavigationController.Instance;
            if (!roomNav)
            {
                Debug.LogError($"Initializing puzzle without tower open... waiting for room navigation to initialize interactable mapping");
                return null;
            }
            // The interactable is cast directly to ChessboardInteractableController using the id
            // in chessboardInteractableId.
            return (ChessboardInteractableController) roomNav.GetInteractableFromId(chessboardInteractableId);
        }


        /// <summary>
        /// Counts white pieces in the chessboard directory by id and checks the caps of 1 king, 2
        /// knights, 2 rooks and 6 pawns. Checks run in that order and stop at the first breach, so
        /// only one warning is sent per call.
        /// </summary>
        private async UniTask<bool> CheckWhitePieceCountValid()
        {
            var allWhitePieces = await GetAllWhitePieceFiles();
            int kingCount = 0, knightCount = 0, rookCount = 0, pawnCount = 0;
            foreach (var file in allWhitePieces)
            {
                switch (file.requiredFileId)
                {
                    case KingId: ++kingCount;
                        break;
                    case KnightId: ++knightCount;
                        break;
                    case RookId: ++rookCount;
                        break;
                    case PawnId: ++pawnCount;
                        break;
                }
            }

            // Each failing cap sends the same title with a body key specific to the piece type.
            if (kingCount > 1)
            {
                DENotificationEvent.Sender.SendWarning(
                    "GAdminInvalidChessboardPositionAlertTitle",
                    "GAdminInvalidKingQuantityAlertBody");
                return false;
            }
            
            if (knightCount > 2)
            {
                DENotificationEvent.Sender.SendWarning(
                    "GAdminInvalidChessboardPositionAlertTitle",
                    "GAdminInvalidKnightQuantityAlertBody");
                return false;
            }

            if (rookCount > 2)
            {
                DENotificationEvent.Sender.SendWarning(
                    "GAdminInvalidChessboardPositionAlertTitle",
                    "GAdminInvalidRookQuantityAlertBody");
                return false;
            }

            // Exactly six pawns unlocks the ArmyOfPawns achievement if it is still locked; because
            // this test runs before the pawn cap, a seventh pawn gets the warning instead.
            if (pawnCount == 6 && !SteamAchievementService.Instance.IsAchievementUnlocked(SteamAchievementsConstants.ArmyOfPawns))
            {
                // unlock hidden achievement            
                SteamAchievementService.Instance.UnlockAchievement(SteamAchievementsConstants.ArmyOfPawns);
            }
            if (pawnCount > 6)
            {
                DENotificationEvent.Sender.SendWarning(
                    "GAdminInvalidChessboardPositionAlertTitle",
                    "GAdminInvalidPawnQuantityAlertBody");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false when two white-piece files in the chessboard directory share a
        /// board-square name, comparing case-insensitively so "a2" and "A2" count as the same
        /// square; files named anything else are skipped.
        /// </summary>
        private async UniTask<bool> CheckBoardValidState()
        {
            var allWhitePieces = await GetAllWhitePieceFiles();
            var seenPositions = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var file in allWhitePieces.Where(file => possibleBoardPositions.Contains(file.filename, StringComparer.OrdinalIgnoreCase)))
            {
                if (!seenPositions.Add(file.filename))
                {
                    // file would only be in possible board position if it is in chessboard directory
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Called after each white-piece rename. It checks solutionBoard only when all six allowed
        /// squares are occupied, and either runs the solve sequence or sends the incorrect-solution
        /// warning.
        /// </summary>
        private async UniTask ValidateSolvedState()
        {
            // check 6 pieces in chessboard folder and unique
            if (!await IsBoardFull())
                return;
            
            // Input stays disabled from here until the glitch level is set, so the player cannot
            // act during the checkmate animation.
            if (await CheckSolvedState())
            {
                // Block input, focus to Tower, and dissolve magic circle
                InputController.Instance.SetInputInteractable(false);
                
                //Focus tower
                var towerWindowControllers = DEWindowManager.Instance.GetAllWindowsOfSoftware(DESoftwareType.Tower);
                if (towerWindowControllers.Any())
                {
                    towerWindowControllers.First().FocusWindow();
                }
                
                //Disolve circle and set magic set state after
                var roomNav = TowerSceneNavigationController.Instance;
                if (!roomNav)
                {
                    Debug.LogError($"Initializing puzzle without tower open... waiting for room navigation to initialize interactable mapping");
                    return;
                }
                
                // The controller is fetched again here rather than passed in, using the same id as
                // CheckOSEventValidation.
                var chessboard = (ChessboardInteractableController) roomNav.GetInteractableFromId(chessboardInteractableId);
                await chessboard.AnimateCheckMate();
                
                // Saving this state makes CheckOSEventValidation ignore later file events and lets
                // the tower show the magic circle in its after-checkmate form.
                TowerPersistenceRepository.Instance.SetInteractableState(magicCircleInteractableId, magicCircleAfterCheckmateStateId);
                
                //Send alert
                DENotificationEvent.Sender.SendInfoAlert(
                    "GAdminSolvedChessboardAlertTitle",
                    "GAdminSolvedChessboardAlertBody");

                // The windows closed here carry the same filepath that the DEWindowEvent handler
                // at the end of this class watches for.
                var chessboardWindows = DEWindowManager.Instance.GetAllWindowInstancesForFilepath("root/chessboard.folder");
                foreach (var windowController in chessboardWindows)
                {
                    windowController.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation);
                }
                
                // Raises the saved desktop glitch level by one step: 0 to 1, 1 to 2 and 2 to 3;
                // level 3 or any other value leaves it unchanged. The Current?. call skips the
                // step when no glitch controller exists.
                var desktopGlitchLevel = GuppyPersistenceRepository.Instance.GetDesktopGlitchLevel();
                switch (desktopGlitchLevel)
                {
                    // DesktopGlitchName = Origin | First | Second | Third
                    case 0:
                        // set glitch level to 1 - this shouldn't be possible
                        DesktopGlitchController.Current?.SetGlitchLevel(1);
                        Debug.Log($"GAdmin setting glitch to 1 - this should be impossible");
                        break;
                    case 1:
                        // set glitch level to 2
                        DesktopGlitchController.Current?.SetGlitchLevel(2);
                        break;
                    case 2:
                        // set glitch level 3
                        DesktopGlitchController.Current?.SetGlitchLevel(3);
                        break;
                    default:
                        // do nothing
                        break;
                }
                
                // Restore input if nothing happens after magic circle closed
                InputController.Instance.SetInputInteractable(true);
            }
            else
            {
                // all incorrect, send out alert
                DENotificationEvent.Sender.SendWarning(
                    "GAdminIncorrectChessboardSolutionAlertTitle",
                    "GAdminIncorrectChessboardSolutionAlertBody");
                return;
            }
        }

        /// <summary>
        /// Counts distinct allowed squares taken by any file in the chessboard directory, whether
        /// or not it is a white piece; the board is full when the count is 6.
        /// </summary>
        private async UniTask<bool> IsBoardFull()
        {
            var dir = await FileIO.ReadDirectoryFromIDAsync(StringConstants.FileSysConstants.GAdmin.ChessboardFileDirectory);
            // Filenames are compared ignoring case both here and in the hash set, so "A2" and "a2"
            // fill one square, not two.
            var allWhitePieces = dir.fileList.Where(file => possibleBoardPositions.Contains(file.filename, StringComparer.OrdinalIgnoreCase)).Select(file => file.filename);
            var seenPositions = allWhitePieces.ToHashSet(StringComparer.OrdinalIgnoreCase);
            return seenPositions.Count == 6;
        }

        /// <summary>
        /// Compares each square in solutionBoard with the requiredFileId of the white-piece file
        /// named after it. It relies on IsBoardFull having passed, so every square has a file.
        /// </summary>
        private async UniTask<bool> CheckSolvedState()
        {
            // Board is full, we should only have white pieces in chessboard
            var allWhitePieceFiles = await GetAllWhitePieceFiles();
            
            // Collects the squares whose file does not hold the expected piece; the board is
            // solved only when no square is collected, for example a king on A2 instead of the
            // pawn makes it unsolved.
            var unequalPositions = 
                from kvp in solutionBoard 
                let position = kvp.Key
                let pieceAtPosition = kvp.Value 
                let fileAtPosition = allWhitePieceFiles.FirstOrDefault(f => string.Equals(f.filename, position, StringComparison.OrdinalIgnoreCase)) 
                where fileAtPosition.requiredFileId != pieceAtPosition 
                select pieceAtPosition;

            
            return !unequalPositions.Any();
        }

        /// <summary>
        /// Reads the chessboard directory and keeps only files whose requiredFileId is a key of
        /// whitePieces; files with a null id are skipped before the lookup.
        /// </summary>
        private async UniTask<List<DEFile>> GetAllWhitePieceFiles()
        {
            var dir = await FileIO.ReadDirectoryFromIDAsync(StringConstants.FileSysConstants.GAdmin.ChessboardFileDirectory);
            return dir.fileList.Where(x => x.requiredFileId != null && whitePieces.Keys.Contains(x.requiredFileId)).ToList();
        }

        /**
         * Undo rename.
         */
        private async UniTask RenameFileBack(DEFile file, string originalFilename)
        {
            // The current path is captured before filename changes, because UpdateFileWithRename
            // receives the file's earlier location separately.
            var prevFilepath = file.GetFilepath();
            file.filename = originalFilename;
            await FileIO.UpdateFileWithRename(file, prevFilepath);
        }

        /// <summary>
        /// Opens the Tower window in the TowerGuppy section, makes it impossible to close, and
        /// prints the welcome text before the player can type.
        /// </summary>
        private async UniTask SpawnUnclosableTower()
        {
            WindowController towerWindowController = null;
            // ToCoroutine hands the spawned window to the callback, which stores it in
            // towerWindowController for the code below.
            await WindowSpawnerController.SpawnWindow(
                new WindowRecipe(DESoftwareType.Tower, "soft_Tower", WindowSpawningType.Centered, Vector2.zero,
                    Vector2.zero, TaskbarTabType.Buffer, false)
            ).ToCoroutine(
                result =>
                {
                    towerWindowController = result;
                }
            );

            // If spawning fails, the error is logged and none of the tower setup below runs.
            if (!towerWindowController)
            {
                Debug.LogError($"DEInitTowerAction: Unable to spawn Tower");
            }
            else
            {
                towerWindowController.SetCanCloseWindow(false);
                
                var towerController = towerWindowController.GetComponent<TowerController>();
                var terminalController = towerWindowController.GetComponent<TerminalController>();
                // The prompt stays disabled through setup, the fade-in and the welcome text, and
                // is enabled only after the text is printed.
                terminalController.DisableInputPrompt();
                towerController.SetupTower(DETowerSection.TowerGuppy);
                
                var title = await LocalizationUtils.GetLocalizedSoftwareString("Tower_Title");
                towerWindowController.SetupAndFocusWindow(title, DESoftwareType.Tower, "soft_Tower", towerController);
                towerController.AdjustSectionUI(DETowerSection.TowerGuppy);
                
                // The after-pawn chessboard state controls both the fade-in argument and which
                // welcome text is printed.
                var chessboardState = TowerPersistenceRepository.Instance.GetInteractableState(chessboardInteractableId);
                var finishedWhitePawnSection = chessboardState == "int_GChessRoom_chessboard_afterPawn";
                
                await towerController.TransitionFadeIn(finishedWhitePawnSection);
                
                var towerText = "";
                
                if (finishedWhitePawnSection)
                {
                    towerText = await LocalizationUtils.GetLocalizedTowerRoomString(towerGuppyWelcomeTextWhitePawn);
                }
                else
                {
                    towerText = await LocalizationUtils.GetLocalizedTowerRoomString(towerGuppyWelcomeText);
                }
                
                await terminalController.PrintOutput(towerText);
                // Sets the terminal prompt to "G>" before input is enabled.
                terminalController.SetInputPromptText("G>");
                terminalController.EnableInputPrompt();
            }
        }

        /// <summary>
        /// Whenever a window with the chessboard folder's path closes, exitCmd is run through the
        /// TerminalTowerBeacon on the tower navigation object, as if the player had typed it, with
        /// null as the second argument.
        /// </summary>
        public void ReceiveMessage(DEWindowEvent deEvent)
        {
            if (deEvent.WindowEventType == DEWindowEventType.WindowClose && deEvent.Filepath == "root/chessboard.folder")
            {
                TowerSceneNavigationController.Instance.gameObject.GetComponent<TerminalTowerBeacon>().DidExecuteCommandThroughTower(exitCmd, null);
            }
        }
    }
}
