/*
 * Spins this object endlessly around its local Y axis at rotationSpeed degrees per second, and
 * stops the tween when the object is destroyed.
 */
using DG.Tweening;
using UnityEngine;

namespace Program.NextRooms.Player
{
    public class NextRoomsGetItemController : MonoBehaviour
    {
        [SerializeField] private float rotationSpeed = 180f;

        private Tween spinTween;

        private void Start()
        {
            var duration = rotationSpeed;
            // One revolution takes 360 / rotationSpeed seconds; the default 180 gives 2 seconds
            // per turn.
            var seconds  = 360f / duration;                // 360 degrees per revolution
            var targetEuler = Vector3.up.normalized * 360f;// spin exactly +360° around local Y

            // LocalAxisAdd adds 360 degrees on top of the current rotation each loop, so the spin
            // continues from any starting angle.
            spinTween = transform
                .DOLocalRotate(targetEuler, seconds, RotateMode.LocalAxisAdd)
                .SetLoops(-1)    // loop forever
                .SetEase(Ease.Linear);
        }

        private void OnDestroy()
        {
            spinTween?.Kill();
        }
    }
}
