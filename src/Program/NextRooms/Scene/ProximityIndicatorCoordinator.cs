/*
 * Keeps a set of NextRoomVolumeIndicator markers bouncing in step. It listens to each marker's
 * state event and tracks whether any marker is shown. When the first marker turns on after none
 * were, every shown marker restarts its bounce from its start phase. Markers can be added or
 * removed at runtime, and the subscription follows the list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Program.NextRooms.Scene
{
    public class ProximityIndicatorCoordinator : MonoBehaviour
    {
        [SerializeField] private List<NextRoomVolumeIndicator> indicators = new List<NextRoomVolumeIndicator>();
        /// <summary>
        /// Not read anywhere in this class.
        /// </summary>
        [SerializeField] private float syncDelay = 0.1f;
        
        /// <summary>
        /// True while at least one tracked marker is shown; it is refreshed by a full scan whenever
        /// any marker hides.
        /// </summary>
        private bool isAnyIndicatorActive = false;

        private void Start()
        {
            foreach (var indicator in indicators)
            {
                // Subscribing in Start misses any marker that became shown in its own Awake, so
                // the flag can start false even though such a marker is visible.
                indicator.OnIndicatorStateChanged += HandleIndicatorStateChanged;
            }
        }

        private void OnDestroy()
        {
            foreach (var indicator in indicators)
            {
                if (indicator != null)
                {
                    indicator.OnIndicatorStateChanged -= HandleIndicatorStateChanged;
                }
            }
        }

        private void HandleIndicatorStateChanged(bool isActive)
        {
            // A resync happens only on the switch from no shown markers to some. For example, if A
            // is shown and B then turns on, nothing restarts and B keeps its own phase.
            if (isActive && !isAnyIndicatorActive)
            {
                isAnyIndicatorActive = true;
                SynchronizeAllIndicators();
            }
            else if (!isActive)
            {
                // Rescans every marker instead of counting, so the flag stays right even if events
                // arrived out of order.
                CheckIfAnyIndicatorActive();
            }
        }
        
        private void CheckIfAnyIndicatorActive()
        {
            bool foundActive = false;
            foreach (var indicator in indicators)
            {
                if (indicator != null && indicator.IsIndicatorActive())
                {
                    foundActive = true;
                    break;
                }
            }

            isAnyIndicatorActive = foundActive;
        }

        private void SynchronizeAllIndicators()
        {
            foreach (var indicator in indicators)
            {
                if (indicator != null && indicator.IsIndicatorActive())
                {
                    // Each shown marker restarts from its start phase, which puts all of them in
                    // the same phase at this moment.
                    indicator.RestartAnimation();
                }
            }
        }
        
        public void RegisterIndicator(NextRoomVolumeIndicator indicator)
        {
            // The Contains check stops the handler from being subscribed twice for the same
            // marker.
            if (!indicators.Contains(indicator))
            {
                indicators.Add(indicator);
                indicator.OnIndicatorStateChanged += HandleIndicatorStateChanged;
            }
        }
        
        public void UnregisterIndicator(NextRoomVolumeIndicator indicator)
        {
            // Removal also unsubscribes, so a removed marker no longer affects the shared flag.
            if (indicators.Contains(indicator))
            {
                indicators.Remove(indicator);
                indicator.OnIndicatorStateChanged -= HandleIndicatorStateChanged;
            }
        }
    }
}
