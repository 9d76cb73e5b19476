/*
 * Runs the elevator stage, where Maximus must write an answer to Guppy's Chronolog entry.
 * SendElevatorChronologNotification closes Chronolog windows and posts a persistent notification
 * with a Pizarro message. InitializePuzzle calls it when the elevator section has been visited but
 * no elevator answer is saved. When the MaxGuppyElevatorInterlude cutscene starts, that
 * notification is dismissed. During the cutscene, Chronolog events steer the player to Guppy's
 * tab, spawn up to three answer buttons depending on earlier progress, and resume the cutscene
 * when an answer is read. Opening the Mall before writing brings escalating Pizarro reminders, and
 * completion unlocks a Steam achievement.
 */
using Cutscene;

using Event;
using Event.Chronolog;

using Files;

using Models;

using Program;
using Program.Chronolog;
using Program.NextRooms.Roomies;

using Progress.SaveData;

using Sirenix.Utilities;

using Steam;

using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Windows;

namespace Progress.Puzzles.Maximus.Introduction
{
    [CreateAssetMenu(fileName = "M-XMaxFirstFloorOutro", menuName = "DEPuzzle/Max/M-XMaxFirstFloorOutro", order = 1)]
    public class DEPuzzleMaxFirstFloorOutro : DEPuzzle, IDESubscriber<DEChronologEvent>, IDESubscriber<DECutsceneEvent>, IDESubscriber<DEWindowEvent>
    {
        /// <summary>
        /// The first reminder goes out with the persistent notification; later Mall openings use
        /// the list below in order.
        /// </summary>
        private readonly string pizarroGatekeep1DialogueId = "Max_Elevator_MustWriteChronolog1";

        private readonly List<string> pizarroGateKeepLocKeys = new List<string>()
        {
            "Max_Elevator_MustWriteChronolog2",
            "Max_Elevator_MustWriteChronolog3",
            "Max_Elevator_MustWriteChronolog4"
        };

        /// <summary>
        /// An empty persistentNotificationId means no notification is showing. It prevents posting
        /// a second one and holds the id dismissed when the interlude starts. gatekeepAttemptIndex
        /// counts Mall openings made before an answer is written.
        /// </summary>
        string persistentNotificationId;
        const string MaxDependencyEntryFilepath = "inventory/09-10-1996.res";
        int gatekeepAttemptIndex;

        const string GuppyEntryAns1WrittenFilePath = "guppyChrono/guppy5_ans_1.res";
        const string GuppyEntryAns2WrittenFilePath = "guppyChrono/guppy5_ans_2.res";
        const string GuppyEntryAns3WrittenFilePath = "guppyChrono/guppy5_ans_3.res";

        bool hasWrittenDialogue;

        public override List<DEUser> User => new() { DEUser.Maximus };

        public override void InitializePuzzle()
        {
            base.InitializePuzzle();

            DEChronologObserver.Instance.AddSubscriber(this);
            DECutsceneObserver.Instance.AddSubscriber(this);
            DEWindowObserver.Instance.AddSubscriber(this);

            persistentNotificationId = "";
            gatekeepAttemptIndex = 0;
            // The starting value comes from the prologue's saved writing flag, so on such a save
            // the Mall reminders are skipped and the Guppy tab highlights the answer entries.
            hasWrittenDialogue = NextRoomsPersistenceRepository.Instance.GetHasWrittenGuppysFourthEntry();

            // A value of 0 is taken to mean no elevator answer has been stored yet by
            // SetHasWrittenElevatorGuppyEntry.
            if (NextRoomsPersistenceRepository.Instance.HasWrittenElevatorGuppyEntry() == 0
                && NextRoomsPersistenceRepository.Instance.HasVisitedSection(Program.NextRooms.Scene.DENextRoomSection.Elevator))
            {
                SendElevatorChronologNotification();
            }
        }

        /// <summary>
        /// Closing Chronolog windows and saving the elevator visit happen before the early return,
        /// so they run on every call; only the notification and the Pizarro message are guarded by
        /// the id.
        /// </summary>
        public void SendElevatorChronologNotification()
        {
            var allChronologs = DEWindowManager.Instance.GetAllWindowsOfSoftware(DESoftwareType.Chronolog);

            if (allChronologs.Any())
            {
                allChronologs.ForEach(x => x.CloseWindow());
            }

            NextRoomsPersistenceRepository.Instance.SetHasVisitedElevator(true);

            if (!persistentNotificationId.IsNullOrWhitespace()) return;

            persistentNotificationId = DESysNotificationEvent.Sender.SendPersistentSystemNotificationEvent(DESystemNotificationType.NewChronologEntry, "SysNotifWriteChronologEntryBody");
            DEPizarroEvent.Sender.SendSimpleMessageEvent(pizarroGatekeep1DialogueId, DEPizarroAnimation.Sassy, isSystemTip: false);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            DEWindowObserver.Instance.DeleteSubscriber(this);
            DEChronologObserver.Instance.DeleteSubscriber(this);
            DECutsceneObserver.Instance.DeleteSubscriber(this);
        }

        /// <summary>
        /// Every Chronolog event is ignored unless the interlude cutscene is the one playing.
        /// </summary>
        public async void ReceiveMessage(DEChronologEvent deEvent)
        {
            if (Cutscene.CutsceneController.Instance.GetCurrentPlayingCutsceneId() != DECutscene.MaxGuppyElevatorInterlude)
                return;

            switch (deEvent.Type)
            {
                case DEChronologEventType.DidSelectJournalTab:
                    // Any other tab redirects to Guppy's. On Guppy's tab with an answer written,
                    // whichever of the three answer files exists is highlighted. The writing
                    // highlight follows the if-else, so it is sent in every case.
                    if (deEvent.ChronoUser != ChronologUser.Guppy)
                    {
                        DEChronologEvent.Sender.SendHighlightJournalTabEvent(ChronologUser.Guppy);
                    }
                    else if (hasWrittenDialogue)
                    {
                        DEChronologEvent.Sender.SendHighlightAnyEntryEvent(new List<string>{ GuppyEntryAns1WrittenFilePath, GuppyEntryAns2WrittenFilePath, GuppyEntryAns3WrittenFilePath }, ChronologUser.Guppy);
                    }
                    
                    DEChronologEvent.Sender.SendHighlightWritingEntryEvent();
                    break;
                    
                case DEChronologEventType.EntrySelected:
                    // Button 1 needs Max's dependency entry to have a non-blank obtained date,
                    // button 2 is always offered, and button 3 needs Femur's second conversation
                    // finished. For example, with the dependency not obtained and the conversation
                    // unfinished, only button 2 appears.
                    if (deEvent.SelectedEntryFilepath == "guppyChrono/guppy5.res")
                    {
                        var items = await FileIO.ReadChronologEntriesForUserAsync(ChronologUser.Maximus);
                        DEChronologEntry dependency = items.fileList.FirstOrDefault(entry => entry.filepath == MaxDependencyEntryFilepath);

                        if (dependency != null && !dependency.obtainedDate.IsNullOrWhitespace())
                        {
                            DEChronologEvent.Sender.SendSpawnWritingJournalButtonEvent(1, "GUPPY_5_WRITEBTN_1", GuppyEntryAns1WrittenFilePath);
                        }
                        
                        DEChronologEvent.Sender.SendSpawnWritingJournalButtonEvent(2, "GUPPY_5_WRITEBTN_2", GuppyEntryAns2WrittenFilePath);

                        if (NextRoomsPersistenceRepository.Instance.IsRoomieConversationFinished(DERoomie.Femur, "FemurSecondConversation"))
                        {
                            DEChronologEvent.Sender.SendSpawnWritingJournalButtonEvent(3, "GUPPY_5_WRITEBTN_3", GuppyEntryAns3WrittenFilePath);
                        }
                    }

                    break;

                case DEChronologEventType.DidClickOnJournalDialogButton:
                    hasWrittenDialogue = true;
                    // Storing the chosen answer's index makes HasWrittenElevatorGuppyEntry
                    // nonzero, so later initializations skip the notification.
                    NextRoomsPersistenceRepository.Instance.SetHasWrittenElevatorGuppyEntry(deEvent.WrittenJournalIndex);
                    break;
                
                case DEChronologEventType.FinishedReadingEntry:
                    // The Contains match covers guppy5.res itself as well as the three answer
                    // files, so finishing any of them saves the flag and resumes the cutscene.
                    if(deEvent.SelectedEntryFilepath.Contains("guppyChrono/guppy5"))
                    {
                        NextRoomsPersistenceRepository.Instance.SetHasFinishedChronologElevatorCutscene(true);
                        CutsceneController.Instance.ResumeCutscene();
                    }
                    break;
            }
        }

        public void ReceiveMessage(DECutsceneEvent deEvent)
        {
            switch (deEvent.EventType)
            {
                case DECutsceneEventType.CutsceneStarted:
                    if (deEvent.Cutscene != DECutscene.MaxGuppyElevatorInterlude)
                        break;
                    
                    // An empty id is only logged; the dismiss is still sent and the id is reset
                    // either way.
                    if (persistentNotificationId == "")
                    {
                        Debug.LogError("DEPuzzleMaxFirstFloorOutro: persistent notification not initialized");
                    }

                    DESysNotificationEvent.Sender.SendDismissPersistentSystemNotificationEvent(persistentNotificationId);
                    persistentNotificationId = "";
                    break;
            }
        }

        public void ReceiveMessage(DEWindowEvent windowEvent)
        {
            switch (windowEvent.WindowEventType)
            {
                case DEWindowEventType.WindowOpen:
                    if (windowEvent.SoftwareType != DESoftwareType.Mall)
                        return;

                    if (hasWrittenDialogue)
                        return;
                    
                    // The index is clamped to the last key. With three keys, openings 0, 1 and 2
                    // use them in order, and opening 3 or later repeats the third while the
                    // counter keeps rising.
                    string locKey =
                        (gatekeepAttemptIndex >= pizarroGateKeepLocKeys.Count) 
                        ? pizarroGateKeepLocKeys[pizarroGateKeepLocKeys.Count-1] 
                        : pizarroGateKeepLocKeys[gatekeepAttemptIndex];
                    gatekeepAttemptIndex++;
                    DEPizarroEvent.Sender.SendSimpleMessageEvent(locKey, DEPizarroAnimation.Sassy, isSystemTip: false);
                    break;
            }
        }

        /// <summary>
        /// The base completion runs to its end first; the achievement is unlocked only if Steam
        /// does not already report it as unlocked.
        /// </summary>
        public override IEnumerator CompletePuzzle(bool isDebug = false)
        {
            yield return base.CompletePuzzle(isDebug);

            if (!SteamAchievementService.Instance.IsAchievementUnlocked(SteamAchievementsConstants.MallFirstFloorBeaten))
            {
                SteamAchievementService.Instance.UnlockAchievement(SteamAchievementsConstants.MallFirstFloorBeaten);
            }
        }
    }
}
