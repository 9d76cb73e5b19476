/*
 * Sets the animator's MimiHide bool to true whenever any collider enters this object's trigger,
 * using a parameter hash computed once.
 */
using UnityEngine;

namespace Program.NextRooms
{
    public class MimiTriggerController : MonoBehaviour
    {
        [SerializeField] private Animator animator;

        private static readonly int MimiHide = Animator.StringToHash("MimiHide");

        private void OnTriggerEnter(Collider other)
        {
            animator.SetBool(MimiHide, true);
        }
    }
}
