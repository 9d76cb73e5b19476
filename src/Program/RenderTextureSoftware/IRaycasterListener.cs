using Cysharp.Threading.Tasks;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace Program.RenderTextureSoftware
{
    /// <summary>
    /// Implement this type to receive callbacks for raycast interactions.
    /// </summary>
    public interface IRaycasterListener
    {
        public void DidClickOnAnObject(GameObject go);
        public void DidHoverOnAnObject(GameObject go);
        /// <summary>
        /// Receives the previously hovered object, so implementers need not store it themselves
        /// before clearing hover state.
        /// </summary>
        public void StoppedHoveringOnAnObject(GameObject lastHoveredObject);
        public void ValidateCurrentlyHoveredInteractable();
        public bool ShouldProcessInput();
    }
}
