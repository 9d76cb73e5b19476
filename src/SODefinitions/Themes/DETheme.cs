/*
 * DETheme is a colour palette and two sprites stored as an asset and exposed read-only.
 * ThemeHandler connects one IThemeable to theme changes: Initialize registers it with
 * DEThemeObserver and applies the current theme at once, and Cleanup unregisters it, so each
 * Initialize needs a matching Cleanup to remove the subscription.
 */
using Event;
using UnityEngine;

namespace SODefinitions.Themes
{
    [CreateAssetMenu(fileName = "DETheme", menuName = "DEThemeId/DETheme", order = 1)]
    public class DETheme : ScriptableObject
    {
        [SerializeField] private Color defaultBG;
        [SerializeField] private Color primaryActive;
        [SerializeField] private Color primaryHover;
        [SerializeField] private Color primaryDisabled;
        [SerializeField] private Color secondaryHover;
        [SerializeField] private Color secondarySeparator;
        [SerializeField] private Color secondaryInactive;
        [SerializeField] private Color tertiary;
        [SerializeField] private Color disabledColor;
        [SerializeField] private Color accent;

        [SerializeField] private Sprite selectedSprite;
        [SerializeField] private Sprite dragSprite;

        public Color DefaultBg => defaultBG;
        public Color PrimaryActive => primaryActive;
        public Color PrimaryDisabled => primaryDisabled;
        public Color PrimaryHover => primaryHover;
        public Color SecondaryHover => secondaryHover;
        public Color SecondaryInactive => secondaryInactive;
        public Color SecondarySeparator => secondarySeparator;
        public Color Tertiary => tertiary;
        public Color DisabledColor => disabledColor;
        public Color Accent => accent;
        public Sprite SelectedSprite => selectedSprite;
        public Sprite DragSprite => dragSprite;
    }
    public class ThemeHandler
    {
        private readonly IThemeable themeable;
        
        public ThemeHandler(IThemeable themeable)
        {
            this.themeable = themeable;
        }
        
        public void Initialize()
        {
            // Subscription happens before the current theme is read, so the themeable stays
            // registered for later changes even when no theme is applied here.
            DEThemeObserver.Instance.AddSubscriber(themeable);
            // If no theme manager exists or it returns no theme, nothing is applied during
            // Initialize.
            var theme = OS.Themes.DEThemeManager.Instance?.GetTheme();
            if (theme != null)
            {
                themeable.ApplyTheme(theme);
            }
        }
        
        public void Cleanup()
        {
            DEThemeObserver.Instance.DeleteSubscriber(themeable);
        }
    }
}
