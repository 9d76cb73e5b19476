/*
 * Puzzle asset for the tower's first-floor portrait room, driven by room navigation, terminal
 * commands and image-collider overlap events. Entering the portrait room enables terminal input
 * hijacking with a localized phrase and lights the portrait; leaving disables both. While the
 * shielding-hand image overlaps the portrait discoverable, hijacking pauses, interaction locks,
 * the room's storyteller file shows a different text and the Feel command is unlocked; when the
 * overlap ends, all of that is reverted. A Use command on the lever completes the puzzle, which
 * unlocks tower interaction and turns hijacking off.
 */
using System.Collections;
using Cysharp.Threading.Tasks;
using Event;
using Event.Tower;
using Files;
using Models;
using Program.Pizarro;
using Program.Terminal;
using Program.Tower;
using Program.Tower.Interactables.FirstFloor;
using Program.Tower.Navigation;
using SODefinitions.TerminalSO;
using UnityEngine;
using Utils;
using Windows;
using static SODefinitions.TerminalSO.TerminalCommandType;
using static Program.Tower.Navigation.DETowerRoomName;
using DESoftwareType = Program.DESoftwareType;
using DEPizarroAnimation = Program.DEPizarroAnimation;

namespace Progress.Puzzles.Admin.Tower
{
    [CreateAssetMenu(fileName = "A-1BPortrait", menuName = "DEPuzzle/Admin/A-1BPortrait", order = 1)]
    public class DEPuzzlePortrait : DEPuzzle, IDESubscriber<DETowerRoomEvent>, IDESubscriber<DETerminalEvent>, IDESubscriber<DEImage3DColliderEvent>
    {
        #region Puzzle Specific Variables

        /// <summary>
        /// Localization key resolved into hijackingPhrase during initialization, or on a later
        /// navigation event if that value is still null.
        /// </summary>
        [SerializeField] private string hijackingPhraseLocId = "TowerF1_RightRoom_portraitTerminalHijack";
        [SerializeField] private string eyeNotesInteractableClosedEyesState = "IntState_F1RightRoom_eyeNotes_afterClose";
        [SerializeField] private string sightInteractableClosedEyesState = "IntState_F1RightRoom_sight_afterClose";
        /// <summary>
        /// Compared with the argument of a sent Use command; a match completes the puzzle.
        /// </summary>
        [SerializeField] private string leverInteractableParameterId = "lever";
        private readonly string blindImageStpLocKey = "ADM_BlindImage";
        private readonly string tactileVisionStpLocKey = "ADM_TactileVision";
        /// <summary>
        /// Must equal the collider event's ImageFilePath for the overlap handler to react.
        /// </summary>
        private readonly string topColliderPath = "towerF1_portrait/shieldingHand.img";
        /// <summary>
        /// Must equal the event's discoverable collider id as well; any other pairing is ignored.
        /// </summary>
        private readonly string bottomDiscoverableId = "TowerPortrait";
        private readonly float overlapValue = 0.8f;
        /// <summary>
        /// Storyteller file switched between the blind-image and tactile-vision texts, then
        /// reloaded in any window showing it.
        /// </summary>
        private readonly string roomStpFilepath = "tower_stp/towerF1_portrait.stp";
        /// <summary>
        /// Stays null until the localized lookup returns; the navigation handler retries the lookup
        /// while it is null.
        /// </summary>
        private string hijackingPhrase;
        private const string PortraitIdentifier = "int_F1PortraitRoom_portrait";
        /// <summary>
        /// Resolved from the scene only when ToggleHijacking sees the portrait room, so it stays
        /// null until that first entry.
        /// </summary>
        private PortraitInteractableController portraitController;
        private float currentOverlap;
        /// <summary>
        /// Makes repeated Enter/Stay events act only once, and lets Exit act only after an entry.
        /// </summary>
        private bool isOverlapping;

        #endregion
        
        #region Progress Controller
        
        public override System.Collections.Generic.List<DEUser> User => new() { DEUser.Admin };
        public override string PuzzleCongratsMessage => "ADM_1BPortrait_EndMessage";
        protected override bool HasPizarroPuzzleClearedMessage => true;
        
        /* Pizarro Dialogues */
        public override System.Collections.Generic.List<DEPizarroTalkToMeDialogue> PizarroTalkToMeDialogues => new() { new DEPizarroTalkToMeDialogue("ADM_TalkToMe_1", DEPizarroAnimation.Suspicious) };
        public override System.Collections.Generic.List<DEPizarroSystemTipDialogue> PizarroSystemTipDialogues => new() { new DEPizarroSystemTipDialogue("ADM_Tip_1BPortrait", DEPizarroSystemTipPriority.Puzzle, DEPizarroAnimation.None), new DEPizarroSystemTipDialogue("ADM_Tip_General_3", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None) };
        public override System.Collections.Generic.List<DEPizarroSystemTipDialogue> PizarroSystemTipCompletedDialogues => new() { new DEPizarroSystemTipDialogue("ADM_Tip_1BPortrait", DEPizarroSystemTipPriority.Puzzle, DEPizarroAnimation.None), new DEPizarroSystemTipDialogue("ADM_Tip_General_3", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None) };
        
        /* Lifecycle */
        public override async void InitializePuzzle()
        {
            base.InitializePuzzle();
            
            /* Table Subscription */
            DETowerRoomObserver.Instance.AddSubscriber(this);
            // OnDestroy removes the same three subscriptions.
            DETerminalObserver.Instance.AddSubscriber(this);
            DEImage3DColliderObserver.Instance.AddSubscriber(this);

            /* Variable Initialization */
            currentOverlap = 0;
            isOverlapping = false;

            /* Local Variables */
            var localizedString = await LocalizationUtils.GetLocalizedTowerRoomString(hijackingPhraseLocId);
            // InitializePuzzle is async void, so the caller does not wait for this step or the
            // ones after it.
            hijackingPhrase = localizedString;
            
            /* State Title Dependencies */
            await ResetStpAndCommandInitialState();
            
            /* Initialization Triggers */
            if (TowerRoomNavigationController.Instance)
            {
                // Applies the current room at once, so a player already standing in the portrait
                // room gets hijacking without a navigation event.
                ToggleHijacking(TowerRoomNavigationController.Instance.GetCurrentRoom().RoomName);
            }
        }
        public override System.Collections.IEnumerator CompletePuzzle(bool isDebug = false)
        {
            // Base completion finishes before interaction is unlocked, which also clears a lock
            // left by an overlap still in progress.
            yield return base.CompletePuzzle(isDebug);
            
            var towerWindow = DEWindowManager.Instance.GetWindow(DESoftwareType.Tower);
            if (towerWindow)
            {
                towerWindow.GetComponent<TowerController>().UnlockInteraction();
            }
            
            // Hijacking is turned off even if the player is still in the portrait room.
            TerminalInputHijacker.TryDisableTowerHijacking(F1PortraitRoom);
            Audio.AudioController.PlayOneShot(Audio.FMODEvents.Instance.tower_evt_f1mainHall_openGate, 0.1f);

        }
        public override void OnDestroy()
        {
            DETowerRoomObserver.Instance.DeleteSubscriber(this);
            DETerminalObserver.Instance.DeleteSubscriber(this);
            DEImage3DColliderObserver.Instance.DeleteSubscriber(this);
        }
        
        #endregion

        #region Event Handlers
        
        public async void ReceiveMessage(DETowerRoomEvent deEvent)
        {
            if (deEvent.EventType != DETowerRoomEventType.Navigation) return;

            /* Local Variables */
            if (hijackingPhrase == null)
            {
                // Covers a navigation event that arrives before the lookup in InitializePuzzle has
                // stored its result.
                var localizedString = await LocalizationUtils.GetLocalizedTowerRoomString(hijackingPhraseLocId);
                hijackingPhrase = localizedString;
            }
            
            ToggleHijacking(deEvent.Room.RoomName);
        }
        
        private void ToggleHijacking(DETowerRoomName roomName)
        {
            var towerWindow = DEWindowManager.Instance.GetWindow(DESoftwareType.Tower);
            // Without an open tower window nothing changes, not even when leaving the room.
            if (!towerWindow) return;
            
            if (roomName == F1PortraitRoom)
            {
                // The controller is looked up again on each entry rather than kept from an earlier
                // visit.
                InitializeInteractableMapping();
                Audio.AudioController.PlayOneShot(Audio.FMODEvents.Instance.tower_evt_f1portraitRoom_mindHijack, 0.1f);
                TerminalInputHijacker.TryEnableTowerHijacking(hijackingPhrase, F1PortraitRoom);
                portraitController.SetPortraitLightEnabled(true);
                return;
            }
            
            // Any other room disables hijacking; the light is switched off only if the controller
            // was resolved on an earlier visit.
            TerminalInputHijacker.TryDisableTowerHijacking(F1PortraitRoom);
            if (portraitController)
            {
                portraitController.SetPortraitLightEnabled(false);
            }
        }
        
        public void ReceiveMessage(DETerminalEvent deEvent)
        {
            if (deEvent.EventType != DETerminalEventType.DidSendCommand) return;
            // With the default field value this needs a Use command whose argument is exactly
            // "lever".
            if (deEvent.CommandType == Use && deEvent.CommandArgument == leverInteractableParameterId)
            {
                ProgressController.Instance.SelfCompletePuzzle(this);
            }
        }

        public async void ReceiveMessage(DEImage3DColliderEvent imageColliderEvent)
        {
            if (imageColliderEvent.DiscoverableColliderId != bottomDiscoverableId) return;
            if (imageColliderEvent.ImageFilePath != topColliderPath) return;

            var towerController = DEWindowManager.Instance.GetWindow(DESoftwareType.Tower).GetComponent<TowerController>();
            switch (imageColliderEvent.ImageColliderEventType)
            {
                case DEImageColliderEventType.Enter:
                // Enter and Stay share this branch; isOverlapping limits it to one run per
                // overlap, however many Stay events arrive.
                case DEImageColliderEventType.Stay:
                {
                    if (isOverlapping) return;
                    isOverlapping = true;
                    towerController.LockInteraction();
                    
                    Debug.Log("HIJACKING PAUSED");
                    Audio.AudioController.PlayOneShot(Audio.FMODEvents.Instance.tower_evt_f1portraitRoom_stopMindHijack, 0.1f);
                    if (!DEWindowManager.Instance.GetWindow(roomStpFilepath))
                    {
                        // The room text is marked unread only when its file is not open in a
                        // window, since the text is about to change.
                        SaveData.Tower.TowerPersistenceRepository.Instance.SetHasReadRoomStp(F1PortraitRoom, false);
                    }
                    
                    portraitController.SetPortraitLightEnabled(false);
                    // The rewrite is awaited, so the new text is in place before Feel unlocks and
                    // hijacking stops.
                    await WriteNewRoomStpContent(tactileVisionStpLocKey);
                    SaveData.Tower.TowerPersistenceRepository.Instance.UpdateUnlockedCommandInRoom(true, F1PortraitRoom, Feel);
                    TerminalInputHijacker.TryDisableTowerHijacking(F1PortraitRoom);
                    break;
                }
                case DEImageColliderEventType.Exit:
                {
                    // An Exit with no earlier Enter or Stay is ignored.
                    if (!isOverlapping) return;
                    isOverlapping = false;
                    towerController.UnlockInteraction();
                    
                    Debug.Log("HIJACKING RESUMED");
                    Audio.AudioController.PlayOneShot(Audio.FMODEvents.Instance.tower_evt_f1portraitRoom_mindHijack, 0.1f);
                    portraitController.SetPortraitLightEnabled(true);
                    // Restores the blind-image text and locks Feel again before hijacking resumes.
                    await ResetStpAndCommandInitialState();

                    TerminalInputHijacker.TryEnableTowerHijacking(hijackingPhrase, F1PortraitRoom);
                    break;
                }
            }
        }
        
        #endregion
        
        #region Utility
        
        /// <summary>
        /// Baseline state of blind-image text with Feel locked, applied at initialization and
        /// whenever an overlap ends.
        /// </summary>
        private async UniTask ResetStpAndCommandInitialState()
        {
            await WriteNewRoomStpContent(blindImageStpLocKey);
            SaveData.Tower.TowerPersistenceRepository.Instance.UpdateUnlockedCommandInRoom(false, F1PortraitRoom, Feel);
        }

        /// <summary>
        /// Reads the file, swaps the text key only when its data is a DEStoryteller, writes it back
        /// and asks windows showing that path to reload.
        /// </summary>
        private async UniTask WriteNewRoomStpContent(string locKey)
        {
            var file = await FileIO.ReadFileFromFilePath(roomStpFilepath, DEUser.NotSet);
            if (file.data is DEStoryteller story)
            {
                story.textLocKey = locKey;
            }
            await FileIO.UpdateFileData(file, false, false);
            DEWindowEvent.Sender.SendWindowReloadEvent(roomStpFilepath);
        }
        private void InitializeInteractableMapping()
        {
            // A direct cast, so it throws if the interactable found under PortraitIdentifier is
            // some other type.
            portraitController = (PortraitInteractableController)TowerSceneNavigationController.Instance.GetInteractableFromId(PortraitIdentifier);
        }
        #endregion
    }
}
