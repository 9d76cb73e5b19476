/*
 * Reparents files in the Halibut user's puzzleA_lockbox directory whose parentDirectoryID still
 * names puzzleT_lockbox_progress, moving them back under puzzleA_lockbox. The directory is written
 * only when at least one entry changed.
 */
using System.Collections;
using Cysharp.Threading.Tasks;
using Files;
using Models;
using Progress.Actions;
using UnityEngine;

namespace Progress {
    public class TopazNoteMigrationAction : DEAction
    {
        private const string IncorrectParentDirectory = "puzzleT_lockbox_progress";
        private const string CorrectParentDirectory = "puzzleA_lockbox";
        public DEActionId ActionId { get; }
        public bool IsDebugIgnorable => true;

        public IEnumerator Execute(){
            DEDirectory topazDirectory = null;            
            yield return FileIO.ReadDirectoryFromIDAsync(CorrectParentDirectory, DEUser.Halibut).ContinueWith(result => topazDirectory = result).ToCoroutine();

            // if we didn't find the topaz directory, WHAT?
            if(topazDirectory == null) yield break;

            // if no incorrect parent directory, we dont need to update anything - we're done!
            int updateCount = 0; // tracks the # of files we update
            // Each matching entry is copied out, reparented and stored back at the same index, so
            // the list keeps its order and length.
            for(var i = 0; i < topazDirectory.fileList.Count; i++){
                if(topazDirectory.fileList[i].parentDirectoryID != IncorrectParentDirectory) continue;
                DEFile file = topazDirectory.fileList[i];
                file.parentDirectoryID = CorrectParentDirectory;
                topazDirectory.fileList[i] = file;
                updateCount ++;
            }
            
            // With no match, for example in a directory that was already migrated, the action logs
            // and ends without writing, so running it again changes nothing.
            if(updateCount == 0){
                Debug.Log("could not find files with parent directory: puzzleT_lockbox_progress, skipping for migration");
                yield break;
            }

            // write the updated directory
            yield return FileIO.WriteOnDirectoryAsync(topazDirectory, null, Event.DEOSFileOperationType.FileWritten, DEUser.Halibut);
            yield break;
        }

    }
}
