/*
 * Sets isPasswordLocKey on several puzzle and tutorial folders and points one image at a new path.
 * Execute works through four directories in fixed order: puzzle9_progress always, puzzle9 only
 * once any Hanoi step from 2 to 5 has started, then example and example2. Each directory is read,
 * edited in memory, and written back before the next one is read. A missing directory logs an
 * error and ends the run, leaving earlier writes in place and later directories untouched.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Event;
using Files;
using Models;
using Progress.Actions;
using Progress.Puzzles;
using UnityEngine;

namespace Progress
{
    public class HanoiMigrationAction: DEAction
    {
        const string PUZZLE9_PROGRESS_FOLDER_ID = "puzzle9_progress";
        const string PUZZLE9_FOLDER_ID = "puzzle9";
        const string EXAMPLE_FOLDER_ID = "example";
        const string EXAMPLE2_FOLDER_ID = "example2";
        
        const string FANTASYLAND_IMGVIEWER_PATH = "CutsceneImages/FantasyLand";
        
        const string TUTORIALPWD_LOCID = "tutorial_pwd";

        const string NEXTPUZZLEFOLDERFILENAME = "nextPuzzle";
        const string TREASUREFILENAME         = "treasure";
        
        public DEActionId ActionId { get; }
        
        public bool IsDebugIgnorable => true;
        
        public IEnumerator Execute()
        {
            DEDirectory directory = null;
            
            yield return FileIO.ReadDirectoryFromIDAsync(PUZZLE9_PROGRESS_FOLDER_ID, DEUser.Halibut)
                               .ContinueWith(result => directory = result).ToCoroutine();

            if (directory == null)
            {
                Debug.LogError($"Couldn't find directory: {PUZZLE9_PROGRESS_FOLDER_ID}");
                yield break;
            }

            foreach (var file in directory.fileList)
            {
                if (file.type != DEFileType.folder) continue;
                    
                if (file.data is DEFolder folder)
                {
                    // Only the flag changes here; existing password lists in these folders are
                    // kept as they are.
                    folder.isPasswordLocKey = true;
                }
            }
            
            yield return FileIO.WriteOnProgressDirectoryAsync(directory, PUZZLE9_PROGRESS_FOLDER_ID, null, DEOSFileOperationType.FileWritten, DEUser.Halibut);
            
            //p9Hanoi
            if (SaveDataManager.Instance.IsPuzzleStarted(DEPuzzleId.P9HanoiStep2) ||
                SaveDataManager.Instance.IsPuzzleStarted(DEPuzzleId.P9HanoiStep3) ||
                SaveDataManager.Instance.IsPuzzleStarted(DEPuzzleId.P9HanoiStep4) ||
                SaveDataManager.Instance.IsPuzzleStarted(DEPuzzleId.P9HanoiStep5))
            {
                // The directory local is reused for puzzle9; the lambda overwrites it with the
                // read result, so a failed read leaves null rather than the progress directory.
                yield return FileIO.ReadDirectoryFromIDAsync(PUZZLE9_FOLDER_ID, DEUser.Halibut)
                                   .ContinueWith(result => directory = result).ToCoroutine();

                if (directory == null)
                {
                    Debug.LogError($"Couldn't find directory: {PUZZLE9_FOLDER_ID}");
                    yield break;
                }
            
                foreach (var file in directory.fileList)
                {
                    if (file.type != DEFileType.folder) continue;
                    
                    if (file.data is DEFolder folder)
                    {
                        folder.isPasswordLocKey = true;
                    }
                }
            
                yield return FileIO.WriteOnDirectoryAsync(directory, null, DEOSFileOperationType.FileWritten, DEUser.Halibut);
            }
            
            //example
            DEDirectory exampleDirectory = null;
            
            yield return FileIO.ReadDirectoryFromIDAsync(EXAMPLE_FOLDER_ID, DEUser.Halibut)
                               .ContinueWith(result => exampleDirectory = result).ToCoroutine();

            if (exampleDirectory == null)
            {
                Debug.LogError($"Couldn't find directory: {EXAMPLE_FOLDER_ID}");
                yield break;
            }

            // The filter matches by filename only, with no type check; every entry named
            // nextPuzzle whose data is a DEFolder gets the flag and a password list holding just
            // the tutorial_pwd key, replacing any earlier list.
            foreach (var file in exampleDirectory.fileList.Where(file => file.filename == NEXTPUZZLEFOLDERFILENAME))
            {
                if (file.data is DEFolder folder)
                {
                    folder.isPasswordLocKey = true;
                    folder.password = new List<string>() {TUTORIALPWD_LOCID};
                }
            }
            
            yield return FileIO.WriteOnDirectoryAsync(exampleDirectory, null, DEOSFileOperationType.FileWritten, DEUser.Halibut);
            
            DEDirectory example2Directory = null;
            
            yield return FileIO.ReadDirectoryFromIDAsync(EXAMPLE2_FOLDER_ID, DEUser.Halibut)
                               .ContinueWith(result => example2Directory = result).ToCoroutine();

            if (example2Directory == null)
            {
                Debug.LogError($"Couldn't find directory: {EXAMPLE2_FOLDER_ID}");
                yield break;
            }

            // Every entry named treasure whose data is a DEImage has its image path replaced with
            // the FantasyLand cutscene path; entries with other data types are skipped.
            foreach (var file in example2Directory.fileList.Where(file => file.filename == TREASUREFILENAME))
            {
                if (file.data is DEImage image)
                {
                    image.imagePath = FANTASYLAND_IMGVIEWER_PATH;
                }
            }
            
            // Reached only if all earlier directories were found, since each missing one ends the
            // coroutine.
            yield return FileIO.WriteOnDirectoryAsync(example2Directory, null, DEOSFileOperationType.FileWritten, DEUser.Halibut);
        }
    }
}
