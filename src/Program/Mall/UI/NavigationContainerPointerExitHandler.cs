/*
 * Relays pointer-exit events on this UI element to the callback given to Initialize; until
 * Initialize runs, exits are ignored.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Program.Mall.UI {

    [RequireComponent(typeof(RectTransform))]
    public class NavigationContainerPointerExitHandler : MonoBehaviour, IPointerExitHandler {

        private Action onPointerExitCallback;

        public void Initialize(Action onPointerExitCallback) {
            // Replaces any earlier callback, and passing null turns exit handling off again.
            this.onPointerExitCallback = onPointerExitCallback;
        }

        public void OnPointerExit(PointerEventData eventData) {
            onPointerExitCallback?.Invoke();
        }
    }
}
