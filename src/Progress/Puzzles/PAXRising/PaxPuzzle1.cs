/*
 * Plays the rename sound when a file-system reload or file update carries the image whose
 * imagePath is SkeletonKey, and takes no other action of its own.
 */
using System.Collections.Generic;
using Audio;
using Event;
using Models;
using UnityEngine;

namespace Progress.Puzzles.PAXRising
{
    [CreateAssetMenu(fileName = "PaxPuzzle1", menuName = "DEPuzzle/Showcase/PaxPuzzle1")]
    public class PaxPuzzle1 : DEPuzzle
    {
        private const string SolutionImagePath = "SkeletonKey";

        public override List<DEUser> User => new List<DEUser> { DEUser.ShowcaseDemoUser };

        public override void ReceiveMessage(DEOSEvent osEvent)
        {
            base.ReceiveMessage(osEvent);
            // && binds tighter than ||, so the event passes only if it is a reload or a
            // file-updated operation and carries file data.
            if (osEvent.OSEventType != DEOSEventType.FileSystemReload &&
                osEvent.FileOperationType != DEOSFileOperationType.FileUpdated || osEvent.FileData == null)
            {
                return;
            }

            if (osEvent.FileData is not DEImage deImage || deImage.imagePath != SolutionImagePath)
            {
                return;
            }

            AudioController.PlayOneShot(FMODEvents.Instance.halibutRenameSFX);
        }
    }
}
