/*
 * Runs the WormHole arcade window, switching between the main menu, instructions, leaderboard and
 * gameplay panels. A round starts by building the projectile pools, enabling the spaceship and
 * having the game manager reset and spawn. It ends when a GameOver event arrives through the
 * slow-space observer. The round score is merged into the persisted top list before the
 * leaderboard is drawn, so a new entry can be marked by a blinking tween and a ship marker. Arcade
 * cabinet mode, forwarded to the game manager, requires an arcade card file to start and decides
 * whether session tickets are sent when the window is destroyed.
 */
using System.Collections.Generic;
using Audio;
using Progress.SaveData;
using Progress.SaveData.NextRooms;
using DEInput;
using DG.Tweening;
using Event;
using Event.MiniGames;
using Files;
using Progress;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Windows;

namespace Program.Minigames.SlowSpace
{
    public class SlowSpaceWindowController : MusicSoftwareController, IDESubscriber<DESlowSpaceEvent>
    {
        [Header("Main References")]
        [SerializeField] private GameObject maineMenuUI;
        [SerializeField] private GameObject leaderboardUI;
        [SerializeField] private List<TMP_Text> leaderboardLabels;
        [SerializeField] private RectTransform newHighScoreShipIndicator;
        [SerializeField] private Vector2 newHighScoreIndicatorInitialPos;
        [SerializeField] private float newHighScoreIndicatorYOffset;
        [SerializeField] private Color highlightColor;
        [SerializeField] private float highScoreBlinkingSpeed = 0.5f;
        [SerializeField] private GameObject retryButton;
        [SerializeField] private GameObject backToMainMenuButton;
        [SerializeField] private GameObject creditsLabel;
        /// <summary>
        /// Set by UpdateLeaderboards and read by ReceiveMessage straight afterwards;
        /// OpenLeaderBoards clears it once the highlight is drawn.
        /// </summary>
        private bool _newHighScore = false;
        private int _newHighScoreIndex;
        /// <summary>
        /// Looping colour tween on the highlighted row; every panel switch kills it, so only one
        /// blink runs at a time.
        /// </summary>
        private Tween _blinkingTweenRef;

        [SerializeField] private GameObject instructionsUI;
        
        [SerializeField] private SpaceshipController spaceshipController;
        [SerializeField] private SlowSpaceGameManager gameManager;

        /// <summary>
        /// X position fed into TextMeshPro &lt;pos&gt; tags; together with GamertagColumnPos it
        /// aligns the score and gamertag columns in each row.
        /// </summary>
        private const float ScoreColumnPos = 60f;
        [SerializeField] private string membershipCardFilePath = "inventory/arcadeCard.img";
        private const float GamertagColumnPos = 220f;
        
        private bool hasInitialized;
        [SerializeField] private Ease easeType = Ease.InOutSine;
        private int lastRoundScore;
        private bool isArcadeCabinetMode;

        private void Awake()
        {
            TryGetComponent(out WindowController);
            SetAudioToPlay(StringConstants.BGMTrackConstants.wormHoleBMG);
        }

        private void Start()
        {
            DESlowSpaceObserver.Instance.AddSubscriber(this);
            // On first play the stored leaderboard is seeded with seven identical entries and the
            // flag is set, so seeding does not repeat; OpenLeaderBoards refuses to draw when the
            // stored count differs from leaderboardLabels.Count.
            if (!NextRoomsPersistenceRepository.Instance.HasPlayedWormHole())
            {
                var defaultLB = new List<NextRoomsWormHoleLeaderboardEntry>();
                for(var i = 0; i < 7; i++)
                {
                    defaultLB.Add(new NextRoomsWormHoleLeaderboardEntry("COL",321));
                }
                NextRoomsPersistenceRepository.Instance.SetWormHoleLeaderboards(defaultLB);
                NextRoomsPersistenceRepository.Instance.SetHasPlayedWormHole(true);
            }
            
            //Start playing game music
            PlayBGM();
        }

        private void OnDestroy()
        {
            DESlowSpaceObserver.Instance.DeleteSubscriber(this);
            InputController.Instance.ShowVirtualCursor();
            // Tickets are reported only in arcade cabinet mode and only when the session earned at
            // least one.
            if (HasTicketsInCurrentSession())
            {
                DESlowSpaceEvent.Sender.SendUpdateTickets(gameManager.SessionTickets);
            }
        }

        public bool HasTicketsInCurrentSession()
        {
            return gameManager.SessionTickets > 0 && isArcadeCabinetMode;
        }

        private void OnDisable()
        {
            InputController.Instance.ShowVirtualCursor();
        }

        public override async void ConfigureDefaultState()
        {
            // ConfigureDefaultState is async void, so the flag is set before the await; a second
            // call made while the title is still loading returns at once.
            if (hasInitialized) return;
            hasInitialized = true;
            
            var title = await LocalizationUtils.GetLocalizedSoftwareString("WormHole_Title");
            WindowController.UpdateWindowTitle(title);
            
            // Configured windows start outside arcade cabinet mode; IsArcadeCabinetMode(true) must
            // be called separately to require the card and report tickets.
            IsArcadeCabinetMode(false);
            WindowController.FinalizeFirstTimeSpawning();
        }

        public void OpenLeaderBoards()
        {
            AudioController.PlayOneShot(FMODEvents.Instance.wormhole_menuOption);
            OpenLeaderBoards(false, true);
        }
        
        /// <summary>
        /// Handles three cases. With newHighScore it highlights the given row. After a round with
        /// no record it shows the last score in row 6. With fromMainMenu it shows the table alone
        /// and hides retry and the ship marker.
        /// </summary>
        private void OpenLeaderBoards(bool newHighScore = false, bool fromMainMenu = false, int newHighScoreIndex = -1)
        {
            _blinkingTweenRef?.Kill();
            backToMainMenuButton.gameObject.SetActive(true);
            retryButton.gameObject.SetActive(!fromMainMenu);
            newHighScoreShipIndicator.gameObject.SetActive(!fromMainMenu);
            var loadedLeaderboards = NextRoomsPersistenceRepository.Instance.GetWormHoleLeaderboards();
            // On a length mismatch it returns before any panel is switched, leaving the current UI
            // as it was.
            if (loadedLeaderboards.Count != leaderboardLabels.Count)
            {
                Debug.LogError("[WormHole]: Leaderboard list is from a different size that store leaderboard");
                return;
            }
            for (var i = 0; i < leaderboardLabels.Count; i++)
            {
                var leaderboardLabel = leaderboardLabels[i];
                var leaderboard = loadedLeaderboards[i];
                // PadLeft widens to four digits but never truncates: 42 becomes "0042", while
                // 12345 keeps five digits. Row 0 with score 321 and tag COL reads
                // "1.<pos=60>0321<pos=220>COL".
                var score = leaderboard.score.ToString().PadLeft(4, '0');
                leaderboardLabel.text = $"{i+1}.<pos={ScoreColumnPos}>{score}<pos={GamertagColumnPos}>{leaderboard.gamertag}";
            }

            
            if (newHighScore)
            {
                _newHighScore = false;
                newHighScoreShipIndicator.gameObject.SetActive(true);
                // The marker moves one offset per row: at index 2 with an offset of 30 it sits at
                // initial.y + 60.
                newHighScoreShipIndicator.anchoredPosition = new Vector2(newHighScoreIndicatorInitialPos.x, newHighScoreIndicatorInitialPos.y + (newHighScoreIndex * newHighScoreIndicatorYOffset));
                // The index comes from UpdateLeaderboards and lies inside the loaded list, whose
                // length was just checked against the label count.
                var rowToBlink = leaderboardLabels[newHighScoreIndex];
                
                // Loops forever, fading to highlightColor and back every highScoreBlinkingSpeed
                // seconds, until a later panel switch kills it.
                _blinkingTweenRef = rowToBlink
                    .DOColor(highlightColor, highScoreBlinkingSpeed)
                    .SetEase(easeType)
                    .SetLoops(-1, LoopType.Yoyo);
            }
            else if(!fromMainMenu)
            {
                // Without a record, row 5 becomes a dashed separator and row 6 shows the last
                // round's padded score with no rank or tag. This needs at least seven labels,
                // which the seeded seven-entry list gives when the counts match.
                leaderboardLabels[5].text = $"<pos={ScoreColumnPos}>----<pos={GamertagColumnPos}>---";
                var rowToBlink = leaderboardLabels[6];
                var score = lastRoundScore.ToString().PadLeft(4, '0');
                rowToBlink.text = $"<pos={ScoreColumnPos}>{score}";
                
                newHighScoreShipIndicator.gameObject.SetActive(true);
                newHighScoreShipIndicator.anchoredPosition = new Vector2(newHighScoreIndicatorInitialPos.x, newHighScoreIndicatorInitialPos.y + (6 * newHighScoreIndicatorYOffset));
                
                _blinkingTweenRef = rowToBlink
                    .DOColor(highlightColor, highScoreBlinkingSpeed)
                    .SetEase(easeType)
                    .SetLoops(-1, LoopType.Yoyo);
                
            }
            
            maineMenuUI.SetActive(false);
            leaderboardUI.SetActive(true);
            spaceshipController.gameObject.SetActive(false);
        }

        public void OpenMainMenu()
        {
            AudioController.PlayOneShot(FMODEvents.Instance.wormhole_menuOption);
            
            maineMenuUI.SetActive(true);
            leaderboardUI.SetActive(false);
            instructionsUI.SetActive(false);
            _blinkingTweenRef?.Kill();
            newHighScoreShipIndicator.gameObject.SetActive(false);
            spaceshipController.gameObject.SetActive(false);
        }
        
        public void OpenInstructions()
        {
            AudioController.PlayOneShot(FMODEvents.Instance.wormhole_menuOption);
            
            maineMenuUI.SetActive(false);
            leaderboardUI.SetActive(false);
            _blinkingTweenRef?.Kill();
            newHighScoreShipIndicator.gameObject.SetActive(false);
            spaceshipController.gameObject.SetActive(false);
            instructionsUI.SetActive(true);
        }
        
        public async void StartGame()
        {
            AudioController.PlayOneShot(FMODEvents.Instance.wormhole_menuOption);
            
            //Check if there is a valid arcade card in the inventory or not
            var isArcadeCardInInventory = await FileIO.FileExists(membershipCardFilePath);
            // The card file is looked up in every mode but blocks the start only in arcade cabinet
            // mode.
            if (isArcadeCabinetMode && !isArcadeCardInInventory)
            {
                DENotificationEvent.Sender.SendWarning("IncorrectCredentialsTitle", "NoArcadeCreditsInInventoryBody");
                return;
            }
                
            maineMenuUI.SetActive(false);
            leaderboardUI.SetActive(false);
            
            //Initialize object pooling and spaceship controls
            SlowSpaceObjectPooler.Instance.InitializePools();
            // GameOver flushes the pools, so StartGame rebuilds them on every start; the ship is
            // activated before its controls are enabled.
            spaceshipController.gameObject.SetActive(true);
            spaceshipController.EnableSpaceshipControls();
            
            // The game state is reset before projectile spawning is turned back on.
            gameManager.ResetGame();
            gameManager.EnableProjectileSpawning();
        }

        private void GameOver(bool newHighScore, int newHighScoreIndex)
        {
            // Draws the leaderboard first, which also hides the spaceship, then turns off
            // controls, spawning and game UI and drops the pool queues.
            OpenLeaderBoards(newHighScore, false, newHighScoreIndex);
            spaceshipController.DisableSpaceshipControls();
            gameManager.DisableProjectileSpawning();
            gameManager.DisableGameUI();
            SlowSpaceObjectPooler.Instance.FlushObjectPools();
            InputController.Instance.ShowVirtualCursor();
        }
        
        public void ReceiveMessage(DESlowSpaceEvent slowSpaceEvent)
        {
            if (slowSpaceEvent.SlowSpaceEventType == SlowSpaceEventType.GameOver)
            {
                // Must run before GameOver, because it sets the _newHighScore and
                // _newHighScoreIndex values that GameOver passes on.
                UpdateLeaderboards(slowSpaceEvent.LastRoundScore);
                GameOver(_newHighScore, _newHighScoreIndex);
            }
        }

        /// <summary>
        /// Inserts the score before the first entry it strictly beats and drops the last entry, so
        /// the length stays fixed; a tie ranks below the existing entry. Example: scores 500, 400,
        /// 321 and a round of 450 give 500, 450 (tag MAX), 400. If no entry is beaten, nothing is
        /// saved and _newHighScore stays false.
        /// </summary>
        private void UpdateLeaderboards(int roundScore)
        {
            var loadedLeaderboards = NextRoomsPersistenceRepository.Instance.GetWormHoleLeaderboards();
            
            _newHighScore = false;
            // Stored whether or not a record is set, since the no-record leaderboard view shows it
            // in row 6.
            lastRoundScore = roundScore;
            for (var i = 0; i < loadedLeaderboards.Count; i++)
            {
                var leaderboard = loadedLeaderboards[i];
                if (leaderboard.score < roundScore)
                {
                    loadedLeaderboards.Insert(i, new NextRoomsWormHoleLeaderboardEntry("MAX", roundScore));
                    loadedLeaderboards.RemoveAt(loadedLeaderboards.Count - 1);
                    _newHighScore = true;
                    _newHighScoreIndex = i;
                    // Breaking right after the insert stops the loop from comparing against the
                    // shifted list.
                    break;
                }
            }

            if (_newHighScore)
            {
                NextRoomsPersistenceRepository.Instance.SetWormHoleLeaderboards(loadedLeaderboards);
            }
        }

        /// <summary>
        /// Stores the mode locally and forwards it to the game manager, which keeps its own copy.
        /// </summary>
        public void IsArcadeCabinetMode(bool isArcadeCabinetMode)
        {
            this.isArcadeCabinetMode = isArcadeCabinetMode;
            gameManager.SetArcadeCabinetMode(isArcadeCabinetMode);
        }
    }
}
