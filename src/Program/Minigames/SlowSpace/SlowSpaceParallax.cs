/*
 * Scrolls the attached RawImage's texture by moving its UV rectangle a little each frame, making a
 * drifting background.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Program.Minigames.SlowSpace
{
    [RequireComponent(typeof(RawImage))]
    public class SlowSpaceParallax : MonoBehaviour
    {
        private RawImage rawImage;
        private const float DEFAULT_SCROLL_SPEED_X = 0f;
        private const float DEFAULT_SCROLL_SPEED_Y = 0.01f;

        private void Awake()
        {
            rawImage = GetComponent<RawImage>();
        }

        private void Update()
        {
            if (!rawImage) return;

            var uvRect = rawImage.uvRect;
            uvRect.x += DEFAULT_SCROLL_SPEED_X * Time.deltaTime;
            uvRect.y += DEFAULT_SCROLL_SPEED_Y * Time.deltaTime;
            // Wrapping with % 1 keeps the offset below 1 so it cannot grow without bound. At 0.01
            // per second on y, the offset returns to its start every 100 seconds.
            uvRect.x %= 1f;
            uvRect.y %= 1f;
            rawImage.uvRect = uvRect;
        }
    }
}
