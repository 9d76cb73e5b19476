/*
 * A cabinet that opens a minigame window when the player picks its "PlayGame" dialogue option, and
 * closes it again on "Leave", when the window closes, or when the rooms view is minimized. Start
 * builds dialogueActions, and every conversation sent afterwards uses it to turn the chosen
 * options into PlayGame or DismissMiniGame. PlayGame spawns the window chosen by gameToOpen, puts
 * it in arcade mode and sends a follow-up dialogue for that game. DismissMiniGame first asks the
 * open game whether it gave tickets this session, then closes the window and passes the answer
 * into DismissInteractable.
 */
using System;
using System.Collections.Generic;
using Event.NextRooms;
using Models;
using Models.NextRooms;
using Program.Minigames.MineSnifferV2;
using Program.Minigames.SlowSpace;
using Program.NextRooms.Player;
using Progress;
using UnityEngine;
using Utils;
using Windows;

namespace Program.NextRooms.InteractableObjects.Arcade
{
    public class ArcadeCabinetController : NextRoomsInteractable
    {
        #region METHODS

        /// <summary>
        /// These ids are looked up through InteractableDialogues: the initial one is sent on
        /// interaction and one of the two playing ones after the game window spawns.
        /// </summary>
        [SerializeField] private string initialDialogueId = "ArcadeCabinet_InitialDialogue";
        [SerializeField] private string playingWormHoleDialogueId = "ArcadeCabinet_PlayingWormHole";
        [SerializeField] private string playingMineSnifferDialogueId = "ArcadeCabinet_PlayingMineSniffer";
        /// <summary>
        /// Only SlowSpace and MineSniffer get arcade mode, a ticket check and a follow-up dialogue;
        /// any other value still spawns a window, with the MineSniffer title and icon.
        /// </summary>
        [SerializeField] private DESoftwareType gameToOpen = DESoftwareType.SlowSpace;

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so BindDialogueActions must run only once,
        /// from Start, and before any conversation is sent.
        /// </summary>
        private readonly Dictionary<DENextRoomsDialogue, Action> dialogueActions =
            new Dictionary<DENextRoomsDialogue, Action>();

        /// <summary>
        /// Holds the spawned window from PlayGame until DismissMiniGame clears it; null while no
        /// game is open.
        /// </summary>
        private WindowController miniGameInstance;
        /// <summary>
        /// Set before the first await in PlayGame, so a second "PlayGame" choice made while the
        /// window is still spawning returns early.
        /// </summary>
        private bool isPlaying;
        
        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Directional;
        protected override NextRoomsInteractableAnimationType InteractableAnimationType => NextRoomsInteractableAnimationType.Interact;
        protected override string InteractableID => "XArcade_Cabinet";

        private void Start()
        {
            BindDialogueActions();
            isPlaying = false;
        }
        
        private void BindDialogueActions()
        {
            DENextRoomsDialogue playMiniGame = InteractableDialogues.GetDialogueById("PlayGame");
            dialogueActions.Add(playMiniGame, PlayGame);
            
            DENextRoomsDialogue leaveInteraction = InteractableDialogues.GetDialogueById("Leave");
            dialogueActions.Add(leaveInteraction, DismissMiniGame);
        }
        
        /// <summary>
        /// Called from the Leave option, from the window recipe's close callback and from
        /// OnNextRoomsMinimized.
        /// </summary>
        private void DismissMiniGame()
        {
            isPlaying = false;
            var claimedTickets = false;
            // Unity's bool conversion is false for a null or destroyed window; with no window,
            // claimedTickets stays false and DismissInteractable receives true.
            if (miniGameInstance)
            {
                if (gameToOpen == DESoftwareType.MineSniffer)
                {
                    // The ticket flag has to be read before CloseWindow. For example, a
                    // MineSniffer session that awarded tickets returns true, so
                    // DismissInteractable(false) is called.
                    claimedTickets = miniGameInstance.GetComponent<MineSnifferGameLogic>().HasTicketsInCurrentSession();
                }
                else if(gameToOpen == DESoftwareType.SlowSpace)
                {
                    claimedTickets= miniGameInstance.GetComponent<SlowSpaceWindowController>().HasTicketsInCurrentSession();
                }
                miniGameInstance.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation, true);
                // Clearing the reference makes any later call skip the close block and only
                // dismiss.
                miniGameInstance = null;
            }
            DismissInteractable(!claimedTickets);
        }

        public override void OnNextRoomsMinimized()
        {
            isPlaying = false;
            DismissMiniGame();
        }

        public override void InteractAction()
        {
            base.InteractAction();

            // Send Initial Dialogue
            var placeHolderList = new List<(string, IList<object>)>
                { ("PlayGame", new object[] { gameToOpen.ToString() }) };
            
            // The "PlayGame" placeholder is filled with the enum name, for example "SlowSpace".
            DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(initialDialogueId),dialogueActions, placeHolderList);
        }

        /// <summary>
        /// Being async void, failures cannot reach a caller, so the try/catch logs them instead.
        /// </summary>
        private async void PlayGame()
        {
            try
            {
                if (isPlaying)
                {
                    return;
                }
                
                isPlaying = true;
                
                var miniGameToOpen = gameToOpen;
                // DismissMiniGame is handed in as the window's callback, so closing the window
                // also ends the interaction.
                var windowController = await WindowSpawnerController.SpawnWindow(new WindowRecipe( miniGameToOpen,"", WindowSpawningType.NewApp,Vector2.zero,Vector2.zero, TaskbarTabType.Buffer,false,DESoftwareType.Mall, DismissMiniGame));

                miniGameInstance = windowController.GetComponent<WindowController>();
                
                var softwareController = miniGameInstance.GetComponent<SoftwareController>();
                
                // Setup software with proper data
                var appTitle = gameToOpen == DESoftwareType.SlowSpace ? await LocalizationUtils.GetLocalizedSoftwareString("WormHole_Title")
                    : await LocalizationUtils.GetLocalizedSoftwareString("MineSniffer_Title");
                // SlowSpace uses the WormHole title and icon; every other type falls through to
                // the MineSniffer ones.
                var appIcon = gameToOpen == DESoftwareType.SlowSpace ? "soft_WormHole" : "soft_MineSniffer";
                miniGameInstance.SetupAndFocusWindow(appTitle, gameToOpen, appIcon, softwareController);

                // Default state is configured before arcade mode is switched on for the matching
                // controller.
                if (gameToOpen == DESoftwareType.MineSniffer)
                {
                    softwareController?.ConfigureDefaultState();
                    softwareController.GetComponent<MineSnifferWindowController>().IsArcadeCabinetMode(true);
                }
                else if (gameToOpen == DESoftwareType.SlowSpace)
                {
                    softwareController?.ConfigureDefaultState();
                    softwareController.GetComponent<SlowSpaceWindowController>().IsArcadeCabinetMode(true);
                }

                // The same dialogueActions map is passed again, so options in the playing
                // dialogues still resolve to PlayGame or DismissMiniGame; the placeholder key is
                // the dialogue id itself.
                if (gameToOpen == DESoftwareType.SlowSpace)
                {
                    var secondInteractionDialogue  = InteractableDialogues.GetDialogueById(playingWormHoleDialogueId);
                    var placeHolderList = new List<(string, IList<object>)>
                        { (playingWormHoleDialogueId, new object[] { gameToOpen.ToString() }) };
                    DEMallEvent.Sender.SendConversationEvent(secondInteractionDialogue, dialogueActions, placeHolderList);
                }
                else if (gameToOpen == DESoftwareType.MineSniffer)
                {
                    var mineSnifferDialogue = InteractableDialogues.GetDialogueById(playingMineSnifferDialogueId);
                    var placeHolderList = new List<(string, IList<object>)>
                        { (playingMineSnifferDialogueId, new object[] { gameToOpen.ToString() }) };
                    DEMallEvent.Sender.SendConversationEvent(mineSnifferDialogue, dialogueActions, placeHolderList);
                }
            }
            catch (Exception ex)
            {
                // isPlaying is not reset here.
                Debug.LogError($"There was an Exception while attemptig to open game {gameToOpen}, Ex: {ex.Message}");
            }
        }
        #endregion
    }
}
