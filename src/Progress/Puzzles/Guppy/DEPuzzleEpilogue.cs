/*
 * Runs the Guppy epilogue: before base setup it moves the save's date offset forward, and on
 * initialize it subscribes to chronolog, cutscene and web-surfer events and turns on the epilogue
 * chronolog entry. If the epilogue chronolog cutscene has not been seen yet, it also closes every
 * open chronolog window and posts a persistent notification, keeping its id. The cutscene handler
 * dismisses that notification once the GuppyEpilogueChrono cutscene finishes. The chronolog
 * handler acts only while that cutscene is playing. The web-surfer handler locks the browser when
 * a certain chat URL is opened, and ends the game when the "gameend" link is clicked. OnDestroy
 * removes all three subscriptions.
 */
using System.Collections.Generic;
using System.Linq;
using Audio;
using Cutscene;
using Cysharp.Threading.Tasks;
using DEInput;
using Event;
using Event.Chronolog;
using Event.WebSurfer;
using OS.ScreenSaver;
using Progress.Puzzles.Guppy.GHalibut;
using Progress.SaveData;
using Progress.SaveData.Tower;
using Program;
using Program.Pizarro;
using Program.WebSurfer;
using Sirenix.Utilities;
using SODefinitions.Puzzle;
using Steam;
using UnityEngine;
using Utils;
using Windows;

namespace Progress.Puzzles.Guppy
{
    [CreateAssetMenu(fileName = "Epilogue", menuName = "DEPuzzle/Guppy/Epilogue", order = 1)]
    public class DEPuzzleEpilogue : DEPuzzle, IDESubscriber<DECutsceneEvent>, IDESubscriber<DEChronologEvent>, IDESubscriber<DEWebSurferEvent>
    {
        /// <summary>
        /// Id of the persistent notification sent in InitializePuzzle. Empty means no notification
        /// is pending. It is emptied after dismissal, so a second CutsceneFinished event does
        /// nothing.
        /// </summary>
        private string persistentNotificationId = "";
        public override List<DEUser> User => new List<DEUser> { DEUser.Guppy };

        public override System.Collections.IEnumerator SetupPuzzle(bool isDebug = false)
        {
            // The offset is set before base.SetupPuzzle runs, so anything base setup reads from
            // SaveDataManager already sees the shifted date.
            SaveDataManager.Instance.SetDateTimeOffset(DesktopExplorerUtils.CalculateSixMonthsLaterDateTimeOffset());
            
            return base.SetupPuzzle(isDebug);
        }

        public override void InitializePuzzle()
        {
            base.InitializePuzzle();
            // These three subscriptions are matched by the DeleteSubscriber calls in OnDestroy;
            // each ReceiveMessage overload below depends on one of them.
            DEChronologObserver.Instance.AddSubscriber(this);
            DECutsceneObserver.Instance.AddSubscriber(this);
            DEWebSurferObserver.Instance.AddSubscriber(this);

            GuppyPersistenceRepository.Instance.SetActivateGuppyEpilogueChronoEntry(true);
            
            // close all chronolog before showing cutscene
            if (!GuppyPersistenceRepository.Instance.GetHasSeenGuppyEpilogueChronoCutscene())
            {
                // The Any() guard only skips the loop; ForEach over an empty list would close
                // nothing either way.
                List<WindowController> chronologs =
                    DEWindowManager.Instance.GetAllWindowsOfSoftware(DESoftwareType.Chronolog);
                if (chronologs.Any()) chronologs.ForEach(x => x.CloseWindow());
                
                // The returned id is stored so the cutscene handler can dismiss this exact
                // notification. If the cutscene was already seen, nothing is sent and the id stays
                // empty.
                persistentNotificationId = DESysNotificationEvent.Sender.SendPersistentSystemNotificationEvent(
                    DESystemNotificationType.NewChronologEntry,
                    "SysNotifWriteChronologEntryBody"
                );
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            DECutsceneObserver.Instance.DeleteSubscriber(this);
            DEChronologObserver.Instance.DeleteSubscriber(this);
            DEWebSurferObserver.Instance.DeleteSubscriber(this);
        }

        /// <summary>
        /// Dismiss NOTIF_WRITECHRONO on cutscene completed 
        /// </summary>
        /// <param name="deEvent"></param>
        public void ReceiveMessage(DECutsceneEvent deEvent)
        {
            // Both conditions must hold. Other event types, and CutsceneFinished for any other
            // cutscene, are ignored.
            if (deEvent.EventType != DECutsceneEventType.CutsceneFinished ||
                deEvent.Cutscene != DECutscene.GuppyEpilogueChrono) return;

            // Covers the cases where no notification was sent (cutscene seen before init) or it
            // was already dismissed.
            if (persistentNotificationId.IsNullOrWhitespace()) return;

            DESysNotificationEvent.Sender.SendDismissPersistentSystemNotificationEvent(persistentNotificationId);
            persistentNotificationId = "";
        }

        /// <summary>
        /// Add writing functionality to chronolog when cutscene is playing
        /// </summary>
        /// <param name="deEvent"></param>
        public void ReceiveMessage(DEChronologEvent deEvent)
        {
            // Every chronolog event is ignored unless GuppyEpilogueChrono is the cutscene
            // currently playing. Outside it, no button is spawned and no flag is written.
            if (CutsceneController.Instance.GetCurrentPlayingCutsceneId() != DECutscene.GuppyEpilogueChrono)
                return;

            switch (deEvent.Type)
            {
                case DEChronologEventType.EntrySelected:
                    // Exact, case-sensitive path match. Selecting any other entry spawns nothing.
                    // The button gets index 0, a localisation key and the answer file path.
                    if (deEvent.SelectedEntryFilepath == "guppyChrono/guppyEnd.res")
                    {
                        DEChronologEvent.Sender.SendSpawnWritingJournalButtonEvent(0, "GUPPY_9_WRITEBTN_1",
                            "guppyChrono/guppyEnd_ans.res");
                    }

                    break;
                case DEChronologEventType.DidClickOnJournalDialogButton:
                    // The persisted flag is set on any journal dialog button click while the
                    // cutscene plays, not only on a specific button.
                    GuppyPersistenceRepository.Instance.SetHasWrittenGuppyFinalEntry(true);
                    break;
                case DEChronologEventType.DidSelectJournalTab:
                    // Selecting the journal tab asks the chronolog to highlight the entry that can
                    // be written.
                    DEChronologEvent.Sender.SendHighlightWritingEntryEvent();
                    break;
            }
        }

        /// <summary>
        /// Game end after clicking on "GAMEEND" on nextsocial page
        /// </summary>
        /// <param name="deEvent"></param>
        public async void ReceiveMessage(DEWebSurferEvent deEvent)
        {
            switch (deEvent.Type)
            {
                case DEWebSurferEventType.DidNavigateToUrl:
                    // A case-insensitive substring test, so the chat URL matches even with a query
                    // string or different casing.
                    if (deEvent.Url.Contains("nextsocial.com/chats/id/m4xl0v3l4c3", System.StringComparison.OrdinalIgnoreCase))
                    {
                        List<WindowController> browserWindows =
                            DEWindowManager.Instance.GetAllWindowsOfSoftware(DESoftwareType.Browser);
                        // Every open browser window becomes unclosable and its UI is disabled, so
                        // the player stays on the chat page.
                        browserWindows.ForEach(x =>
                        {
                            x.SetCanCloseWindow(false);
                            x.GetComponent<WebSurferController>().DisableAllUI();
                        });

                        // If no NextSocialController is in the scene, the conversation is silently
                        // skipped. The browser windows stay locked anyway.
                        NextSocialController maxController =
                            Object.FindFirstObjectByType<NextSocialController>();
                        if (maxController)
                        {
                            // Forget() starts the conversation without waiting, so this handler
                            // returns right away.
                            maxController.StartMaxConversation().Forget();
                        }
                    }
                    break;

                case DEWebSurferEventType.DidClickOnHyperlink:
                    // An exact, case-sensitive comparison against the hyperlink URL.
                    if (deEvent.Url == "gameend")
                    {
                        // GameObject.Find looks up an active object by name. If it is not found,
                        // an error is logged and the remaining ending steps still run.
                        GameObject transitionerObj = GameObject.Find("ScreenSaverTransitioner");
                        if (transitionerObj)
                        {
                            transitionerObj.GetComponent<ScreenSaverTransitioner>().BlackoutDesktop();
                            InputController.Instance.HideVirtualCursor();
                        }
                        else
                        {
                            Debug.LogError("No ScreenSaverTransitioner found on scene");
                        }

                        // unblock player
                        CutsceneController.Instance.ResumeCutscene();

                        // The unlock is only requested when the achievement is not already
                        // unlocked.
                        if (!SteamAchievementService.Instance.IsAchievementUnlocked(
                                SteamAchievementsConstants.DesktopExplorerBeaten))
                        {
                            SteamAchievementService.Instance.UnlockAchievement(
                                SteamAchievementsConstants.DesktopExplorerBeaten);
                        }

                        // clear user
                        AudioController.Instance.HandleUserLogOff(DEUser.NotSet);
                        // Audio and save data are both reset to DEUser.NotSet before the puzzle
                        // reports completion.
                        SaveDataManager.Instance.SetCurrentUser(DEUser.NotSet);

                        // Completion comes last, after the blackout, cutscene resume, achievement
                        // and user reset.
                        ProgressController.Instance.SelfCompletePuzzle(this);
                    }
                    break;
            }
        }
    }
}
