/*
 * Shows an hourglass image that matches the hour of the in-game computer clock. InitializePuzzle
 * sets the image without animation. Update polls the clock about once per second and rewrites the
 * image file data when the hour changes. OS events switch the source of the hour: TimeChanged uses
 * the event's time with an animated transition and stops polling, while ClosedDateTime resumes
 * polling and refreshes with a transition. Completion restores the default date and time.
 */
using System;
using System.Collections.Generic;
using Audio;
using Cysharp.Threading.Tasks;
using DEInput;
using Desktop;
using Event;
using Files;
using Models;
using Program.Pizarro;
using Progress.SaveData;
using Program;
using SODefinitions.Puzzle;
using UnityEngine;
using Utils;
using Windows;

namespace Progress.Puzzles
{
    [CreateAssetMenu(fileName = "DEPuzzleHourglass",
        menuName = "DEPuzzle/Halibut/Temple/T1Hourglass")]
    public class DEPuzzleHourglass : DEPuzzle
    {
        /// <summary>
        /// Path of the image file whose data is rewritten, and whose opening triggers the Pizarro
        /// line.
        /// </summary>
        [SerializeField] public string hourglassFilepath;
        /// <summary>
        /// Runs the animated image swap; it receives the new sprite names before each run.
        /// </summary>
        [SerializeField] public DEImageTransitionAction transitionAction;

        /// <summary>
        /// Last hour shown, in the 0–23 form read from the clock; used to skip changes when the
        /// hour is the same.
        /// </summary>
        private int currentHour;
        private bool fileSystemInitialized;

        private DateTime lastUpdateTime;
        /// <summary>
        /// While true, Update stops polling and the hour comes from TimeChanged events.
        /// </summary>
        private bool hasManuallyChangedTime;
        private const string hourglassImagePathFormat = "Hourglass/SandClock_";
        
        private readonly string pizarroOnHourglassOpenId = "HAL_T2Hourglass_OnHourglassOpen";
        
        public override List<DEUser> User => new() { DEUser.Halibut };

        public override string PuzzleCongratsMessage => "HAL_T2Hourglass_EndMessage";

        protected override bool HasPizarroPuzzleClearedMessage => true;

        public override List<DEPizarroTalkToMeDialogue> PizarroTalkToMeDialogues => new()
        {
            new DEPizarroTalkToMeDialogue("HAL_TalkToMe_PuzzleT2", DEPizarroAnimation.None)
        };

        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipDialogues => new()
        {
            new DEPizarroSystemTipDialogue("HAL_Tip_PuzzleT2", DEPizarroSystemTipPriority.Puzzle),
            new DEPizarroSystemTipDialogue("HAL_Tip_General_15", DEPizarroSystemTipPriority.OS)
        };
        
        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipCompletedDialogues => new()
        {
            new DEPizarroSystemTipDialogue("HAL_Tip_PuzzleT2", DEPizarroSystemTipPriority.Puzzle),
            new DEPizarroSystemTipDialogue("HAL_Tip_General_15", DEPizarroSystemTipPriority.OS)
        };
        
        public override async void InitializePuzzle()
        {
            base.InitializePuzzle();
            lastUpdateTime = DateTime.Now;
            DateTime computerDateTime = SaveDataManager.Instance.GetCurrentDateTime();
            currentHour = computerDateTime.Hour;
            
            // Because this method is async void, the highlight event below is sent only after the
            // file update completes, and the caller waits for neither.
            await ChangeHourglassHour(computerDateTime.Hour, false);
            
            DETimeSettingsEvent.Sender.SendTimeSettingsEvent(DETimeSettingsType.HighlightTime, new DateTime(),
                animated:false);
        }
        
        public override System.Collections.IEnumerator CompletePuzzle(bool isDebug = false)
        {
            // Runs as soon as CompletePuzzle is called, before the base enumerator is stepped.
            DETimeSettingsEvent.Sender.SendRestoreDefaultDateTimeEvent();
            return base.CompletePuzzle(isDebug);
        }

        public override void Update()
        {
            if (hasManuallyChangedTime)
            {
                return;
            }
            
            // Throttles polling to one check per real second, measured with DateTime.Now rather
            // than the in-game clock.
            if (DateTime.Now - lastUpdateTime<TimeSpan.FromSeconds(1))
            {
                return;
            }
            CheckForHourglassChange();
            lastUpdateTime = DateTime.Now;
        }

        private async void CheckForHourglassChange(bool fromEvent = false, DateTime? fromDateTime = null)
        {
            // In manual mode the event's time is used, falling back to the clock when none is
            // passed; otherwise the clock is read.
            DateTime computerDateTime = hasManuallyChangedTime ? fromDateTime ?? SaveDataManager.Instance.GetCurrentDateTime() : SaveDataManager.Instance.GetCurrentDateTime();
            if (currentHour == computerDateTime.Hour)
            {
                return;
            }

            await ChangeHourglassHour(computerDateTime.Hour, fromEvent);
            // The stored hour is updated only after the change has been awaited.
            currentHour = computerDateTime.Hour;
        }

        private async UniTask ChangeHourglassHour(int hour, bool withTransition)
        {
            // Maps the 0–23 clock hour onto sprites 1–12. For example, 0 becomes 12, 12 stays 12,
            // and 15 becomes 3, giving Hourglass/SandClock_3 and Hourglass/SandClock_3_colorlens.
            if (hour == 0)
            {
                hour = 12;
            }
            
            int calculatedHour = hour > 12 ? hour - 12 : hour; 
            string newHourglassImagePath = hourglassImagePathFormat + calculatedHour;
            string blueMaskedPath = hourglassImagePathFormat + calculatedHour+"_colorlens";
            
            if (withTransition)
            {
                // The transition path only hands the names to the action and starts its coroutine
                // without waiting for it.
                transitionAction.UpdateFinalSpriteName(newHourglassImagePath, "", blueMaskedPath, "");
                DEInterruptableCoroutine.RunCoroutine(transitionAction.Execute());
                AudioController.PlayOneShot(FMODEvents.Instance.t2Sandfall);
            }
            else
            {
                // Without a transition, the image file's data is edited in place and saved; the
                // cast throws if file.data is not a DEImage.
                DEFile file = await FileIO.ReadFileFromFilePath(hourglassFilepath, DEUser.NotSet);
                ((DEImage) file.data).imagePath = newHourglassImagePath;
                ((DEImage) file.data).blueMaskedImagePath = blueMaskedPath;
                await FileIO.UpdateFileData(file, false);
            }
            
        }

        public override void ReceiveMessage(DEOSEvent osEvent)
        {
            base.ReceiveMessage(osEvent);
            switch (osEvent.OSEventType)
            {
                case DEOSEventType.TimeChanged:
                    hasManuallyChangedTime = true;
                    CheckForHourglassChange(true,osEvent.DateTime);
                    break;
                case DEOSEventType.FileOpened:
                    // The Pizarro line plays only once, because its id is recorded in the
                    // single-trigger list after sending.
                    if (osEvent.FileData.file.GetFilepath() == hourglassFilepath && !CavePersistenceRepository.Instance.HasSingleTriggerSfxPlayed(pizarroOnHourglassOpenId))
                    {
                        DEPizarroEvent.Sender.SendSimpleMessageEvent(pizarroOnHourglassOpenId, DEPizarroAnimation.Suspicious, false);
                        CavePersistenceRepository.Instance.AddSingleTriggerSfxPlayed(pizarroOnHourglassOpenId);
                    }
                    break;
                case DEOSEventType.ClosedDateTime:
                    // Closing the date and time settings goes back to the clock and refreshes the
                    // image with a transition.
                    hasManuallyChangedTime = false;
                    CheckForHourglassChange(true);
                    break;
            }
        }
    }
}
