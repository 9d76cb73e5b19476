/*
 * Scales a TypewriterByCharacter's per-character wait by a locale multiplier read from
 * TypewriterLocaleConfig. Awake records the typewriter's starting waitForNormalChars, and each
 * later application multiplies that stored value rather than the current one, so repeated locale
 * changes do not compound. OnEnable applies the current locale and subscribes to locale changes;
 * OnDisable unsubscribes.
 */
using UnityEngine;
using UnityEngine.Localization.Settings;
 using Febucci.UI;

namespace Localization
{
    /// <summary>
    /// Drop-in adapter that automatically adjusts typewriter text speed based on locale.
    /// Attach to any GameObject with a TypewriterByCharacter component.
    /// </summary>
    [RequireComponent(typeof(TypewriterByCharacter))]
    public class TypewriterLocaleAdapter : MonoBehaviour
    {
        [SerializeField] private TypewriterLocaleConfig config;
        
        private TypewriterByCharacter typewriter;
        /// <summary>
        /// Baseline delay: 0.04 with a multiplier of 1.5 gives 0.06, and switching to a locale with
        /// 1.0 restores 0.04.
        /// </summary>
        private float originalWaitForNormalChars;
        private bool isInitialized;

        private void Awake()
        {
            typewriter = GetComponent<TypewriterByCharacter>();
            originalWaitForNormalChars = typewriter.waitForNormalChars;
            isInitialized = true;
        }

        private void OnEnable()
        {
            LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
            
            // Apply current locale when enabled (in case we enable after Awake)
            if (isInitialized)
            {
                ApplyLocaleMultiplier(LocalizationSettings.SelectedLocale);
            }
        }

        private void OnDisable()
        {
            LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
        }

        private void OnLocaleChanged(UnityEngine.Localization.Locale newLocale)
        {
            ApplyLocaleMultiplier(newLocale);
        }

        private void ApplyLocaleMultiplier(UnityEngine.Localization.Locale locale)
        {
            // With no selected locale or no config, the delay stays at its previous value.
            if (locale == null || config == null || typewriter == null) return;
            
            var multiplier = config.GetMultiplierForLocale(locale.Identifier.Code);
            typewriter.waitForNormalChars = originalWaitForNormalChars * multiplier;
        }
    }
}
