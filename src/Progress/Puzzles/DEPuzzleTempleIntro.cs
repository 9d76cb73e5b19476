/*
 * Guides the player through writing Guppy's second Chronolog entry while the HalibutGuppyInterlude
 * cutscene plays, and blocks selected files until that entry exists. It listens to Chronolog,
 * cutscene and OS events, and its guidance highlights tabs and entries, spawns answer buttons and
 * resumes the cutscene once an answer entry has been read. Initialization skips all of this for
 * beta, demo and showcase builds. Otherwise, if the saved entry index is 0, it closes open
 * Chronolog windows and posts a persistent notification whose id is kept in
 * persistentNotificationId, for dismissal when the interlude finishes or the puzzle completes.
 * Until the entry is written, clicks on gated files show a series of blocking dialogues chosen by
 * gatekeepAttemptIndex.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using Event;
using Event.Chronolog;
using Files;
using Pizarro = Program.Pizarro;
using Program;
using Progress.SaveData;
using Sirenix.Utilities;
using SODefinitions.Puzzle;
using Utils;
using Windows;

namespace Progress.Puzzles
{
    [CreateAssetMenu(fileName = "PXTempleIntro", menuName = "DEPuzzle/Halibut/Temple/PXTempleIntro")]
    public class DEPuzzleTempleIntro : DEPuzzle, IDESubscriber<DEChronologEvent>, IDESubscriber<DECutsceneEvent>
    {
        /// <summary>
        /// Each of these getters builds a new list on every read, so callers never share an
        /// instance.
        /// </summary>
        public override List<DEUser> User { get { return new List<DEUser> { DEUser.Halibut }; } }
        public override List<Pizarro.DEPizarroTalkToMeDialogue> PizarroTalkToMeDialogues { get { return new List<Pizarro.DEPizarroTalkToMeDialogue>()
        {
            new Pizarro.DEPizarroTalkToMeDialogue("Generic_TalkToMe_8", DEPizarroAnimation.None)
        }; } }

        /// <summary>
        /// Run by SetupPuzzle in place of the base setup when the application version has a beta
        /// suffix.
        /// </summary>
        public ActionContainer betaGatingActions;
        /// <summary>
        /// Halibut Chronolog entry whose non-blank obtainedDate decides whether the second answer
        /// button is offered.
        /// </summary>
        const string HallibutDependencyEntryFilepath = "puzzle9/08-16-1998.res";
        /// <summary>
        /// Answer files for Guppy's second entry, written by buttons 1 to 3; after writing, these
        /// are the entries highlighted on Guppy's tab.
        /// </summary>
        const string GuppyEntryAns1WrittenFilePath = "guppyChrono/guppy2_ans_1.res";
        const string GuppyEntryAns2WrittenFilePath = "guppyChrono/guppy2_ans_2.res";
        const string GuppyEntryAns3WrittenFilePath = "guppyChrono/guppy2_ans_3.res";
        /// <summary>
        /// Files whose click triggers a gatekeep dialogue while the saved written-entry index is
        /// still 0.
        /// </summary>
        [SerializeField] private List<string> gatedFilepaths;
        /// <summary>
        /// Dialogues for the first through fourth gatekeep attempts, picked by
        /// gatekeepAttemptIndex.
        /// </summary>
        private readonly string pizarroGatekeep0DialogueId = "HAL_TempleIntro_Gatekeep1";
        private readonly string pizarroGatekeep1DialogueId = "HAL_TempleIntro_Gatekeep2";
        private readonly string pizarroGatekeep2DialogueId = "HAL_TempleIntro_Gatekeep3";
        private readonly string pizarroGatekeep3DialogueId = "HAL_TempleIntro_Gatekeep4";

        /// <summary>
        /// Holds the id returned when the persistent notification is posted; it is set to empty
        /// once the interlude finishes and the dismissal is sent.
        /// </summary>
        private string persistentNotificationId;
        /// <summary>
        /// Counts the gatekeep dialogues shown, from 0 to 3; it stops at 3, so the fourth dialogue
        /// repeats on later clicks.
        /// </summary>
        private int gatekeepAttemptIndex = 0;
        /// <summary>
        /// Set when a journal dialog button is clicked; it moves the Guppy-tab highlight from the
        /// writing entry to the answer entries.
        /// </summary>
        private bool hasWrittenDialogue = false;

        public override void InitializePuzzle()
        {
            base.InitializePuzzle();
            // Beta, demo and showcase builds return before subscribing, so none of the event
            // guidance below runs and no notification is posted.
            if (DesktopExplorerUtils.HasBetaSuffix(Application.version) || BuildType.IsDemo || BuildType.IsShowcase)
            {
                return;
            }
            // These subscriptions are removed again in OnDestroy.
            DEChronologObserver.Instance.AddSubscriber(this, false);
            DECutsceneObserver.Instance.AddSubscriber(this, false);
            // Reset on each initialization, so the gatekeep sequence and the highlight flow start
            // from their first step.
            gatekeepAttemptIndex = 0;
            hasWrittenDialogue = false;

            // 0 means no second Guppy entry has been stored yet; the button-click handler stores
            // the written journal index here.
            if (CavePersistenceRepository.Instance.GetHasWrittenGuppySecondEntry() == 0)
            {
                // Close all Chronolog Windows since the first entry dialogues will be unlocked
                var allChronologSoftwareWindows = DEWindowManager.Instance.GetAllWindowsOfSoftware(DESoftwareType.Chronolog);
                if (allChronologSoftwareWindows.Any())
                {
                    allChronologSoftwareWindows.ForEach(x => x.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation));
                }
                // The returned id is kept so that the cutscene handler or CompletePuzzle can
                // dismiss this notification.
                persistentNotificationId = DESysNotificationEvent.Sender.SendPersistentSystemNotificationEvent(
                    DESystemNotificationType.NewChronologEntry,
                    "SysNotifWriteChronologEntryBody"
                );
            }
        }

        public override System.Collections.IEnumerator SetupPuzzle(bool isDebug = false)
        {
            // Beta builds run the gating actions and end the coroutine without running the base
            // setup.
            if (DesktopExplorerUtils.HasBetaSuffix(Application.version))
            {
                betaGatingActions.RunActions();
                yield break;
            }
            yield return base.SetupPuzzle(isDebug);
        }

        public override System.Collections.IEnumerator CompletePuzzle(bool isDebug = false)
        {
            // After the cutscene handler has dismissed the notification the id is empty, so no
            // second dismissal is sent.
            if (persistentNotificationId != "")
            {
                DESysNotificationEvent.Sender.SendDismissPersistentSystemNotificationEvent(persistentNotificationId);
            }
            // The method contains no yield, so the dismissal runs as soon as it is called, and the
            // base enumerator is handed back to the caller to run.
            return base.CompletePuzzle(isDebug);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Removes both subscriptions added in InitializePuzzle.
            DECutsceneObserver.Instance.DeleteSubscriber(this);
            DEChronologObserver.Instance.DeleteSubscriber(this);
        }

        /// <summary>
        /// async void lets the entry-selected branch await a file read; the other branches run
        /// synchronously.
        /// </summary>
        public async void ReceiveMessage(DEChronologEvent deEvent)
        {
            // Chronolog events are ignored unless the interlude cutscene is the one currently
            // playing.
            if (Cutscene.CutsceneController.Instance.GetCurrentPlayingCutsceneId() != Cutscene.DECutscene.HalibutGuppyInterlude)
                return;

            switch (deEvent.Type)
            {
                // Each tab selection moves the highlight one step: to Guppy's tab from any other
                // tab, then to writing an entry, and to the three answer entries once one has been
                // written.
                case DEChronologEventType.DidSelectJournalTab:
                    if (deEvent.ChronoUser != Program.Chronolog.ChronologUser.Guppy)
                    {
                        DEChronologEvent.Sender.SendHighlightJournalTabEvent(Program.Chronolog.ChronologUser.Guppy);
                    }
                    else if (!hasWrittenDialogue)
                    {
                        DEChronologEvent.Sender.SendHighlightWritingEntryEvent();
                    }
                    else
                    {
                        DEChronologEvent.Sender.SendHighlightAnyEntryEvent(
                            new List<string>
                            {
                                GuppyEntryAns1WrittenFilePath,
                                GuppyEntryAns2WrittenFilePath,
                                GuppyEntryAns3WrittenFilePath
                            },
                            Program.Chronolog.ChronologUser.Guppy);
                    }
                    break;
                case DEChronologEventType.DidClickOnJournalDialogButton:
                    // Once the stored value differs from 0, file gating stops and later
                    // initializations neither close windows nor post the notification.
                    hasWrittenDialogue = true;
                    CavePersistenceRepository.Instance.SetHasWrittenGuppySecondEntry(deEvent.WrittenJournalIndex);
                    break;
                case DEChronologEventType.FinishedReadingEntry:
                    // The substring matches guppy2.res and each guppy2_ans_N file, so finishing
                    // any of them resumes the cutscene.
                    if (deEvent.SelectedEntryFilepath.Contains("guppyChrono/guppy2"))
                    {
                        Cutscene.CutsceneController.Instance.ResumeCutscene();
                    }
                    break;
                case DEChronologEventType.EntrySelected:
                    // Selecting the unanswered entry spawns its answer buttons: buttons 1 and 3
                    // always appear, and button 2 appears only when the Halibut dependency entry
                    // has been obtained.
                    if (deEvent.SelectedEntryFilepath == "guppyChrono/guppy2.res")
                    {
                        // Reads Halibut's entries asynchronously; control returns to the event
                        // sender until the read completes.
                        var chronologEntriesForUser =
                            (await FileIO.ReadChronologEntriesForUserAsync(Program.Chronolog.ChronologUser.Halibut)).fileList;
                        var haliChosenCorrectAnswerGuppyEntry = chronologEntriesForUser.FirstOrDefault(entry =>
                            entry.filepath == HallibutDependencyEntryFilepath);

                        DEChronologEvent.Sender.SendSpawnWritingJournalButtonEvent(1, "GUPPY_2_WRITEBTN_1",
                            GuppyEntryAns1WrittenFilePath);
                        // A missing entry, or one whose obtainedDate is null or whitespace, leaves
                        // out the second answer.
                        if (haliChosenCorrectAnswerGuppyEntry != null && !haliChosenCorrectAnswerGuppyEntry.obtainedDate.IsNullOrWhitespace())
                        {
                            DEChronologEvent.Sender.SendSpawnWritingJournalButtonEvent(2, "GUPPY_2_WRITEBTN_2",
                                GuppyEntryAns2WrittenFilePath);
                        }
                        DEChronologEvent.Sender.SendSpawnWritingJournalButtonEvent(3, "GUPPY_2_WRITEBTN_3",
                            GuppyEntryAns3WrittenFilePath);
                    }
                    break;
            }
        }

        public void ReceiveMessage(DECutsceneEvent deEvent)
        {
            // Only the finish of the interlude cutscene is handled; clearing the id afterwards
            // stops CompletePuzzle from dismissing it again.
            if (deEvent.EventType != DECutsceneEventType.CutsceneFinished)
            {
                return;
            }

            if (deEvent.Cutscene != Cutscene.DECutscene.HalibutGuppyInterlude)
            {
                return;
            }

            if (persistentNotificationId == "")
            {
                Debug.LogError("DEPuzzleTempleIntro: persistent notification not initialized");
            }
            DESysNotificationEvent.Sender.SendDismissPersistentSystemNotificationEvent(persistentNotificationId);
            persistentNotificationId = "";
        }

        public override void ReceiveMessage(DEOSEvent osEvent)
        {
            base.ReceiveMessage(osEvent);

            // Only file clicks are gated; other OS events reach only the base handler.
            if (osEvent.OSEventType == DEOSEventType.ClickedOnFile)
            {
                if (CavePersistenceRepository.Instance.GetHasWrittenGuppySecondEntry() != 0)
                    return;

                if (!gatedFilepaths.Contains(osEvent.FileData.file.GetFilepath()))
                    return;

                // Example: the first gated click shows Gatekeep1 and sets the index to 1; the
                // fourth and every later click show Gatekeep4, because case 3 doesn't increment.
                switch (gatekeepAttemptIndex)
                {
                    case 0:
                        DEPizarroEvent.Sender.SendBlockingMessageEvent(
                            pizarroGatekeep0DialogueId,
                            DEPizarroAnimation.Sassy,
                            false
                        );
                        gatekeepAttemptIndex++;
                        break;
                    case 1:
                        DEPizarroEvent.Sender.SendBlockingMessageEvent(
                            pizarroGatekeep1DialogueId,
                            DEPizarroAnimation.Suspicious,
                            false
                        );
                        gatekeepAttemptIndex++;
                        break;
                    case 2:
                        DEPizarroEvent.Sender.SendBlockingMessageEvent(
                            pizarroGatekeep2DialogueId,
                            DEPizarroAnimation.Surprised,
                            false
                        );
                        gatekeepAttemptIndex++;
                        break;
                    case 3:
                        DEPizarroEvent.Sender.SendBlockingMessageEvent(
                            pizarroGatekeep3DialogueId,
                            DEPizarroAnimation.None,
                            false
                        );
                        break;
                }
            }
        }
    }
}
