/*
 * Click-to-move player control built on a NavMeshAgent. GoToDestination hands the target to the
 * agent, which moves the character, and spawns a click marker there when one is set. While
 * enabled, MovementUpdate only turns the character toward the destination and switches the walk
 * animation between 1 and 0; it never moves the body itself. Teleport and the scripted walk turn
 * the agent off for their direct moves and then turn it back on.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Rendering;

namespace Program.NextRooms.Player
{
    public class PlayerMouseMovementController : MonoBehaviour
    {
        private static readonly int WalkAnimation = Animator.StringToHash("Speed");
        private readonly float lookRotationSpeed = 8f;
        [SerializeField] private CharacterController characterController;

        [SerializeField] private Animator animator;
        [SerializeField] private NavMeshAgent navMeshAgent;
        [SerializeField] private ParticleSystem clickEffect;

        public bool IsMovementEnabled { get; set; }

        public void GoToDestination(Vector3 destination)
        {
            navMeshAgent.SetDestination(destination);
            // The marker is placed 0.1 units above the destination and keeps the prefab's
            // rotation.
            if (clickEffect)
                Instantiate(clickEffect, destination + new Vector3(0, 0.1f, 0),
                    clickEffect.transform.rotation);
        }

        public void MovementUpdate()
        {
            if (IsMovementEnabled)
            {
                FaceTarget();
                RunAnimations();
            }
        }

        private void FaceTarget()
        {
            // The direction includes height, but only its x and z are used; a zero vector is
            // skipped because LookRotation needs a non-zero direction.
            var direction = (navMeshAgent.destination - transform.position).normalized;
            if (direction != Vector3.zero)
            {
                var lookRotation = Quaternion.LookRotation(new Vector3(direction.x, 0, direction.z));
                transform.rotation = Quaternion.Slerp(transform.rotation, lookRotation,
                    Time.deltaTime * lookRotationSpeed);
            }
        }

        private void RunAnimations()
        {
            // Speed is binary here: 1 while at least 0.1 units from the destination, otherwise 0.
            if (Vector3.Distance(transform.position, navMeshAgent.destination) >= 0.1f)
            {
                animator.SetFloat(WalkAnimation, 1);
            }
            else
            {
                animator.SetFloat(WalkAnimation, 0);
            }
        }

        public void TeleportTo(Transform newTransform)
        {
            characterController.enabled = false;
            navMeshAgent.enabled = false;
            // The agent is stopped and its path cleared so it does not resume toward the old
            // destination once it is re-enabled at the new position.
            navMeshAgent.isStopped = true;
            navMeshAgent.ResetPath();
            transform.position = newTransform.position;
            transform.rotation = newTransform.rotation;
            characterController.enabled = true;
            navMeshAgent.enabled = true;
        }

        public void EnablePlayerManualMovement()
        {
            IsMovementEnabled = true;
        }

        public void DisablePlayerManualMovement()
        {
            IsMovementEnabled = false;
        }

        public IEnumerator MoveToLocation(Vector3 location)
        {
            navMeshAgent.enabled = false;
            navMeshAgent.isStopped = true;
            navMeshAgent.ResetPath();
            // The character's height is replaced with the target's, so only horizontal distance
            // ends the loop, within 0.1 units.
            while (Vector3.Distance(new Vector3(transform.position.x, location.y, transform.position.z), location) > 0.1f)
            {
                Vector3 direction = location - transform.position;
                direction.y = 0;
                Vector3 moveDirection = direction.normalized;
                if (moveDirection != Vector3.zero)
                {
                    Quaternion lookRotation = Quaternion.LookRotation(moveDirection);
                    transform.rotation = Quaternion.Slerp(transform.rotation, lookRotation,
                        lookRotationSpeed * Time.deltaTime);
                }

                animator.SetFloat(WalkAnimation, moveDirection.magnitude);
                // The walk uses the agent's configured speed, so scripted and clicked movement
                // match.
                characterController.Move(moveDirection * (navMeshAgent.speed * Time.deltaTime));
                yield return null;
            }

            animator.SetFloat(WalkAnimation, 0);
            navMeshAgent.enabled = true;
        }
    }
}
