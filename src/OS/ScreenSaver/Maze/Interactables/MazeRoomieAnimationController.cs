/*
 * Makes an animated character point its head and eyes at the player's head through Animator IK.
 * Awake finds the object tagged Player and takes its head transform. If no such object exists,
 * OnAnimatorIK does nothing.
 */
using Audio;
using OS.ScreenSaver.Maze.Player;
using UnityEngine;

namespace OS.ScreenSaver.Maze.Interactables
{
    public class MazeRoomieAnimationController : MonoBehaviour
    {
        private Animator animator;
        private Transform playerHead;

        private void Awake()
        {
            animator = GetComponent<Animator>();

            GameObject playerGO = GameObject.FindGameObjectWithTag("Player");
            if (!playerGO) { return; }

            MazePlayerMovementController movementController = playerGO.GetComponent<MazePlayerMovementController>();
            playerHead = movementController.headTransform;
        }

        private void OnAnimatorIK(int layerIndex)
        {
            if (!playerHead) { return; }
            // Weights are full overall, slight body, most of the head and full eyes, with a 0.5
            // clamp limiting how far the look can turn.
            animator.SetLookAtWeight(1, 0.3f, 0.8f, 1f, 0.5f);
            animator.SetLookAtPosition(playerHead.position);
        }
    }
}
