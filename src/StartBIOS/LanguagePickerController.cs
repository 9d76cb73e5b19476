/*
 * Drives a language screen that fills a setting selector with the available locales, switches the
 * live locale as the player scrolls, and on OK saves the choice and moves on to the title screen.
 * Start wires the OK button, loads the options, focuses the selector and fades the panel in over a
 * fixed number of steps. Continue waits for the setting to save, then fades out and loads the
 * title scene. selectedLocale is the shared state: it is set at load and on each change, and read
 * when saving.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Settings;
using OS;
using Audio;
using Utils;
using System.Linq;
using StartBIOS.BIOSSettings;

namespace StartBIOS
{
    public class LanguagePickerController : MonoBehaviour
    {
        [Header("Setting Pickers")]
        [SerializeField] SettingSelectorController languagePicker;
        [SerializeField] Button okButton;
        /// <summary>
        /// Holds the locale code written to the language setting when OK is pressed.
        /// </summary>
        private string selectedLocale;

        [SerializeField] private CanvasGroup canvasGroup;
        /// <summary>
        /// Sets the number of discrete alpha levels in each fade; totalDuration sets how long that
        /// fade takes.
        /// </summary>
        [SerializeField] private int steps;
        [SerializeField] private float totalDuration;

        void Start()
        {
            okButton.onClick.AddListener(Continue);

            LoadLanguageSetting();

            // Giving the selector focus lets keyboard or gamepad input drive it at once.
            EventSystem.current.SetSelectedGameObject(languagePicker.gameObject);

            StartCoroutine(ShowLanguagePicker());
        }

        IEnumerator ShowLanguagePicker()
        {
            yield return FadeInSteps();
        }

        private async void Continue()
        {
            // Awaiting the save ensures the value is stored before the fade and the scene load
            // begin.
            await DESettingsProvider.SELECTED_LANGUAGE.SetNewValue(selectedLocale);
            AudioController.PlayOneShot(FMODEvents.Instance.biosSubmit, 0.1f);
            StartCoroutine(FadeOutSteps());
        }

        void OnEnable()
        {
            // The subscription mirrors OnDisable, so a disabled picker stops changing the live
            // locale.
            if (languagePicker)
                languagePicker.OnOptionChanged += HandleLanguageChanged;
        }

        void OnDisable()
        {
            if (languagePicker)
                languagePicker.OnOptionChanged -= HandleLanguageChanged;
        }

        private void LoadLanguageSetting()
        {
            if (!languagePicker) return;

            // Get sorted available locales
            List<UnityEngine.Localization.Locale> sortedLocales = DesktopExplorerUtils.SortedLocales();
            
            // Create language names following LanguageSetting pattern
            List<string> languageNames = sortedLocales.Select(locale => {
                // The display name is looked up by matching the locale code's position, so the
                // ordered code and display-name lists must line up index for index.
                int index = DesktopExplorerUtils.OrderedSupportedLocaleCodes.IndexOf(locale.Identifier.Code);
                if (index >= 0)
                {
                    return DesktopExplorerUtils.OrderedSupportedLocaleDisplayNames[index];
                }
                else
                {
                    // Fallback for languages not in ordered list
                    return locale.Identifier.CultureInfo.NativeName;
                }
            }).ToList();

            // Initialize with available options using the current selected locale
            int currentIndex = sortedLocales.IndexOf(UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale);
            // If the current locale is not in the list, the first entry is preselected and its
            // code becomes selectedLocale, though the live locale is not changed until the player
            // picks one.
            if (currentIndex == -1) currentIndex = 0;
            selectedLocale = sortedLocales[currentIndex].Identifier.Code;

            languagePicker.InitializeOptions(languageNames, currentIndex);
        }

        private void HandleLanguageChanged(int index, string optionName)
        {
            // The list is fetched again, so indices from the selector match only if SortedLocales
            // returns the same order on every call.
            List<UnityEngine.Localization.Locale> sortedLocales = DesktopExplorerUtils.SortedLocales();
            if (index >= 0 && index < sortedLocales.Count)
            {
                // Setting SelectedLocale switches the running localization straight away, before
                // the choice is saved.
                UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale = sortedLocales[index];
                selectedLocale = sortedLocales[index].Identifier.Code;
            }
        }

        private IEnumerator FadeInSteps()
        {
            // With 4 steps over 1 s, each step lasts 0.2 s: a 0.2 s blank delay, then alpha 0.25,
            // 0.5, 0.75 and 1.0, each held for 0.2 s.
            float stepDuration = totalDuration / (steps+1);
            float alphaStep = 1f / steps; // Each step adds this much alpha

            canvasGroup.alpha = 0f;
            canvasGroup.interactable = false;

            // The initial delay
            yield return new WaitForSeconds(stepDuration);

            for (int i = 1; i <= steps; i++)
            {
                canvasGroup.alpha = i * alphaStep;
                yield return new WaitForSeconds(stepDuration);
            }

            // Interaction is enabled only after the fade ends, so OK cannot be pressed mid-fade.
            canvasGroup.interactable = true;
            canvasGroup.alpha = 1f;
        }

        private IEnumerator FadeOutSteps()
        {
            canvasGroup.interactable = false;
            // With 4 steps over 1 s, alpha goes 0.75, 0.5, 0.25 and 0 at 0.25 s each, and then the
            // title scene loads in Single mode, replacing this scene.
            float stepDuration = totalDuration / steps;
            float alphaStep = 1f / steps;

            for (int i = steps - 1; i >= 0; i--)
            {
                canvasGroup.alpha = i * alphaStep;
                yield return new WaitForSeconds(stepDuration);
            }

            canvasGroup.alpha = 0f;

            DESceneUtils.LoadScene(DEScene.TitleScreen, LoadSceneMode.Single);
        }
    }
}
