/*
 * Registers the virtual cursor's own BoxCollider2D with the collision manager under a fixed path
 * and tag, and unregisters it on destroy. The cursor flag gives it the top render order against
 * any image. Registration happens once, in Start, so disabling the object only keeps the manager's
 * scan from including it.
 */
using UnityEngine;

namespace Windows.Collision
{
    /// <summary>
    /// Registers the parent BoxCollider2D with ImageViewerCollisionManager.
    /// Handles lifecycle automatically.
    /// </summary>
    [RequireComponent(typeof(BoxCollider2D))]
    public class VirtualCursorRegistrar : MonoBehaviour
    {
        private const string VirtualMouseTag = "VirtualMouse";
        private const string VirtualMouseFilePath = "VirtualMouse";
        private BoxCollider2D boxCollider;
        private bool isRegistered;

        private void Awake()
        {
            // Fetched in Awake so that Start can warn and skip registration when the component is
            // missing.
            boxCollider = GetComponent<BoxCollider2D>();
        }

        private void Start()
        {
            if (!boxCollider)
            {
                Debug.LogWarning("[VirtualCursorRegistrar] No BoxCollider2D found on VirtualCursor.");
                return;
            }

            ImageViewerCollisionManager.Instance.RegisterCollider(
                collider: boxCollider,
                filePath: VirtualMouseFilePath,
                tag: VirtualMouseTag,
                imageRoot: transform,
                isVirtualCursor: true
            );

            // Guards OnDestroy, so an object that never registered never unregisters.
            isRegistered = true;
        }

        private void OnDestroy()
        {
            if (!isRegistered || !boxCollider || !ImageViewerCollisionManager.HasInstance)
                return;

            ImageViewerCollisionManager.Instance.UnregisterCollider(boxCollider);
            isRegistered = false;
        }
    }
}
