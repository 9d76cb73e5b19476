/*
 * Moves a RectTransform's pivot and both anchors to one point while keeping its world position.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Utils
{
    public static class RectTransformExtensions
    {
        public static void SetPivotAndAnchorsPreservingPosition(this RectTransform rect, Vector2 newPivot)
        {
            // Cache the current world position
            Vector3 oldPosition = rect.position;

            // Compute the delta
            Vector2 deltaPivot = (rect.pivot - newPivot) * rect.sizeDelta * -1;

            // Apply changes
            rect.anchorMin = newPivot;
            rect.anchorMax = newPivot;
            rect.pivot = newPivot;

            // Restore position
            rect.position = oldPosition;
            // Example: size (100,50) with pivot moving from (0.5,0.5) to (0,0) gives a delta of
            // (-50,-25).
            rect.anchoredPosition += deltaPivot;

            LayoutRebuilder.ForceRebuildLayoutImmediate(rect);
        }
    }
}
