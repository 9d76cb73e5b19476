/*
 * Watches mall events for Maximus. When the mall's second floor finishes loading, it reads the
 * instant photos directory twice and compares the required file ids found there with two fixed
 * sets. If every second floor id is present but at least one first floor id is missing, Pizarro
 * sends a blocking reminder with the Suspicious animation. The subscription lives from
 * InitializePuzzle to OnDestroy.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Event;
using Event.NextRooms;
using Files;
using Models;
using Program;
using Progress.SaveData;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Rendering;

namespace Progress.Puzzles.Maximus.Mall
{
    [CreateAssetMenuAttribute(fileName = "M-NextRooms", menuName = "DEPuzzle/Max/M-NextRooms", order = 1)]
    public class DEPuzzleNextRooms : DEPuzzle, IDESubscriber<DEMallEvent>
    {
        private readonly string PizarroMissingFirstFloorPolaroidId = "Max_MissingPolaroidsFirstFloor_Reminder";
        /// <summary>
        /// These are sets of required file ids. instantPhoto_magic is in both sets, so one magic
        /// photo file counts toward each floor.
        /// </summary>
        private HashSet<string> FirstFloorPolaroidRequiredFileIds;
        private HashSet<string> SecondFloorPolaroidRequiredFileIds;

        public override List<DEUser> User => new() { DEUser.Maximus };

        public override void InitializePuzzle()
        {
            base.InitializePuzzle();
            DEMallObserver.Instance.AddSubscriber(this);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            DEMallObserver.Instance.DeleteSubscriber(this);
        }

        /// <summary>
        /// The sets are filled in the constructor, so they exist before InitializePuzzle subscribes
        /// to mall events.
        /// </summary>
        public DEPuzzleNextRooms()
        {
            FirstFloorPolaroidRequiredFileIds = new HashSet<string>
            {
                "instantPhoto_video",
                "instantPhoto_aquarium",
                "instantPhoto_magic",
                "instantPhoto_paint",
                "instantPhoto_camera",
            };

            SecondFloorPolaroidRequiredFileIds = new HashSet<string>
            {
                "instantPhoto_arcade",
                "instantPhoto_emotions",
                "instantPhoto_magic",
                "instantPhoto_candies",
            };
        }

        private async UniTask<bool> IsMissingFirstFloorPolaroid()
        {
            DEDirectory instantPhotosFiles = await FileIO.ReadDirectoryFromIDAsync(StringConstants.FileSysConstants.Maximus.InstantPhotosDirectoryId);
            HashSet<string> instantPhotosupFilenames = new();
            foreach (DEFile file in instantPhotosFiles.fileList)
            {
                // Files with a null or blank required file id are skipped, so they can never match
                // either set.
                if(!file.requiredFileId.IsNullOrWhitespace())
                {
                    instantPhotosupFilenames.Add(file.requiredFileId);
                }
            }
            // For example, if the video, aquarium, magic and paint photos are present but not the
            // camera photo, the set is not a subset, and this returns true to report a missing
            // photo.
            return !FirstFloorPolaroidRequiredFileIds.IsSubsetOf(instantPhotosupFilenames);
        }

        private async UniTask<bool> HasAllSecondFloorPolaroids()
        {
            DEDirectory instantPhotosFiles = await FileIO.ReadDirectoryFromIDAsync(StringConstants.FileSysConstants.Maximus.InstantPhotosDirectoryId);
            HashSet<string> instantPhotosFilenames = new();
            foreach (DEFile file in instantPhotosFiles.fileList)
            {
                if (!file.requiredFileId.IsNullOrWhitespace())
                {
                    instantPhotosFilenames.Add(file.requiredFileId);
                }
            }
            // Photos beyond the four required ids do not matter; only the presence of each
            // required id is tested.
            return SecondFloorPolaroidRequiredFileIds.IsSubsetOf(instantPhotosFilenames);
        }

        public async void ReceiveMessage(DEMallEvent mallEvent)
        {
            if (mallEvent.Type == MallEventType.FinishLoadingScene && mallEvent.NextRoomSection == Program.NextRooms.Scene.DENextRoomSection.MallSecondFloor)
            {
                // The two checks run one after the other, and each reads the directory separately.
                bool didFindMissingFirstFloorPolaroid = await IsMissingFirstFloorPolaroid();
                bool hasAllSecondFloorPolaroids = await HasAllSecondFloorPolaroids();
                if (didFindMissingFirstFloorPolaroid && hasAllSecondFloorPolaroids)
                {
                    DEPizarroEvent.Sender.SendBlockingMessageEvent(PizarroMissingFirstFloorPolaroidId, DEPizarroAnimation.Suspicious);
                }
            }
        }
    }
}
