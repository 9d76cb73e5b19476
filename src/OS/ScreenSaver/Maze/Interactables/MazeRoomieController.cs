/*
 * Keeps a Roomie playing its Interact animation over and over while the object is enabled.
 * Enabling creates a cancellation source and starts the loop; disabling cancels it so the loop
 * ends after the animation in progress.
 */
using System;
using System.Threading;
using Program.NextRooms.Player;
using Cysharp.Threading.Tasks;
using OS.ScreenSaver.Maze.Player;
using OS.ScreenSaver.Maze.Interactables;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

namespace OS.ScreenSaver.Maze.Interactables {
    /// <summary>
    /// The controller for all Roomie characters in the Maze.
    /// </summary>
    public class MazeRoomieController : MonoBehaviour {
        [Header("Animation Settings")]
        [SerializeField] private Transform headTransform;
        [SerializeField] private NextRoomsCharacterAnimationController animationController;

        private CancellationTokenSource interactionCts;

        private void OnEnable() {
            // A new source is made on every enable, because OnDisable disposes the previous one.
            interactionCts = new CancellationTokenSource();
            KeepInteraction();
        }

        private void OnDisable() {
            interactionCts?.Cancel();
            interactionCts?.Dispose();
            interactionCts = null;
        }

        private async void KeepInteraction() {
            // The token is read once, so the loop still sees the cancellation after OnDisable has
            // nulled the field.
            CancellationToken token = interactionCts.Token;
            while (!token.IsCancellationRequested) {
                // Cancellation is checked only between plays; a running animation is not cut
                // short.
                await animationController.PlayAnimationAndWait(DENextRoomsPlayerAnimation.Interact);
            }
        }
    }
}
