using System.Collections;
using UnityEngine;

namespace OS.ScreenSaver.Maze.Player
{
    /// <summary>
    /// State of the maze screen saver's player: the key it carries, the gravity it walks under, and the pull out of the maze.
    /// </summary>
    public class MazePlayerController : MonoBehaviour
    {
        [SerializeField] float pullRotationSpeed = 10f;
        [SerializeField] float pullMovementSpeed = 4f;

        private MazePlayerMovementController playerMovementController;
        /// <summary>
        /// Set only by TakeKey; nothing here clears it.
        /// </summary>
        private bool hasKey;
        private bool isGravityInverted;

        private void Awake()
        {
            playerMovementController = GetComponent<MazePlayerMovementController>();
        }

        public bool HasKey()
        {
            return hasKey;
        }

        public void TakeKey()
        {
            hasKey = true;
        }

        public void SetGravityInverted(bool inverted)
        {
            isGravityInverted = inverted;
        }

        /// <summary>
        /// Turns the player towards the position, walks them there (keeping the height of the floor they walk on), then unlocks
        /// movement. Turning stays locked: the movement controller would turn the body back to its last heading.
        /// </summary>
        public IEnumerator PullPlayerToPosition(Vector3 position)
        {
            // The target keeps the player's current height, so the pull is horizontal only.
            Vector3 target = new Vector3(position.x, transform.position.y, position.z);
            Vector3 direction = target - transform.position;

            // LookRotation needs a non-zero direction; when already at the target the turn is
            // skipped.
            if (direction != Vector3.zero)
            {
                // The up vector flips under inverted gravity so the player stays upside down while
                // turning.
                Quaternion lookRotation = Quaternion.LookRotation(direction, isGravityInverted ? Vector3.down : Vector3.up);
                // Slerp with speed * deltaTime covers a fraction of the remaining angle each frame
                // and never quite arrives, so it stops within 1 degree and snaps.
                while (Quaternion.Angle(transform.rotation, lookRotation) > 1f)
                {
                    transform.rotation = Quaternion.Slerp(transform.rotation, lookRotation, pullRotationSpeed * Time.deltaTime);
                    yield return null;
                }
                transform.rotation = lookRotation;
            }

            // Stops within 0.05 units and snaps to the exact target.
            while (Vector3.Distance(transform.position, target) > 0.05f)
            {
                transform.position = Vector3.MoveTowards(transform.position, target, pullMovementSpeed * Time.deltaTime);
                yield return null;
            }
            transform.position = target;

            // Only look and move are unlocked; rotation stays as the caller left it.
            playerMovementController.SetPlayerCanLookAround(true);
            playerMovementController.SetPlayerCanMove(true);
        }
    }
}
