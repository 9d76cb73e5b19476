/*
 * Runs a title-screen menu button that takes focus on hover, tints its label, and plays a
 * selection sound on real focus changes. OnSelect reports itself to the parent
 * MenuSelectionController, which lets it skip the sound when the dialog sets the first focus or
 * when the same button is reselected. ToggleEnabled sets the deselected color and drops focus when
 * the button is disabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using FMODUnity;
using Audio;

namespace StartBIOS
{
    public class TitleScreenButtonController : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerUpHandler, IPointerDownHandler, ISubmitHandler
    {
        [SerializeField] public Button button;

        [SerializeField] TMP_Text buttonTitle;
        [SerializeField] Color selectedColor;
        [SerializeField] Color deselectedColor;
        [SerializeField] EventReference selectionSFX;
        [SerializeField] MenuSelectionController parentSelectionMenu;


        /// <summary>
        /// Hover selects the button instead of only tinting it, so mouse and keyboard share one
        /// highlight through OnSelect.
        /// </summary>
        public void OnHover() {
            if (!button.interactable) {
                return;
            }
            EventSystem.current.SetSelectedGameObject(this.gameObject);
        }

        public void OnSelect(BaseEventData eventData)
        {
            buttonTitle.color = selectedColor;
            // Moving from Continue to New Game plays the sound; if PreserveUISelection reselects
            // Continue after a click, no sound plays because Continue is still the last selected
            // button.
            if (!parentSelectionMenu.IsInitialSelection && parentSelectionMenu.LastSelectedButton != gameObject) {
                AudioController.PlayOneShot(selectionSFX, 0.1f);
            }
            // The last selection is updated even when no sound plays, so the next comparison is
            // made against this button.
            parentSelectionMenu.UpdateLastSelectedButton(gameObject);
        }

        public void OnDeselect(BaseEventData eventData)
        {
            buttonTitle.color = deselectedColor;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            buttonTitle.color = deselectedColor;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            buttonTitle.color = deselectedColor;
        }

        public void OnSubmit(BaseEventData eventData)
        {
            buttonTitle.color = deselectedColor;
        }


        public void ToggleEnabled(bool isEnabled) {
            button.interactable = isEnabled;
            if (!isEnabled) {
                buttonTitle.color = deselectedColor;

                // Deselect if this button is currently selected
                if (EventSystem.current.currentSelectedGameObject == this.gameObject) {
                    EventSystem.current.SetSelectedGameObject(null);
                }
            }
        }
    }
}
