/*
 * Colors a button's text label from the pointer state and the button's interactable flag. The
 * pointer handlers only set hover and press flags. Update re-applies the color every frame, so a
 * change to the button's interactable state shows up without any call to this component.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Program.Tower.UI
{
    public class TowerTextButtonController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField] private TMP_Text buttonText;
        [SerializeField] private Color normalColor;
        [SerializeField] private Color hoverColor;
        [SerializeField] private Color pressedColor;
        [SerializeField] private Color disabledColor;
        [SerializeField] private Button button;

        private bool isHovered;
        private bool isPressed;

        private void Update()
        {
            UpdateTextColor();
        }

        /// <summary>
        /// The first matching case wins: disabled, then pressed, then hovered, then normal. With no
        /// Button assigned, the disabled check is skipped and the pointer flags decide the color.
        /// </summary>
        private void UpdateTextColor()
        {
            if (button && !button.interactable)
            {
                buttonText.color = disabledColor;
                return;
            }

            if (isPressed)
            {
                buttonText.color = pressedColor;
                return;
            }

            if (isHovered)
            {
                buttonText.color = hoverColor;
                return;
            }

            buttonText.color = normalColor;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Enter and down are ignored on a missing or disabled button, while exit and up always
            // clear their flags, so a flag cannot stay set once the pointer leaves or is released.
            if (button == null || !button.interactable)
                return;

            isHovered = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            isHovered = false;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (button == null || !button.interactable)
                return;

            isPressed = true;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            isPressed = false;
        }
    }
}
