using System.Collections.Generic;
using Event;
using UnityEngine;
using Windows;

namespace Progress.Puzzles.Halibut.Cave
{
    /// <summary>
    /// While subscribed, this puzzle sends the player back to puzzle1 when they try to leave
    /// through the prologue directory. It also redirects when they open one of the listed redirect
    /// filepaths.
    /// </summary>
    [CreateAssetMenu(fileName = "Evt_CaveStuck", menuName = "DEPuzzle/Halibut/Cave/Evt_CaveStuck")]
    public class DEPuzzleCaveStuck : DEPuzzle, 
        IDESubscriber<DEFileExplorerEvent>, IDESubscriber<DENavigationEvent>
    {
        private const string BlockedDirectoryId = "prologue";
        
        public override List<DEUser> User => new List<DEUser> { DEUser.Halibut};
        
        public override void OnDestroy()
        {
            base.OnDestroy();
            DEFileExplorerObserver.Instance.DeleteSubscriber(this);
            DENavigationObserver.Instance.DeleteSubscriber(this);
        }

        /// <summary>
        /// File explorer events redirect only for filepaths in CaveStuckRedirectFilepaths, and only
        /// once P7Sanctum is cleared.
        /// </summary>
        public void ReceiveMessage(DEFileExplorerEvent fileExplorerEvent)
        {
            // ignore filepaths that are not redirect targets, or while the sanctum puzzle is not cleared
            if (!StringConstants.FileSysConstants.Halibut.CaveStuckRedirectFilepaths.Contains(fileExplorerEvent.Filepath)
                || !SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.P7Sanctum))
            { 
                return;
            }

            RedirectNavigationBackToPuzzle1(fileExplorerEvent.FileExplorerInstance);
        }

        public override void InitializePuzzle()
        {
            base.InitializePuzzle();
            
            DEFileExplorerObserver.Instance.AddSubscriber(this);
            DENavigationObserver.Instance.AddSubscriber(this);
        }

        public void ReceiveMessage(DENavigationEvent navEvent)
        {
            // Only Back and Up are handled; every other navigation type falls through and does
            // nothing. Unlike the file explorer path, this path does not check whether P7Sanctum
            // is cleared.
            switch (navEvent.NavigationEventType)
            {
                // listening for back and up events to compare current locations against the blocked directory.
                case DENavigationEventType.Back:
                    case DENavigationEventType.Up:
                    // Ignore navigation events that are not for the prologue directory window.
                    if (navEvent.NavigationWindow.GetCurrentLocation() != BlockedDirectoryId)
                    {
                        return;
                    }
                    // The explicit cast throws InvalidCastException if a window that is not a
                    // FileExplorerController reports the prologue location.
                    var fileExplorer = (FileExplorerController)navEvent.NavigationWindow;
                    RedirectNavigationBackToPuzzle1(fileExplorer);
                    return;
            }
        }

        /// <summary>
        /// The location must be read before RedirectToDirectory, or the warning would name puzzle1
        /// instead of the blocked location.
        /// </summary>
        private void RedirectNavigationBackToPuzzle1(FileExplorerController fileExplorer)
        {
            // Keep the original location so the immersive warning can explain what was blocked.
            string currentLocation = fileExplorer.GetCurrentLocation();
            // Land the player on the first cave puzzle directory instead of leaving them in the locked prologue folder.
            fileExplorer.RedirectToDirectory("puzzle1");
            // Notify the player inside the desktop that the navigation event was intentionally redirected.
            DENotificationEvent.Sender.SendWarningWithDescriptionPlaceholderArgs(
                "FileSystemExceptionTitle",
                "NavigationExceptionHalibutBody",
                new object[] { currentLocation});
        }
    }
}
