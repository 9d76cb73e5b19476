/*
 * Colors a settings button's label by EventSystem selection and plays a quiet navigation sound
 * each time the button gains selection. Hovering highlights the button's category container, then
 * moves the EventSystem selection to this button, so hover and keyboard navigation go through the
 * same select path.
 */
using Audio;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace StartBIOS.BIOSSettings
{
    public class SettingButtonController : MonoBehaviour, ISelectHandler, IDeselectHandler
    {
        [SerializeField] private BIOSSettingCategoryContainerController categoryContainer;
        [SerializeField] private TMP_Text buttonText;
        [SerializeField] private Color selectedColor;
        [SerializeField] private Color unselectedColor;

        public void OnSelect(BaseEventData eventData)
        {
            AudioController.PlayOneShot(FMODEvents.Instance.biosNavigationUp, 0.100f);
            buttonText.color = selectedColor;
        }

        public void OnDeselect(BaseEventData eventData)
        {
            buttonText.color = unselectedColor;
        }

        public void OnHover()
        {
            // Unity's object bool check skips buttons that have no container assigned.
            if (categoryContainer) categoryContainer.SetSelectedContainer();
            EventSystem.current.SetSelectedGameObject(gameObject);
            // Set directly as well, because SetSelectedGameObject raises no select event when this
            // button is already the selected object.
            buttonText.color = selectedColor;
        }

        public void OnExitHover()
        {
        }
    }
}
