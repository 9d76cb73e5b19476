/*
 * Configures one toolbar button. SetupToolbarButton stores the action type, sets the icon and the
 * highlighted, pressed and disabled sprites, routes clicks to an event and applies a theme. Mini
 * buttons also swap their icon by interactable state and take the theme's background color.
 * Non-mini buttons skip both. Later theme changes arrive as events through a ThemeHandler that
 * Awake creates and OnDestroy cleans up.
 */
using System;
using Event;
using SODefinitions.Themes;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Windows
{
    public class ToolbarButtonController : MonoBehaviour, IThemeable, IDESubscriber<DEThemeEvent>
    {
        [SerializeField] private Image buttonImage;
        [SerializeField] private Image icon;
        [SerializeField] public Button button;
        /// <summary>
        /// Controls both the state-dependent icon swap and the theme tint.
        /// </summary>
        [SerializeField] bool isMini;
        [SerializeField] private Sprite backMiniEnabled;
        [SerializeField] private Sprite backMiniDisabled;
        [SerializeField] private Sprite forwardMiniEnabled;
        [SerializeField] private Sprite forwardMiniDisabled;
        [SerializeField] private Sprite wbSrfRefresh;
        [SerializeField] private Sprite wbSrfFavorite;
        [SerializeField] private Sprite wbSrfSnapshot;
        [SerializeField] private Sprite wbSrfDownloads;
        
        private ThemeHandler themeHandler;

        /// <summary>
        /// Public, so it can be set from outside. SetupToolbarButton overwrites it, and the sprite
        /// lookup reads it.
        /// </summary>
        public ToolbarActionType type;

        private void Awake()
        {
            themeHandler = new ThemeHandler(this);
            themeHandler.Initialize();
        }

        private void OnDestroy()
        {
            themeHandler.Cleanup();
        }

        public void OnButtonInteractable(bool isInteractable)
        {
            // For types that map to null, this clears the icon. Only Back and Forward pick a
            // different sprite for each state.
            if(isMini) icon.sprite = GetSpriteForButtonWithState(isInteractable);
        }

        public void SetIsInteractable(bool isInteractable)
        {
            // Changes only interactability. The mini icon updates only when OnButtonInteractable
            // is also called.
            button.interactable = isInteractable;
        }

        private Sprite GetSpriteForButtonWithState(bool isEnabled)
        {
            // A ToolbarActionType value not listed here throws, so a new enum value needs a case
            // here.
            return type switch
            {
                ToolbarActionType.Properties => null,
                ToolbarActionType.Empty => null,
                ToolbarActionType.Back => isEnabled ? backMiniEnabled : backMiniDisabled,
                ToolbarActionType.Forward => isEnabled ? forwardMiniEnabled : forwardMiniDisabled,
                ToolbarActionType.Refresh => wbSrfRefresh,
                ToolbarActionType.Restore => null,
                ToolbarActionType.Up => null,
                ToolbarActionType.AddressBar => null,
                ToolbarActionType.WbSrfFavorite => wbSrfFavorite,
                ToolbarActionType.WbSrfSnapshots => wbSrfSnapshot,
                ToolbarActionType.WbSrfDownloads => wbSrfDownloads,
                _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
            };
        }
        
        public void SetupToolbarButton(ToolbarSpriteStates spriteStates, UnityEvent action, ToolbarActionType toolbarActionType, DETheme theme)
        {
            type = toolbarActionType;
            icon.sprite = spriteStates.sprite;
            var spriteState = new SpriteState
            {
                highlightedSprite = spriteStates.highlightedSprite,
                pressedSprite = spriteStates.pressedSprite,
                selectedSprite = spriteStates.sprite,
                disabledSprite = spriteStates.disabledSprite,
            };
            button.spriteState = spriteState;
            // Listeners accumulate if setup is called more than once on the same button.
            button.onClick.AddListener(action.Invoke);
            // Applies the passed theme right away, without waiting for a theme event.
            ApplyTheme(theme);
        }

        public void ApplyTheme(DETheme deTheme)
        {
            if(isMini) buttonImage.color = deTheme.DefaultBg;
        }

        public void ReceiveMessage(DEThemeEvent deEvent)
        {
            ApplyTheme(deEvent.DETheme);
        }
    }
}
