/*
 * Starts the locker sequence by calling FSSLockerController.InteractAction when an object tagged
 * MallPlayer enters this trigger, at most once for each instance.
 */
using UnityEngine;

namespace OS.FullScreenSequence.Interactable
{
    public class FSSLockerTriggerController : MonoBehaviour
    {
        [SerializeField] private FSSLockerController lockerController;
        
        /// <summary>
        /// Reset in Awake and set on the first qualifying entry, so later entries are ignored.
        /// </summary>
        private bool hasTriggered;
        
        
        public void Awake()
        {
            hasTriggered = false;
        }
        
        private void OnTriggerEnter(Collider other)
        {
            if (other.gameObject.CompareTag("MallPlayer") && !hasTriggered)
            {
                hasTriggered = true;
                
                lockerController.InteractAction();
            }
        }
    }
}
