using System.Collections;
using Cysharp.Threading.Tasks;
using Models;
using Program;
using Program.Tower.Navigation;
using Progress.Actions;
using SODefinitions.Tower;
using Windows;

namespace Progress
{
    /// <summary>
    /// Opens the .stp file for the room the player is currently in.
    /// Creates a new window with the file if not already open.
    /// </summary>
    [System.Serializable]
    public class DEOpenCurrentRoomStpAction : DEAction
    {
        public DEActionId ActionId => DEActionId.OpenCurrentTowerRoomStp;
        public bool IsDebugIgnorable => true;

        /// <summary>
        /// Passed into the WindowRecipe of the newly opened window.
        /// </summary>
        public DESoftwareType dependantSoftware = DESoftwareType.Tower;

        public IEnumerator Execute()
        {
            // Get current room
            DETowerRoomSO currentRoom = TowerRoomNavigationController.Instance.GetCurrentRoom();
            // Windows are looked up by this filepath, so it identifies whether the room's file is
            // already open.
            string roomStpFilepath = currentRoom.RoomStpFilepath;

            // If window is already open, bring it to focus
            WindowController existingWindow = DEWindowManager.Instance.GetWindow(roomStpFilepath);
            // An open window is focused instead of being opened a second time.
            if (existingWindow)
            {
                existingWindow.FocusWindow(false);
            }
            else
            {
                // Replaced by the result of the read before the file is opened.
                DEFile fileToOpen = new DEFile();
                yield return Files.FileIO.ReadFileFromFilePath(roomStpFilepath)
                    .ContinueWith(result => fileToOpen = result)
                    .ToCoroutine();
                
                // Open the file based on its type
                yield return fileToOpen.data.OpenFileAction(new WindowRecipe(
                    fileToOpen.type.GetSoftwareType(),
                    fileToOpen.GetFilepath(),
                    withCustomSpawnType ? customSpawningType : WindowSpawningType.Standard,
                    dependantSoftware: dependantSoftware)
                );
            }
            
            // The room is marked as read in both branches, whether its window was just focused or
            // newly opened.
            Progress.SaveData.Tower.TowerPersistenceRepository.Instance.SetHasReadRoomStp(currentRoom.RoomName, true);
            yield return null;
        }

        /// <summary>
        /// customSpawningType applies only when this is true. Otherwise the window uses Standard
        /// spawning.
        /// </summary>
        [UnityEngine.SerializeField] private bool withCustomSpawnType;
        [UnityEngine.SerializeField] private WindowSpawningType customSpawningType;
    }
}
