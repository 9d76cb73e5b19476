/*
 * Defines a style-sheet asset that holds default, hover and selected colors for a button's
 * background, text and two borders, plus a button component that applies them. Setup picks the
 * style sheet for the button's state. After that, select and deselect, whether from the event
 * system or from pointer calls, repaint the button. A click plays a state-dependent sound and runs
 * the click action once until the next setup. Selecting a Default-state button raises a static
 * event.
 */
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Program.Mall.UI
{
    using System;
    using System.Collections.Generic;
    using Audio;

    [CreateAssetMenu(fileName = "NextRoomsUIButtonStyleSheet", menuName = "DesktopExplorer/UI/NextRoomsUIButtonStyleSheet")]
    public class NextRoomsUIButtonStyleSheet : ScriptableObject
    {
        [SerializeField]
        public Color defaultColor;

        [SerializeField]
        public Color defaultTextColor;

        [SerializeField]
        public Color upperBorderDefaultColor;

        [SerializeField]
        public Color lowerBorderDefaultColor;

        [SerializeField]
        public Color hoverColor;

        [SerializeField]
        public Color hoverTextColor;

        [SerializeField]
        public Color upperBorderHoverColor;

        [SerializeField]
        public Color lowerBorderHoverColor;

        [SerializeField]
        public Color selectedColor;

        [SerializeField]
        public Color selectedTextColor;

        [SerializeField]
        public Color upperBorderSelectedColor;

        [SerializeField]
        public Color lowerBorderSelectedColor;
    }

    public class NextRoomsUIButtonController : SerializedMonoBehaviour, ISelectHandler, IDeselectHandler
    {
        /// <summary>
        /// Static, so one subscription hears about every button. It is raised on each OnSelect of a
        /// Default-state button, whether that comes from the event system or from pointer calls.
        /// </summary>
        public static event Action<NextRoomsUIButtonController> InteractButtonSelected;

        [SerializeField]
        private Image backgroundImage;

        [SerializeField]
        private Image topBorderImage;

        [SerializeField]
        private Image lowerBorderImage;

        [SerializeField]
        private Image interactImage;

        [SerializeField]
        private TMP_Text escapeLabel;

        [SerializeField]
        private TMP_Text nextRoomsButtonText;

        /// <summary>
        /// Must contain every state a button is set up with, or the indexer in setup throws
        /// KeyNotFoundException. Odin serializes it because Unity cannot serialize dictionaries.
        /// </summary>
        [OdinSerialize]
        private Dictionary<NextRoomsUIBUttonState, NextRoomsUIButtonStyleSheet> buttonStyleSheets;

        private Action clickAction;

        public NextRoomsUIBUttonState ButtonState { get; private set; }

        /// <summary>
        /// Null until SetupNextRoomsButton runs, and OnSelect and OnDeselect both read it, so setup
        /// must come first.
        /// </summary>
        private NextRoomsUIButtonStyleSheet styleSheet;

        /// <summary>
        /// Latches after the first click, so further pointer downs do nothing until setup resets
        /// it.
        /// </summary>
        private bool hasFired = false;
        
        public void SetupNextRoomsButton(NextRoomsUIBUttonState buttonState, string buttonText, Action clickAction,
            bool isSelected = false)
        {
            hasFired = false;
            
            nextRoomsButtonText.text = buttonText;
            this.clickAction = clickAction;
            ButtonState = buttonState;
            styleSheet = buttonStyleSheets[ButtonState];

            // Selecting through the event system reaches OnSelect via ISelectHandler. The other
            // branch paints the default colors directly.
            if (isSelected)
            {
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
            else
            {
                OnDeselect(null);
            }

            interactImage.gameObject.SetActive(false);

            // The escape label appears only for the Leave state.
            escapeLabel.gameObject.SetActive(buttonState == NextRoomsUIBUttonState.Leave);
        }

        public void OnPointerEnter()
        {
            EventSystem.current.SetSelectedGameObject(gameObject);
            // Called directly as well, because the event system sends no new select when this
            // object is already selected.
            OnSelect(null);
        }

        public void OnPointerExit()
        {
            OnDeselect(null);
        }

        public void OnPointerDown()
        {
            if (hasFired)
            {
                return;
            }
            
            OnSelect(null);

            if (ButtonState == NextRoomsUIBUttonState.Leave)
            {
                AudioController.PlayOneShot(FMODEvents.Instance.nr_conversationLeaveButtonClick, 0.1f);
            }
            else
            {
                AudioController.PlayOneShot(FMODEvents.Instance.nr_conversationButtonClick, 0.1f);
            }

            // Set before the action runs, so an action that re-enters OnPointerDown is ignored.
            hasFired = true;
            clickAction?.Invoke();
        }

        public void OnSelect(BaseEventData eventData)
        {
            nextRoomsButtonText.color = styleSheet.selectedTextColor;
            escapeLabel.color = styleSheet.selectedTextColor;
            backgroundImage.color = styleSheet.selectedColor;
            lowerBorderImage.color = styleSheet.lowerBorderSelectedColor;
            topBorderImage.color = styleSheet.upperBorderSelectedColor;

            if (ButtonState == NextRoomsUIBUttonState.Default)
            {
                InteractButtonSelected?.Invoke(this);
            }
        }

        public void OnDeselect(BaseEventData eventData)
        {
            // Restores the default colors. The style sheet's hover colors are not used by this
            // component.
            nextRoomsButtonText.color = styleSheet.defaultTextColor;
            backgroundImage.color = styleSheet.defaultColor;
            lowerBorderImage.color = styleSheet.lowerBorderDefaultColor;
            topBorderImage.color = styleSheet.upperBorderDefaultColor;
            escapeLabel.color = styleSheet.defaultTextColor;
        }

        public void SetInteractIndicatorVisible(bool isVisible)
        {
            // The indicator appears only for Default-state buttons, whatever isVisible says.
            interactImage.gameObject.SetActive(isVisible && ButtonState == NextRoomsUIBUttonState.Default);
        }
    }
}
