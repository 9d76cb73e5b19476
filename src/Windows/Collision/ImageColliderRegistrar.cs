/*
 * Links one image's BoxCollider2D to the shared collision manager. Setup stores the collider with
 * its file path, tag, image root and owning window, and registers it at once. OnEnable registers
 * it again when the manager no longer holds it, OnDisable only records whether it is still held,
 * and OnDestroy unregisters it. Setup must run first; until then the enable and disable hooks do
 * nothing.
 */
using UnityEngine;

namespace Windows.Collision
{
    /// <summary>
    /// Registers the parent BoxCollider2D with ImageViewerCollisionManager.
    /// Handles pooling/recycling and collider lifecycle automatically.
    /// </summary>
    public class ImageColliderRegistrar : MonoBehaviour
    {
        private string imageFilePath;
        private string imageColliderTag;
        private BoxCollider2D boxCollider;
        private Transform imageRoot;
        private WindowController windowController;

        private bool isRegistered;
        private bool isSetupComplete;

        public void Setup(string filePath, string colliderTag, BoxCollider2D collider, Transform imageRootTransform, WindowController ownerWindow)
        {
            imageFilePath = filePath;
            imageColliderTag = colliderTag;
            boxCollider = collider;
            imageRoot = imageRootTransform;
            windowController = ownerWindow;
            // Set before registering so that OnEnable and OnDisable, which return early while this
            // flag is false, start acting only once the fields hold real data.
            isSetupComplete = true;

            RegisterWithManager();
        }

        /// <summary>
        /// Called when the owning ImageContainer is recycled and assigned to a different display file.
        /// Updates the cached path and refreshes the collision manager's file path mapping.
        /// </summary>
        public void UpdateFilePath(string newFilePath)
        {
            var oldFilePath = imageFilePath;
            imageFilePath = newFilePath;

            // The manager rewrites every registration whose path equals the old one, not only this
            // collider's, so two images that share a path both move to the new one.
            if (isRegistered && boxCollider)
            {
                ImageViewerCollisionManager.Instance.UpdateFilePath(oldFilePath, newFilePath);
            }
        }

        private void RegisterWithManager()
        {
            if (!boxCollider)
                return;

            ImageViewerCollisionManager.Instance.RegisterCollider(
                collider: boxCollider,
                filePath: imageFilePath,
                tag: imageColliderTag,
                imageRoot: imageRoot,
                windowController: windowController,
                isVirtualCursor: false
            );

            // Stays false when the collider is missing, so a later OnEnable tries again.
            isRegistered = true;
        }

        private void OnEnable()
        {
            if (!isSetupComplete || !ImageViewerCollisionManager.HasInstance)
                return;

            // Covers a collider the manager dropped while this object was disabled, for example
            // through its stale-collider purge, as well as a first registration that was skipped
            // because the collider was missing.
            if (!isRegistered || !ImageViewerCollisionManager.Instance.IsRegistered(boxCollider))
                RegisterWithManager();
        }

        private void OnDisable()
        {
            if (!isSetupComplete || !ImageViewerCollisionManager.HasInstance)
                return;

            // Disabling does not unregister: the manager keeps the entry, and its scan skips
            // colliders whose GameObject is inactive in the hierarchy.
            isRegistered = ImageViewerCollisionManager.Instance.IsRegistered(boxCollider);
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
