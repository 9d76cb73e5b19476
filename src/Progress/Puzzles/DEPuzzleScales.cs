/*
 * Runs a balance-scale puzzle in which the total byte size of the files on two plate folders
 * decides whether the scale tips left, tips right or balances. InitializePuzzle works out the
 * starting state without any sound or action. ReceiveMessage works it out again after file-system
 * reloads in the plate folders, and it plays effects only when the state changes.
 * CalculateScaleState serves both paths: it writes the two totals onto the scale image's labels,
 * rebuilds the balance storyteller text from a placeholder template, and reloads that window.
 * currentScaleState is the only value kept between calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Audio;
using Cysharp.Threading.Tasks;
using Event;
using Files;
using Models;
using OS.MusicManagement;
using Program;
using Program.Pizarro;
using SODefinitions.Puzzle;
using Utils;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Progress.Puzzles
{
    [CreateAssetMenu(fileName = "A1Scales", menuName = "DEPuzzle/Halibut/Temple/A1Scales")]
    public class DEPuzzleScales : DEPuzzle
    {
        /// <summary>
        /// Directory IDs whose files' byte sizes are summed per plate, both on init and on every
        /// handled reload.
        /// </summary>
        [SerializeField] public string leftPlateFolderId;
        [SerializeField] public string rightPlateFolderId;
        /// <summary>
        /// The live storyteller file that receives the finished balance text.
        /// </summary>
        private readonly string balanceStpFilepath = "puzzleA1/balance.stp";
        /// <summary>
        /// Template copy that still holds the placeholder; it is read on every calculation so the
        /// replacement always has a placeholder to fill.
        /// </summary>
        private readonly string balanceStpWithPlaceholderFilepath = "puzzleA1_progress/balance.stp";
        [SerializeField] public string scaleFilepath;
        [SerializeField] private ActionContainer ScalesActionContainer;
        /// <summary>
        /// Last computed state, compared in ReceiveMessage so effects fire only on a change; until
        /// InitializePuzzle's awaits finish it holds the enum default, leftSided.
        /// </summary>
        private ScaleState currentScaleState;

        public override List<DEUser> User => new() {DEUser.Halibut};
        protected override bool HasPizarroPuzzleClearedMessage => true;

        public override string PuzzleCongratsMessage => "HAL_A1Scales_EndMessage";

        public override List<DEPizarroTalkToMeDialogue> PizarroTalkToMeDialogues =>
            new() { new DEPizarroTalkToMeDialogue("Generic_TalkToMe_10", DEPizarroAnimation.None) };

        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipDialogues => new()
        {
            new DEPizarroSystemTipDialogue("HAL_Tip_PuzzleA1", DEPizarroSystemTipPriority.Puzzle, DEPizarroAnimation.None),
            new DEPizarroSystemTipDialogue("HAL_Tip_General_12", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None),
        };

        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipCompletedDialogues => new()
        {
            new DEPizarroSystemTipDialogue("HAL_Tip_PuzzleA1", DEPizarroSystemTipPriority.Puzzle, DEPizarroAnimation.None),
            new DEPizarroSystemTipDialogue("HAL_Tip_General_12", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None),
        };

        /// <summary>
        /// Because this is async void, callers don't wait for it, and currentScaleState is set only
        /// after both directory reads and the calculation complete.
        /// </summary>
        public override async void InitializePuzzle()
        {
            base.InitializePuzzle();

            var leftDir = await FileIO.ReadDirectoryFromIDAsync(leftPlateFolderId);
            var rightDir = await FileIO.ReadDirectoryFromIDAsync(rightPlateFolderId);
            currentScaleState = await CalculateScaleState(leftDir, rightDir);
        }

        // Update balance if file size of directory change
        public override async void ReceiveMessage(DEOSEvent osEvent)
        {
            base.ReceiveMessage(osEvent);

            if (osEvent.OSEventType != DEOSEventType.FileSystemReload) return;

            // When FileData is null this is null and fails both comparisons below.
            var eventDirectoryId = osEvent.FileData?.file.parentDirectoryID;
            // These literal IDs are what filter events, so they must name the same folders as
            // leftPlateFolderId and rightPlateFolderId for reloads to be acted on.
            if(eventDirectoryId != "puzzleA1_left_plate" && eventDirectoryId != "puzzleA1_right_plate") return;
            if(osEvent.FileOperationType == DEOSFileOperationType.FileExtracted) return;
            
            var leftPlateDirectory = await FileIO.ReadDirectoryFromIDAsync(leftPlateFolderId);
            var rightPlateDirectory = await FileIO.ReadDirectoryFromIDAsync(rightPlateFolderId);
            
            // While either plate is empty the state, labels and text stay as they were, so
            // emptying a plate does not tip the scale.
            if (leftPlateDirectory.fileList.Count == 0 || rightPlateDirectory.fileList.Count == 0) return;

            var scaleState = await CalculateScaleState(leftPlateDirectory, rightPlateDirectory);

            if (currentScaleState == scaleState) return; 
            
            currentScaleState = scaleState;
            
            switch (currentScaleState)
            {
                // Action and music mapping: leftSided uses actions[1] and parameter 0, rightSided
                // uses actions[0] and 1, balanced uses actions[2] and 2, so the container needs at
                // least three actions in that order.
                case ScaleState.leftSided:
                    AudioController.PlayOneShot(FMODEvents.Instance.a1ScalesShift);
                    DECoroutineRunner.Run(ScaleChange(ScalesActionContainer.actions[1]));
                    MusicManager.Instance.SetPlayingBGMParameter(new DEMusicTrack(DETrackId.HalA1Scales, "ScaleState", 0));
                    break;
                case ScaleState.rightSided:
                    AudioController.PlayOneShot(FMODEvents.Instance.a1ScalesShift);
                    DECoroutineRunner.Run(ScaleChange(ScalesActionContainer.actions[0]));
                    MusicManager.Instance.SetPlayingBGMParameter(new DEMusicTrack(DETrackId.HalA1Scales, "ScaleState", 1));
                    break;
                case ScaleState.balanced:
                    AudioController.PlayOneShot(FMODEvents.Instance.a1ScalesBalance);
                    DECoroutineRunner.Run(ScaleChange(ScalesActionContainer.actions[2]));
                    MusicManager.Instance.SetPlayingBGMParameter(new DEMusicTrack(DETrackId.HalA1Scales, "ScaleState", 2));
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private IEnumerator ScaleChange(DEAction action)
        {
            yield return DECoroutineRunner.Run(action.Execute());
        }

        private async UniTask<ScaleState> CalculateScaleState(DEDirectory leftPlateDirectory,
            DEDirectory rightPlateDirectory)
        {
            // Byte sizes are summed and then cast to int; for example, left files of 300 and 200
            // bytes give 500, which against a single 500-byte right file yields balanced.
            var leftPlateSizeCount = (int)leftPlateDirectory.fileList.Sum(file => file.fileSizeInBytes);
            var rightPlateSizeCount = (int)rightPlateDirectory.fileList.Sum(file => file.fileSizeInBytes);

            var scaleFile = await FileIO.ReadFileFromFilePath(scaleFilepath);
            // The cast throws if the scale file's data is not a DEImage; label 0 shows the left
            // total and label 1 the right, so the image needs at least two masked labels.
            var maskedLabels = ((DEImage)scaleFile.data).maskedLabels;
            maskedLabels[0].text = leftPlateSizeCount.ToString(CultureInfo.InvariantCulture);
            maskedLabels[1].text = rightPlateSizeCount.ToString(CultureInfo.InvariantCulture);
            await FileIO.UpdateFileData(scaleFile);

            // Pushes the new label texts to image viewers so an open scale image updates without
            // being reopened.
            DEImageViewerEvent.Sender.SendMaskedLabelChangesEvent(maskedLabels);

            // Equal totals balance; otherwise the heavier side wins, e.g. left 700 and right 500
            // give leftSided.
            var state = leftPlateSizeCount == rightPlateSizeCount
                ? ScaleState.balanced
                : leftPlateSizeCount > rightPlateSizeCount
                    ? ScaleState.leftSided
                    : ScaleState.rightSided;

            // The switch has no default arm, but it covers all three enum values.
            var balanceLocKey = state switch
            {
                ScaleState.balanced => "HAL_A1Scales_balance_balanced",
                ScaleState.leftSided => "HAL_A1Scales_balance_left",
                ScaleState.rightSided => "HAL_A1Scales_balance_right"
            };

            var localizedReplacement = await LocalizationUtils.GetSoftwareLocalizedString(DESoftwareType.Storyteller, balanceLocKey);

            // IMPORTANT - Always refer to the placeholder file for balance.stp.
            // The `Utils.DesktopExplorerUtils.ReplacePlaceholderInText` will fail otherwise
            var oldStpFile = await FileIO.ReadFileFromFilePath(balanceStpWithPlaceholderFilepath);
            var newStpFile = await FileIO.ReadFileFromFilePath(balanceStpFilepath);
            if (oldStpFile.data is DEStoryteller placeholderStp && newStpFile.data is DEStoryteller stp)
            {
                // The template's loc key is never changed here, so every call localizes the
                // untouched template again before inserting the current balance phrase.
                var stpFileText = await LocalizationUtils.GetSoftwareLocalizedString(DESoftwareType.Storyteller, placeholderStp.textLocKey);
                placeholderStp.text = DesktopExplorerUtils.ReplacePlaceholderInText(stpFileText, localizedReplacement);
                stp.text = placeholderStp.text;
                // The live file keeps the final text with its loc key cleared, and it is the only
                // one of the two saved through UpdateFileData.
                stp.textLocKey = null;
                await FileIO.UpdateFileData(stp.file);
            }
            else
            {
                Debug.LogError($"DEPuzzleScales - failed to read storyteller file w filepath" + balanceStpFilepath);
            }
            // The reload is sent even when either file failed to read as a storyteller.
            DEWindowObserver.Instance.SendMessage(new DEWindowEvent(DEWindowEventType.WindowReload, balanceStpFilepath));
            
            return state;
        }

        private enum ScaleState
        {
            leftSided,
            rightSided,
            balanced
        }
    }
}
