/*
 * Drives one row of the BIOS settings menu. The row either cycles left and right through a list of
 * strings or, when marked as a volume picker, steps a level from 0 to 100 percent in tens and
 * sizes a bar to match. Selection, from the EventSystem or from pointer hover, recolors the row,
 * hooks the adjust-left and adjust-right input actions and shows the arrow buttons; deselection
 * undoes this. Changes are reported through OnOptionChanged with the new index and text, or
 * through OnVolumeChanged with a value from 0 to 1.
 */
using Audio;
using Cysharp.Threading.Tasks;
using DEInput;
using Localization;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Utils;
using FMODUnity;
using System.Collections.Generic;
using System;
using StartBIOS.BIOSSettings;

namespace StartBIOS.BIOSSettings
{
    public class SettingSelectorController : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler
    {
        #region Fields

        [Header("UI Components")]
        [SerializeField]
        private TMP_Text displayText; // Component to show the current value, changing text inside band
        [SerializeField]
        private Button settingButton; // button component
        [SerializeField]
        private TMP_Text settingTitleText; // The text to the left of each option band
        [SerializeField]
        private SettingSelectorAdjustButtonController leftButton; // Button to cycle options left
        [SerializeField]
        private SettingSelectorAdjustButtonController rightButton; // Button to cycle options right
        [Header("Colors")]
        [SerializeField]
        private Color selectedColor;
        [SerializeField]
        private Color deselectedColor;

        [Header("Options")]
        [SerializeField]
        private List<string> options = new List<string>();
        [SerializeField]
        private EventReference selectionSFX;

        /// <summary>
        /// Read-only and true, so stepping past either end of the list wraps to the other end.
        /// </summary>
        private readonly bool wrapAround = true;

        private PlayerControls controls;
        [SerializeField]
        private MenuSelectionController parentSelectionMenu; // set this to the menu that is parenting this
        [SerializeField]
        private bool keepSelectorButtonsEnabled; // no matter if this is selected or not, keep these buttons active, e.g. login screen
        [SerializeField]
        private bool disableSelectorOptionColorChange;

        [SerializeField]
        private BIOSSettingCategoryContainerController categoryContainer;

        [SerializeField]
        private bool isVolumePicker;
        [SerializeField]
        private TMP_Text volumeText;
        [SerializeField]
        private Image frameImage;
        [SerializeField]
        private Image volumeIndicatorImage;
        /// <summary>
        /// Current volume as a whole percent, kept on multiples of 10 between 0 and 100.
        /// </summary>
        private int volumeLevel = 0;
        [FormerlySerializedAs("volumeLevel")] [SerializeField]
        private RectTransform volumeLevelRectTransform;

        [SerializeField]
        private LocalizedFontApplier fontApplier;

        // event to notify when the value changes
        public Action<int, string> OnOptionChanged;
        /// <summary>
        /// This event and OnOptionChanged above fire only from NavigateLeft and NavigateRight; the
        /// setters and initializers change values silently. This one carries the level as a
        /// fraction, for example 0.4 for 40 percent.
        /// </summary>
        public Action<float> OnVolumeChanged;

        private readonly int startingIndex = 0;
        #endregion

        #region Properties
        /// <summary>
        /// Set on pointer enter and cleared on exit or deselect. It lets OnDeselect keep the
        /// highlight when a click on empty space clears the selection while the pointer is still
        /// over the row.
        /// </summary>
        private bool isPointerInside;

        // Get the current selected option and index
        private int CurrentIndex { get; set; }
        /// <summary>
        /// Empty string when no options are set, so this never indexes an empty list.
        /// </summary>
        private string CurrentOption => options.Count > 0 ? options[CurrentIndex] : "";
        #endregion
        #region Events

        private void OnEnable()
        {
            // Fetched here because the input handlers attached in SetSelected and removed in
            // SetDeselected and OnDisable all go through this reference.
            controls = InputController.Instance.PlayerControls;
        }

        #endregion

        #region Public Methods

        public void InitializeOptions(List<string> newOptions, int newStartingIndex = 0)
        {
            // Copies the list, so later changes to the caller's list do not affect this row.
            options = new List<string>(newOptions);
            // Out-of-range start indexes are clamped; for example, 7 with three options becomes 2.
            CurrentIndex = Mathf.Clamp(newStartingIndex, 0, options.Count - 1);

            // With no options the index has no meaning; UpdateDisplay and CurrentOption both check
            // the count before reading it.
            if (options.Count == 0)
            {
                Debug.LogWarning($"StringOptionNavigator on {gameObject.name} has no options!");
                CurrentIndex = Mathf.Clamp(startingIndex, 0, options.Count - 1);
            }

            // Updates the text only; OnOptionChanged is not raised here.
            UpdateDisplay();
        }

        public async UniTask InitializeAsBoolean()
        {
            var onString = await LocalizationUtils.GetLocalizedOSString("BIOS_Setting_On");
            var offString = await LocalizationUtils.GetLocalizedOSString("BIOS_Setting_Off");

            // Off sits at index 0 and On at index 1, and the row starts on Off.
            var boolStrings = new List<string> { offString, onString };
            InitializeOptions(boolStrings);
        }

        public void SetCurrentIndex(int index)
        {
            // Out-of-range indexes are ignored and leave the current index and text as they were.
            if (index < 0 || index >= options.Count)
                return;

            CurrentIndex = index;
            UpdateDisplay();
        }

        public void SetCurrentVolumeValue(float value)
        {
            if (!isVolumePicker)
            {
                Debug.LogError("Setting volume for non volume picker controller!!");
                return;
            }

            // Snap to the nearest 10%
            var rounded = Mathf.RoundToInt(value * 100f);
            // Rounds to a whole percent first, then to tens. For example, 0.47 becomes 47, then
            // 4.7 rounds to 5, giving 50, shown as 50% with a bar 192 units wide.
            volumeLevel = Mathf.Clamp(Mathf.RoundToInt((float)rounded / 10) * 10, 0, 100);

            volumeText.text = $"{volumeLevel}%";
            volumeLevelRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, MapVolumeToWidth(volumeLevel / 100f));
        }

        public void ReLocalizeLanguagePickerFont(Locale overrideLocale)
        {
            if (!fontApplier)
            {
                Debug.LogError("calling ReLocalize and no localize font applier found - fix");
                return;
            }

            fontApplier.ForceLoadAndApplyFont(overrideLocale);
        }

        #endregion

        #region Private Methods

        private float MapVolumeToWidth(float vol)
        {
            // Maps 0 to 1 onto a bar width of 0 to 384, clamping values outside that range.
            return Mathf.Clamp01(vol) * 384f;
        }

        private void NavigateLeftKeypress(InputAction.CallbackContext context)
        {
            NavigateLeft();
        }

        private void NavigateRightKeypress(InputAction.CallbackContext context)
        {
            NavigateRight();
        }

        /// <summary>
        /// Public so it can be called directly; the adjust-left input action reaches it through
        /// NavigateLeftKeypress while the row is selected.
        /// </summary>
        public void NavigateLeft()
        {
            // special case for volume setter?
            if (isVolumePicker)
            {
                // Steps down by ten with a floor of 0. At 0 the level stays 0, but the event,
                // button update and sound still run.
                volumeLevel = Mathf.Clamp(volumeLevel - 10, 0, 100);
                // Goes back through SetCurrentVolumeValue so the label and bar width follow the
                // new level.
                SetCurrentVolumeValue(volumeLevel / 100f);
                OnVolumeChanged?.Invoke(volumeLevel / 100f);
            }
            else
            {
                // With zero or one option there is nothing to cycle, and the early return also
                // skips the button update and sound below.
                if (options.Count <= 1)
                    return;

                if (CurrentIndex > 0)
                {
                    CurrentIndex--;
                }
                else if (wrapAround)
                {
                    // Wraps from the first option to the last; for example, index 0 of four goes
                    // to 3.
                    CurrentIndex = options.Count - 1;
                }

                UpdateDisplay();
                OnOptionChanged?.Invoke(CurrentIndex, CurrentOption);
            }
            
            
            UpdateButtonStates();

            AudioController.PlayOneShot(FMODEvents.Instance.biosSettingAdjustLeft, 0.1f);
        }

        public void NavigateRight()
        {
            if (isVolumePicker)
            {
                // Steps up by ten with a ceiling of 100; at 100 the event and sound still run.
                volumeLevel = Mathf.Clamp(volumeLevel + 10, 0, 100);
                SetCurrentVolumeValue(volumeLevel / 100f);
                OnVolumeChanged?.Invoke(volumeLevel / 100f);
            }
            else
            {
                if (options.Count <= 1)
                    return;

                if (CurrentIndex < options.Count - 1)
                {
                    CurrentIndex++;
                }
                else if (wrapAround)
                {
                    // Wraps from the last option back to the first.
                    CurrentIndex = 0;
                }

                UpdateDisplay();
                OnOptionChanged?.Invoke(CurrentIndex, CurrentOption);
            }

            UpdateButtonStates();

            AudioController.PlayOneShot(FMODEvents.Instance.biosSettingAdjustRight, 0.1f);
        }

        private void UpdateDisplay()
        {
            // displayText may be unassigned; then only the index changes.
            if (displayText && options.Count > 0)
            {
                displayText.text = options[CurrentIndex];
            }
        }

        private void UpdateButtonStates()
        {
            // Show buttons BOTH ways when this is a volume picker
            if (isVolumePicker)
            {
                leftButton.gameObject.SetActive(true);
                rightButton.gameObject.SetActive(true);
                return;
            }

            // Enable/disable left button based on current index
            if (!wrapAround)
            {
                if (leftButton)
                {
                    leftButton.gameObject.SetActive(CurrentIndex > 0);
                }

                if (rightButton)
                {
                    rightButton.gameObject.SetActive(CurrentIndex < options.Count - 1);
                }
            }
            else
            {
                // With wrapping, both arrows show whenever there is more than one option.
                if (leftButton)
                {
                    leftButton.gameObject.SetActive(options.Count > 1);
                }

                if (rightButton)
                {
                    rightButton.gameObject.SetActive(options.Count > 1);
                }
            }
        }
        #endregion

        /// <summary>
        /// Removes the input handlers so a disabled row stops reacting to the adjust keys.
        /// </summary>
        void OnDisable()
        {
            controls.SettingAdjust.AdjustLeft.performed -= NavigateLeftKeypress;
            controls.SettingAdjust.AdjustRight.performed -= NavigateRightKeypress;            
        }

        public void OnSelect(BaseEventData eventData)
        {
            SetSelected();
        }

        private void SetSelected()
        {
            if (settingTitleText)
            {
                settingTitleText.color = selectedColor;
            }

            // Rows with disableSelectorOptionColorChange keep their value text color.
            if (!disableSelectorOptionColorChange)
            {
                displayText.color = selectedColor;
            }

            if (volumeText)
            {
                volumeText.color = selectedColor;
            }

            if (frameImage)
            {
                frameImage.color = selectedColor;
            }

            if (volumeIndicatorImage)
            {
                volumeIndicatorImage.color = selectedColor;
            }

            if (categoryContainer)
            {
                categoryContainer.SetSelectedContainer();
            }

            // Removes before adding, so selecting the same row again never registers the handlers
            // twice, which would step twice per keypress.
            controls.SettingAdjust.AdjustLeft.performed -= NavigateLeftKeypress;
            controls.SettingAdjust.AdjustRight.performed -= NavigateRightKeypress;

            controls.SettingAdjust.AdjustLeft.performed += NavigateLeftKeypress;
            controls.SettingAdjust.AdjustRight.performed += NavigateRightKeypress;

            // The sound plays only outside the menu's first automatic selection and only when
            // focus arrives from another button. This check must run before
            // UpdateLastSelectedButton, which would otherwise already list this row as the last
            // one.
            if (parentSelectionMenu && !parentSelectionMenu.IsInitialSelection && parentSelectionMenu.LastSelectedButton != gameObject)
            {
                AudioController.PlayOneShot(selectionSFX, 0.1f);
            }

            if (parentSelectionMenu)
            {
                parentSelectionMenu.UpdateLastSelectedButton(gameObject);
            }

            // Shows the arrow buttons that fit this row's current state.
            UpdateButtonStates();
        }

        public void OnDeselect(BaseEventData eventData)
        {
            // When a click on empty space clears the selection while the pointer is still over
            // this row, the row stays highlighted.
            if (isPointerInside && EventSystem.current.currentSelectedGameObject == null)
            {
                return;
            }

            isPointerInside = false;
            SetDeselected();
        }

        private void SetDeselected()
        {
            controls.SettingAdjust.AdjustLeft.performed -= NavigateLeftKeypress;
            controls.SettingAdjust.AdjustRight.performed -= NavigateRightKeypress;

            // Rows flagged keepSelectorButtonsEnabled leave their arrows visible after
            // deselection.
            if (!keepSelectorButtonsEnabled)
            {
                if (leftButton)
                {
                    leftButton.gameObject.SetActive(false);
                }

                if (rightButton)
                {
                    rightButton.gameObject.SetActive(false);
                }
            }

            if (settingTitleText)
            {
                settingTitleText.color = deselectedColor;
            }

            if (!disableSelectorOptionColorChange)
            {
                displayText.color = deselectedColor;
            }

            if (volumeText)
            {
                volumeText.color = deselectedColor;
            }

            if (frameImage)
            {
                frameImage.color = deselectedColor;
            }

            if (volumeIndicatorImage)
            {
                volumeIndicatorImage.color = deselectedColor;
            }
        }

        public void OnHover()
        {
            // dont perform this if button is NOT interactable
            if (!settingButton.interactable)
                return;


            // Selecting through the EventSystem leads to OnSelect and so to SetSelected.
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            isPointerInside = true;

            // gives us nice edge case detection to ensure we arent hovering over another UI element at the time
            var selected = EventSystem.current.currentSelectedGameObject;


            // If another object holds the selection, moving it here makes the EventSystem send the
            // deselect and select events, so SetSelected runs through OnSelect.
            if (selected && selected != gameObject)
            {
                EventSystem.current.SetSelectedGameObject(gameObject);
                return;
            }

            // When nothing is selected, or this row already is, no select event would come, so the
            // highlight is applied directly.
            SetSelected();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // prevent flicker when hovering between children inside this object
            if (RectTransformUtility.RectangleContainsScreenPoint(
                (RectTransform)transform,
                eventData.position,
                eventData.enterEventCamera))
            {
                return;
            }

            // Reached only when the pointer has really left the row's rectangle.
            isPointerInside = false;
            SetDeselected();
        }
    }
}
