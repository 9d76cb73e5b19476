/*
 * Fills a TextMeshPro dropdown with the locales loaded by Unity Localization, preselects the
 * active one, and switches the active locale when the player picks another entry.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.Timeline;
using UnityEngine.UI;

namespace Localization
{
    /// <summary>
    /// This class handles the langauge picker that appears on first play.
    /// </summary>
    public class LanguagePicker : MonoBehaviour
    {
        [SerializeField] private TMP_Dropdown dropdown;
        /// <summary>
        /// Runs as a coroutine so it can wait for localization to finish initializing before it
        /// reads the locale list and the selected locale.
        /// </summary>
        IEnumerator Start()
        {
            yield return LocalizationSettings.InitializationOperation;;
            List<TMP_Dropdown.OptionData> options = new();
            // Stays 0, the first entry, if no available locale matches the selected one.
            int defaultLocaleIndex = 0;
            for (int i = 0; i < LocalizationSettings.AvailableLocales.Locales.Count; i++)
            {
                var locale = LocalizationSettings.AvailableLocales.Locales[i];
                if (LocalizationSettings.SelectedLocale == locale)
                {
                    defaultLocaleIndex = i;
                }
                
                // Option i maps to Locales[i], and LocaleSelected relies on that to turn the
                // dropdown index back into a locale.
                options.Add(new TMP_Dropdown.OptionData(locale.name));
            }
            
            dropdown.options = options;
            dropdown.value = defaultLocaleIndex;
            
            // The listener is added after the value is set, so the preselection does not call
            // LocaleSelected.
            dropdown.onValueChanged.AddListener(LocaleSelected);
        }
        private static void LocaleSelected(int index)
        {
            LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.Locales[index];
        }
    }
}
