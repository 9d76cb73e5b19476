/*
 * Runs the admin interlude at the tower's top window room as a staged sequence driven by four
 * event streams. Entering the room resets the stage and maps the left and middle objects. Two Turn
 * commands on distinct interactables open the stage, and each further tower command in that room
 * advances it one step, transforming objects and hijacking the tower terminal with the two
 * configured commands. When the terminal reports the second hijack command as valid, the tower
 * buttons are removed and typed input is hijacked, leaving only confront-fears; confronting the
 * fear interactable then completes the puzzle. Separately, during the chronolog interlude cutscene
 * it steers the player to the admin journal entry and resumes the cutscene once that entry is
 * read.
 */
using System.Collections.Generic;
using Audio;
using Cutscene;
using Event;
using Event.Chronolog;
using Event.Tower;
using Program;
using Program.Chronolog;
using Program.Pizarro;
using Program.Terminal;
using Program.Tower.Interactables.ChessRoom;
using Program.Tower.Interactables.FirstFloor;
using Program.Tower.Navigation;
using SODefinitions.TerminalSO;
using Steam;
using UnityEngine;
using Utils;

namespace Progress.Puzzles.Admin.Tower
{
    [CreateAssetMenu(fileName = "A-2Interlude", menuName = "DEPuzzle/Admin/A-2Interlude", order = 1)]
    public class DEPuzzleAdminInterlude : DEPuzzle, IDESubscriber<DETowerEvent>, IDESubscriber<DEChronologEvent>, IDESubscriber<DETerminalEvent>, IDESubscriber<DETowerRoomEvent>
    {
        /// <summary>
        /// Localization key that InitializePuzzle resolves into hijackingPhrase, the text passed to
        /// TerminalInputHijacker when typed input is taken over.
        /// </summary>
        [SerializeField] string hijackingPhraseLocId = "TowerF2_confrontFearsTerminalHijack";
        [SerializeField] private TerminalCommandSO hijackCmd1;
        [SerializeField] private TerminalCommandSO hijackCmd2;
        [SerializeField] private TerminalCommandSO confrontCmd;
        [SerializeField] private TerminalParameterSO fearsParam;
        private string hijackingPhrase;
        
        /// <summary>
        /// Ids of interactables that have received a Turn during the current visit. Only the first
        /// Turn on each id counts toward interactionCounter, and the list is cleared on every entry
        /// into the window room.
        /// </summary>
        private readonly List<string> turnIntIds = new ();
        
        private const string FearInteractableId = "int_F2_fear";
        private const string LeftObjectIdentifier = "int_F2_leftObject";
        private const string MiddleObjectIdentifier = "int_F2_middleObject";
        private const string RightObjectIdentifier = "int_F2_rightObject";
        private const string AdminChronoEntryFilepath = "tower_chrono/08-29-1997.res";
        
        private F7LeftObjectInteractableController leftController;
        private F7MiddleObjectInteractableController middleController;

        /// <summary>
        /// Stage of the window-room sequence. Values 0 and 1 count distinct Turns, 2 to 4 each run
        /// one scripted step on the next command, and 5 waits for Confront on the fear.
        /// </summary>
        private int interactionCounter;
        /// <summary>
        /// Set when the admin chronolog entry is finished during the interlude cutscene. Once it is
        /// true, selecting another user's tab no longer re-highlights the admin tab.
        /// </summary>
        private bool hasReadAminChrono;

        /// <summary>
        /// Cached from the tower window by SetWindowReferences. OnEnable and OnDestroy clear these,
        /// which makes the next tower event look the window up again.
        /// </summary>
        private TerminalController terminalController;
        private Program.Tower.TowerController towerController;
        private Windows.WindowController towerWindowController;

        public override List<DEUser> User => new () { DEUser.Admin };
        public override List<DEPizarroTalkToMeDialogue> PizarroTalkToMeDialogues => new ()
        {
            new DEPizarroTalkToMeDialogue(dialogueId: "ADM_TalkToMe_1", pizarroAnimation: DEPizarroAnimation.Suspicious)
        };
        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipDialogues => new ()
        {
            new DEPizarroSystemTipDialogue(dialogueId: "ADM_Tip_TowerTop", DEPizarroSystemTipPriority.Puzzle, DEPizarroAnimation.None),
        };

        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipCompletedDialogues => new ()
        {
            new DEPizarroSystemTipDialogue(dialogueId: "ADM_Tip_TowerTop", DEPizarroSystemTipPriority.Puzzle, DEPizarroAnimation.None),
        };

        /// <summary>
        /// Subscriptions are made before the await, so events can arrive while the localized phrase
        /// is still loading. hijackingPhrase and the resets below are applied only once the lookup
        /// completes.
        /// </summary>
        public override async void InitializePuzzle()
        {   
            base.InitializePuzzle(); 

            DETowerObserver.Instance.AddSubscriber(this);
            DETerminalObserver.Instance.AddSubscriber(this);
            DETowerRoomObserver.Instance.AddSubscriber(this);
            DEChronologObserver.Instance.AddSubscriber(this);
            turnIntIds.Clear();
            
            hijackingPhrase = await LocalizationUtils.GetLocalizedTowerRoomString(hijackingPhraseLocId);

            hasReadAminChrono = false;
            // Puts the three window-room objects back in their default persisted state for a fresh
            // run.
            Progress.SaveData.Tower.TowerPersistenceRepository.Instance.SetInteractableState(LeftObjectIdentifier, "default");
            Progress.SaveData.Tower.TowerPersistenceRepository.Instance.SetInteractableState(RightObjectIdentifier, "default");
            Progress.SaveData.Tower.TowerPersistenceRepository.Instance.SetInteractableState(MiddleObjectIdentifier, "default");
        }

        /// <summary>
        /// Unity calls OnEnable when the ScriptableObject asset is loaded, so the counter and
        /// window references start empty each session. turnIntIds and hasReadAminChrono are reset
        /// elsewhere.
        /// </summary>
        private void OnEnable()
        {
            interactionCounter = 0;
            terminalController = null;
            towerController = null;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            DETowerObserver.Instance.DeleteSubscriber(this);
            DETerminalObserver.Instance.DeleteSubscriber(this);
            DETowerRoomObserver.Instance.DeleteSubscriber(this);
            DEChronologObserver.Instance.DeleteSubscriber(this);
            
            terminalController = null;
            towerController = null;
        }

        /// <summary>
        /// Looks the tower window up only when either cached controller is missing. If the window
        /// isn't open, it logs an error and leaves the references as they were, so later hijack
        /// calls fall back on their own null checks.
        /// </summary>
        private void SetWindowReferences()
        {
            if (terminalController && towerController)
            {
                return;
            }

            towerWindowController = Windows.DEWindowManager.Instance.GetWindow("soft_Tower");
            
            if (!towerWindowController)
            {
                Debug.LogError("DEPuzzleAdminInterlude: Attempting to hijack tower terminal while its not open!");
                return;
            }

            terminalController = towerWindowController.GetComponent<TerminalController>();
            towerController = towerWindowController.GetComponent<Program.Tower.TowerController>();
        }

        /// <summary>
        /// Every CommandReceived event in the window room first feeds the Turn counter and then
        /// drives the switch. Example: Turn on A gives counter 1 and Turn on B gives 2. Any other
        /// command, or a repeated Turn on A, then runs case 2 and moves to 3, and the next two
        /// commands run cases 3 and 4.
        /// </summary>
        public async void ReceiveMessage(DETowerEvent deEvent)
        {
            SetWindowReferences();
            
            if (TowerRoomNavigationController.Instance.GetCurrentRoom().RoomName != DETowerRoomName.TowerF7WindowRoom)
            {
                return;
            }

            if (deEvent.Type != TowerEventType.CommandReceived)
            {
                return;
            }
            
            // A first Turn on an id counts and returns at any stage, so it never reaches the
            // switch. A repeated Turn on the same id falls through like any other command.
            if (deEvent.Command == TerminalCommandType.Turn && !turnIntIds.Contains(deEvent.InteractableID))
            {
                turnIntIds.Add(deEvent.InteractableID);
                interactionCounter++;
                return;
            }
            
            // Counter values 0 and 1 have no case, so other commands do nothing until two distinct
            // Turns have been counted.
            switch (interactionCounter)
            {
                case 2:
                    // leftController and middleController come from InitializeInteractableMapping,
                    // which runs on each navigation into this room.
                    leftController.ChangeIntoGems();
                    DETowerEvent.Sender.SendHijackNavigationButtonEvent();
                    interactionCounter++;
                    break;
                
                case 3:
                    middleController.ChangeIntoPalette();
                    HijackTowerTerminalWithCommand(hijackCmd1);
                    interactionCounter++;
                    break;
                
                case 4:
                    HijackTowerTerminalWithCommand(hijackCmd2);
                    // Persists Confront as unlocked in this room so the player can issue the
                    // command that case 5 waits for.
                    Progress.SaveData.Tower.TowerPersistenceRepository.Instance.UpdateUnlockedCommandInRoom(true, DETowerRoomName.TowerF7WindowRoom, TerminalCommandType.Confront);
                    interactionCounter++;
                    break;
                
                case 5:
                    // At stage 5 only Confront on the fear interactable ends the puzzle; any other
                    // command leaves the counter at 5.
                    if (deEvent.Command == TerminalCommandType.Confront && deEvent.InteractableID == FearInteractableId)
                    {
                        // The glitch audio is awaited before the chapter flag is saved and the
                        // puzzle is completed.
                        await AudioController.Instance.TriggerGlitchParamWithTrackStop();
                        Progress.SaveData.Tower.GuppyPersistenceRepository.Instance.SetGuppyChapterEnabled(true);
                        ProgressController.Instance.SelfCompletePuzzle(this);
                    }
                    break;
            }
        }

        /// <summary>
        /// Logs an error instead of calling through a missing terminal controller.
        /// </summary>
        private void HijackTowerTerminalWithCommand(TerminalCommandSO cmd)
        {
            if (!terminalController)
            {
                Debug.LogError("DEPuzzleAdminInterlude lost terminalController reference");
                return;
            }
            
            terminalController.HijackTowerTerminalWithCommand(cmd);
        }

        private void DestroyAllTowerButtons()
        {
            if (!towerController)
            {
                Debug.LogError("DEPuzzleAdminInterlude lost towerController reference");
                return;
            }
            
            towerController.DestroyAllInteractionButtons();
        }

        /// <summary>
        /// Takes over typed input with the localized phrase for the window room, then strips the
        /// terminal's commands except the configured confront command and fears parameter.
        /// terminalController must already be cached here, because this method does no null check.
        /// </summary>
        private void RemoveCommandsAndHijackTerminalInput()
        {
            TerminalInputHijacker.TryEnableTowerHijacking(hijackingPhrase, DETowerRoomName.TowerF7WindowRoom);
            terminalController.ClearCurrentTerminalCommandsExceptConfrontFears(confrontCmd, fearsParam);
        }

        /// <summary>
        /// Runs when the player's valid command matches hijackCmd2's type, which case 4 injected.
        /// This is the step that removes the tower buttons and narrows the terminal to
        /// confront-fears.
        /// </summary>
        public void ReceiveMessage(DETerminalEvent deEvent)
        {
            if (deEvent.EventType != DETerminalEventType.InterpretedValidCommand)
            {
                return;
            }

            if (deEvent.CommandType != hijackCmd2.commandType)
            {
                return;
            }
            
            DestroyAllTowerButtons();
            RemoveCommandsAndHijackTerminalInput();
        }
        
        /// <summary>
        /// Entering the window room restarts the sequence from zero, so leaving and coming back
        /// discards partial progress.
        /// </summary>
        public void ReceiveMessage(DETowerRoomEvent deEvent)
        {
            if (deEvent.EventType != DETowerRoomEventType.Navigation)
            {
                return;
            }
            
            if (deEvent.Room.RoomName != DETowerRoomName.TowerF7WindowRoom)
            {
                return;
            }

            // The achievement is unlocked only if it isn't already unlocked.
            if (!SteamAchievementService.Instance.IsAchievementUnlocked(SteamAchievementsConstants.TowerBeaten))
            {
                SteamAchievementService.Instance.UnlockAchievement(SteamAchievementsConstants.TowerBeaten);
            }
            
            interactionCounter = 0;
            turnIntIds.Clear();

            // The persisted flag limits the opening message to once per save rather than once per
            // visit.
            if (!Progress.SaveData.Tower.TowerPersistenceRepository.Instance.HasShownTowerTopPizarroMessage())
            {
                DEPizarroEvent.Sender.SendSimpleMessageEvent("ADM_TowerTop_Start", DEPizarroAnimation.None);
                Progress.SaveData.Tower.TowerPersistenceRepository.Instance.SetHasShownTowerTopPizarroMessage(true);
            }
            
            InitializeInteractableMapping();
        }
        
        /// <summary>
        /// If no tower scene is open, the controllers stay as they were and the next navigation
        /// into the room retries the lookup.
        /// </summary>
        private void InitializeInteractableMapping()
        {
            var roomNavController = TowerSceneNavigationController.Instance;
            
            if (!roomNavController)
            {
                Debug.Log("Initializing puzzle without tower open... waiting for room navigation to initialize interactable mapping");
                return;
            }
            
            leftController = (F7LeftObjectInteractableController)roomNavController.GetInteractableFromId(LeftObjectIdentifier);
            middleController = (F7MiddleObjectInteractableController)roomNavController.GetInteractableFromId(MiddleObjectIdentifier);
        }

        /// <summary>
        /// Acts only while the chronolog interlude cutscene is playing.
        /// </summary>
        public void ReceiveMessage(DEChronologEvent deEvent)
        {
            if (CutsceneController.Instance.GetCurrentPlayingCutsceneId() != DECutscene.TowerF7ChronoInterlude)
            {
                return;
            }

            switch (deEvent.Type)
            {
                case DEChronologEventType.FinishedReadingEntry:
                    // Matches the path by substring, so any selected path containing the admin
                    // entry path counts. A match marks the entry read and resumes the cutscene.
                    if (!deEvent.SelectedEntryFilepath.Contains(AdminChronoEntryFilepath))
                    {
                        return;
                    }
                    hasReadAminChrono = true;
                    CutsceneController.Instance.ResumeCutscene();
                    break;
                
                case DEChronologEventType.DidSelectJournalTab:
                    // Selecting the admin tab highlights the target entry. The other users' tabs
                    // point back to the admin tab until the entry has been read.
                    switch (deEvent.ChronoUser)
                    {
                        case ChronologUser.Admin:
                            DEChronologEvent.Sender.SendHighlightEntryEvent(AdminChronoEntryFilepath, ChronologUser.Admin);
                            break;
                        
                        case ChronologUser.Halibut or ChronologUser.Maximus:
                            if (hasReadAminChrono)
                            {
                                return;
                            }

                            DEChronologEvent.Sender.SendHighlightJournalTabEvent(ChronologUser.Admin);
                            break;
                        
                        case ChronologUser.Guppy:
                            if (hasReadAminChrono)
                            {
                                return;
                            }

                            DEChronologEvent.Sender.SendHighlightJournalTabEvent(ChronologUser.Admin);
                            break;
                    }
                    break;
            }
        }
    }
}
