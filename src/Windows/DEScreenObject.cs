/*
 * Base for screen components that report a focusable type and accept a canvas sort order.
 */
using UnityEngine;

namespace Windows
{
    public abstract class DEScreenObject : MonoBehaviour
    {
        public abstract FocusableType FocusableType { get; }
        public abstract void SetCanvasOrderInLayer(int sortOrder);
    }
}
