using UnityEngine;

namespace OS.ScreenSaver
{
    /// <summary>
    /// Keeps the target object always covering the camera frustum, so the
    /// background stays rendered behind screen saver visuals regardless of
    /// resolution or aspect ratio.
    ///
    /// It computes the framed height (orthographic size, or frustum intersection
    /// for a perspective camera) and the width from the camera aspect, then
    /// rescales the target so its mesh always at least covers that area - it may
    /// overshoot slightly past the screen edges. Set uniformScale if it must never
    /// be distorted. It re-fits on enable and whenever the screen resolution changes.
    /// </summary>
    public class CameraCoverScaler : MonoBehaviour
    {
        private const float MinScale = 0.0001f;

        [Header("References")]
        [SerializeField] private Camera targetCamera;
        [SerializeField] private Transform target;

        [Header("Fit")]
        [Tooltip("World-space size of the target mesh at scale 1 (a Unity Quad is 1x1).")]
        [SerializeField] private Vector2 meshUnitSize = Vector2.one;

        [Tooltip("Extra padding multiplier applied to the computed cover scale.")]
        [SerializeField] private float padding = 1.02f;

        [Tooltip("Scale both axes uniformly using the larger requirement instead of stretching independently.")]
        [SerializeField] private bool uniformScale;

        /// <summary>
        /// -1 never matches a real resolution. If Fit returns early because a reference is unset,
        /// these stay -1 and Update retries every frame until both references are assigned.
        /// </summary>
        private int _lastScreenWidth = -1;
        private int _lastScreenHeight = -1;

        private void OnEnable()
        {
            Fit();
        }

        private void Update()
        {
            // Only a resolution change triggers a refit. A change to the camera's FOV,
            // orthographic size or the target's distance needs a manual Fit call.
            if (Screen.width == _lastScreenWidth && Screen.height == _lastScreenHeight)
            {
                return;
            }

            Fit();
        }

        /// <summary>
        /// Recomputes the target's local scale so it covers the camera frustum.
        /// Call manually if the camera is swapped at runtime.
        /// </summary>
        public void Fit()
        {
            if (targetCamera == null || target == null)
            {
                return;
            }

            // World height of the target must cover the camera's view height at
            // the target's distance from the camera; width follows via aspect.
            var viewHeight = ComputeViewHeight();
            var viewWidth = viewHeight * targetCamera.aspect;

            var parent = target.parent;
            var parentScale = parent != null ? parent.lossyScale : Vector3.one;
            // A zero parent scale is treated as 1 to avoid dividing by zero. The resulting size is
            // then only approximate.
            var parentX = Mathf.Approximately(parentScale.x, 0f) ? 1f : parentScale.x;
            var parentY = Mathf.Approximately(parentScale.y, 0f) ? 1f : parentScale.y;

            // Example: orthographic size 5 gives a height of 10, and aspect 16:9 gives a width of
            // 17.78. With a 1x1 quad, parent scale 1 and padding 1.02, scaleX is 18.13 and scaleY
            // is 10.2.
            var scaleX = viewWidth / (meshUnitSize.x * parentX) * padding;
            var scaleY = viewHeight / (meshUnitSize.y * parentY) * padding;

            if (uniformScale)
            {
                // The larger factor still covers both axes, so the other axis overshoots the
                // screen instead of stretching.
                scaleX = scaleY = Mathf.Max(scaleX, scaleY);
            }

            // Only x and y are written, so the target's z scale is left as it was.
            var localScale = target.localScale;
            // The clamp stops either axis from reaching zero or going negative, for example under
            // a negative parent scale.
            localScale.x = Mathf.Max(scaleX, MinScale);
            localScale.y = Mathf.Max(scaleY, MinScale);
            target.localScale = localScale;

            _lastScreenWidth = Screen.width;
            _lastScreenHeight = Screen.height;
        }

        private float ComputeViewHeight()
        {
            if (targetCamera.orthographic)
            {
                return targetCamera.orthographicSize * 2f;
            }

            // Perspective: the frustum cross-section at the target's depth along
            // the camera's forward axis.
            var depth = Mathf.Abs(Vector3.Dot(target.position - targetCamera.transform.position,
                targetCamera.transform.forward));
            // Example: at depth 10 with a 60° vertical FOV, the height is 2 × 10 × tan(30°), about
            // 11.55.
            return 2f * depth * Mathf.Tan(targetCamera.fieldOfView * 0.5f * Mathf.Deg2Rad);
        }
    }
}
