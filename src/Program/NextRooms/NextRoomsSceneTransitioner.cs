/*
 * Exposes one public method that writes a fixed message to the Unity console.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Program.NextRooms
{
    public class NextRoomsSceneTransitioner : MonoBehaviour
    {
        public void PrintDebug()
        {
            Debug.Log("hi");
        }
    }
}
