/*
 * Sets up Max's Next Rooms login puzzle. Initialization subscribes to window events and repairs
 * save state when the game has been played in another order. If the maze screensaver puzzle is
 * cleared but the login file is missing, that puzzle's completion actions are run again. If the
 * installer cutscene puzzle is cleared and Desktop Explorer is installed but its desktop folder is
 * missing, the folder is written. Opening the Mall after the maze is cleared brings a Pizarro
 * reminder. Completing while the maze is not cleared plays a glitch sound, a blocking Pizarro
 * message and the sequence-break actions.
 */
using Audio;
using Cutscene;
using Event;
using Files;
using Models;
using Program;
using Program.Pizarro;
using Progress.SaveData;
using System.Collections;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Progress.Puzzles.Maximus.Introduction
{
    [CreateAssetMenu(fileName = "M-XMaxNextRoomsLogin", menuName = "DEPuzzle/Max/M-XMaxNextRoomsLogin", order = 1)]
    public class DEPuzzleMaxNextRoomsLogin : DEPuzzle, IDESubscriber<DEWindowEvent>
    {
        /// <summary>
        /// Run only by CompletePuzzle, and only when the maze screensaver puzzle is not cleared.
        /// </summary>
        [SerializeField]
        private SODefinitions.Puzzle.ActionContainer sequenceBreakActionContainer = default;
        
        string PizarroReminderDialogueId = "Max_AfterMaze_Reminder";
        string PizarroSequenceBreakDialogueId = "Max_NextRoomSequenceBreak_Reminder";

        readonly string MaxNextRoomsLoginFilePath = "desktop/02-16-1996.res";

        public override List<DEUser> User => new() { DEUser.Maximus };

        public override async void InitializePuzzle()
        {
            base.InitializePuzzle();
            DEWindowObserver.Instance.AddSubscriber(this);

            bool isMazePuzzleSolve = SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.M_MazeScreenSaver);
            bool isNextRoomsLoginPresent = await FileIO.FileExists(MaxNextRoomsLoginFilePath);

            //if Max plays blind mode first, give him the login file data.
            if (isMazePuzzleSolve && !isNextRoomsLoginPresent)
            {
                // The maze puzzle's completion actions are awaited here before the Desktop
                // Explorer check below runs.
                await ProgressController.Instance.GetPuzzle(DEPuzzleId.M_MazeScreenSaver).RunCompleteActions().ToUniTask();
            }

            bool isDesktopExplorerPresent = await FileIO.FileExists("desktop/desktopExplorer.folder");

            // All three conditions must hold: the cutscene puzzle cleared, the software installed,
            // and no "desktop/desktopExplorer.folder" file present.
            if (SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.M_DEInstallerCutscene)
                && SaveDataManager.Instance.IsSoftwareInstalled(DESoftwareType.MaxDesktopExplorer)
                && !isDesktopExplorerPresent)
            {
                DEFolder fileData = new DEFolder("Desktop Explorer", 
                    "filename_core_desktopExplorer");
                
                // The folder gets the save's current in-game date and time as its creation date.
                string createdDate = SaveDataManager.Instance.GetCurrentDateTime().GetAsFormattedString();
                
                DEFile folderFile = new DEFile
                {
                    type = DEFileType.folder,
                    filename = "desktopExplorer",
                    data = fileData,
                    fileNameLocKey = "filename_core_desktopExplorer",
                    parentDirectoryID = StringConstants.FileSysConstants.DesktopDirectory,
                    author = "DesktopExplorer",
                    createdDate = createdDate
                };

                await FileIO.WriteFileOnDirectoryByIDAsync(StringConstants.FileSysConstants.DesktopDirectory, folderFile, DEOSFileOperationType.FileWritten);
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            DEWindowObserver.Instance.DeleteSubscriber(this);
        }

        /// <summary>
        /// The same OS-priority tip appears in both lists, so it is offered both before and after
        /// completion.
        /// </summary>
        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipDialogues => new()
        {
            new DEPizarroSystemTipDialogue(
                "Max_Tip_General_2", 
                DEPizarroSystemTipPriority.OS,
                DEPizarroAnimation.None),
        };

        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipCompletedDialogues => new()
        {
            new DEPizarroSystemTipDialogue(
                "Max_Tip_General_2", 
                DEPizarroSystemTipPriority.OS,
                DEPizarroAnimation.None),
        };

        public void ReceiveMessage(DEWindowEvent windowEvent)
        {
            switch (windowEvent.WindowEventType)
            {
                case DEWindowEventType.WindowOpen:
                    if (windowEvent.SoftwareType != DESoftwareType.Mall) return;
                    // Before the maze is cleared, opening the Mall sends nothing.
                    if (SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.M_MazeScreenSaver))
                    {
                        DEPizarroEvent.Sender.SendSimpleMessageEvent(PizarroReminderDialogueId, DEPizarroAnimation.None, isSystemTip: false);
                    }

                    break;
            }
        }
        
        /// <summary>
        /// The base completion finishes first. The glitch sound plays at volume 0.1 and the
        /// blocking message is sent before the action container's coroutine is awaited.
        /// </summary>
        public override IEnumerator CompletePuzzle(bool isDebug = false)
        {
            yield return base.CompletePuzzle(isDebug);

            //I don't want this pop up to interrupt a blindMode -> git2Drunk playthrough, only a sequence break IG sequence
            if (!SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.M_MazeScreenSaver))
            {
                AudioController.PlayOneShot(FMODEvents.Instance.glitch1, 0.1f);
                DEPizarroEvent.Sender.SendBlockingMessageEvent(PizarroSequenceBreakDialogueId, DEPizarroAnimation.IdleGlitched);
                yield return sequenceBreakActionContainer.RunActionsAsCoroutine();
            }
        }
    }
}
