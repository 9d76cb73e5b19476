/*
 * Runs the last Halibut cave step for the Halibut user. On initialize, it runs softlock actions if
 * the puzzle10 folder is already unlocked; then, while the cave is unfinished, it sets the first
 * folder in directory "puzzle9" back to Locked and saves it. The correct password for puzzle10
 * starts a coroutine that runs the cutscene actions, unlocks the cave achievement, glitches the
 * current track and closes all windows. In showcase builds it also runs the showcase actions. When
 * the cutscene completes, the handler marks the cave finished, completes the puzzle, resets the
 * session, closes two endgame windows and loads the HalibutPSOD scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Audio;
using Cutscene;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Event;
using Event.Chronolog;
using Event.WebSurfer;
using Files;
using FMODUnity;
using Models;
using Newtonsoft.Json;
using OS;
using Program.Pizarro;
using Progress.SaveData;
using Progress.SaveData.Tower;
using Program;
using Sirenix.Utilities;
using SODefinitions.Puzzle;
using Steam;
using UnityEngine;
using Utils;
using Windows;
using Object = UnityEngine.Object;

namespace Progress.Puzzles.Halibut.Cave.DEPuzzleHanoi
{
    [CreateAssetMenu(fileName = "9Hanoi_Step5", menuName = "DEPuzzle/Halibut/Cave/9Hanoi_Step5", order = 13)]
    public class DEPuzzleHanoiStep5 : DEPuzzle
    {
        /// <summary>
        /// Run only when BuildType.IsShowcase is true, at the end of OnPasswordSuccess.
        /// </summary>
        public ActionContainer showcaseActionContainer;
        [SerializeField] private ActionContainer cutsceneActionContainer;
        /// <summary>
        /// Run in InitializePuzzle when the puzzle10 folder is found already unlocked.
        /// </summary>
        [SerializeField] private ActionContainer step4SoftlockActions;
        private const string PuzzleFolderFilePath = "puzzle9/puzzle10.folder";

        public override List<DEUser> User => new List<DEUser> { DEUser.Halibut };

        /// <summary>
        /// No system tips while this step is active; tips are listed only for completion.
        /// </summary>
        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipDialogues => new List<DEPizarroSystemTipDialogue>
        {
        };

        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipCompletedDialogues =>
            new List<DEPizarroSystemTipDialogue>
            {
                new DEPizarroSystemTipDialogue("HAL_Tip_Puzzle9_2", DEPizarroSystemTipPriority.Puzzle,
                    DEPizarroAnimation.None),
                new DEPizarroSystemTipDialogue("HAL_Tip_General_9", DEPizarroSystemTipPriority.OS,
                    DEPizarroAnimation.None),
                new DEPizarroSystemTipDialogue("HAL_Tip_General_10", DEPizarroSystemTipPriority.OS,
                    DEPizarroAnimation.None)
            };

        public override async void InitializePuzzle()
        {
            base.InitializePuzzle();
            // The "as" cast gives null when the data is not a DEFolder, and in that case the
            // softlock actions are skipped.
            DEFolder deFile =  (await FileIO.ReadFileFromFilePath(PuzzleFolderFilePath, DEUser.NotSet)).data as DEFolder;
            if(deFile != null && deFile.state == FolderState.Unlocked)
            {
                // This check comes before the relock below, so it sees the saved state rather than
                // the relocked one.
                step4SoftlockActions.RunActions();
            }

            DEDirectory deDirectory = await FileIO.ReadDirectoryFromIDAsync("puzzle9", DEUser.NotSet);
            // The first folder-type entry in directory "puzzle9" is the file that gets relocked;
            // its existence is checked through PuzzleFolderFilePath.
            DEFile puzzleFolder = deDirectory.fileList.First(file => file.type == DEFileType.folder);
            bool puzzleFolderFileExists = await FileIO.FileExists(PuzzleFolderFilePath, DEUser.NotSet);
            
            
            // Relocking needs three things: the cave is not finished, the puzzle10 file exists,
            // and the folder entry has data.
            if (!CavePersistenceRepository.Instance.GetHasFinishedCave() & puzzleFolderFileExists && puzzleFolder.data != null)
            {
                DEFolder deFolder = (DEFolder)puzzleFolder.data;
                deFolder.state = FolderState.Locked;
                puzzleFolder.data = deFolder;
                // The Locked state is written back through FileIO so it is saved.
                await FileIO.UpdateFileData(puzzleFolder);
            }
        }

        private System.Collections.IEnumerator OnPasswordSuccess()
        {
            // The cutscene actions run in their own coroutine and are not awaited, so the steps
            // below run at once.
            DECoroutineRunner.Instance.StartCoroutine(cutsceneActionContainer.RunActionsAsCoroutine());
            if (!SteamAchievementService.Instance.IsAchievementUnlocked(SteamAchievementsConstants.CaveBeaten))
            {
                SteamAchievementService.Instance.UnlockAchievement(SteamAchievementsConstants.CaveBeaten);
            }
            // Forget() triggers the glitch on the current track without waiting for it.
            GlitchPlayingTrack().Forget();
            // Every open window is closed, including any opened by the steps just started.
            foreach (WindowController window in DEWindowManager.Instance.GetAllWindows())
            {
                window.CloseWindow();
            }

            // Builds that are not showcase builds stop here.
            if (!BuildType.IsShowcase) yield break;
            showcaseActionContainer.RunActions();

            yield return null;
        }

        private async UniTask GlitchPlayingTrack()
        {
            AudioController.Instance.TriggerGlitchParamWithTrackStop();
        }

        public override void ReceiveMessage(DEOSEvent osEvent)
        {
            base.ReceiveMessage(osEvent);

            // FileData is checked for null before its path is read, and only puzzle10's password
            // counts.
            if (osEvent.OSEventType == DEOSEventType.CorrectPasswordSubmitted && osEvent.FileData != null &&
                osEvent.FileData.file.GetFilepath() == PuzzleFolderFilePath)
            {
                DECoroutineRunner.Instance.StartCoroutine(OnPasswordSuccess());
            }
            else if (osEvent.OSEventType == DEOSEventType.CutsceneCompleted)
            {
                // Upon completions
                // Reset the session
                CavePersistenceRepository.Instance.SetHasFinishedCave(true);
                // The cave-finished flag is saved first. Then the puzzle completes, the session
                // resets, both endgame windows close, and the scene loads last.
                ProgressController.Instance.SelfCompletePuzzle(this);
                SessionController.Instance.ResetSession();
                DEWindowManager.Instance.GetAllWindowInstancesForFilepath("endgame/Sefer.stp").ForEach(x=>x.CloseWindow());
                DEWindowManager.Instance.GetAllWindowInstancesForFilepath("endgame/Duaj.stp").ForEach(x=>x.CloseWindow());
                DESceneUtils.LoadScene(DEScene.HalibutPSOD);
            }
        }
    }
}
