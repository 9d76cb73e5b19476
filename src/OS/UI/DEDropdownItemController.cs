using Event;
using SODefinitions.Themes;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace OS.UI
{
  /// <summary>
  /// Controller class representing a UI dropdown item
  /// </summary>
  public class DEDropdownItemController : Selectable, IThemeable, IDESubscriber<DEThemeEvent>
  {
    [Header("UI Referencees")]
    /// <summary>
    /// Reference to physical background box of dropdown item
    /// </summary>
    [SerializeField]
    private Image backgroundImage;

    /// <summary>
    /// Reference to text of dropdown item
    /// </summary>
    [SerializeField]
    private TMP_Text itemLabel;

    /// <summary>
    /// Reference to toggle, which was toggled on/off by the dropdown item
    /// </summary>
    [SerializeField]
    private Toggle itemToggle;

    private ThemeHandler themeHandler;
    /// <summary>
    /// currentTheme stays null until a theme event arrives. The hover and press handlers read it,
    /// so a theme must be applied before the first interaction.
    /// </summary>
    private DETheme currentTheme; protected override void Awake()
    {
      themeHandler = new ThemeHandler(this);
      themeHandler.Initialize();
    }

    public void ReceiveMessage(DEThemeEvent deEvent)
    {
      ApplyTheme(deEvent.DETheme);
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
      base.OnPointerEnter(eventData);
      backgroundImage.color = currentTheme.Tertiary;
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
      base.OnPointerExit(eventData);
      // Leaving the item resets to plain white rather than a theme colour.
      backgroundImage.color = Color.white;
    }
    public override void OnPointerDown(PointerEventData eventData)
    {
      base.OnPointerDown(eventData);
      backgroundImage.color = currentTheme.PrimaryActive;
      itemLabel.color = Color.white;
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
      base.OnPointerUp(eventData);
      // Release always resets the background to white and the label to black, even when the
      // pointer has left the item.
      backgroundImage.color = Color.white;
      itemLabel.color = Color.black;
      itemToggle.OnPointerClick(eventData); // weird but otherwise nothing will be selected
    }

    public void ApplyTheme(DETheme deTheme)
    {
      currentTheme = deTheme;
    }
  }
}
