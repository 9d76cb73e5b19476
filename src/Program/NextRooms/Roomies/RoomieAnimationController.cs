/*
 * Makes the roomie's animator look at the mall player's head during the IK pass; with no
 * MallPlayer object the head stays unset and nothing happens.
 */
using Progress.SaveData;
using UnityEngine;

namespace Program.NextRooms.Roomies
{
    public class RoomieAnimationController : MonoBehaviour
    {
        private Animator animator;

        private Transform playerHead;

        private void Awake()
        {
            animator = GetComponent<Animator>();
            var playerGo = GameObject.FindGameObjectWithTag("MallPlayer");
            if (!playerGo)
            {
                return;
            }

            var playerKeyController = playerGo.GetComponent<Program.NextRooms.Player.PlayerKeyMovementController>();
            this.playerHead = playerKeyController.HeadTransform;
        }

        private void OnAnimatorIK(int layerIndex)
        {
            if (!playerHead)
            {
                return;
            }
            // The arguments are overall weight 1, body 0.3, head 0.6, eyes 1 and clamp 0.5, so the
            // eyes turn fully while the body follows only slightly.
            animator.SetLookAtWeight(1f, 0.3f, 0.6f, 1f, 0.5f); // Adjust weights for look behavior
            animator.SetLookAtPosition(playerHead.position);    // Target the camera/player head
        }

    }
}
