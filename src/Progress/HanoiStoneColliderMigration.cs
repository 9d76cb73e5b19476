/*
 * Resets the collision shape of one flat stone image in each of three puzzle directories:
 * flat_stone_L in puzzle9, flat_stone_M in puzzle8 and flat_stone_S in puzzle6. For each one,
 * Execute reads the directory, switches the first matching image to a full-image collider with an
 * empty custom collider list, and writes the directory back before moving to the next. A missing
 * directory logs an error and stops the run, so directories earlier in that order stay changed and
 * later ones are not read.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Event;
using Files;
using Models;
using Progress.Actions;
using UnityEngine;

namespace Progress
{
    public class HanoiStoneColliderMigration: DEAction
    {
        const string PUZZLE9_FOLDER_ID = "puzzle9";
        const string PUZZLE8_FOLDER_ID = "puzzle8";
        const string PUZZLE6_FOLDER_ID = "puzzle6";
        
        const string STONE_L = "flat_stone_L";
        const string STONE_M = "flat_stone_M";
        const string STONE_S = "flat_stone_S";

        public DEActionId ActionId { get; }

        public bool IsDebugIgnorable => true;

        public IEnumerator Execute()
        {
            //p9
            DEDirectory puzzle9Dir = null;
            
            yield return FileIO.ReadDirectoryFromIDAsync(PUZZLE9_FOLDER_ID, DEUser.Halibut)
                               .ContinueWith(result => puzzle9Dir = result).ToCoroutine();
            
            if (puzzle9Dir == null)
            {
                Debug.LogError($"Couldn't find directory: {PUZZLE9_FOLDER_ID}");
                yield break;
            }

            // Collecting the matches into a list lets Any and First run on it; when several
            // entries share the name, only the first is changed.
            var flatStoneL = puzzle9Dir.fileList.Where(x => x.filename == STONE_L).ToList();
            if (flatStoneL.Any())
            {
                // A matching entry whose data is not a DEImage is left as it is, without a log
                // message.
                if (flatStoneL.First().data is DEImage image)
                {
                    image.colliderType = DEImageColliderType.FullImage;
                    // The custom collider list is replaced with an empty one, so no earlier
                    // collider shapes remain alongside the FullImage type.
                    image.colliders = new List<DEImageCollider>();
                }
            }
            else
            {
                // A missing stone only logs at info level; the directory is still written back
                // below and the run continues to puzzle8.
                Debug.Log($"could not find {STONE_L}, skipping for migration");
            }
            
            yield return FileIO.WriteOnDirectoryAsync(puzzle9Dir, null, DEOSFileOperationType.FileWritten, DEUser.Halibut);
            
            //p8
            DEDirectory puzzle8Dir = null;
            
            yield return FileIO.ReadDirectoryFromIDAsync(PUZZLE8_FOLDER_ID, DEUser.Halibut)
                               .ContinueWith(result => puzzle8Dir = result).ToCoroutine();
            
            if (puzzle8Dir == null)
            {
                Debug.LogError($"Couldn't find directory: {PUZZLE8_FOLDER_ID}");
                yield break;
            }

            var flatStoneM = puzzle8Dir.fileList.Where(x => x.filename == STONE_M).ToList();
            if (flatStoneM.Any())
            {
                if (flatStoneM.First().data is DEImage image)
                {
                    image.colliderType = DEImageColliderType.FullImage;
                    image.colliders = new List<DEImageCollider>();
                }
            }
            else
            {
                Debug.Log($"could not find {STONE_M}, skipping for migration");
            }
            
            // Same pattern as puzzle9: the directory is written back whether or not flat_stone_M
            // was found.
            yield return FileIO.WriteOnDirectoryAsync(puzzle8Dir, null, DEOSFileOperationType.FileWritten, DEUser.Halibut);
            
            //p6
            DEDirectory puzzle6Dir = null;
            
            yield return FileIO.ReadDirectoryFromIDAsync(PUZZLE6_FOLDER_ID, DEUser.Halibut)
                               .ContinueWith(result => puzzle6Dir = result).ToCoroutine();
            
            if (puzzle6Dir == null)
            {
                Debug.LogError($"Couldn't find directory: {PUZZLE6_FOLDER_ID}");
                yield break;
            }

            var flatStoneS = puzzle6Dir.fileList.Where(x => x.filename == STONE_S).ToList();
            if (flatStoneS.Any())
            {
                if (flatStoneS.First().data is DEImage image)
                {
                    image.colliderType = DEImageColliderType.FullImage;
                    image.colliders = new List<DEImageCollider>();
                }
            }
            else
            {
                // Last step; a missing small stone is logged and the puzzle6 directory is still
                // saved.
                Debug.Log($"could not find {STONE_S}, skipping for migration");
            }
            
            yield return FileIO.WriteOnDirectoryAsync(puzzle6Dir, null, DEOSFileOperationType.FileWritten, DEUser.Halibut);
        }
    }
}
