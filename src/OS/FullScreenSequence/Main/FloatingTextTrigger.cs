/*
 * Spawns a floating text once, when a collider with the required tag enters this object's trigger
 * collider. The isTriggered latch blocks repeats until ResetTrigger clears it, and it also sets
 * the colour of the scene-view gizmo. The inspector fields go straight into a recipe that has no
 * header, and the text field is passed as the dialogue ID. In the editor, OnValidate warns about a
 * collider that is not a trigger and fills an empty ID with the GameObject's name.
 */
using OS.FullScreenSequence.UI;
using TMPro;
using UnityEngine;

namespace OS.FullScreenSequence.Main
{
    /// <summary>
    /// Trigger zone that spawns floating text when the player enters.
    /// Attach to GameObject with Trigger Collider.
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public class FloatingTextTrigger : MonoBehaviour
    {
        [Header("Trigger Settings")]
        [Tooltip("Unique identifier for this trigger")]
        public string triggerId;

        /// <summary>
        /// An empty or null tag turns off filtering, so any collider that enters fires the trigger.
        /// </summary>
        [Tooltip("Tag that must enter the trigger (e.g., 'MallPlayer')")]
        public string requiredTag = "MallPlayer";

        [SerializeField] private FloatingTextSpawningType spawningType;
        [SerializeField] private Vector2 offset;
        [SerializeField] private Vector2 customSize;
        [SerializeField] private bool flushAfterComplete;
        
        [SerializeField] private string text;
        [SerializeField] private TextAlignmentOptions alignment;
        [SerializeField] private int fontSize;

        [Header("Debug")]
        [SerializeField] private bool showDebugLogs;

        /// <summary>
        /// One-shot latch: set on the first matching entry and cleared only by ResetTrigger.
        /// </summary>
        private bool isTriggered;

        public bool IsTriggered => isTriggered;

        private void OnTriggerEnter(Collider other)
        {
            // Entries after the first are ignored, whatever their tag, until the trigger is reset.
            if (isTriggered)
                return;

            if (string.IsNullOrEmpty(requiredTag) || other.CompareTag(requiredTag))
            {
                if (!isTriggered)
                {
                    isTriggered = true;
                
                    // The recipe has no header, and the text field is handed over as dialogueID;
                    // customSize becomes customSizeDelta.
                    var newRecipe = new FSSFloatingTextRecipe(
                        spawningType: spawningType,
                        headerID: null,
                        dialogueID: text,
                        alignment: alignment,
                        flushAfterComplete: flushAfterComplete,
                        offset: offset,
                        customSizeDelta: customSize,
                        fontSize: fontSize
                    );
                
                    FSSFloatingTextManager.Instance.SpawnFloatingText(newRecipe);
                
                    // This log runs on every firing whether or not showDebugLogs is set, unlike
                    // the reset log.
                    Debug.Log($"[FloatingTextTrigger] {triggerId} - Triggered by {other.name}");
                }
            }
        }

        /// <summary>
        /// Manually reset the trigger so it can be entered again.
        /// </summary>
        public void ResetTrigger()
        {
            // Clearing the latch lets the next matching entry spawn the text again, and turns the
            // gizmo back to magenta.
            isTriggered = false;

            if (showDebugLogs)
            {
                Debug.Log($"[FloatingTextTrigger] {triggerId} - Reset");
            }
        }

        private void OnValidate()
        {
            // Ensure the collider is set to trigger
            Collider currentCollider = GetComponent<Collider>();
            if (currentCollider != null && !currentCollider.isTrigger)
            {
                Debug.LogWarning($"[FloatingTextTrigger] Collider on {gameObject.name} should be marked as Trigger!");
            }

            // Set trigger ID to GameObject name if not set
            if (string.IsNullOrEmpty(triggerId))
            {
                // An empty ID is the only case filled in, so an ID typed in the inspector is kept.
                triggerId = gameObject.name;
            }
        }

        private void OnDrawGizmos()
        {
            // Green after firing and magenta before, so the trigger's state is visible in the
            // scene view.
            Gizmos.color = isTriggered ? Color.green : Color.magenta;
            // A wire box is drawn only for a BoxCollider; any other collider shape gets no gizmo.
            BoxCollider box = GetComponent<Collider>() as BoxCollider;
            if (box != null)
            {
                // The local-to-world matrix makes box.center and box.size, which are in local
                // space, follow the object's position, rotation and scale.
                Gizmos.matrix = transform.localToWorldMatrix;
                Gizmos.DrawWireCube(box.center, box.size);
            }
        }
    }
}
