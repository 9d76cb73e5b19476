/*
 * Colors a window button's background with the theme's DefaultBg each time a DEThemeEvent arrives,
 * and skips this when no background image is assigned.
 */
using Event;
using SODefinitions.Themes;
using UnityEngine;
using UnityEngine.UI;

namespace OS.UI
{
  public class DEWindowButtonController : MonoBehaviour, IThemeable, IDESubscriber<DEThemeEvent>
  {
    [SerializeField]
    private Image backgroundImage;
    [SerializeField]
    private Image borderImage;

    public void ReceiveMessage(DEThemeEvent deEvent)
    {
      ApplyTheme(deEvent.DETheme);
    }

    public void ApplyTheme(DETheme deTheme)
    {
      if (backgroundImage) backgroundImage.color = deTheme.DefaultBg;
    }
  }
}
