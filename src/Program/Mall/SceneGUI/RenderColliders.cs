/*
 * Draws editor gizmos that outline the two serialized box colliders as red wireframe cubes, so
 * their volumes show in the scene view. An unassigned collider is skipped.
 */
using UnityEngine;

namespace Program.Mall.SceneGUI
{
    public class RenderColliders : MonoBehaviour
    {
        [SerializeField] private BoxCollider vendingMachineCollider;
        [SerializeField] private BoxCollider fountainCollider;

        void OnDrawGizmos()
        {
            SetColliderVisible(vendingMachineCollider);
            SetColliderVisible(fountainCollider);
        }

        private void SetColliderVisible(BoxCollider boxCollider)
        {
            if (boxCollider == null)
            {
                return;
            }
            Vector3 size;
            size = boxCollider.size;
            // With the collider's local-to-world matrix set, the cube is drawn in local space, so
            // the object's position, rotation and scale apply to the collider's center and size.
            Gizmos.matrix = boxCollider.transform.localToWorldMatrix;
            Gizmos.color = Color.red;
            Gizmos.DrawWireCube(boxCollider.center, size);
        }
    }
}
