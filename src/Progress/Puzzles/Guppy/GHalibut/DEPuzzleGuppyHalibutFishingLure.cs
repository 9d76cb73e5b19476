/*
 * GHalibut puzzle that reacts to OS events. When the file at fishingLureFilePath is written, it
 * deletes the lure from the wastebin, adds it to the GMaximus inventory folder, shows a
 * notification and self-completes G_HalibutFishingLure. When a session finishes loading, it marks
 * the wastebin as recently added. Start actions run only while the full-trash-can flag is unset.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Event;
using Progress.SaveData.Tower;
using UnityEngine;

namespace Progress.Puzzles.Guppy.GHalibut
{
    [CreateAssetMenu(fileName = "G-HalibutFishingLure", menuName = "DEPuzzle/Guppy/G-HalibutFishingLure",
        order = 1)]
    public class DEPuzzleGuppyHalibutFishingLure : DEPuzzle
    {
        public override List<DEUser> User => new() { DEUser.GHalibut };

        /// <summary>
        /// This field is serialized, so the asset can override the trigger path. The deletion in
        /// RunFishingLureRecovery uses its own literal path, not this field.
        /// </summary>
        [SerializeField] private string fishingLureFilePath = "wastebin/fishingLure.img";

        public override void InitializePuzzle()
        {
            base.InitializePuzzle();

            if (GuppyPersistenceRepository.Instance.GetHasSeenFullTrashCan() is false)
            {
                // Started without awaiting, so initialization does not wait for the start actions.
                RunStartActions().ToUniTask().Forget();
            }
        }

        public override async void ReceiveMessage(DEOSEvent osEvent)
        {
            base.ReceiveMessage(osEvent);

            // The write check comes first, so a FileWritten event for any other path falls through
            // to the session check.
            if (osEvent.FileOperationType == DEOSFileOperationType.FileWritten &&
                osEvent.FileData.file.GetFilepath() == fishingLureFilePath)
            {
                await RunFishingLureRecovery();
            }
            else if (osEvent.OSEventType == DEOSEventType.SessionFinishedLoading)
            {
                DEOSEvent.Sender.SendRecentlyAddedFileEvent("desktop/WasteBin.waste");
            }
        }

        private async UniTask RunFishingLureRecovery()
        {
            // delete fishing lure from wastebin
            var deleteAction = new DEFileDeleteAction();
            deleteAction.filepathToDelete = "wastebin/fishingLure.img";
            // Each step is awaited in order: delete, add, notify, then complete. The puzzle
            // therefore completes only after the file actions finish.
            await deleteAction.Execute().ToUniTask();

            // add fishing lure to inventory
            var addAction = new DEFileAddAction
            {
                filepathToAdd = "inventory_progress/fishingLure.img",
                directoryID = StringConstants.FileSysConstants.Maximus.InventoryFolderId,
                isCustomUserFilesystem = true,
                markAsRecentlyAdded = true,
                user = DEUser.GMaximus,
            };

            await addAction.Execute().ToUniTask();

            // notification
            DESysNotificationEvent.Sender.SendSystemNotification(DESystemNotificationType.Default,
                "SysNotifGHalibutFishingLureWrite");

            // complete the puzzle
            DEPuzzle puzzle = ProgressController.Instance.GetPuzzle(DEPuzzleId.G_HalibutFishingLure);
            // The puzzle is looked up by id from the controller rather than passed as this.
            ProgressController.Instance.SelfCompletePuzzle(puzzle);
        }
    }
}
