/*
 * Shows a bouncing marker for a trigger volume. The marker appears when something enters the
 * volume and hides when it leaves, unless alwaysShow keeps it visible from Awake on. The bounce is
 * an endless DOTween yoyo on local X or Z between the start position and start plus
 * bounceDistance. invertPhase starts it from the far end. Every show or hide raises
 * OnIndicatorStateChanged. RestartAnimation lets a coordinator put several markers back in the
 * same phase.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace Program.NextRooms.Scene
{
    public class NextRoomVolumeIndicator : MonoBehaviour
    {
        [SerializeField] private GameObject indicatorPrefab;
        /// <summary>
        /// Seconds for one leg of the yoyo, so one full back-and-forth takes twice this value.
        /// </summary>
        [SerializeField] private float bounceDuration;
        [SerializeField] private float bounceDistance;
        [SerializeField] private bool alwaysShow;
        [SerializeField] private bool moveInXAxis = false;
        [SerializeField] private bool invertPhase = false;

        private Tween bounceTween;
        /// <summary>
        /// Start coordinates captured in Awake; every bounce is measured from them, so moving the
        /// marker later does not shift the bounce range.
        /// </summary>
        private float startX;
        private float startZ;
        /// <summary>
        /// Mirrors whether the marker is shown; ProximityIndicatorCoordinator reads it through
        /// IsIndicatorActive.
        /// </summary>
        private bool isActive = false;

        /// <summary>
        /// Raised with true on ShowIndicator and with false on HideIndicator, including the hide
        /// done when the player exits.
        /// </summary>
        public event Action<bool> OnIndicatorStateChanged;

        private void Awake()
        {
            startZ = indicatorPrefab.transform.localPosition.z;
            startX = indicatorPrefab.transform.localPosition.x;

            if (alwaysShow)
            {
                // An always-shown marker starts bouncing here, before any Start method runs, so
                // listeners that subscribe in Start miss this first event.
                ShowIndicator();
            }
            else
            {
                indicatorPrefab.SetActive(false);
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            // Always-shown markers ignore triggers and stay visible whatever enters or leaves.
            if (alwaysShow)
            {
                return;
            }

            ShowIndicator();
        }

        private void OnTriggerExit(Collider other)
        {
            if (alwaysShow)
            {
                return;
            }

            HideIndicator();
        }

        public void HideIndicator()
        {
            // Kills the running tween so the marker stops moving, not just disappears.
            if (bounceTween != null && bounceTween.IsActive())
            {
                bounceTween.Kill();
            }

            // Null-checked here, unlike in ShowIndicator.
            if (indicatorPrefab != null)
            {
                indicatorPrefab.SetActive(false);
            }

            isActive = false;
            OnIndicatorStateChanged?.Invoke(false);
        }

        public void ShowIndicator()
        {
            indicatorPrefab.SetActive(true);
            isActive = true;
            StartBounceAnimation();
            OnIndicatorStateChanged?.Invoke(true);
        }

        public void RestartAnimation()
        {
            // Only an active marker restarts; restarting snaps it back to its starting phase so it
            // lines up with others restarted at the same moment.
            if (isActive)
            {
                if (bounceTween != null && bounceTween.IsActive())
                {
                    bounceTween.Kill();
                }

                StartBounceAnimation();
            }
        }

        public bool IsIndicatorActive()
        {
            return isActive;
        }

        private void StartBounceAnimation()
        {
            // Only the bounce axis is reset to a start value; the other axes keep their current
            // local position.
            var localPosition = indicatorPrefab.transform.localPosition;

            if (moveInXAxis)
            {
                if (invertPhase)
                {
                    // Inverted phase example: with startX 1 and bounceDistance 0.5 the marker
                    // snaps to 1.5 and eases toward 1, then back, forever.
                    localPosition.x = startX + bounceDistance;
                    indicatorPrefab.transform.localPosition = localPosition;

                    // SetLoops(-1, Yoyo) repeats without end, reversing direction on each loop,
                    // and only Kill stops it.
                    bounceTween = indicatorPrefab.transform
                        .DOLocalMoveX(startX, bounceDuration)
                        .SetLoops(-1, LoopType.Yoyo)
                        .SetEase(Ease.InOutSine);
                }
                else
                {
                    localPosition.x = startX;
                    indicatorPrefab.transform.localPosition = localPosition;

                    // Normal phase example: with startX 1 and bounceDistance 0.5 the marker snaps
                    // to 1 and eases toward 1.5 first.
                    bounceTween = indicatorPrefab.transform
                        .DOLocalMoveX(startX + bounceDistance, bounceDuration)
                        .SetLoops(-1, LoopType.Yoyo)
                        .SetEase(Ease.InOutSine);
                }
            }
            else
            {
                if (invertPhase)
                {
                    localPosition.z = startZ + bounceDistance;
                    indicatorPrefab.transform.localPosition = localPosition;

                    bounceTween = indicatorPrefab.transform
                        .DOLocalMoveZ(startZ, bounceDuration)
                        .SetLoops(-1, LoopType.Yoyo)
                        .SetEase(Ease.InOutSine);
                }
                else
                {
                    localPosition.z = startZ;
                    indicatorPrefab.transform.localPosition = localPosition;

                    bounceTween = indicatorPrefab.transform
                        .DOLocalMoveZ(startZ + bounceDistance, bounceDuration)
                        .SetLoops(-1, LoopType.Yoyo)
                        .SetEase(Ease.InOutSine);
                }
            }
        }
    }
}
