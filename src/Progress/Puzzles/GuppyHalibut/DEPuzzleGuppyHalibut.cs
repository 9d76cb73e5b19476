/*
 * Runs the GHalibut memory-lane maze. Opening each of three notes in order runs an action
 * container, shows a centered out-of-memory warning, and then increments a persisted crash-image
 * index. That index gates the notes: note 1 runs only at index 0, note 2 at 1, note 3 at 2. Each
 * note's coroutine field blocks a second run within a session. Entering each maze folder closes
 * every other window except the three image windows and pins the explorer on top. Entering the
 * exit folder releases the explorer. A correct password for the next folder closes the windows on
 * the previous note's image path. SetupPuzzle clears the coroutine fields before base setup, and
 * file-explorer events are subscribed in InitializePuzzle and unsubscribed in OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Audio;
using Cutscene;
using Cysharp.Threading.Tasks;
using DEInput;
using Event;
using Event.WebSurfer;
using Files;
using Models;
using OS;
using OS.Daemon;
using Program.Pizarro;
using Progress.SaveData;
using Progress.SaveData.Tower;
using Program;
using Program.WebSurfer;
using SODefinitions.Puzzle;
using UnityEngine;
using Utils;
using Windows;
using Object = UnityEngine.Object;

namespace Progress.Puzzles.GuppyHalibut
{
    /* Halibut related psod events are in DEHalibutCutscene7_New
     */
    [CreateAssetMenu(fileName = "G-Halibut", menuName = "DEPuzzle/Guppy/G-Halibut", order = 1)]
    public class DEPuzzleGuppyHalibut : DEPuzzle, IDESubscriber<DEFileExplorerEvent>
    {
        /// <summary>
        /// One container per note, each run by RunHalibutActionContainer when its note is opened at
        /// the matching index.
        /// </summary>
        [SerializeField] private ActionContainer onOpenHalibutNote1ActionContainer;
        [SerializeField] private ActionContainer onOpenHalibutNote2ActionContainer;
        [SerializeField] private ActionContainer onOpenHalibutNote3ActionContainer;

        /// <summary>
        /// Window filepaths that SetUpUnclosableFileExplorer leaves open and that CloseCrashImages
        /// closes when the matching password is submitted.
        /// </summary>
        [SerializeField] private string halibutImage1FilePath = "whatIsLeft_progress/{bigCatch}.img";
        [SerializeField] private string halibutImage2FilePath = "isSlowly_progress/{dontForget}.img";
        [SerializeField] private string halibutImage3FilePath = "fading_progress/{anglerTrio}.img";

        /// <summary>
        /// Non-null once that note's coroutine has started. Only SetupPuzzle sets these back to
        /// null, so each note runs at most once per setup.
        /// </summary>
        private Coroutine imageCoroutine1;
        private Coroutine imageCoroutine2;
        private Coroutine imageCoroutine3;

        /// <summary>
        /// Matched exactly against the opened file's GetFilepath() in the FileOpened switch.
        /// </summary>
        private const string HalibutNote1FilePath = "whatIsLeft/hal_note_1.npg";
        private const string HalibutNote2FilePath = "isSlowly/hal_note_2.npg";
        private const string HalibutNote3FilePath = "fading/hal_note_3.npg";

        private const string Alert1TitleLocKey = "OutOfMemoryExceptionAlertTitle";
        private const string Alert1BodyLocKey = "WhatIsLeftAlertBody";

        /// <summary>
        /// The maze folders form a chain, each inside the previous one: whatIsLeft, then isSlowly,
        /// then fading, then away.
        /// </summary>
        private const string WhatIsLeftFolderFilePath = "memoryMaze7/whatIsLeft.folder";
        private const string IsSlowlyFolderFilePath = "whatIsLeft/isSlowly.folder";
        private const string FadingFolderFilePath = "isSlowly/fading.folder";
        private const string AwayFolderFilePath = "fading/away.folder"; // this is the maze exit folder
        private const string MazeEntranceFilepath = " documents/memoryMaze0.folder";
        /// <summary>
        /// The desktop explorer window is focused, or opened if absent, when the session finishes
        /// loading.
        /// </summary>
        private readonly string desktopExplorerFilepath = "desktop/desktopExplorer.folder";

        public override List<DEPizarroTalkToMeDialogue> PizarroTalkToMeDialogues => new List<DEPizarroTalkToMeDialogue>
        {
            new DEPizarroTalkToMeDialogue("Guppy_TalkToMe_HalibutDesktop", DEPizarroAnimation.None),
            new DEPizarroTalkToMeDialogue("Guppy_GenericTalkToMe_2", DEPizarroAnimation.None)
        };

        public override List<DEUser> User => new List<DEUser> { DEUser.GHalibut };

        /*
         Because we are pooling User Data for Halibut Folder 7, 8, and 9, we need to do something different
         Each "MemoryLane" puzzle's InitializePuzzle will be executed sequentially before SessionController's
         SetupSavedData yield. What this means within the context of this specific bug, Halibut Folder 7's
         init, which checks if it should spawn the image, will actually see that we are still in the Halibut
         Folder 7 puzzle, and subsequently, spawn images for a locked puzzle. We need to set images to null
         before any of that can occur to ensure that the API for determining if instantiation has been done
         properly.
         */
        public override System.Collections.IEnumerator SetupPuzzle(bool isDebug = false)
        {
            imageCoroutine1 = null;
            imageCoroutine2 = null;
            imageCoroutine3 = null;

            return base.SetupPuzzle(isDebug);
        }

        public override void InitializePuzzle()
        {
            base.InitializePuzzle();
            DEFileExplorerObserver.Instance.AddSubscriber(this);
        }
        
        public override void OnDestroy()
        {
            base.OnDestroy();
            DEFileExplorerObserver.Instance.DeleteSubscriber(this);
        }

        public override async void ReceiveMessage(DEOSEvent osEvent)
        {
            base.ReceiveMessage(osEvent);
            // Mouse events return right after base handling, so the checks below are skipped for
            // them.
            if (osEvent.OSEventType == DEOSEventType.MouseMove || osEvent.OSEventType == DEOSEventType.MouseDown || osEvent.OSEventType == DEOSEventType.MouseUp) return;

            if (osEvent.OSEventType == DEOSEventType.FileOpened)
            {
                if (osEvent.FileData == null)
                {
                    Debug.LogWarning("DEPuzzleGuppyHalibut - Received FileOpened event with no file data");
                    return;
                }

                // Read once per event, and the same value gates every note case. For example, at
                // index 1 opening note 1 or note 3 does nothing, while note 2 starts its
                // coroutine.
                int memoryLaneOrderIndexCheckpoint = GuppyPersistenceRepository.Instance.GetMemoryLaneCrashImageIndex();
                switch (osEvent.FileData.file.GetFilepath())
                {
                    // The maze entrance is matched explicitly and does nothing here.
                    case MazeEntranceFilepath:
                        break;
                    case HalibutNote1FilePath:
                        if (memoryLaneOrderIndexCheckpoint != 0)
                        {
                            break;
                        }

                        if (imageCoroutine1 != null)
                        {
                            break;
                        }

                        // The coroutine runs on DECoroutineRunner because this class is a
                        // ScriptableObject and cannot start coroutines itself. The field is
                        // assigned at once, so a quick second open sees it as non-null.
                        imageCoroutine1 = DECoroutineRunner.Instance.StartCoroutine(
                            RunHalibutActionContainer(
                                WindowSpawnEvent.BigCatch,
                                onOpenHalibutNote1ActionContainer,
                                Alert1TitleLocKey,
                                Alert1BodyLocKey
                            ));


                        // Only note 1 changes the glitch level. A persisted level of 0, 1 or 2
                        // becomes one higher; any other value leaves it unchanged. The ?. skips
                        // the change when no controller is current.
                        switch (GuppyPersistenceRepository.Instance.GetDesktopGlitchLevel())
                        {
                            case 0:
                                DesktopGlitchController.Current?.SetGlitchLevel(1);
                                break;
                            case 1:
                                DesktopGlitchController.Current?.SetGlitchLevel(2);
                                break;
                            case 2:
                                DesktopGlitchController.Current?.SetGlitchLevel(3);
                                break;
                        }

                        break;
                    case HalibutNote2FilePath:
                        if (memoryLaneOrderIndexCheckpoint != 1)
                        {
                            break;
                        }

                        if (imageCoroutine2 != null)
                        {
                            break;
                        }

                        // Same gating as note 1, but at index 1, with a different alert body and
                        // no glitch change.
                        imageCoroutine2 = DECoroutineRunner.Instance.StartCoroutine(
                            RunHalibutActionContainer(
                                WindowSpawnEvent.DontForget,
                                onOpenHalibutNote2ActionContainer,
                                Alert1TitleLocKey,
                                "IsSlowlyAlertBody"
                            ));

                        break;
                    case HalibutNote3FilePath:
                        if (memoryLaneOrderIndexCheckpoint != 2)
                        {
                            break;
                        }

                        if (imageCoroutine3 != null)
                        {
                            break;
                        }

                        // The last note, gated at index 2. Once it completes the index becomes 3,
                        // and no note case matches again.
                        imageCoroutine3 = DECoroutineRunner.Instance.StartCoroutine(
                            RunHalibutActionContainer(
                                WindowSpawnEvent.AnglerTrio,
                                onOpenHalibutNote3ActionContainer,
                                Alert1TitleLocKey,
                                "FadingAlertBody"
                            ));
                        break;
                }
            }
            else if (osEvent.OSEventType == DEOSEventType.CorrectPasswordSubmitted)
            {
                // Each folder's password closes the images from the stage before it: isSlowly
                // closes image 1, fading closes image 2, away closes image 3.
                if (osEvent.FileData!.file.GetFilepath() == IsSlowlyFolderFilePath)
                {
                    CloseCrashImages(halibutImage1FilePath);
                }
                else if (osEvent.FileData!.file.GetFilepath() == FadingFolderFilePath)
                {
                    CloseCrashImages(halibutImage2FilePath);
                }
                else if (osEvent.FileData!.file.GetFilepath() == AwayFolderFilePath)
                {
                    CloseCrashImages(halibutImage3FilePath);
                }
            }
            else if (osEvent.OSEventType == DEOSEventType.SessionFinishedLoading)
            {
                // When loading finishes, an existing desktop explorer window is focused; otherwise
                // the folder is read and opened below.
                WindowController existingDesktopExplorer = DEWindowManager.Instance.GetWindow(desktopExplorerFilepath);
                if (existingDesktopExplorer)
                {
                    existingDesktopExplorer.FocusWindow();
                }
                else
                {
                    DEFile deFile = await FileIO.ReadFileFromFilePath(desktopExplorerFilepath, DEUser.NotSet);
                    // The window is opened through the file's own OpenFileAction, with a recipe
                    // built from the file's software type and path.
                    await deFile.data.OpenFileAction(new WindowRecipe(deFile.type.GetSoftwareType(), deFile.GetFilepath()));
                }
            }
        }

        public void ReceiveMessage(DEFileExplorerEvent deEvent)
        {
            // The Contains test runs before the switch, so any path containing the mistake folder
            // name only plays the mistake sound.
            if (deEvent.Filepath.Contains("memoryMazeMistake"))
            {
                AudioController.PlayOneShot(FMODEvents.Instance.ghal_evt_mazeMistake, 0.1f);
                return;
            }

            switch (deEvent.Filepath)
            {
                case WhatIsLeftFolderFilePath:
                    AudioController.PlayOneShot(FMODEvents.Instance.ghal_evt_mazeFinish, 0.1f);
                    // The stuck flag is set to true on entering the first three folders and back
                    // to false only at the exit folder.
                    GuppyPersistenceRepository.Instance.SetIsStuckOnMemoryLaneFolder(true);
                    SetUpUnclosableFileExplorer(WhatIsLeftFolderFilePath);
                    break;
                case IsSlowlyFolderFilePath:
                    GuppyPersistenceRepository.Instance.SetIsStuckOnMemoryLaneFolder(true);
                    SetUpUnclosableFileExplorer(IsSlowlyFolderFilePath);
                    break;
                case FadingFolderFilePath:
                    GuppyPersistenceRepository.Instance.SetIsStuckOnMemoryLaneFolder(true);
                    SetUpUnclosableFileExplorer(FadingFolderFilePath);
                    break;
                case AwayFolderFilePath:
                    GuppyPersistenceRepository.Instance.SetIsStuckOnMemoryLaneFolder(false);
                    // The newest instance for the exit path is taken. The four settings below undo
                    // what SetUpUnclosableFileExplorer applied.
                    WindowController awayInstance =
                        DEWindowManager.Instance.GetAllWindowInstancesForFilepath(AwayFolderFilePath).Last();

                    // release the window again
                    awayInstance.isStayOnTopWindow = false;
                    awayInstance.FocusWindow();
                    awayInstance.SetWindowClosable(true);
                    awayInstance.SetCanMinimizeWindow(true);
                    break;
            }
        }

        private enum WindowSpawnEvent
        {
            BigCatch,
            DontForget,
            AnglerTrio
        }
        
        private void CloseCrashImages(string imageFilePath)
        {
            // Every window open on the image path is closed. An empty list closes nothing.
            List<WindowController> imageCrashClosures =
                DEWindowManager.Instance.GetAllWindowInstancesForFilepath(imageFilePath);

            for (int i = imageCrashClosures.Count - 1; i >=0; i--)
            {
                imageCrashClosures[i].CloseWindow();
            }
        }

        private void SetUpUnclosableFileExplorer(string windowFilepath)
        {
            // Every open window is collected so that all but the explorer and the image windows
            // can be closed.
            List<WindowController> allWindows = DEWindowManager.Instance.GetAllWindows();

            List<WindowController> allInstances =
                DEWindowManager.Instance.GetAllWindowInstancesForFilepath(windowFilepath);

            // The last instance for the path is taken to be the explorer that was just entered.
            WindowController feInstance = allInstances.Last();

            // Image windows are excluded so the crash images stay visible while the explorer is
            // pinned.
            foreach (WindowController window in allWindows.Where(x => x != feInstance)
                         .Where(x =>
                             x.Filepath != halibutImage1FilePath && x.Filepath != halibutImage2FilePath &&
                             x.Filepath != halibutImage3FilePath))
            {
                window.CloseWindow();
            }

            // enable stay on top (or freeze)
            feInstance.isStayOnTopWindow = true;
            feInstance.FocusWindow();
            // Closing and minimizing are disabled here; the AwayFolderFilePath case turns them
            // back on.
            feInstance.SetWindowClosable(false);
            feInstance.SetCanMinimizeWindow(false);
        }

        private System.Collections.IEnumerator RunHalibutActionContainer(WindowSpawnEvent spawnEvent,
            ActionContainer actionContainer, string alertTitle, string alertBody)
        {
            // The warning is sent only after every action in the container has finished.
            yield return actionContainer.RunActionsAsCoroutine();

            Event.DENotificationEvent.Sender.SendWarning(alertTitle,
                alertBody,
                WindowSpawningType.Centered);

            // After a short delay the index is incremented. For example, 0 becomes 1 when note 1's
            // run ends, which unlocks note 2.
            yield return new WaitForSeconds(0.1f);
            int memoryLaneOrderIndexCheckpoint = GuppyPersistenceRepository.Instance.GetMemoryLaneCrashImageIndex();
            GuppyPersistenceRepository.Instance.SetMemoryLaneCrashImageIndex(memoryLaneOrderIndexCheckpoint + 1);
        }
    }
}
