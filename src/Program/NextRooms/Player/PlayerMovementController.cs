/*
 * A front for player movement that forwards every call to the key controller and drives it from
 * Update once per frame. IsMouseModeActive is only stored: SetMouseMode changes it, but nothing
 * here routes calls by it.
 */
using System.Collections;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Serialization;

namespace Program.NextRooms.Player
{
    public class PlayerMovementController : MonoBehaviour
    {
        [SerializeField] private PlayerKeyMovementController playerKeyMovementController;
        [SerializeField] public bool IsMouseModeActive;

        private void Update()
        {
            playerKeyMovementController.MovementUpdate();
        }

        public void SetMouseMode(bool isMouseMode)
        {
            IsMouseModeActive = isMouseMode;
        }

        public void EnablePlayerManualMovement()
        {
            playerKeyMovementController.EnablePlayerManualMovement();
        }

        public float GetCurrentAnimationSpeed()
        {
            return playerKeyMovementController.GetCurrentAnimationSpeed();
        }
        
        public bool IsMovementEnabled()
        {
            return playerKeyMovementController.IsMovementEnabled;
        }

        public void DisablePlayerManualMovement()
        {
            playerKeyMovementController.DisablePlayerManualMovement();
        }

        /// <summary>
        /// Returns the enumerator without running it. The caller must start it as a coroutine, and
        /// it stops if the starting MonoBehaviour is destroyed or its GameObject is deactivated.
        /// </summary>
        public IEnumerator MoveToLocation(Vector3 location, bool reEnableMovement = true,float customSpeed = -1)
        {
           return playerKeyMovementController.MoveToLocation(location, reEnableMovement, customSpeed);
        }

        public void TeleportTo(Transform newTransform)
        {
            playerKeyMovementController.TeleportTo(newTransform);
        }

        public async UniTask RotateTowardsQuaternionSmooth(Quaternion rotation, float speed = 5f, float epsilon = 0.1f)
        {
            // Awaited, so a cancellation from the key controller's destroy token reaches this
            // caller too.
            await playerKeyMovementController.RotateTowardsQuaternionSmooth(rotation, speed, epsilon);
        }
    }
}
