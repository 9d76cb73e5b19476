/*
 * Assigns lists of SecurityAnswers keys as folder passwords for the Hanoi puzzle content, as a
 * coroutine-based DEAction. Execute first loads the puzzle9_progress directory, gives each
 * question folder its list by filename, sets isPasswordLocKey on every folder, and writes the
 * directory back. It then loads the puzzle9 directory, picks one list from the player's started
 * Hanoi step, applies it to every folder there, and writes that back. Each read is awaited before
 * its null check, and each write finishes before the next read starts.
 */
using System.Collections;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Event;
using Files;
using Models;
using Progress.Actions;
using Progress.Puzzles;
using UnityEngine;

namespace Progress
{
    public class HanoiLocMigrationAction: DEAction
    {
        const string PUZZLE9_PROGRESS_FOLDER_ID = "puzzle9_progress";
        const string PUZZLE9_FOLDER_ID = "puzzle9";

        const string P9FirstQuestion  = "puzzle9_firstQuestion";
        const string P9SecondQuestion = "puzzle9_secondQuestion";
        const string P9ThirdQuestion  = "puzzle9_thirdQuestion";
        /// <summary>
        /// The fourth question's folder is matched by the filename puzzle10, not a puzzle9_ name,
        /// in the switch below.
        /// </summary>
        const string P9FourthQuestion = "puzzle10";

        /// <summary>
        /// Keys for the first question, six entries; the three lists below hold three, twelve and
        /// twenty-two entries for the second, third and fourth questions.
        /// </summary>
        readonly List<string> p9FirstQuestionPwds = new List<string>
        {
            "SecurityAnswers_P9Hanoi_Q1A1", "SecurityAnswers_P9Hanoi_Q1A2", "SecurityAnswers_P9Hanoi_Q1A3", "SecurityAnswers_P9Hanoi_Q1A4", "SecurityAnswers_P9Hanoi_Q1A5", "SecurityAnswers_P9Hanoi_Q1A6"
        };

        readonly List<string> p9SecondQuestionPwds = new List<string>
        {
            "SecurityAnswers_P9Hanoi_Q2A1", "SecurityAnswers_P9Hanoi_Q2A2", "SecurityAnswers_P9Hanoi_Q2A3"
        };

        readonly List<string> p9ThirdQuestionPwds = new List<string>
        {
            "SecurityAnswers_P9Hanoi_Q3A1" , "SecurityAnswers_P9Hanoi_Q3A2" , "SecurityAnswers_P9Hanoi_Q3A3" , "SecurityAnswers_P9Hanoi_Q3A4",
            "SecurityAnswers_P9Hanoi_Q3A5" , "SecurityAnswers_P9Hanoi_Q3A6" , "SecurityAnswers_P9Hanoi_Q3A7" , "SecurityAnswers_P9Hanoi_Q3A8",
            "SecurityAnswers_P9Hanoi_Q3A9" , "SecurityAnswers_P9Hanoi_Q3A10", "SecurityAnswers_P9Hanoi_Q3A11", "SecurityAnswers_P9Hanoi_Q3A12"
        };

        readonly List<string> p9FourthQuestionPwds = new List<string>
        {
            "SecurityAnswers_P9Hanoi_Q4A1", "SecurityAnswers_P9Hanoi_Q4A2", "SecurityAnswers_P9Hanoi_Q4A3", "SecurityAnswers_P9Hanoi_Q4A4",
            "SecurityAnswers_P9Hanoi_Q4A5", "SecurityAnswers_P9Hanoi_Q4A6", "SecurityAnswers_P9Hanoi_Q4A7", "SecurityAnswers_P9Hanoi_Q4A8",
            "SecurityAnswers_P9Hanoi_Q4A9", "SecurityAnswers_P9Hanoi_Q4A10", "SecurityAnswers_P9Hanoi_Q4A11", "SecurityAnswers_P9Hanoi_Q4A12",
            "SecurityAnswers_P9Hanoi_Q4A13", "SecurityAnswers_P9Hanoi_Q4A14", "SecurityAnswers_P9Hanoi_Q4A15", "SecurityAnswers_P9Hanoi_Q4A16",
            "SecurityAnswers_P9Hanoi_Q4A17", "SecurityAnswers_P9Hanoi_Q4A18", "SecurityAnswers_P9Hanoi_Q4A19", "SecurityAnswers_P9Hanoi_Q4A20",
            "SecurityAnswers_P9Hanoi_Q4A21", "SecurityAnswers_P9Hanoi_Q4A22"
        };
        
        public DEActionId ActionId { get; }
        
        public bool IsDebugIgnorable => true;
        
        /// <summary>
        /// Change password strings to password keys.
        /// </summary>
        public IEnumerator Execute()
        {
            DEDirectory puzzle9ProgressDir = null;
            
            // Yielding the UniTask as a coroutine waits for the read to finish; the ContinueWith
            // lambda stores the result in the local, so the null check below sees either the
            // loaded directory or null.
            yield return FileIO.ReadDirectoryFromIDAsync(PUZZLE9_PROGRESS_FOLDER_ID, DEUser.Halibut)
                               .ContinueWith(result => puzzle9ProgressDir = result).ToCoroutine();

            if (puzzle9ProgressDir == null)
            {
                Debug.LogError($"Couldn't find directory: {PUZZLE9_PROGRESS_FOLDER_ID}");
                // Stopping here skips both writes, so nothing in either directory is changed.
                yield break;
            }

            foreach (var file in puzzle9ProgressDir.fileList)
            {
                // Only entries typed as folders whose data is a DEFolder are touched; other files
                // and mismatched data are left as they are.
                if (file.type != DEFileType.folder) continue;
                    
                if (file.data is DEFolder folder)
                {
                    // A folder whose name matches none of the four cases keeps its current
                    // password list.
                    switch (file.filename)
                    {
                        case P9FirstQuestion:
                            folder.password = p9FirstQuestionPwds;
                            break;
                        case P9SecondQuestion:
                            folder.password = p9SecondQuestionPwds;
                            break;
                        case P9ThirdQuestion:
                            folder.password = p9ThirdQuestionPwds;
                            break;
                        case P9FourthQuestion:
                            folder.password = p9FourthQuestionPwds;
                            break;
                    }
                    // This runs for every folder in the directory, including those that matched no
                    // case above.
                    folder.isPasswordLocKey = true;
                }
            }
            
            // The progress directory is saved before the second read, so it stays changed even if
            // puzzle9 turns out to be missing below.
            yield return FileIO.WriteOnProgressDirectoryAsync(puzzle9ProgressDir, PUZZLE9_PROGRESS_FOLDER_ID, null, DEOSFileOperationType.FileWritten, DEUser.Halibut);
            
            //p9Hanoi
            DEDirectory puzzle9Dir = null;
            yield return FileIO.ReadDirectoryFromIDAsync(PUZZLE9_FOLDER_ID, DEUser.Halibut)
                               .ContinueWith(result => puzzle9Dir = result).ToCoroutine();

            if (puzzle9Dir == null)
            {
                Debug.LogError($"Couldn't find directory: {PUZZLE9_FOLDER_ID}");
                yield break;
            }
            
            foreach (var file in puzzle9Dir.fileList)
            {
                if (file.type != DEFileType.folder) continue;
                    
                if (file.data is DEFolder folder)
                {
                    // The checks run from step 2 to step 5 and the first started step wins: if
                    // both step 2 and step 3 report started, every folder gets the first-question
                    // list. When none of the four steps has started, passwords here stay
                    // unchanged. Unlike the loop above, isPasswordLocKey is not set on these
                    // folders.
                    if (SaveDataManager.Instance.IsPuzzleStarted(DEPuzzleId.P9HanoiStep2))
                    {
                        folder.password = p9FirstQuestionPwds;
                    }
                    else if (SaveDataManager.Instance.IsPuzzleStarted(DEPuzzleId.P9HanoiStep3))
                    {
                        folder.password = p9SecondQuestionPwds;
                    }
                    else if (SaveDataManager.Instance.IsPuzzleStarted(DEPuzzleId.P9HanoiStep4))
                    {
                        folder.password = p9ThirdQuestionPwds;
                    }
                    else if (SaveDataManager.Instance.IsPuzzleStarted(DEPuzzleId.P9HanoiStep5))
                    {
                        folder.password = p9FourthQuestionPwds;
                    }
                }
            }
            
            // Written with WriteOnDirectoryAsync, while the progress directory goes through
            // WriteOnProgressDirectoryAsync with its ID.
            yield return FileIO.WriteOnDirectoryAsync(puzzle9Dir, null, DEOSFileOperationType.FileWritten, DEUser.Halibut);
        }
    }
}
