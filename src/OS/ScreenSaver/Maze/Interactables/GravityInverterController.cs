/*
 * Flips the player's gravity when the player's movement controller enters this trigger, with a
 * cooldown between flips. Update adds elapsed time to a timer. A trigger entry starts the flip
 * coroutine only if no flip is running and the cooldown has passed, and the timer resets once the
 * flip finishes.
 */
using System.Collections;
using OS.ScreenSaver.Maze.Player;
using UnityEngine;

namespace OS.ScreenSaver.Maze.Interactables
{
    public class GravityInverterController : MonoBehaviour
    {
        [SerializeField] OS._3D.Player.MazeScreenSaverController mazeScreenSaverController;
        [SerializeField] float gravityInvertionCooldown = 3f;
        /// <summary>
        /// Starts at zero, so even the first flip waits for the full cooldown.
        /// </summary>
        private float timeSinceGravityInverted;
        private bool isChangingGravity;

        private void Update()
        {
            timeSinceGravityInverted += Time.deltaTime;
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!isChangingGravity && timeSinceGravityInverted >= gravityInvertionCooldown &&
                other.TryGetComponent<MazePlayerMovementController>(out MazePlayerMovementController playerMovementController))
            {
                StartCoroutine(ChangeMazeGravity(playerMovementController));
            }
        }

        private IEnumerator ChangeMazeGravity(MazePlayerMovementController movementController)
        {
            isChangingGravity = true;
            // Yielding the nested IEnumerator makes Unity run the whole gravity flip before the
            // lines below execute.
            yield return movementController.ChangeGravity();
            
            isChangingGravity = false;
            timeSinceGravityInverted = 0;
        }
    }
}
