    /*
     * Serves as the base for the BIOS dialogs and tracks their UI focus. IsInitialSelection marks
     * the first frame, when a dialog sets its own focus, so buttons can skip their selection
     * sound. PreserveUISelection, which subclasses call from Update, restores the last selected
     * object whenever the selection is lost.
     */
    using System;
    using System.Collections;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;
    using Audio;

namespace StartBIOS
{

    [Serializable]
    public abstract class MenuSelectionController : MonoBehaviour

    {

        public bool IsInitialSelection { get; protected set; }


        /// <summary>
        /// lastSelected is kept by PreserveUISelection, whereas LastSelectedButton is set by the
        /// buttons through UpdateLastSelectedButton.
        /// </summary>
        private GameObject lastSelected;

        public GameObject LastSelectedButton { get; protected set; }

        public void UpdateLastSelectedButton(GameObject newSelection) {
            LastSelectedButton = newSelection;
        }

        protected IEnumerator ResetInitialSelectionFlag() {
            // Waits one frame so that the delayed first selection still sees the flag set.
            yield return null;
            IsInitialSelection = false;
        }

        protected void PreserveUISelection() {
            if (!EventSystem.current.currentSelectedGameObject && lastSelected) {
                EventSystem.current.SetSelectedGameObject(lastSelected);
            } else {
                lastSelected = EventSystem.current.currentSelectedGameObject;
            }
        }

  
    }

}
