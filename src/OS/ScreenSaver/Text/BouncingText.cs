/*
 * Moves a 3D text object in a straight line across the area an orthographic screensaver camera
 * sees, flipping each velocity component at an edge. Looping DOTween tweens keep re-randomising
 * its rotation and scale, and can optionally step its material color through a seven-color
 * rainbow. Start computes the bounds first, because the random start position depends on them,
 * then picks a velocity and starts the self-restarting tweens. Update applies the velocity each
 * frame. After any bounce, AddBounceRandomization varies the speed and may snap the heading away
 * from near-horizontal or near-vertical angles.
 */
using UnityEngine;
using DG.Tweening;

namespace OS.ScreenSaver.Text {
    public class BouncingText : MonoBehaviour {
        [SerializeField] private float rotationCycleLength = 2f; // Time for one full rotation cycle
        [SerializeField] private float scaleCycleLength = 2f;    // Time for one full scale cycle
        [SerializeField] private float scaleFactor = 1.5f;       // Scale multiplier
        [SerializeField] private float cycleColorDuration = 5f; // Duration for full hue shift
        [SerializeField] private float moveSpeed = 3f;
        [SerializeField] private float boundsPadding = 0.5f;
        [SerializeField] private MeshRenderer changer;
        [SerializeField] private bool rotateColors = false;
        [SerializeField] private Camera screenSaverCamera;

        /// <summary>
        /// minStartAngle is the minimum angle in degrees kept from the horizontal and vertical axes
        /// when a direction is picked or corrected.
        /// </summary>
        [Header("Movement Settings")]
        [SerializeField] private float minStartAngle = 45f;
        /// <summary>
        /// When true, AddBounceRandomization forces the heading back to at least minStartAngle from
        /// both axes after each bounce.
        /// </summary>
        [SerializeField] private bool preventShallowBounces = true;

        private Vector3 velocity;
        private Vector3 minBounds;
        private Vector3 maxBounds;
        private Renderer textRenderer;
        
        private Color[] rainbowColors = {
            Color.red,
            new Color(1f, 0.65f, 0f), // Orange
            Color.yellow,
            Color.green,
            Color.blue,
            new Color(0.29f, 0f, 0.51f), // Indigo
            new Color(0.56f, 0f, 1f)     // Violet
        };

        /// <summary>
        /// The index starts at 0 but ChangeColor advances it before its first tween, so the first
        /// target color is orange rather than red.
        /// </summary>
        private int currentColorIndex = 0;

        private void Start() {
            // Without a camera, Start stops here and none of the setup below runs.
            if (screenSaverCamera == null) {
                Debug.LogError("ScreenSaver camera not found!");
                return;
            }

            // The renderer must be fetched before CalculateSimpleBounds, which uses its size for
            // padding.
            textRenderer = GetComponent<Renderer>();
            CalculateSimpleBounds();
            SetRandomStartPosition();
            GenerateRandomVelocity();
            RotateRandomAxes();
            ScaleAnimation();
            if (rotateColors) ChangeColor();
        }

        void CalculateSimpleBounds() {
            // Get camera frustum bounds
            float cameraHeight = screenSaverCamera.orthographicSize;
            // For an orthographic camera, orthographicSize is half the view height, and
            // multiplying by aspect gives half the width; size 5 at 16:9 gives about 8.89. The
            // bounds are centered on the world origin, not on the camera position.
            float cameraWidth = cameraHeight * screenSaverCamera.aspect;

            // Set bounds relative to camera
            minBounds = new Vector3(-cameraWidth, -cameraHeight, transform.position.z);
            maxBounds = new Vector3(cameraWidth, cameraHeight, transform.position.z);

            // Add padding for text size
            if (textRenderer != null) {
                Vector3 textSize = textRenderer.bounds.size;
                // Each side moves inward by half the text's current size plus boundsPadding. For
                // example, text 4 units wide with 0.5 padding narrows each x bound by 2.5 units,
                // keeping the text's center that far from the edge.
                float xPadding = (textSize.x * 0.5f) + boundsPadding;
                float yPadding = (textSize.y * 0.5f) + boundsPadding;

                minBounds.x += xPadding;
                minBounds.y += yPadding;
                maxBounds.x -= xPadding;
                maxBounds.y -= yPadding;
            }

            Debug.Log($"Simple bounds calculation: Min {minBounds}, Max {maxBounds}");
        }

        void SetRandomStartPosition()
        {
            float randomX = Random.Range(minBounds.x, maxBounds.x);
            float randomY = Random.Range(minBounds.y, maxBounds.y);
            transform.position = new Vector3(randomX, randomY, transform.position.z);
        }

        void GenerateRandomVelocity()
        {
            // Random angle that avoids shallow bounce angles
            float angle = GenerateValidAngle();

            // Convert angle to velocity vector
            velocity = new Vector3(
                Mathf.Cos(angle * Mathf.Deg2Rad),
                Mathf.Sin(angle * Mathf.Deg2Rad),
                0f) * moveSpeed;

            // Randomize speed slightly (80%-120% of base speed)
            float speedVariation = Random.Range(0.8f, 1.2f);
            // The final speed lands between 0.8 and 1.2 times moveSpeed, so 2.4 to 3.6 units per
            // second at the default of 3.
            velocity *= speedVariation;
        }

        /// <summary>
        /// Draws one angle in each quadrant at least minStartAngle from both neighbouring axes,
        /// then returns one of the four. With minStartAngle 30, the right-quadrant candidate lies
        /// between 30 and 60 degrees. At the default of 45 every range collapses to a single value,
        /// so the result is exactly 45, 135, 225 or 315.
        /// </summary>
        float GenerateValidAngle()
        {
            // Complete 0-360 degree range with shallow angle prevention
            float[] validAngles = {
                // Right quadrant
                Random.Range(minStartAngle, 90f - minStartAngle),
                // Top quadrant
                Random.Range(90f + minStartAngle, 180f - minStartAngle),
                // Left quadrant
                Random.Range(180f + minStartAngle, 270f - minStartAngle),
                // Bottom quadrant
                Random.Range(270f + minStartAngle, 360f - minStartAngle)
            };

            // The integer Range excludes its upper end, so the index is 0 to 3.
            return validAngles[Random.Range(0, validAngles.Length)];
        }

        /// <summary>
        /// Each tween's OnComplete starts a new one toward a fresh random target, so rotation never
        /// stops. FastBeyond360 lets the rotation run past a full turn rather than taking the
        /// shortest path.
        /// </summary>
        void RotateRandomAxes() {
            // Random rotation target with controlled variation
            Vector3 targetRotation = new Vector3(
                Random.Range(-45f, 45f),
                Random.Range(0f, 360f),
                Random.Range(-45f, 45f)
            );
            transform.DORotate(targetRotation, rotationCycleLength, RotateMode.FastBeyond360)
                .SetEase(Ease.InOutCubic)
                .OnComplete(RotateRandomAxes);
        }

        void ScaleAnimation() {
            // The target scale is uniform, between 1.1 and scaleFactor, and each finished tween
            // schedules the next.
            float targetScale = Random.Range(1.1f, scaleFactor);
            transform.DOScale(Vector3.one * targetScale, scaleCycleLength)
                .SetEase(Ease.InOutSine)
                .OnComplete(ScaleAnimation);
        }

        void ChangeColor()
        {
            currentColorIndex = (currentColorIndex + 1) % rainbowColors.Length;
            // Accessing material gives this renderer its own material instance, so only this
            // object changes color. Each tween lasts cycleColorDuration and then chains to the
            // next color, wrapping from violet back to red.
            changer.material.DOColor(rainbowColors[currentColorIndex], "_Color", cycleColorDuration).OnComplete(ChangeColor);

        }

        private void Update()
        {
            // Physics-accurate movement
            transform.position += velocity * Time.deltaTime;

            // Calculate position relative to camera bounds
            Vector3 position = transform.position;
            bool bounced = false;

            // X-axis bounds check
            if (position.x <= minBounds.x - 1.5f || position.x >= maxBounds.x + 0.5f) {
                velocity.x *= -1;
                position.x = Mathf.Clamp(position.x, minBounds.x - 1.5f, maxBounds.x + 0.5f);
                bounced = true;
            }

            // Y-axis bounds check
            if (position.y <= minBounds.y || position.y >= maxBounds.y) {
                velocity.y *= -1;
                position.y = Mathf.Clamp(position.y, minBounds.y, maxBounds.y);
                bounced = true;
            }

            // This writes the clamped position back; the earlier assignment only applied the
            // movement.
            transform.position = position;

            // Add slight random variation after bounce
            if (bounced) AddBounceRandomization();
        }

        void AddBounceRandomization()
        {
            // Random speed variation (±10%)
            float speedVariation = Random.Range(0.9f, 1.1f);
            // Speed is never reset toward moveSpeed, so over many bounces it becomes a product of
            // factors between 0.9 and 1.1.
            velocity *= speedVariation;

            // Prevent shallow angles after bounce
            if (preventShallowBounces)
            {
                // Get current direction angle
                float currentAngle = Mathf.Atan2(velocity.y, velocity.x) * Mathf.Rad2Deg;
                // Atan2 returns -180 to 180 degrees. Adding 360 to negatives maps the angle into 0
                // to 360, so the distances below can be measured against 0, 90, 180, 270 and 360.
                if (currentAngle < 0) currentAngle += 360f;

                // Calculate distances to nearest shallow angles
                float distanceX = Mathf.Min(
                    Mathf.Abs(currentAngle),
                    Mathf.Abs(currentAngle - 180f),
                    Mathf.Abs(currentAngle - 360f)
                );

                // Within any quadrant, distanceX and distanceY add up to 90. So at minStartAngle
                // 45, every heading except an exact diagonal gets corrected.
                float distanceY = Mathf.Min(
                    Mathf.Abs(currentAngle - 90f),
                    Mathf.Abs(currentAngle - 270f)
                );

                // If too close to shallow angle
                if (distanceX < minStartAngle || distanceY < minStartAngle)
                {
                    // Determine correction direction
                    float correctedAngle;
                    // The near-horizontal case wins when both distances are too small. Example at
                    // 45: velocity (-3, -0.5) is about 189.5 degrees with distanceX 9.5;
                    // xDirection is -1 and x is negative, so the angle becomes (180 - 45) * -1 =
                    // -135, still heading down and left.
                    if (distanceX < minStartAngle)
                    {
                        // Push away from X-axis
                        float xDirection = velocity.y >= 0 ? 1 : -1;
                        correctedAngle = (velocity.x >= 0 ? minStartAngle : 180f - minStartAngle) * xDirection;
                    }
                    else
                    {
                        // Push away from Y-axis
                        float yDirection = velocity.x >= 0 ? 1 : -1;
                        // Example at 45: velocity (0.5, 3) is about 80.5 degrees with distanceY
                        // 9.5; yDirection is 1 and y is positive, so the angle becomes 90 - 45 =
                        // 45.
                        correctedAngle = (velocity.y >= 0 ? 90f - minStartAngle : 90f + minStartAngle) * yDirection;
                    }

                    // Apply correction while maintaining speed
                    float currentSpeed = velocity.magnitude;
                    // Only the direction is replaced; the magnitude after the speed variation is
                    // kept.
                    velocity = new Vector3(
                        Mathf.Cos(correctedAngle * Mathf.Deg2Rad),
                        Mathf.Sin(correctedAngle * Mathf.Deg2Rad),
                        0f) * currentSpeed;
                }
            }

            // Optional angular variation for more natural movement
            if (Random.Range(0f, 1f) < 0.2f)
            {
                // About one bounce in five also turns the heading by up to 10 degrees either way.
                // This happens after any correction, so the result can fall back inside the
                // minStartAngle zone until the next bounce.
                float variation = Random.Range(-10f, 10f) * Mathf.Deg2Rad;
                float newAngle = Mathf.Atan2(velocity.y, velocity.x) + variation;
                float currentSpeed = velocity.magnitude;
                velocity = new Vector3(
                    Mathf.Cos(newAngle),
                    Mathf.Sin(newAngle),
                    0f) * currentSpeed;
            }
        }
    }
}
