/*
 * Tints a language picker button's label in response to UI events. It uses the selected color on
 * hover or selection, and the deselected color on hover exit, deselection, pointer press or
 * release, and submit. Unlike the title screen button, it plays no sound and does not report to a
 * parent menu.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using FMODUnity;
using Audio;

namespace StartBIOS
{
    public class LanguagePickerButtonController : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerUpHandler, IPointerDownHandler, ISubmitHandler
    {
        public Button button;

        [SerializeField] TMP_Text buttonTitle;
        [SerializeField] Color selectedColor;
        [SerializeField] Color deselectedColor;
        [SerializeField] EventReference selectionSFX;
        [SerializeField] MenuSelectionController parentSelectionMenu;


        /// <summary>
        /// OnHover and OnExitHover are not part of the implemented handler interfaces, so hover
        /// reaches them only through an outside call.
        /// </summary>
        public void OnHover()
        {
            buttonTitle.color = selectedColor;
        }

        public void OnExitHover()
        {
            buttonTitle.color = deselectedColor;
        }

        public void OnSelect(BaseEventData eventData)
        {
            buttonTitle.color = selectedColor;
        }

        public void OnDeselect(BaseEventData eventData)
        {
            buttonTitle.color = deselectedColor;
        }

        /// <summary>
        /// Pressing, releasing or submitting resets the label to the deselected color even while
        /// the button stays selected.
        /// </summary>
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
    }
}
