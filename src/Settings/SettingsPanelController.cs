/*
 * Builds one settings panel's option rows from a provider list and exposes index-based selection
 * and value changes for SettingsMenuController. The first OnEnable that finds currentSettings
 * empty instantiates one option prefab per setting and records its controller. The order of
 * currentSettings follows the provider list, and it is that order the menu controller's
 * currentPanelIndex refers to.
 */
using System;
using System.Collections.Generic;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Settings
{
    public class SettingsPanelController : MonoBehaviour
    {
        [Header("General")]
        [SerializeField]
        private DESettingsPanel settingsPanel;

        [Header("Prefab References")]
        [SerializeField]
        private GameObject settingsOptionPrefab;
        /// <summary>
        /// This list holds only controllers that were found on instantiated prefabs, so its Count
        /// is what the menu uses as the panel's option count.
        /// </summary>
        private readonly List<SettingOptionController> currentSettings = new List<SettingOptionController>();

        /// <summary>
        /// A panel that starts inactive builds its rows the first time ShowPanel activates it.
        /// </summary>
        private void OnEnable()
        {
            // Returning early once rows exist stops re-enabling the panel from creating duplicate
            // rows.
            if (currentSettings.IsNullOrEmpty() == false)
            {
                return;
            }

            List<ISetting> currentSettingsToBuild;
            switch (settingsPanel)
            {
                case DESettingsPanel.General:
                    currentSettingsToBuild = DESettingsProvider.GeneralSettings; break;
                case DESettingsPanel.Audio:
                    currentSettingsToBuild = DESettingsProvider.AudioSettings; break;
                default:
                    // A panel value with no matching case throws here, and the panel is left with
                    // no rows.
                    throw new ArgumentOutOfRangeException();
            }

            foreach (var setting in currentSettingsToBuild)
            {
                var instance = Instantiate(settingsOptionPrefab, transform);
                // An instance that lacks SettingOptionController stays in the hierarchy but is not
                // added to currentSettings.
                if (instance.TryGetComponent(out SettingOptionController settingOptionController))
                {
                    settingOptionController.SetupSetting(setting);
                    currentSettings.Add(settingOptionController);
                }
            }
        }

        public int GetSettingsCount()
        {
            return currentSettings.Count;
        }

        public void SelectSettingOption(int index)
        {
            // Valid indices run from 0 to Count - 1; anything else only logs, so the EventSystem
            // selection does not change.
            if (index > -1 && index <= currentSettings.Count - 1)
            {
                SetUISelection(currentSettings[index].gameObject);
            }
            else
            {
                Debug.LogError($"Invalid index({index}) for selection, setting count: {currentSettings.Count}");
            }
        }

        private void SetUISelection(GameObject go)
        {
            EventSystem.current.SetSelectedGameObject(go);
        }

        /// <summary>
        /// The index is not checked here, so the caller has to pass a valid option index.
        /// </summary>
        public void DisplayPreviousOption(int currentOptionIndex)
        {
            currentSettings[currentOptionIndex].ShowPreviousOption();
        }

        public void DisplayNextOption(int currentOptionIndex)
        {
            currentSettings[currentOptionIndex].ShowNextOption();
        }
    }
}
