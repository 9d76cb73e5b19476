using Program.NextRooms.CameraZones;
using Cysharp.Threading.Tasks;
using Models.NextRooms;
using StringConstants;
using UnityEngine;

namespace Program.NextRooms.Roomies
{
    /// <summary>
    /// Handles the roomies name tag when interacting with one of the mall's roomies.
    /// </summary>
    public class RoomieNameTagController : MonoBehaviour
    {
        [SerializeField]
        private SpriteRenderer spriteRenderer;

        [SerializeField]
        private Sprite offlineSprite;
        [SerializeField]
        private Sprite newConversationSprite;

        private Camera mainCamera;

        private void Start()
        {
            mainCamera = Program.NextRooms.CameraZones.CameraZoneManager.Instance.GetCinemachineBrainBaseCamera();
        }

        /// <summary>
        /// LateUpdate used to face the name tag towards the camera last in the frame
        /// after all rotation of other update functions have been processed.
        /// </summary>
        private void LateUpdate()
        {
            // The camera may not exist yet at Start, so keep retrying each frame and skip facing
            // until it is found.
            if (!mainCamera)
            {
                mainCamera = CameraZoneManager.Instance.GetCinemachineBrainBaseCamera();
                return;
            }

            // Copying the camera's forward direction, not looking at its position, keeps the tag
            // parallel to the view plane.
            transform.forward = mainCamera.transform.forward;
        }

        public async UniTask SetRoomieName(DERoomie roomie)
        {
            string roomieName = OSStringConstants.NextRooms.RoomieNameLocKeys[roomie];
        }

        public void SetHasCutscenesIcon(bool hasConversations)
        {
            // Any available conversation shows the new-conversation sprite. Otherwise the offline
            // sprite is shown.
            if (hasConversations)
            {
                spriteRenderer.sprite = newConversationSprite;
                return;
            }

            spriteRenderer.sprite = offlineSprite;
        }
    }
}
