/*
 * Defines a banner-and-command pair type and the first-floor orb room puzzle, which checks a
 * three-step banner sequence against a solution set on the asset. The orb's ripple event switches
 * terminal input hijacking on and off, and leaving the room turns both the ripple and the
 * hijacking off. Inside the room, Use or Look on each banner is recorded once per attempt. After
 * two picks the remaining banner gets a hint state, and after three the whole sequence is
 * compared. A match stores the orb's solved state, stops the ripple, dissolves the middle banner
 * and activates the lever, whose Use completes the puzzle; a mismatch resets the banners for
 * another try.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Event;
using Event.Tower;
using JetBrains.Annotations;
using Program;
using Program.Pizarro;
using Program.Tower.Interactables.FirstFloor;
using Program.Tower.Interactables.Outside;
using Program.Tower.Navigation;
using Program.Terminal;
using SODefinitions.TerminalSO;
using UnityEngine;
using Utils;
using Windows;

namespace Progress.Puzzles.Admin.Tower
{
    /// <summary>
    /// One recorded step: the command issued and the banner it targeted. Value equality over both
    /// fields lets SequenceEqual compare a recorded attempt with the solution list.
    /// </summary>
    [Serializable]
    public struct BannerCommandIdPair : IEquatable<BannerCommandIdPair>
    {
        public TerminalCommandType cmdType;
        public string bannerId;

        public BannerCommandIdPair(TerminalCommandType cmd, string interactableID)
        {
            cmdType = cmd;
            bannerId = interactableID;
        }

        public bool Equals(BannerCommandIdPair other)
        {
            return cmdType == other.cmdType && bannerId == other.bannerId;
        }

        public override bool Equals(object obj)
        {
            return obj is BannerCommandIdPair other && Equals(other);
        }

        /// <summary>
        /// Multiplies the enum value by 397 and XORs in the id's hash, using 0 for a null id.
        /// unchecked lets the product wrap instead of throwing in a checked build. Example: enum
        /// value 3 gives 1191 XOR the id hash.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                return ((int)cmdType * 397) ^ (bannerId?.GetHashCode() ?? 0);
            }
        }

        public static bool operator ==(BannerCommandIdPair a, BannerCommandIdPair b)
        {
            return a.Equals(b);
        }
        
        public static bool operator !=(BannerCommandIdPair a, BannerCommandIdPair b)
        {
            return !a.Equals(b);
        }
    }
    
    [CreateAssetMenu(fileName = "A-1AOrb", menuName = "DEPuzzle/Admin/A-1AOrb", order = 1)]
    public class DEPuzzleOrb : DEPuzzle, IDESubscriber<DETowerEvent>, IDESubscriber<DETowerRoomEvent>
    {
        /// <summary>
        /// Expected order of the pairs, set on the asset. The whole list is compared after three
        /// picks, and only its first two entries after two picks.
        /// </summary>
        [SerializeField] private List<BannerCommandIdPair> bannerSolutionSequence;
        [SerializeField] private Color orbColor;
        
        private readonly string orbTerminalHijackLocId = "TowerF1_LeftRoom_orbTerminalHijack";
        
        /// <summary>
        /// Localized text passed to TerminalInputHijacker while the orb ripple is on. It stays null
        /// until the await in InitializePuzzle completes.
        /// </summary>
        private string hijackCharacters;

        /// <summary>
        /// Picks made in the current attempt, at most one per banner. Cleared after a wrong full
        /// sequence.
        /// </summary>
        private List<BannerCommandIdPair> currentBannerInteractionSequence;

        private const string LeftBannerIdentifier = "int_F1OrbRoom_leftBanner";
        private const string MiddleBannerIdentifier = "int_F1OrbRoom_middleBanner";
        private const string RightBannerIdentifier = "int_F1OrbRoom_rightBanner";

        /// <summary>
        /// Suffixes appended to a banner id to form its persisted state, for example
        /// int_F1OrbRoom_leftBanner_repeatChoice.
        /// </summary>
        private const string RepeatStateSuffix = "_repeatChoice";
        private const string LastChoiceWrongStateSuffix = "_lastChoiceWrong";
        private const string LastChoiceCorrectStateSuffix = "_lastChoiceCorrect";
        
        private const string LeftRoomLeverIdentifier = "int_F1OrbRoom_lever";
        
        private const string OrbIdentifier = "int_F1OrbRoom_orb";
        private const string OrbMindEntrancedState = "int_F1OrbRoom_orb_mindEntranced";
        private const string OrbAfterSolutionState = "int_F1OrbRoom_orb_afterBannerSequence";

        private OrbInteractableController orbController;
        private LeverInteractableController leverController;
        private BannerInteractableController middleBannerInteractable;
        
        /// <summary>
        /// Banner controllers found in the open room, keyed by id. InitializeInteractableMapping
        /// rebuilds it, and it holds only the banners actually found.
        /// </summary>
        private readonly Dictionary<string, BannerInteractableController> interactableIDToInteractable = new ();
        
        /// <summary>
        /// Used after two picks to find the one banner not yet chosen.
        /// </summary>
        private readonly HashSet<string> allBannerIds = new ()
        {
            LeftBannerIdentifier,
            MiddleBannerIdentifier,
            RightBannerIdentifier,
        };

        public override string PuzzleCongratsMessage => "ADM_1AOrb_EndMessage";
        protected override bool HasPizarroPuzzleClearedMessage => true;
        
        public override List<DEPizarroTalkToMeDialogue> PizarroTalkToMeDialogues => new ()
        {
            new DEPizarroTalkToMeDialogue(dialogueId: "ADM_TalkToMe_1", pizarroAnimation: DEPizarroAnimation.Suspicious)
        };

        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipDialogues => new ()
        {
            new DEPizarroSystemTipDialogue(dialogueId: "ADM_Tip_1AOrb", DEPizarroSystemTipPriority.Puzzle, DEPizarroAnimation.None),
            new DEPizarroSystemTipDialogue(dialogueId: "ADM_Tip_General_2", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None)
        };

        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipCompletedDialogues => new ()
        {
            new DEPizarroSystemTipDialogue(dialogueId: "ADM_Tip_1AOrb", DEPizarroSystemTipPriority.Puzzle, DEPizarroAnimation.None),
            new DEPizarroSystemTipDialogue(dialogueId: "ADM_Tip_General_2", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None)
        };
        
        public override List<DEUser> User => new () { DEUser.Admin };

        /// <summary>
        /// The mapping call may find no tower open and leave the map empty. In that case the
        /// room-navigation handler fills it on entry to the orb room.
        /// </summary>
        public override async void InitializePuzzle()
        {
            base.InitializePuzzle();
            DETowerObserver.Instance.AddSubscriber(this);
            DETowerRoomObserver.Instance.AddSubscriber(this);
            
            Debug.Log("orb puzzle initializing");
            currentBannerInteractionSequence = new List<BannerCommandIdPair>();
            InitializeInteractableMapping();
            
            hijackCharacters = await LocalizationUtils.GetLocalizedTowerRoomString(orbTerminalHijackLocId);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            DETowerObserver.Instance.DeleteSubscriber(this);
            DETowerRoomObserver.Instance.DeleteSubscriber(this);
        }

        /// <summary>
        /// After base completion, hijacked input in the orb room is released and the gate-opening
        /// sound plays.
        /// </summary>
        public override IEnumerator CompletePuzzle(bool isDebug = false)
        {
            yield return base.CompletePuzzle(isDebug);
            
            TerminalInputHijacker.TryDisableTowerHijacking(DETowerRoomName.F1OrbRoom);
            Audio.AudioController.PlayOneShot(Audio.FMODEvents.Instance.tower_evt_f1mainHall_openGate, 0.1f);
        }

        public void ReceiveMessage(DETowerEvent deTowerEvent)
        {
            switch (deTowerEvent.Type)
            {
                case TowerEventType.CommandReceived:

                    switch (deTowerEvent.InteractableID)
                    {
                        // Only Use and Look on a banner count as a pick; other commands on banners
                        // are ignored.
                        case LeftBannerIdentifier or MiddleBannerIdentifier or RightBannerIdentifier:
                            switch (deTowerEvent.Command)
                            {
                                case TerminalCommandType.Use:
                                case TerminalCommandType.Look:
                                    HandleBannerSelected(deTowerEvent.Command, deTowerEvent.InteractableID);
                                    break;
                            }
                            break;
                        
                        // The lever completes the puzzle only on Use. On room entry it is enabled
                        // only when its persisted state is active, which the correct banner
                        // sequence sets.
                        case LeftRoomLeverIdentifier:
                            if (deTowerEvent.Command == TerminalCommandType.Use)
                            {
                                Debug.Log($"Puzzle Completed: {puzzleId}");
                                ProgressController.Instance.SelfCompletePuzzle(this);
                            }
                            break;
                    }
                break;
                
                // Ignored once the orb has its solved state, or when no tower window is open.
                // Turning the ripple on enables hijacking with the localized text and resets the
                // orb state; turning it off releases hijacking and sets the entranced state.
                case TowerEventType.ActivateTowerRipple:
                    if (Progress.SaveData.Tower.TowerPersistenceRepository.Instance.GetInteractableState(OrbIdentifier) == OrbAfterSolutionState)
                    {
                        return;
                    }
                    
                    if (!Windows.DEWindowManager.Instance.GetWindow(DESoftwareType.Tower))
                    {
                        return;
                    }
                    
                    if (deTowerEvent.RippleEnabled)
                    {
                        TerminalInputHijacker.TryEnableTowerHijacking(hijackCharacters, DETowerRoomName.F1OrbRoom);
                        Progress.SaveData.Tower.TowerPersistenceRepository.Instance.SetInteractableState(OrbIdentifier, "default");
                    }
                    else
                    {
                        TerminalInputHijacker.TryDisableTowerHijacking(DETowerRoomName.F1OrbRoom);
                        Progress.SaveData.Tower.TowerPersistenceRepository.Instance.SetInteractableState(OrbIdentifier, OrbMindEntrancedState);
                    }
                    break;
            }
        }

        /// <summary>
        /// Each banner can be picked once per attempt, whatever the command, so picking the same
        /// banner again, even with a different command, is dropped. The banner must already be in
        /// interactableIDToInteractable, because the dictionary indexer throws for a missing key.
        /// </summary>
        private void HandleBannerSelected(TerminalCommandType cmd, string interactableID)
        {
            var currentPairContainsID = currentBannerInteractionSequence.Any(pair => pair.bannerId == interactableID);
            if (currentPairContainsID)
            {
                return;
            }
            
            interactableIDToInteractable[interactableID].SetIsBannerSelected();
            currentBannerInteractionSequence.Add(new BannerCommandIdPair(cmd, interactableID));
            
            Progress.SaveData.Tower.TowerPersistenceRepository.Instance.SetInteractableState(interactableID, interactableID + RepeatStateSuffix);
            
            // After two picks the third banner gets a hint state. Example: with a solution of
            // (Look, left), (Use, right), (Use, middle), picking Look left then Use right leaves
            // the middle unchosen with a matching prefix, so it becomes
            // int_F1OrbRoom_middleBanner_lastChoiceCorrect. Picking Use left first, or leaving any
            // other banner for last, gives _lastChoiceWrong.
            if (currentBannerInteractionSequence.Count == 2)
            {
                var interactedIds = currentBannerInteractionSequence.Select(pair => pair.bannerId).ToHashSet();
                var unInteractedId = allBannerIds.First(id => !interactedIds.Contains(id));
                var lastChoiceIsCorrect = unInteractedId == MiddleBannerIdentifier &&
                                          bannerSolutionSequence.Take(2).SequenceEqual(currentBannerInteractionSequence);
                var suffix = lastChoiceIsCorrect ? LastChoiceCorrectStateSuffix : LastChoiceWrongStateSuffix;
                Progress.SaveData.Tower.TowerPersistenceRepository.Instance.SetInteractableState(unInteractedId, $"{unInteractedId}{suffix}");
            }
            
            if (currentBannerInteractionSequence.Count < 3)
            {
                return;
            }

            // Both the order and the command of every step must match the solution.
            if (bannerSolutionSequence.SequenceEqual(currentBannerInteractionSequence))
            {
                Progress.SaveData.Tower.TowerPersistenceRepository.Instance.SetInteractableState(OrbIdentifier, OrbAfterSolutionState);
                // Stops the ripple through the event, which the ActivateTowerRipple case then
                // ignores because the solved orb state is already stored, and also sets the orb's
                // own ripple off directly.
                DETowerEvent.Sender.SendActivateTowerRipple(false);
                orbController.OverrideRippleState(false);
                middleBannerInteractable.DissolveBanner();
                Progress.SaveData.Tower.TowerPersistenceRepository.Instance.SetInteractableState(LeftRoomLeverIdentifier, "active");
            }
            else
            {
                // A wrong sequence plays the failure animation and resets the state of every
                // mapped banner, then empties the attempt.
                foreach (var kvp in interactableIDToInteractable)
                {
                    kvp.Value.PlayFailedSolutionAnimation();
                    Progress.SaveData.Tower.TowerPersistenceRepository.Instance.SetInteractableState(kvp.Value.GetTowerInteractable().interactableID, "default");
                }
                
                currentBannerInteractionSequence.Clear();
            }
        }

        public void ReceiveMessage(DETowerRoomEvent towerRoomEvent)
        {
            switch(towerRoomEvent.EventType)
            {
                // Leaving for any other room stops the ripple and releases hijacked input. The orb
                // controller may be missing if the room was never mapped, in which case only a
                // warning is logged. Entering the orb room rebuilds the mapping.
                case DETowerRoomEventType.Navigation:
                    if (towerRoomEvent.Room.RoomName != DETowerRoomName.F1OrbRoom)
                    {
                        DETowerEvent.Sender.SendActivateTowerRipple(false);
                        TerminalInputHijacker.TryDisableTowerHijacking(DETowerRoomName.F1OrbRoom);

                        if (!orbController)
                        {
                            Debug.LogWarning("Attempting to set orb ripple off but we don't have the orb's reference!!!");
                            return;
                        }

                        orbController.OverrideRippleState(false);
                        
                        return;
                    }

                    InitializeInteractableMapping();
                    break;
            }
        }

        /// <summary>
        /// Banners are fetched and get SetIsInteractableEnabled(false). The lever's enabled flag
        /// follows whether its persisted state is active.
        /// </summary>
        private void InitializeInteractableMapping()
        {
            interactableIDToInteractable.Clear();
            var roomNavController = TowerSceneNavigationController.Instance;
            if (!roomNavController)
            {
                Debug.Log("Initializing puzzle without tower open... waiting for room navigation to initialize interactable mapping");
                return;
            }
            
            var leftBannerInteractable = (BannerInteractableController) roomNavController.GetInteractableFromId(LeftBannerIdentifier);
            middleBannerInteractable = (BannerInteractableController) roomNavController.GetInteractableFromId(MiddleBannerIdentifier);
            var rightBannerInteractable = (BannerInteractableController) roomNavController.GetInteractableFromId(RightBannerIdentifier);
            orbController = (OrbInteractableController) roomNavController.GetInteractableFromId(OrbIdentifier);

            var leftLeverState = Progress.SaveData.Tower.TowerPersistenceRepository.Instance.GetInteractableState(LeftRoomLeverIdentifier);
            leverController = (LeverInteractableController) roomNavController.GetInteractableFromId(LeftRoomLeverIdentifier);

            if (leftBannerInteractable) leftBannerInteractable.SetIsInteractableEnabled(false);
            if (middleBannerInteractable) middleBannerInteractable.SetIsInteractableEnabled(false);
            if (rightBannerInteractable) rightBannerInteractable.SetIsInteractableEnabled(false);

            if (leverController) leverController.SetIsInteractableEnabled(leftLeverState == "active");
            
            if (leftBannerInteractable)
            {
                interactableIDToInteractable.Add(LeftBannerIdentifier, leftBannerInteractable);
            }

            if (middleBannerInteractable)
            {
                interactableIDToInteractable.Add(MiddleBannerIdentifier, middleBannerInteractable);
            }

            if (rightBannerInteractable)
            {
                interactableIDToInteractable.Add(RightBannerIdentifier, rightBannerInteractable);
            }

            // Resets each mapped banner's state to default. Once the lever is active, the loop
            // returns on reaching the middle banner, leaving that banner, any banner after it and
            // the closing log untouched.
            foreach (var kvp in interactableIDToInteractable)
            {
                if (kvp.Value.GetTowerInteractable().interactableID == MiddleBannerIdentifier && leftLeverState == "active")
                {
                    return;
                }
                
                Progress.SaveData.Tower.TowerPersistenceRepository.Instance.SetInteractableState(kvp.Key, "default");
            }

            Debug.Log("Interactables For Room Fetch Complete");
        }
    }
}
