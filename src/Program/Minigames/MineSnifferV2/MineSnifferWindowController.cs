/*
 * Hosts the minigame inside a desktop window: it wires the menu, leaderboard and mascot buttons to
 * the game logic, plays the background track and applies theme colors. On first launch it seeds
 * the stored leaderboard with placeholder entries. Arcade cabinet mode is set here and passed on
 * to the game logic, and in that mode starting a game needs a membership card file in the
 * inventory.
 */
using System;
using System.Collections.Generic;
using Audio;
using Event;
using Files;
using Progress;
using Progress.SaveData;
using Progress.SaveData.NextRooms;
using SODefinitions.Themes;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Windows;

namespace Program.Minigames.MineSnifferV2
{
    public class MineSnifferWindowController : MusicSoftwareController, IThemeable, IDESubscriber<DEThemeEvent>
    {
        [SerializeField] private string membershipCardFilePath = "inventory/arcadeCard.img"; 
        [SerializeField] private Image containerLowerBorder;
        [SerializeField] private MineSnifferGameLogic gameLogic;
        
        private DETheme currentTheme;
        
        [SerializeField] private Button startGameButton;
        [SerializeField] private Button highScoreButton;
        [SerializeField] private Button instructionsButton;
        [SerializeField] private Button hsRetryButton;
        [SerializeField] private Button hsMenuButton;
        [SerializeField] private Button aikoButton;
        
        private bool isArcadeCabinetMode;

        /// <summary>
        /// Stores the window component in the inherited WindowController for later use by
        /// ConfigureDefaultState, and selects the track that PlayBGM starts.
        /// </summary>
        private void Awake()
        {
            TryGetComponent(out WindowController);
            SetAudioToPlay(StringConstants.BGMTrackConstants.mineSnifferBMG);
        }

        private void Start()
        {
            startGameButton.onClick.AddListener(OnPlayButtonPressed);
            highScoreButton.onClick.AddListener(OnHighscoreButtonPressed);
            instructionsButton.onClick.AddListener(OnInstructionsButtonPressed);
            hsRetryButton.onClick.AddListener(OnHSRetryButtonPressed);
            hsMenuButton.onClick.AddListener(OnHSMenuButtonPressed);
            aikoButton.onClick.AddListener(OnAikoButtonPressed);

            // Seeding runs before any leaderboard can be opened from this window.
            FirstTimeSetupLeaderboards();
            PlayBGM();
        }
        
        /// <summary>
        /// Resets to non-cabinet mode, then awaits the localized title before updating the window
        /// and finishing its first spawn.
        /// </summary>
        public override async void ConfigureDefaultState()
        {
            IsArcadeCabinetMode(false);
            var title = await LocalizationUtils.GetLocalizedSoftwareString("MineSniffer_Title");
            WindowController.UpdateWindowTitle(title);
            WindowController.FinalizeFirstTimeSpawning();
        }

        private async void OnPlayButtonPressed()
        {
            // The file check runs in every mode, but only cabinet mode blocks play when the card
            // is missing, showing a warning in place of a game.
            var hasMembershipCard = await FileIO.FileExists(membershipCardFilePath, DEUser.NotSet);
            if (isArcadeCabinetMode && !hasMembershipCard)
            {
                DENotificationEvent.Sender.SendWarning(
                    "IncorrectCredentialsTitle",
                    "NoArcadeCreditsInInventoryBody",
                    WindowSpawningType.Centered,
                    default(Vector2),
                    true);
                return;
            }

            gameLogic.StartNewGame();
            AudioController.PlayOneShot(FMODEvents.Instance.ms_uiAdvance);
        }
        
        private void OnHighscoreButtonPressed()
        {
            // Retry is hidden when the leaderboard is opened from the menu; OnHSMenuButtonPressed
            // shows it again.
            hsRetryButton.gameObject.SetActive(false);
            gameLogic.ShowHighScore();
            AudioController.PlayOneShot(FMODEvents.Instance.ms_uiAdvance);
        }

        private void OnInstructionsButtonPressed()
        {
        }
        
        private void OnHSRetryButtonPressed()
        {
            gameLogic.StartNewGame();
            AudioController.PlayOneShot(FMODEvents.Instance.ms_uiAdvance);
        }

        private void OnHSMenuButtonPressed()
        {
            gameLogic.GoToTitleScreen();
            hsRetryButton.gameObject.SetActive(true);
            AudioController.PlayOneShot(FMODEvents.Instance.ms_uiBack);
        }

        private void OnAikoButtonPressed()
        {
            gameLogic.DidClickOnAiko();
        }

        private void FirstTimeSetupLeaderboards()
        {
            // Runs once per save: while the played flag is unset, it stores six identical
            // placeholder entries with score 321, which fills the view's top five, and then sets
            // the flag.
            if (NextRoomsPersistenceRepository.Instance.HasPlayedMineSniffer()) return;
            
            var leaderboards = new List<NextRoomsWormHoleLeaderboardEntry>();
            
            for (var i = 0; i < 6; i++) {
                leaderboards.Add(new NextRoomsWormHoleLeaderboardEntry("COL", 321));
            }
            NextRoomsPersistenceRepository.Instance.SetMineSnifferLeaderboards(leaderboards);
            NextRoomsPersistenceRepository.Instance.SetHasPlayedMineSniffer(true);
        }

        public void ReceiveMessage(DEThemeEvent deEvent)
        {
            ApplyTheme(deEvent.DETheme);
        }

        public void ApplyTheme(DETheme deTheme)
        {
            currentTheme = deTheme;
            // Only the lower border follows the theme, using its tertiary color.
            containerLowerBorder.color = deTheme.Tertiary;
        }

        /// <summary>
        /// The window and the game logic each keep their own copy of the flag; setting both here
        /// keeps them in step.
        /// </summary>
        public void IsArcadeCabinetMode(bool cabinetMode)
        {
            isArcadeCabinetMode = cabinetMode;
            gameLogic.SetArcadeCabinetMode(cabinetMode);
        }
    }
}
