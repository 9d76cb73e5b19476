using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using TMPro;

namespace Localization
{
    /// <summary> 
    /// Automatically applies a localized font to TextMeshProUGUI components.
    /// Attach to a TextMeshProUGUI GameObject and assign a font reference.
    /// The font will automatically update when the locale changes.
    /// </summary>
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class LocalizedFontApplier : MonoBehaviour
    {
        [Header("Font Reference")]
        [Tooltip("Reference to the font entry in your FontAssets table")]
        public LocalizedAsset<TMP_FontAsset> localizedFont;

        [Header("Optional Settings")]
        [Tooltip("Apply font on Start even if locale hasn't changed")]
        public bool applyOnStart = true;
        public event System.Action FontApplied;
        private TextMeshProUGUI textComponent;

        private void Awake()
        {
            textComponent = GetComponent<TextMeshProUGUI>();
        }

        private void OnEnable()
        {
            // Subscribes only when a font is assigned, and OnDisable checks the same condition, so
            // adding and removing the handler stay paired.
            if (localizedFont != null && !localizedFont.IsEmpty)
                localizedFont.AssetChanged += OnFontChanged;
            // Both this and AssetChanged can apply a font on one locale change, and setting the
            // same font twice has no further effect.
            LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
        }

        private void OnDisable()
        {
            if (localizedFont != null && !localizedFont.IsEmpty)
                localizedFont.AssetChanged -= OnFontChanged;
            LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
        }

        private void Start()
        {
            if (applyOnStart)
            {
                // With applyOnStart off, the font first changes only on a locale or asset change,
                // or through a manual call.
                LoadAndApplyFont();
            }
        }

        private void OnLocaleChanged(Locale locale)
        {
            LoadAndApplyFont();
        }


        /// <summary>
        /// Force an immediate re-load and re-apply of the localized font,
        /// optionally using a temporary locale override.
        /// </summary>
        /// <param name="overrideLocale">
        /// If non-null, the font will be loaded using this locale without
        /// changing the global LocalizationSettings.SelectedLocale.
        /// </param>
        public void ForceLoadAndApplyFont(Locale overrideLocale)
        {
            Debug.Log("Manually reapplying font on LocalizedFontApplier - should only happen in language picker");
            LoadAndApplyFont(overrideLocale);
        }

        public void LoadAndApplyFont(Locale overrideLocale = null)
        {
            if (localizedFont == null || localizedFont.IsEmpty)
            {
                Debug.LogWarning($"LocalizedFontApplier on {gameObject.name}: No localized font assigned", this);
                return;
            }

            // Optional override (for temp language pickers)
            if (overrideLocale != null)
            {
                // The override is never cleared here, so every later load on this asset keeps
                // using this locale.
                localizedFont.LocaleOverride = overrideLocale;
            }

            // Each call starts a separate load with its own handler, so when calls overlap, the
            // load that finishes last decides the font.
            localizedFont.LoadAssetAsync().Completed += handle =>
            {
                if (handle.Status == UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationStatus.Succeeded)
                {
                    OnFontChanged(handle.Result);
                }
                else
                {
                    Debug.LogError($"Failed to load localized font 1for {gameObject.name}", this);
                }
            };
        }

        private void OnFontChanged(TMP_FontAsset newFont)
        {
            // Skips a missing component or an empty result, so FontApplied fires only after a real
            // font has been set.
            if (textComponent != null && newFont != null)
            {
                textComponent.font = newFont;
                FontApplied?.Invoke();
            }
        }
    }
}
