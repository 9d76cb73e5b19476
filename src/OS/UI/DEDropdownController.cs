using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections.Generic;
using Event;
using SODefinitions.Themes;
using UnityEngine.Serialization;


namespace OS.UI
{
  /// <summary>
  /// Controls the behavior and appearance of the dropdown component itself.
  /// Should be attached where the TMP_Dropdown component is located.
  /// </summary>
  public class DEDropdownController : MonoBehaviour, IThemeable, IDESubscriber<DEThemeEvent>
  {
    private event Action<int, string> OnValueChanged;

    [Header("UI References")]
    /// <summary>
    /// Reference to the Image component for the selected item's background
    /// </summary>
    [SerializeField]
    private Image dropdownSelectionImage;

    /// <summary>
    /// Reference to the actual TMP dropdown component
    /// </summary>
    [SerializeField]
    public TMP_Dropdown tmpDropdown;

    /// <summary>
    /// Reference to the TMP text containing the selected dropdown item
    /// </summary>
    [SerializeField]
    private TMP_Text selectedLabel;

    /// <summary>
    /// Reference to the Image component for the dropdown's main border
    /// </summary>
    [SerializeField]
    private Image bottomBorderImage;

    /// <summary>
    /// Reference to the Image component for the viewport's bottom border
    /// </summary>
    [SerializeField]
    private Image viewportBottomBorderImage;

    /// <summary>
    /// Reference to the Image component for the selection button's top border
    /// </summary>
    [SerializeField]
    private Image selectionButtonTopBorderImage;

    /// <summary>
    /// Reference to the Image component for the selection button's background
    /// </summary>
    [SerializeField]
    private Image buttonBackgroundImage;

    /// <summary>
    /// Reference to the Image component of the caret
    /// </summary>
    [SerializeField]
    private Image caretImage;

    [Header("Image References")]
    /// <summary>
    /// Sprite for dropdown caret when dropdown is closed
    /// </summary>
    [SerializeField]
    [FormerlySerializedAs("downCarret")]
    private Sprite downCaret;

    /// <summary>
    /// Sprite for dropdown caret when dropdown is open
    /// </summary>
    [SerializeField]
    [FormerlySerializedAs("upCarret")]
    private Sprite upCaret;


    private Action<int, string> setCallback;
    private DETheme currentTheme;
    private ThemeHandler themeHandler;
    private bool hasStateChanged = false; private bool previousDropdownState;

    private void Awake()
    {
      // Added in Awake and removed only in OnDestroy, so value changes keep arriving across
      // disable and enable.
      tmpDropdown.onValueChanged.AddListener(HandleValueChanged);
      themeHandler = new ThemeHandler(this);
      themeHandler.Initialize();
    }

    private void OnDestroy()
    {
      tmpDropdown.onValueChanged.RemoveAllListeners();
      themeHandler.Cleanup();
    }

    private void OnDisable()
    {      // Unsubscribe from events when this component is disabled
      // Removes only the callback from the latest SetOnValueChangedListener call. Re-enabling does
      // not re-add it, so callers must register again after an enable.
      OnValueChanged -= setCallback;
    }

    /// <summary>
    /// Initialize the dropdown with a list of options
    /// </summary>
    public void InitializeDropdown(List<string> options, int defaultIndex = 0)
    {
      tmpDropdown.ClearOptions();
      tmpDropdown.AddOptions(options);
      // The value setter raises onValueChanged only when the index differs from the current one.
      // Initialization can therefore run HandleValueChanged and the listener.
      tmpDropdown.value = defaultIndex;
      // Keeps the caption in step when the assignment above raised no change.
      tmpDropdown.RefreshShownValue();
    }

    private void HandleValueChanged(int index)
    {
      // selectedLabel is updated by hand from the option text before listeners run.
      var selectedOption = tmpDropdown.options[index].text;
      selectedLabel.text = selectedOption;

      OnValueChanged?.Invoke(index, selectedOption);
    }

    /// <summary>
    /// Updates caret image after being either open or closed
    /// </summary>
    public void SetCaretImage(bool isOpening)
    {
      caretImage.sprite = isOpening ? upCaret : downCaret;
    }

    /// <summary>
    /// Set the callback for when the dropdown value changes
    /// </summary>
    public void SetOnValueChangedListener(Action<int, string> callback)
    {
      // Each call adds another subscription, but only the latest callback is kept for removal in
      // OnDisable.
      setCallback = callback;
      // Subscribe the callback directly to our event
      OnValueChanged += setCallback;
    }

    public void ReceiveMessage(DEThemeEvent deEvent)
    {
      ApplyTheme(deEvent.DETheme);
    }

    /// <inheritdoc/>
    public void ApplyTheme(DETheme deTheme)
    {
      // Only the two bottom borders follow the theme. The other images keep their editor colours.
      bottomBorderImage.color = deTheme.Tertiary;
      viewportBottomBorderImage.color = deTheme.Tertiary;
    }

    /// <summary>
    /// Get the currently selected option
    /// </summary>
    public string GetSelectedOption()
    {
      // Throws when there are no options, since value 0 has no entry.
      return tmpDropdown.options[tmpDropdown.value].text;
    }

    /// <summary>
    /// Get the index of the currently selected option
    /// </summary>
    public int GetSelectedIndex()
    {
      return tmpDropdown.value;
    }

    /// <summary>
    /// Set the selected option by index
    /// </summary>
    public void SetSelectedIndex(int index)
    {
      // Assigning a different index raises HandleValueChanged and the listener, like a user
      // selection.
      tmpDropdown.value = index;
    }
  }
}
