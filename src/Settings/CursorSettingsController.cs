/*
 * Builds the cursor settings panel: one entry for each cursor type left after the deny list, each
 * marked locked or unlocked from save data, plus a trail toggle and a preview of the chosen
 * cursor. Entries report clicks through a callback to OnCursorItemSelected, which moves the
 * highlight and fills the preview. Setting values read in Awake are kept as a snapshot so Cancel
 * can write them back. Apply stores the new choice and takes a fresh snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Desktop;
using Event;
using Progress;
using Sirenix.OdinInspector;
using SODefinitions.Cursor;
using SODefinitions.Themes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Windows;

namespace Settings
{
    public class CursorSettingsController : SerializedMonoBehaviour, IThemeable, IDESubscriber<DEThemeEvent>
    {
        [Header("UI References")]
        [SerializeField] private Image topBorder;
        [SerializeField] private Image backgroundImage;
        [SerializeField] private GameObject cursorEntryPrefab;
        [SerializeField] private GameObject entryListRef;
        [SerializeField] private Toggle trailEnabledToggle;
        [SerializeField] private Image previewCursorImage;
        [SerializeField] private TMP_Text cursorNameLabel;
        [SerializeField] private TMP_Text cursorDescriptionLabel;

        [Header("Cursor Settings")]
        [SerializeField] private List<DECursor> virtualMouseDenyList;
        [SerializeField] private WindowController settingsWindow;

        private OS.ControlPanelController controlPanelRef;
        private readonly List<CursorSettingsItemController> cursorSettingsItems = new();
        /// <summary>
        /// Cursor shown as chosen in the panel; it reaches the stored setting only when Apply runs.
        /// </summary>
        private DECursor currentSelectedCursor;
        private BoolDESetting cursorTrailEnabledSetting;
        private List<DECursor> allVirtualMouseCursors = new();
        /// <summary>
        /// Values from when the panel opened or from the last Apply; Cancel writes these back.
        /// </summary>
        private bool initialCursorTrail;
        private DECursor initialSelectedCursor;
        private EnumDESetting<DECursor> selectedCursorSetting;
        private ThemeHandler themeHandler;

        private void Awake()
        {
            themeHandler = new ThemeHandler(this);
            themeHandler.Initialize();

            controlPanelRef = OS.ControlPanelController.Instance;

            // Every enum value minus the deny list; an empty deny list keeps them all.
            allVirtualMouseCursors = Enum.GetValues(typeof(DECursor)).Cast<DECursor>()
                .Except(virtualMouseDenyList).ToList();

            selectedCursorSetting = DESettingsProvider.GetSettingFromKey<DECursor>(DESettingKey.SelectedCursor, DEUser.NotSet) as EnumDESetting<DECursor>;
            currentSelectedCursor = selectedCursorSetting.GetValue();
            // Snapshot kept so CancelCursorSettings can restore the cursor that was stored before
            // any clicks.
            initialSelectedCursor = currentSelectedCursor;

            cursorTrailEnabledSetting = DESettingsProvider.GetSettingFromKey<bool>(DESettingKey.VirtualMouseTrail, DEUser.NotSet) as BoolDESetting;
            trailEnabledToggle.isOn = cursorTrailEnabledSetting.GetValue();

            initialCursorTrail = trailEnabledToggle.isOn;

            // A hash set, so each lookup in the loop below is a constant-time check.
            var unlockedCursors = SaveDataManager.Instance.GetUnlockedCursors().ToHashSet();
            foreach (var cursor in allVirtualMouseCursors)
            {
                var cursorConfig = DEInput.InputController.Instance.GetVirtualCursorConfig(cursor);

                var entryRef = Instantiate(cursorEntryPrefab, entryListRef.transform).GetComponent<CursorSettingsItemController>();

                // Looks up by the config's cursor value, not by the loop variable.
                var unlocked = unlockedCursors.Contains(cursorConfig.Cursor);

                entryRef.SetOnCursorItemSelectedListener(OnCursorItemSelected);
                // Only stores the state; the icon, label and border are drawn when OnEnable calls
                // UpdateCursorItemState.
                entryRef.SetupCursorItem(cursorConfig, unlocked ? CursorSettingsItemState.Unlocked : CursorSettingsItemState.Locked);
                cursorSettingsItems.Add(entryRef);
            }
        }

        private void OnEnable()
        {
            // Reads unlocks again on every enable, so a cursor unlocked while the panel was hidden
            // shows as unlocked the next time it opens.
            var unlockedCursors = SaveDataManager.Instance.GetUnlockedCursors().ToHashSet();
            foreach (var cursorSettingsItemController in cursorSettingsItems)
            {
                var cursorConfig = cursorSettingsItemController.GetCursorConfig();
                var unlocked = unlockedCursors.Contains(cursorConfig.Cursor);
                cursorSettingsItemController.UpdateCursorItemState(unlocked ? CursorSettingsItemState.Unlocked : CursorSettingsItemState.Locked);
            }

            // Runs after the state pass above, which redraws every border, so the highlight and
            // preview are applied again on top of it.
            OnCursorItemSelected(currentSelectedCursor);
        }

        private void OnDestroy()
        {
            themeHandler.Cleanup();
        }

        public void ReceiveMessage(DEThemeEvent deEvent)
        {
            ApplyTheme(deEvent.DETheme);
        }

        public void ApplyTheme(DETheme deTheme)
        {
            backgroundImage.color = deTheme.DefaultBg;
            topBorder.color = deTheme.SecondaryInactive;
        }

        private void OnCursorItemSelected(DECursor cursor)
        {
            // Single pass: the entry whose cursor matches gets the selection border and fills the
            // preview, and every other entry is deselected. If no entry matches, for example a
            // cursor on the deny list, all entries are deselected and the preview and
            // currentSelectedCursor keep their old values.
            foreach (var cursorSettingsItemController in cursorSettingsItems)
            {
                if (cursorSettingsItemController.GetCursorConfig().Cursor == cursor)
                {
                    var cursorConfig = cursorSettingsItemController.GetCursorConfig();

                    previewCursorImage.sprite = cursorSettingsItemController.GetCursorSprite();
                    cursorNameLabel.text = cursorConfig.Cursor.ToString();
                    cursorDescriptionLabel.text = cursorConfig.CursorDescription;
                    currentSelectedCursor = cursorConfig.Cursor;

                    cursorSettingsItemController.SelectCursor();
                    continue;
                }

                cursorSettingsItemController.DeSelectCursor();
            }
        }

        public async void CancelCursorSettings()
        {
            // Writes the snapshot back in order, trail first and then cursor, and closes the
            // window only after both writes finish.
            await cursorTrailEnabledSetting.SetNewValue(initialCursorTrail);
            await selectedCursorSetting.SetNewValue(initialSelectedCursor);
            settingsWindow.CloseWindow(DEWindowCloseAnimation.CenterAnimation);
        }

        public async void ApplyCursorSettings()
        {
            // The trail goes straight to the input controller here, while the cursor choice goes
            // through the stored setting.
            DEInput.InputController.Instance.SetVirtualCursorTrail(trailEnabledToggle.isOn);
            await selectedCursorSetting.SetNewValue(currentSelectedCursor);

            // Runs after the await, so a later Cancel reverts to these applied values rather than
            // to those from when the panel opened.
            UpdateInitialReferences();
        }

        public void UpdateInitialReferences()
        {
            initialCursorTrail = trailEnabledToggle.isOn;
            initialSelectedCursor = currentSelectedCursor;
        }
    }
}
