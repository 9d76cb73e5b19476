/*
 * Serializable snapshot of a navigation position: the starting scene, the current section, and the
 * camera and spawn point ids, all public fields that the one constructor fills as given.
 */
using Program.NextRooms.Scene;
using UnityEngine;
using OS;

namespace Progress.SaveData.NextRooms
{
    [System.Serializable]
    public class DENextRoomsNavigationData
    {
        public DEScene startingScene;
        public DENextRoomSection currentSection;
        public string cameraId;
        public string spawnPointId;
        
        public DENextRoomsNavigationData(DEScene startingScene, DENextRoomSection section, string cameraId, string spawnPointId)
        {
            this.startingScene = startingScene;
            this.currentSection = section;
            this.cameraId = cameraId;
            this.spawnPointId = spawnPointId;
        }
    }
}
