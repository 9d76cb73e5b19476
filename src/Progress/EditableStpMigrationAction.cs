/*
 * Repairs the puzzleR2 and puzzleA2 progress directories for the Halibut user. A repair runs when
 * a directory's required file appears more than once, or also sits inside a flattened file. For
 * each directory the steps run in order: read it, check it, remove every copy of the required file
 * along with all flattener files, write it back as a progress directory, then regenerate the
 * required file by name. The two directories are handled independently, so either, both or neither
 * may be rewritten.
 */
using System.Collections;
using System.Linq;
using Cysharp.Threading.Tasks;
using Event;
using Files;
using Models;
using Progress.Actions;

namespace Progress
{
    public class EditableStpMigrationAction : DEAction
    {
        private const string PUZZLE_R2_FOLDERID = "puzzleR2";
        private const string PUZZLE_A2_FOLDERID = "puzzleA2";
        private const string pillagedTombReqFileId = "r2_pillagedTomb";
        private const string followingAVoiceFileId = "a2_followingAVoice";

        public DEActionId ActionId { get; }
        public bool IsDebugIgnorable => true;

        public System.Collections.IEnumerator Execute()
        {
            Models.DEDirectory r2Dir = null;
            yield return Files.FileIO.ReadDirectoryFromIDAsync(PUZZLE_R2_FOLDERID, DEUser.Halibut)
                .ContinueWith(result => r2Dir = result).ToCoroutine();

            if (r2Dir.fileList.Count(x => x.requiredFileId == pillagedTombReqFileId) > 1 ||
                DirectoryContainsReqFileInFlattenedFile(r2Dir, pillagedTombReqFileId))
            {
                // Every flattener entry is dropped, not only those that hold the required file.
                // After this line no copy of the required file is left until
                // RegenerateFileFromFileName adds one back.
                r2Dir.fileList.RemoveAll(r2File => r2File.requiredFileId == pillagedTombReqFileId || r2File.data is DEFileFlattener);
                yield return Files.FileIO.WriteOnProgressDirectoryAsync(r2Dir, PUZZLE_R2_FOLDERID).ToCoroutine();
                yield return Files.FileIO.RegenerateFileFromFileName(pillagedTombReqFileId, PUZZLE_R2_FOLDERID)
                    .ToCoroutine();
            }

            Models.DEDirectory a2Dir = null;
            yield return Files.FileIO.ReadDirectoryFromIDAsync(PUZZLE_A2_FOLDERID, DEUser.Halibut)
                .ContinueWith(result => a2Dir = result).ToCoroutine();

            if (a2Dir.fileList.Count(x => x.requiredFileId == followingAVoiceFileId) > 1 ||
                DirectoryContainsReqFileInFlattenedFile(a2Dir, followingAVoiceFileId))
            {
                a2Dir.fileList.RemoveAll(a2File => a2File.requiredFileId == followingAVoiceFileId || a2File.data is DEFileFlattener);
                yield return Files.FileIO.WriteOnProgressDirectoryAsync(a2Dir, PUZZLE_A2_FOLDERID).ToCoroutine();
                yield return Files.FileIO.RegenerateFileFromFileName(followingAVoiceFileId, PUZZLE_A2_FOLDERID)
                    .ToCoroutine();
            }
        }

        /// <summary>
        /// Reads each flattener's stored file location synchronously for Halibut and returns true
        /// as soon as one holds at least one file with reqFileId. Files that are not flatteners are
        /// ignored.
        /// </summary>
        private bool DirectoryContainsReqFileInFlattenedFile(Models.DEDirectory dir, string reqFileId)
        {
            foreach (var file in dir.fileList)
            {
                if (file.data is Models.DEFileFlattener flattener)
                {
                    var flattenedDir = FileIO.ReadFlattenedDirectory(flattener.filesLocation, DEUser.Halibut);
                    if (flattenedDir.fileList.Count(x => x.requiredFileId == reqFileId) > 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
