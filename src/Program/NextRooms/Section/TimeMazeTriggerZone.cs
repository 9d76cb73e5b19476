/*
 * Handles one maze exit. When a collider enters its trigger, the zone disables player control,
 * starts a walk toward its exit point and, after 0.3 seconds, hands its fixed and current
 * directions to the controller. The controller rewrites the current direction through
 * SetMazeDirection whenever the hour changes.
 */
using System;
using System.Collections;
using System.Threading;
using Cysharp.Threading.Tasks;
using Program.NextRooms.Player;
using UnityEngine;

namespace Program.NextRooms.Section
{
    public class TimeMazeTriggerZone : MonoBehaviour
    {
        [SerializeField] private TimeMazeDirection initialDirection;
        [SerializeField] private TimeMazeController timeMazeController;
        [SerializeField] private Transform exitPointTransform;
        [SerializeField] protected PlayerMovementController playerMovementController;
        [SerializeField] protected PlayerInteractionController playerInteractionController;
        
        private TimeMazeDirection currentDirection;
        private bool isEntering;
        private CancellationTokenSource cancellationTokenSource;
        private bool isReady;
        
        private void Start()
        {
            isEntering = false;
            currentDirection = initialDirection;
        }
        
        private void OnEnable()
        {
            isReady = false;
            StartCoroutine(BecomeReady());
        }

        private void OnDisable()
        {
            isReady = false;
        }

        private IEnumerator BecomeReady()
        {
            // Wait one physics frame so overlapping triggers can initialize
            yield return new WaitForFixedUpdate();
            isReady = true;
        }

        /// <summary>
        /// Any collider counts; other is not inspected.
        /// </summary>
        private async void OnTriggerEnter(Collider other)
        {
            // Only fire if we're ready and not already entering
            if (isEntering || !isReady)
                return;

            isEntering = true;
            // A new token source per entry; the controller cancels and disposes it, which stops
            // this zone's walk and delay.
            cancellationTokenSource = new CancellationTokenSource();
            await EnterThroughCorridor(cancellationTokenSource.Token);
        }
        
        private async UniTask EnterThroughCorridor(CancellationToken cancellationToken)
        {
            playerMovementController.DisablePlayerManualMovement();
            playerMovementController.MoveToLocation(exitPointTransform.position).ToUniTask(cancellationToken: cancellationToken);
            await UniTask.Delay(TimeSpan.FromSeconds(0.3f), cancellationToken: cancellationToken);
            // Not awaited, so isEntering clears once EnterTimeMazeRoom reaches its first await
            // rather than when the room change ends.
            timeMazeController.EnterTimeMazeRoom(initialDirection, currentDirection, cancellationTokenSource);
            isEntering = false;
        }

        public void SetMazeDirection(TimeMazeDirection newDirection)
        {
            currentDirection = newDirection;
        }
    }
}
