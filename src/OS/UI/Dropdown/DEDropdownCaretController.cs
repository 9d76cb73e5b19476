using Event;
using SODefinitions.Themes;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace OS.UI.Dropdown
{
  /// <summary>
  /// Caret button beside a TMP dropdown. It forwards presses to the dropdown and swaps the border
  /// and background colours on hover, using the last theme it received.
  /// </summary>
  public class DEDropdownCaretController : Selectable, IThemeable, IDESubscriber<DEThemeEvent>
  {
    [Header("UI References")]
    /// <summary>
    /// Reference to selection button's background
    /// </summary>
    [SerializeField]
    private Image backgroundImage;
    /// <summary>
    /// Reference to selection caret
    /// </summary>
    [SerializeField]
    private Image caretImage;
    /// <summary>
    /// Reference to the border at the top of the selection button, which changes color after hover
    /// </summary>
    [SerializeField]
    private Image topBorderImage;
    /// <summary>
    /// Reference to the actual dropdown this caret is toggling
    /// </summary>
    [SerializeField]
    private TMP_Dropdown dropdown;

    [Header("Sprites")]
    [SerializeField] private Sprite downCarret;
    [SerializeField] private Sprite upCarret;

    private ThemeHandler themeHandler;
    // Added to store current theme from ThemeHandler
    private DETheme currentTheme;

    /// <summary>
    /// The hover handlers read currentTheme, and it stays unset until ApplyTheme runs, so a theme
    /// must be applied before the pointer first enters.
    /// </summary>
    protected override void Awake()
    {
      themeHandler = new ThemeHandler(this);
      themeHandler.Initialize();
    }

    /// <summary>
    /// Cleans up the theme handler when destroyed.
    /// </summary>
    protected override void OnDestroy()
    {
      themeHandler?.Cleanup();
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
      base.OnPointerEnter(eventData);
      // Hover swaps the resting colours: the border takes DefaultBg and the background takes
      // Tertiary. OnPointerExit and ApplyTheme restore the resting pair.
      topBorderImage.color = currentTheme.DefaultBg;
      backgroundImage.color = currentTheme.Tertiary;
    }
    public override void OnPointerExit(PointerEventData eventData)
    {
      base.OnPointerExit(eventData);
      topBorderImage.color = currentTheme.Tertiary;
      backgroundImage.color = currentTheme.DefaultBg;
    }


    public override void OnPointerDown(PointerEventData eventData)
    {
      base.OnPointerDown(eventData);
      // The press is forwarded to the dropdown as a click, so the list opens on press rather than
      // on release.
      dropdown.OnPointerClick(eventData);
    }

    #region IThemeable 
    /// <summary>
    /// Receives and processes theme change messages.
    /// </summary>
    /// <param name="deEvent">The theme event containing the new theme information.</param>
    public void ReceiveMessage(DEThemeEvent deEvent)
    {
      ApplyTheme(deEvent.DETheme);
    }

    /// <summary>
    /// Applies the specified theme to dropdown's UI elements.
    /// </summary>
    public void ApplyTheme(DETheme deTheme)
    {
      // Stored so the hover handlers can recolour without waiting for another theme event.
      currentTheme = deTheme;
      topBorderImage.color = deTheme.Tertiary;
      backgroundImage.color = deTheme.DefaultBg;
    }
    #endregion
  }
}
