using UnityEngine;

namespace OS.FullScreenSequence.Main
{
    /// <summary>
    /// Trigger zone component that detects player entry
    /// Attach to GameObject with Trigger Collider
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public class SequenceTrigger : MonoBehaviour
    {
        /// <summary>
        /// Only records that a matching collider entered. Other code has to read IsTriggered or
        /// call ResetTrigger.
        /// </summary>
        [Header("Trigger Settings")]
        [Tooltip("Unique identifier for this trigger")]
        public string triggerId;
        
        /// <summary>
        /// A null or empty tag lets any collider fire the trigger.
        /// </summary>
        [Tooltip("Tag that must enter the trigger (e.g., 'MallPlayer')")]
        public string requiredTag = "MallPlayer";
        
        [Header("Debug")]
        [SerializeField] private bool showDebugLogs;

        // Is this triggered already?
        private bool isTriggered;

        public bool IsTriggered => isTriggered;
        
        private void OnTriggerEnter(Collider other)
        {
            // One-shot latch: later entries are ignored until ResetTrigger clears it.
            if (isTriggered) return;
            
            // Check if the entering object has the required tag
            if (string.IsNullOrEmpty(requiredTag) || other.CompareTag(requiredTag))
            {
                isTriggered = true;
                
                if (showDebugLogs)
                {
                    Debug.Log($"[SequenceTrigger] {triggerId} - Triggered by {other.name}");
                }
            }
        }
        
        /// <summary>
        /// For resetting manually from the binder
        /// </summary>
        public void ResetTrigger()
        {
            isTriggered = false;
            if (showDebugLogs)
            {
                Debug.Log($"[SequenceTrigger] {triggerId} - Reset");
            }
        }
        
        /// <summary>
        /// Runs in the editor only. It warns about a non-trigger collider but does not change it,
        /// and fills an empty triggerId with the GameObject name.
        /// </summary>
        private void OnValidate()
        {
            // Ensure the collider is set to trigger
            Collider currentCollider = GetComponent<Collider>();
            if (currentCollider != null && !currentCollider.isTrigger)
            {
                Debug.LogWarning($"[SequenceTrigger] Collider on {gameObject.name} should be marked as Trigger!");
            }
            
            // Set trigger ID to GameObject name if not set
            if (string.IsNullOrEmpty(triggerId))
            {
                triggerId = gameObject.name;
            }
        }
        
        /// <summary>
        /// Yellow before firing, green after. Only a BoxCollider is drawn, in local space so
        /// rotation and scale apply.
        /// </summary>
        private void OnDrawGizmos()
        {
            Gizmos.color = isTriggered ? Color.green : Color.yellow;
            BoxCollider box = GetComponent<Collider>() as BoxCollider;
            if (box != null)
            {
                Gizmos.matrix = transform.localToWorldMatrix;
                Gizmos.DrawWireCube(box.center, box.size);
            }
        }
    }
}
