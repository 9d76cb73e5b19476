/*
 * Runs a grid mine-finding minigame as a state machine (Title, Playing, Secret, Won, Lost), driven
 * by cell clicks, right clicks and mascot clicks sent from outside. Starting a game rebuilds the
 * cell grid, but mines are placed only on the first Playing click, so that cell is never a mine.
 * Reveals flood outward from zero-count cells, and a win comes once every non-mine cell is
 * revealed. When a vending-machine puzzle is started or its interactable was seen, the game opens
 * in Secret state, where clicks must hit a configured sequence before normal play. Wins save a
 * timed leaderboard entry and add a ticket.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Audio;
using Event;
using Event.MiniGames;
using Progress;
using Puzzles = Progress.Puzzles;
using Progress.SaveData;
using Progress.SaveData.NextRooms;
using Sirenix.Utilities;
using Steam;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

namespace Program.Minigames.MineSnifferV2
{
    public class MineSnifferGameLogic : MonoBehaviour
    {
        [Header("UI References")]
        [SerializeField] private GameObject cellPrefab;
        /// <summary>
        /// Shows the elapsed seconds, floored, and advances only while the state is Playing.
        /// </summary>
        [SerializeField] private MineSnifferDisplayPanel timerDisplay;
        /// <summary>
        /// Shows mineCount minus placed flags, which goes negative when more flags are placed than
        /// there are mines.
        /// </summary>
        [SerializeField] private MineSnifferDisplayPanel flagDisplay;
        /// <summary>
        /// Shows the tickets won this session; it and ticketRow are visible only in arcade cabinet
        /// mode.
        /// </summary>
        [SerializeField] private MineSnifferDisplayPanel ticketDisplay;
        [SerializeField] private GameObject ticketRow;
        [SerializeField] private Transform boardParent;
        [SerializeField] private GameObject titleScreen;
        [SerializeField] private GameObject highScoreScreen;
        [SerializeField] private GameObject secretScreen;
        [SerializeField] private Animator aikoAnimator;
        
        [Header("Leaderboard Settings")]
        [SerializeField] private GameObject rowPrefab;
        [SerializeField] private Transform rowContainer;
        
        /// <summary>
        /// Wins are saved under this name and looked up by it again to highlight the player's
        /// leaderboard row.
        /// </summary>
        private const string PlayerName = "MAX";

        [Header("Settings")]
        [SerializeField] private int width = 10;
        [SerializeField] private int height = 10;
        /// <summary>
        /// Must stay below width times height, because PlaceMines keeps drawing random cells until
        /// this many distinct mines are set and it always skips the first clicked cell.
        /// </summary>
        [SerializeField] private int mineCount = 10;
        
        [Header("VM Puzzle")]
        [SerializeReference] private List<Vector2Int> mineSnifferSpecialIndexes;
        /// <summary>
        /// Count of positions in mineSnifferSpecialIndexes matched so far; StartNewGame resets it
        /// to zero.
        /// </summary>
        private int currentSecretIndex;
        
        /// <summary>
        /// Indexed as grid[x, y]; ClearBoard recreates it empty and GenerateBoard fills it.
        /// </summary>
        private MineSnifferCellV2[,] grid;
        
        public enum GameState { Title, Playing, Secret, Won, Lost }
        private GameState currentState;
        /// <summary>
        /// Raised by SetState with the new state, after currentState is updated.
        /// </summary>
        public event Action<GameState> OnStateChanged;
        
        /// <summary>
        /// Seconds gathered only while Playing, so it freezes at the moment of a win or loss; the
        /// (int) casts drop the fraction, e.g. 37.8 gives a score of 37.
        /// </summary>
        private float timer;
        private int flagsPlaced;
        /// <summary>
        /// Tickets won since this component was created; only a win in GameOver raises it, and
        /// ResetSidePanelUI does not clear it.
        /// </summary>
        private int accumulatedTickets;
        
        private bool lastGameWon;
        private bool isViewingFromGameEnd;
        /// <summary>
        /// When true, the next Playing click places mines; StartNewGame leaves it false in Secret
        /// state so mines wait until RevertSecretState.
        /// </summary>
        private bool isFirstClick = true;
        private bool isArcadeCabinetMode;
        
        /// <summary>
        /// Time of the game whose result the leaderboard shows, or -1 when the leaderboard was
        /// opened from the menu.
        /// </summary>
        private int lastGameScore = -1;
        
        private static readonly int SetAikoLose = Animator.StringToHash("SetAikoLose");
        private static readonly int SetAikoWin = Animator.StringToHash("SetAikoWin");
        private static readonly int SetAikoSecret = Animator.StringToHash("SetAikoSecret");
        private static readonly int TriggerAikoPet = Animator.StringToHash("TriggerAikoPet");
        
        /// <summary>
        /// Stays set for AikoPetCooldown seconds after a pet, so repeated clicks on the title
        /// screen do not retrigger the animation.
        /// </summary>
        private bool isAikoPetting;
        private const float AikoPetCooldown = 1.5f;
        
        private void Start()
        {
            titleScreen.SetActive(true);
            highScoreScreen.SetActive(false);
            secretScreen.SetActive(false);
            ResetAikoToIdle();
        }

        /// <summary>
        /// Tickets are sent out only when HasTicketsInCurrentSession allows it, so non-cabinet
        /// sessions and sessions with zero tickets send nothing.
        /// </summary>
        private void OnDestroy()
        {
            if (HasTicketsInCurrentSession())
            {
                DESlowSpaceEvent.Sender.SendUpdateTickets(accumulatedTickets);
            }
        }
        
        public bool HasTicketsInCurrentSession()
        {
            return accumulatedTickets > 0 && isArcadeCabinetMode;
        }

        private void Update()
        {
            // Secret, Title, Won and Lost all leave the clock unchanged.
            if (currentState != GameState.Playing) return;
            timer += Time.deltaTime;
            UpdateTimerUI();
        }
        
        /// <summary>
        /// Rebuilds the grid and chooses Secret or Playing from the same vending-machine checks
        /// that ResetAikoToIdle uses; in both cases no mines exist until a Playing click.
        /// </summary>
        public void StartNewGame()
        {
            ClearBoard();
            GenerateBoard();

            ResetAikoToIdle();
            var isVMPuzzleStarted = SaveDataManager.Instance.IsPuzzleStarted(Puzzles.DEPuzzleId.M_XVendingMachine);
            var interactableState = NextRoomsPersistenceRepository.Instance.GetInteractableState("XVendingMachine_vendingMachine");
            var isInteractableSeen = !interactableState.IsNullOrWhitespace() && interactableState == "XVendingMachine_vendingMachine_seen";
            SetState(isInteractableSeen || isVMPuzzleStarted ? GameState.Secret : GameState.Playing);
            // False in Secret state, so the first regular click after RevertSecretState, which
            // sets this back to true, is the one that places mines.
            isFirstClick = currentState == GameState.Playing;
            
            currentSecretIndex = 0;

            ResetSidePanelUI();
            
            titleScreen.SetActive(false);
            highScoreScreen.SetActive(false);
            secretScreen.SetActive(false);
        }

        /// <summary>
        /// Leaves Secret mode after a wrong click with a fresh unmined grid in Playing state, so
        /// the click replayed by CheckForSecretCell counts as the first click and places mines.
        /// </summary>
        private void RevertSecretState()
        {
            ClearBoard();
            GenerateBoard();

            aikoAnimator.SetBool(SetAikoWin, false);
            aikoAnimator.SetBool(SetAikoLose, false);
            aikoAnimator.SetBool(SetAikoSecret, false);
            SetState(GameState.Playing);
            isFirstClick = true;

            ResetSidePanelUI();
            
            secretScreen.SetActive(false);
        }

        /// <summary>
        /// Empties the grid without regenerating it, so no cells exist until StartNewGame runs
        /// again.
        /// </summary>
        public void GoToTitleScreen()
        {
            SetState(GameState.Title);
            ClearBoard();
            ResetAikoToIdle();
            titleScreen.SetActive(true);
            highScoreScreen.SetActive(false);
            secretScreen.SetActive(false);

            ResetSidePanelUI();
        }
        
        /// <summary>
        /// Timer and flags reset for each game; the ticket display is only refreshed, because
        /// accumulatedTickets carries over between games.
        /// </summary>
        private void ResetSidePanelUI()
        {
            timer = 0;
            flagsPlaced = 0;
            UpdateTimerUI();
            UpdateFlagCountUI();
            UpdateTicketUI();
        }

        /// <summary>
        /// With the default arguments the leaderboard opens as from the menu: no score is
        /// remembered and no extra player row is added.
        /// </summary>
        public void ShowHighScore(bool fromGameEnd = false, int score = -1, bool won = false)
        {
            ClearBoard();
            
            isViewingFromGameEnd = fromGameEnd;
            lastGameScore = fromGameEnd ? score : -1;
            lastGameWon = fromGameEnd && won;
            
            PopulateLeaderboard();
            
            titleScreen.SetActive(false);
            highScoreScreen.SetActive(true);
            secretScreen.SetActive(false);
        }

        private void PopulateLeaderboard() {
            foreach (Transform child in rowContainer) {
                Destroy(child.gameObject);
            }
            
            // Scores are times, so ascending order ranks the fastest games first.
            var leaderboards = NextRoomsPersistenceRepository.Instance.GetMineSnifferLeaderboards()
                .OrderBy(e => e.score).ToList();
            
            var topFiveHasPlayer = false;
            
            // save position of max
            var playerIndex = -1;
            if (isViewingFromGameEnd && lastGameWon) {
                // GameOver saves a win before this view can open, so a winning result should have
                // a matching entry; with tied times the earliest matching entry is taken.
                playerIndex = leaderboards.FindIndex(e => e.gamertag == PlayerName && e.score == lastGameScore);
                if (playerIndex >= 0 && playerIndex < 5) {
                    topFiveHasPlayer = true;
                }
            }
            
            // Top 5 represents list
            var displayCount = Mathf.Min(leaderboards.Count, 5);
            for (var i = 0; i < displayCount; i++) {
                var entry = leaderboards[i];
                var highlight = isViewingFromGameEnd && lastGameWon && topFiveHasPlayer && i == playerIndex;
                CreateRow(i+1, entry.gamertag, entry.score, highlight);
            }
            
            if (!isViewingFromGameEnd) {
                return;
            }
            
            // A loss, or a win ranked below the top five, adds a separate player row at position
            // 6; e.g. a win at index 7 shows the top five plus this row.
            if (!lastGameWon || !topFiveHasPlayer)
            {
                CreateRow(6, PlayerName, lastGameScore, true, lastGameWon);
            }
        }

        /// <summary>
        /// didWin only matters for the extra player row; top-five rows use the default true.
        /// </summary>
        private void CreateRow(int pos, string playerName, int score, bool isPlayer, bool didWin = true) {
            var row = Instantiate(rowPrefab, rowContainer);
            var rowComponent = row.GetComponent<MineSnifferLeaderboardRow>();
            rowComponent.Setup(pos, playerName, score, isPlayer, didWin);
        }

        /// <summary>
        /// Clears the win and lose poses. The secret pose is set here and cleared only by
        /// RevertSecretState, and its sound plays on every call where the vending-machine condition
        /// holds.
        /// </summary>
        private void ResetAikoToIdle()
        {
            aikoAnimator.SetBool(SetAikoWin, false);
            aikoAnimator.SetBool(SetAikoLose, false);

            var isVMPuzzleStarted = SaveDataManager.Instance.IsPuzzleStarted(Puzzles.DEPuzzleId.M_XVendingMachine);
            var interactableState = NextRoomsPersistenceRepository.Instance.GetInteractableState("XVendingMachine_vendingMachine");
            var isInteractableSeen = !interactableState.IsNullOrWhitespace() && interactableState == "XVendingMachine_vendingMachine_seen";
            if (isInteractableSeen || isVMPuzzleStarted)
            {
                AudioController.PlayOneShot(FMODEvents.Instance.ms_vendingMachineMode);
                aikoAnimator.SetBool(SetAikoSecret, true);
            } 
        }

        /// <summary>
        /// Destroys the existing cell objects, skipping any already gone, then replaces the grid
        /// with an empty array sized from the current width and height.
        /// </summary>
        private void ClearBoard()
        {
            if (grid != null)
            {
                foreach (var cell in grid)
                    if (cell) Destroy(cell.gameObject);
            }
            grid = new MineSnifferCellV2[width, height];
        }
        
        /// <summary>
        /// Instantiates one cell per position under boardParent, row by row, so children are added
        /// in y-major order; each cell gets its coordinates and this component.
        /// </summary>
        private void GenerateBoard()
        {
            for (var y = 0; y < height; y++)
            {
                for (var x = 0; x < width; x++)
                {
                    var cellObj = Instantiate(cellPrefab, boardParent);
                    var cell = cellObj.GetComponent<MineSnifferCellV2>();
                    cell.Initialize(x, y, this);
                    grid[x, y] = cell;
                }
            }
        }

        /// <summary>
        /// Draws random cells until mineCount distinct mines are set, rejecting the clicked cell
        /// and repeat picks, then stores the neighbor count on each non-mine. Neighbors of the
        /// start cell can still be mines, so the first reveal may show a number.
        /// </summary>
        private void PlaceMines(int startX, int startY)
        {
            var minesToPlace = mineCount;
            while (minesToPlace > 0)
            {
                var x = Random.Range(0, width);
                var y = Random.Range(0, height);

                // Avoid placing first safe zone
                if (x == startX && y == startY) continue; 
                
                if (grid[x, y].IsMine) continue;
                grid[x, y].IsMine = true;
                minesToPlace--;
            }

            for (var y = 0; y < height; y++)
            {
                for (var x = 0; x < width; x++)
                {
                    if (grid[x, y].IsMine) continue;
                    grid[x, y].AdjacentMines = GetAdjacentMineCount(x, y);
                }
            }
        }

        /// <summary>
        /// Scans the 3 by 3 block around (x, y), clipped to the board; the center is included but
        /// adds nothing, because only non-mines are counted. A corner cell checks 4 positions.
        /// </summary>
        private int GetAdjacentMineCount(int x, int y)
        {
            var adjacentMines = 0;
            for (var i = -1; i <= 1; i++)
            {
                for (var j = -1; j <= 1; j++)
                {
                    var nx = x + i;
                    var ny = y + j;
                    if (nx >= 0 && nx < width && ny >= 0 && ny < height) 
                    { 
                        var neighbor = grid[nx, ny]; 
                        if (neighbor.IsMine) adjacentMines++; 
                    }
                }
            }
            return adjacentMines;
        }
        
        /// <summary>
        /// In Won or Lost, any cell click opens the leaderboard with the frozen time.
        /// </summary>
        public void OnCellClick(int x, int y)
        {
            switch (currentState)
            {
                default:
                case GameState.Title: return;
                case GameState.Secret: 
                    CheckForSecretCell(x, y);
                    return;
                case GameState.Playing: 
                    // Mines are placed before the clicked cell is read, so its AdjacentMines is
                    // already set when it is revealed.
                    if (isFirstClick)
                    {
                        PlaceMines(x, y);
                        isFirstClick = false;
                    }
                
                    var cell = grid[x, y];
                    // Revealed or flagged cells ignore left clicks, so a flag blocks an accidental
                    // reveal and no win check runs.
                    if (!cell.IsRevealed && !cell.IsFlagged)
                    {
                        RevealCell(x, y);
                        CheckWinCondition(x, y);
                    }

                    break;
                case GameState.Won:
                case GameState.Lost:
                    ShowHighScore(true, (int)timer, currentState == GameState.Won);
                    break;
            }
        }

        /// <summary>
        /// Right clicks toggle flags only in Playing; in Title and Secret they do nothing, and
        /// after a game ends they open the leaderboard.
        /// </summary>
        public void OnCellRightClick(int x, int y)
        {
            if (currentState is GameState.Won or GameState.Lost)
            {
                ShowHighScore(true, (int)timer, currentState == GameState.Won);
                return;
            }
            if (currentState != GameState.Playing) return;
            var cell = grid[x, y];
            if (cell.IsRevealed) return;
            var isFlagged = cell.ToggleFlag();
            // Uses the state returned by the toggle, so removing a flag decrements the count.
            if (isFlagged) flagsPlaced++; else flagsPlaced--;
            UpdateFlagCountUI();
            AudioController.PlayOneShot(FMODEvents.Instance.ms_setFlag);
        }

        /// <summary>
        /// Recursive flood reveal: a zero-count cell reveals its 3 by 3 neighbors, and revealed or
        /// flagged cells stop the recursion, including the revisited center. A zero cell has no
        /// mine neighbors, so the flood never reaches a mine; only a direct click can.
        /// </summary>
        private void RevealCell(int x, int y)
        {
            var cell = grid[x, y];
            if (cell.IsRevealed || cell.IsFlagged) return;
            
            cell.Reveal(cell.IsMine);
            
            // A mine ends the game at once, before any flooding.
            if (cell.IsMine)
            {
                AudioController.PlayOneShot(FMODEvents.Instance.ms_revealBomb);
                AudioController.PlayOneShot(FMODEvents.Instance.ms_gameEndLost);
                GameOver(false);
                return;
            }

            if (cell.AdjacentMines != 0) return;

            for (var i = -1; i <= 1; i++)
            {
                for (var j = -1; j <= 1; j++)
                {
                    var nx = x + i;
                    var ny = y + j;
                    if (nx < 0 || nx >= width || ny < 0 || ny >= height) continue;
                    RevealCell(nx, ny);
                }
            }
        }

        /// <summary>
        /// Secret positions must be clicked strictly in list order; each match calls Reveal(false,
        /// true) on the cell, and the last match shows secretScreen. Any other click, including one
        /// after the sequence is complete, drops back to normal play and replays that click. E.g.
        /// with three positions, hitting the first two and then a wrong cell starts a regular game
        /// whose first move is that wrong cell.
        /// </summary>
        private void CheckForSecretCell(int x, int y)
        {
            if (currentSecretIndex < mineSnifferSpecialIndexes.Count)
            {
                var anticipatedPosition = mineSnifferSpecialIndexes[currentSecretIndex];
                if (anticipatedPosition.x == x && anticipatedPosition.y == y)
                {
                    currentSecretIndex++;
                    var cell = grid[x, y];
                    cell.Reveal(false, true);
                    if (currentSecretIndex == mineSnifferSpecialIndexes.Count)
                    {
                        AudioController.PlayOneShot(FMODEvents.Instance.nr_puzzleSuccess);
                        secretScreen.gameObject.SetActive(true);
                    }
                    else
                    {
                        AudioController.PlayOneShot(FMODEvents.Instance.ms_revealSecretSquare);
                    }
                    
                    return;
                }
            }
            RevertSecretState();
            // Now in Playing with isFirstClick true, so this places mines while avoiding the
            // replayed cell.
            OnCellClick(x, y);
        }

        /// <summary>
        /// A win needs every non-mine cell revealed; flags are not required, so unflagged mines can
        /// remain.
        /// </summary>
        private void CheckWinCondition(int x, int y)
        {
            var hasUnrevealedCellsWithoutLastClicked = grid.Cast<MineSnifferCellV2>().Any(cell => !cell.IsMine && !cell.IsRevealed);
            if (hasUnrevealedCellsWithoutLastClicked)
            {
                AudioController.PlayOneShot(FMODEvents.Instance.ms_revealSquare);
                return;
            }
            
            AudioController.PlayOneShot(FMODEvents.Instance.ms_revealLastSquare);
            AudioController.PlayOneShot(FMODEvents.Instance.ms_genericGameEnd);
            GameOver(true);
        }

        /// <summary>
        /// A loss reveals every mine and stops there; only a win saves the truncated time to the
        /// leaderboard and adds a ticket.
        /// </summary>
        private void GameOver(bool won)
        {
            // The state changes first, so Update stops advancing the timer from here on.
            SetState(won ? GameState.Won : GameState.Lost);

            if (!won)
            {
                foreach (var cell in grid)
                {
                    if (!cell.IsMine) continue;
                    cell.Reveal();
                }
                aikoAnimator.SetBool(SetAikoLose, true);
                return;
            }
            aikoAnimator.SetBool(SetAikoWin, true);
            NextRoomsPersistenceRepository.Instance.AddNewMineSnifferLeaderboardEntry(PlayerName, (int)timer);
            accumulatedTickets++;
            UpdateTicketUI();
        }

        private void SetState(GameState newState)
        {
            currentState = newState;
            OnStateChanged?.Invoke(newState);
        }

        private void UpdateTimerUI()
        {
            if (timerDisplay) timerDisplay.SetValue(Mathf.FloorToInt(timer));
        }

        private void UpdateFlagCountUI()
        {
            // E.g. 10 mines and 3 flags shows 7.
            if (flagDisplay) flagDisplay.SetValue(mineCount - flagsPlaced);
        }

        private void UpdateTicketUI()
        {
            if (ticketDisplay) ticketDisplay.SetValue(accumulatedTickets);
        }

        /// <summary>
        /// Also shows or hides the ticket widgets; HasTicketsInCurrentSession depends on this flag.
        /// </summary>
        public void SetArcadeCabinetMode(bool isArcadeCabinetMode)
        {
            this.isArcadeCabinetMode = isArcadeCabinetMode;
            ticketDisplay.gameObject.SetActive(isArcadeCabinetMode);
            ticketRow.SetActive(isArcadeCabinetMode);
        }
        
        
        private IEnumerator AikoPetCooldownRoutine()
        {
            isAikoPetting = true;
            yield return new WaitForSeconds(AikoPetCooldown);
            isAikoPetting = false;
        }
        
        /// <summary>
        /// Playing or Secret restarts the game, Title pets the mascot unless the cooldown is
        /// running or the secret pose is set, and Won or Lost opens the leaderboard.
        /// </summary>
        public void DidClickOnAiko()
        {
            switch (currentState)
            {
                default: return;
                case GameState.Playing:
                case GameState.Secret:
                    StartNewGame();
                    AudioController.PlayOneShot(FMODEvents.Instance.ms_uiAdvance);
                    break;
                case GameState.Title:
                    if (!isAikoPetting && !aikoAnimator.GetBool(SetAikoSecret))
                    {
                        // Unlock petting achievement
                        if (!SteamAchievementService.Instance.IsAchievementUnlocked(SteamAchievementsConstants.CanIPetThatDog))
                        {
                            // The lock is checked first, so the unlock is only requested while the
                            // achievement is still locked.
                            SteamAchievementService.Instance.UnlockAchievement(SteamAchievementsConstants.CanIPetThatDog);
                        }
                        
                        // Default Aiko petting anim
                        AudioController.PlayOneShot(FMODEvents.Instance.ms_petDog);
                        aikoAnimator.SetTrigger(TriggerAikoPet);
                        StartCoroutine(AikoPetCooldownRoutine());
                    }
                    break;
                case GameState.Won:
                case GameState.Lost:
                    ShowHighScore(true, (int)timer, currentState == GameState.Won);
                    break;
            }
        }
    }
}
