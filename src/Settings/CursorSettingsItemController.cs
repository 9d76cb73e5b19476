/*
 * Draws one entry of the cursor list and forwards clicks on it. The owner calls SetupCursorItem to
 * give it a config and state and registers a callback. Later it calls UpdateCursorItemState,
 * SelectCursor or DeSelectCursor to change how the border, icon and label look. Border colors come
 * from the theme event and are only stored, so they show up on the next of those calls.
 */
using System;
using Desktop;
using Event;
using Sirenix.OdinInspector;
using SODefinitions.Cursor;
using SODefinitions.Themes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Settings
{
    public class CursorSettingsItemController : SerializedMonoBehaviour, IThemeable, IDESubscriber<DEThemeEvent>
    {
        [Header("UI References")]
        [SerializeField] private Image borderImage;
        [SerializeField] private Image iconImage;
        [SerializeField] private TMP_Text cursorLabel;

        [Header("Settings References")]
        [SerializeField] private Sprite selectionBorder;
        [SerializeField] private Sprite lockedBorder;
        [SerializeField] private Sprite unlockedBorder;

        /// <summary>
        /// Theme colors; until ApplyTheme runs they hold the default Color, which is transparent
        /// black.
        /// </summary>
        private Color lockedBorderColor;
        private CursorSO cursorConfig;
        private CursorSettingsItemState cursorSettingsItemState;
        private Sprite cursorSprite;
        private ThemeHandler themeHandler;
        private Color unlockedBorderColor;

        private void Awake()
        {
            themeHandler = new ThemeHandler(this);
            themeHandler.Initialize();
        }

        public void SetupCursorItem(CursorSO cursorConfig, CursorSettingsItemState itemState)
        {
            // Stores data only; nothing on screen changes until UpdateCursorItemState runs.
            this.cursorConfig = cursorConfig;
            cursorSettingsItemState = itemState;
            cursorSprite = cursorConfig.CursorSprite;
        }

        public CursorSO GetCursorConfig()
        {
            return cursorConfig;
        }

        public Sprite GetCursorSprite()
        {
            return cursorSprite;
        }

        public void UpdateCursorItemState(CursorSettingsItemState itemState)
        {
            cursorSettingsItemState = itemState;
            // Locked entries hide the icon and show the placeholder label in the locked theme
            // color; unlocked ones show the sprite and the cursor name in black.
            iconImage.sprite = cursorSettingsItemState == CursorSettingsItemState.Unlocked ? cursorSprite : null;
            cursorLabel.text = cursorSettingsItemState == CursorSettingsItemState.Unlocked ? cursorConfig.Cursor.ToString() : "Missing Cursor";
            cursorLabel.color = cursorSettingsItemState == CursorSettingsItemState.Unlocked ? Color.black : lockedBorderColor;
            // Any state other than Locked or Unlocked, such as a cast integer, throws instead of
            // leaving the border unset.
            borderImage.sprite = cursorSettingsItemState switch
            {
                CursorSettingsItemState.Locked => lockedBorder,
                CursorSettingsItemState.Unlocked => unlockedBorder,
                _ => throw new ArgumentOutOfRangeException(nameof(itemState), "missing cursorSettingsItemState in CursorSettingsItemController")
            };
            borderImage.color = cursorSettingsItemState == CursorSettingsItemState.Unlocked ? Color.clear : lockedBorderColor;
        }

        public CursorSettingsItemState GetCursorSettingsItemState()
        {
            return cursorSettingsItemState;
        }

        public void SetOnCursorItemSelectedListener(Action<DECursor> callback)
        {
            // Adds with +=, so registering the same callback twice makes it fire twice per click.
            OnCursorItemSelected += callback;
        }

        public void OnCursorSelection()
        {
            // Clicks on locked entries are ignored, so a locked cursor never reaches the panel's
            // selection callback.
            if (cursorSettingsItemState == CursorSettingsItemState.Unlocked)
            {
                OnCursorItemSelected?.Invoke(cursorConfig.Cursor);
            }
        }

        public void DeSelectCursor()
        {
            borderImage.sprite = unlockedBorder;
            borderImage.color = Color.clear;
        }

        public void SelectCursor()
        {
            borderImage.sprite = selectionBorder;
            borderImage.color = unlockedBorderColor;
        }

        private event Action<DECursor> OnCursorItemSelected;

        public void ReceiveMessage(DEThemeEvent deEvent)
        {
            ApplyTheme(deEvent.DETheme);
        }

        public void ApplyTheme(DETheme deTheme)
        {
            // Only stores the colors; borders and labels already drawn keep the old ones until
            // they are redrawn.
            lockedBorderColor = deTheme.SecondaryInactive;
            unlockedBorderColor = deTheme.PrimaryActive;
        }
    }
}
