using UnityEngine;

namespace OS.ScreenSaver
{
    public class BouncingObjectScreenSaver : MonoBehaviour
    {
        private Rigidbody2D rb;

        /// <summary>
        /// Starts somewhere inside the orthographic view, whose half-height is orthographicSize and
        /// half-width is that times aspect. Example: size 5 and aspect 1.6 give x in -8 to 8 and y
        /// in -5 to 5. The impulse always has an upward component and is normalized, so bounceForce
        /// alone sets its size.
        /// </summary>
        private void SetupBouncingObject()
        {
            var randomXPosition = Random.Range(-Camera.main.orthographicSize * Camera.main.aspect, Camera.main.orthographicSize * Camera.main.aspect);
            var randomYPosition = Random.Range(-Camera.main.orthographicSize, Camera.main.orthographicSize);

            // Set the GameObject's initial position on the screen
            transform.position = new Vector3(randomXPosition, randomYPosition, 0f);

            // Get the Rigidbody2D component of the GameObject
            rb = GetComponent<Rigidbody2D>();

            // Apply a random force to the GameObject to make it bounce around on the screen
            rb.AddForce(new Vector2(Random.Range(-1f, 1f), 1f).normalized * bounceForce, ForceMode2D.Impulse);
        }

        private void OnEnable()
        {
            SetupBouncingObject();
        }

        public float bounceForce = 250f;

        /// <summary>
        /// Each flip points the velocity back toward the centre using the sign of the position, so
        /// an object still outside on the next frame is not sent back out.
        /// </summary>
        private void Update()
        {
            // Check if the GameObject is off the screen and bounce it back if it is
            if (Mathf.Abs(transform.position.y) > Camera.main.orthographicSize)
            {
                // Reverse the velocity of the GameObject to make it bounce back
                rb.velocity = new Vector2(rb.velocity.x, -Mathf.Sign(transform.position.y) * Mathf.Abs(rb.velocity.y)); // Point the y velocity back toward the screen
                // Returning skips the horizontal check for this frame; it runs again next frame.
                return;
            }

            if (Mathf.Abs(transform.position.x) > Camera.main.orthographicSize * Camera.main.aspect)
            {
                rb.velocity = new Vector2(-Mathf.Sign(transform.position.x) * Mathf.Abs(rb.velocity.x), rb.velocity.y);
            }
        }
    }
}
