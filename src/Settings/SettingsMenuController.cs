/*
 * Runs navigation for the settings menu, which has two levels: a row of headers and, under the
 * selected header, that header's panel of options. The single value currentHeaderIndex indexes
 * both settingsHeaders and settingsPanels, so the two lists have to stay in matching order and
 * length. Each Navigate method first calls ValidateUISelected, so a lost EventSystem selection is
 * reset to the first header before input is handled. Up and down switch between the header row and
 * the options, and move among the options. Left and right change the header while one is selected;
 * otherwise they pass to the panel to change the focused option's value.
 */
using System.Linq;
using Audio;
using OS;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Utils;

namespace Settings
{
    public class SettingsMenuController : MonoBehaviour
    {
        [SerializeField]
        private System.Collections.Generic.List<SettingHeader> settingsHeaders;
        [SerializeField]
        private System.Collections.Generic.List<SettingsPanelController> settingsPanels;
        /// <summary>
        /// When true, focus is on the header row; when false, currentPanelIndex is the focused
        /// option within the current panel.
        /// </summary>
        private bool isHeaderSelected = false;
        private int currentHeaderIndex = 0;
        private int currentPanelIndex = 0;

        /// <summary>
        /// Start assumes both lists are non-empty, since it indexes settingsPanels and calls
        /// First() on settingsHeaders.
        /// </summary>
        void Start()
        {
            isHeaderSelected = true;
            ShowPanel(settingsPanels[currentHeaderIndex]);
            EventSystem.current.SetSelectedGameObject(settingsHeaders.First().gameObject);
        }

        private void ShowPanel(SettingsPanelController panelToShow)
        {
            // Deactivating every panel before activating one leaves exactly the requested panel
            // visible.
            settingsPanels.ForEach(panel => panel.gameObject.SetActive(false));
            panelToShow.gameObject.SetActive(true);
        }

        private void ValidateUISelected()
        {
            // The selection becomes null when something clears EventSystem's focus, and navigation
            // then starts over from the first header and first panel.
            if (EventSystem.current.currentSelectedGameObject == null)
            {
                EventSystem.current.SetSelectedGameObject(settingsHeaders.First().gameObject);
                currentPanelIndex = 0;
                currentHeaderIndex = 0;
                isHeaderSelected = true;
                ShowPanel(settingsPanels[currentHeaderIndex]);
            }
        }

        private void SetUISelection(GameObject go)
        {
            EventSystem.current.SetSelectedGameObject(go);
        }

        public void NavigateDown()
        {
            ValidateUISelected();
            // Moving down from the header enters the panel at option 0; if that panel has no
            // options, SelectSettingOption logs an error.
            if (isHeaderSelected)
            {
                isHeaderSelected = false;
                currentPanelIndex = 0;
                settingsPanels[currentHeaderIndex].SelectSettingOption(currentPanelIndex);
            }
            else if (currentPanelIndex < settingsPanels[currentHeaderIndex].GetSettingsCount() - 1)
            {
                currentPanelIndex++;
                settingsPanels[currentHeaderIndex].SelectSettingOption(currentPanelIndex);
            }
            AudioController.PlayOneShot(FMODEvents.Instance.biosNavigationDown, 0.1f);
        }

        public void NavigateUp()
        {
            ValidateUISelected();
            // When a header is selected, neither branch runs, so up does nothing there except play
            // the sound.
            if (!isHeaderSelected && currentPanelIndex > 0)
            {
                currentPanelIndex--;
                settingsPanels[currentHeaderIndex].SelectSettingOption(currentPanelIndex);
            }
            else if (!isHeaderSelected && currentPanelIndex == 0)
            {
                // Moving up from option 0 returns to the header of the current panel; the header
                // index does not change.
                isHeaderSelected = true;
                SetUISelection(settingsHeaders[currentHeaderIndex].gameObject);
            }
            AudioController.PlayOneShot(FMODEvents.Instance.biosNavigationDown, 0.1f);
        }

        public void NavigateLeft()
        {
            ValidateUISelected();
            if (isHeaderSelected)
            {
                currentHeaderIndex--;
                // Adding Count before taking the modulo wraps backwards: with 3 headers, index 0
                // becomes -1 and then (-1 + 3) % 3 = 2.
                currentHeaderIndex = (currentHeaderIndex + settingsHeaders.Count) % settingsHeaders.Count;
                ShowPanel(settingsPanels[currentHeaderIndex]);
                SetUISelection(settingsHeaders[currentHeaderIndex].gameObject);
            }
            else
            {
                // In option mode, left changes the focused option's value and does not move focus.
                settingsPanels[currentHeaderIndex].DisplayPreviousOption(currentPanelIndex);
            }
            AudioController.PlayOneShot(FMODEvents.Instance.biosNavigationUp, 0.1f);
        }

        public void NavigateRight()
        {
            ValidateUISelected();
            if (isHeaderSelected)
            {
                currentHeaderIndex++;
                // Modulo wraps forwards: with 3 headers, index 2 becomes 3 and then 0.
                currentHeaderIndex %= settingsHeaders.Count;
                ShowPanel(settingsPanels[currentHeaderIndex]);
                SetUISelection(settingsHeaders[currentHeaderIndex].gameObject);
            }
            else
            {
                settingsPanels[currentHeaderIndex].DisplayNextOption(currentPanelIndex);
            }
            AudioController.PlayOneShot(FMODEvents.Instance.biosNavigationUp, 0.1f);
        }

        public void NavigateBack()
        {
            // Single mode unloads the settings scene and loads the title screen in its place.
            DESceneUtils.LoadScene(DEScene.TitleScreen, LoadSceneMode.Single);
        }
    }
}
