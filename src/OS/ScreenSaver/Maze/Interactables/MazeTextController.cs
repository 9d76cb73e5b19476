using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using Utils;

namespace OS.ScreenSaver.Maze.Interactables {
    /// <summary>
    /// The Text Controller holder in the Maze the players see all over the place
    /// </summary>
    public class MazeTextController : SerializedMonoBehaviour {

        #region Serialized Fields

        [SerializeField] private TMP_Text mazeLabel;
        [SerializeField] public LocalizedAsset<TMP_FontAsset> localizedFont;

        #endregion

        #region Private Fields

        /// <summary>
        /// Keys are exact lap totals: the label changes only when lapCount lands exactly on 3, 5 or
        /// 7. Adding several laps at once can step past a key.
        /// </summary>
        private readonly Dictionary<int, string> lapsToLocKeys = new() {
            { 3, "MAZE_PointerText_FirstLaps"},
            { 5, "MAZE_PointerText_LaterLaps"},
            { 7, "MAZE_PointerText_LastLaps" },
        };

        private readonly string afterGlitchLocKey = "MAZE_PointerText_AfterGlitch";

        private int lapCount;

        #endregion

        #region Setup

        private void Awake() {
            // Runs once per object life, so disabling and re-enabling keeps the count.
            lapCount = 0;
        }

        private void OnEnable() {
            // Subscribe to per-asset change event
            if (localizedFont != null && !localizedFont.IsEmpty) {
                // Subscribed under the same condition OnDisable checks, so exactly what was added
                // gets removed.
                localizedFont.AssetChanged += OnFontChanged;
                // Optional: block until asset is ready instead of updating later
                localizedFont.WaitForCompletion = true;
            }

            // Subscribe to locale switch to re-load the correct localized asset
            LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;

            // Initial load
            LoadAndApplyFont();
        }

        private void OnDisable() {
            if (localizedFont != null && !localizedFont.IsEmpty) {
                localizedFont.AssetChanged -= OnFontChanged;
            }
            // SelectedLocaleChanged is static and outlives this object, so the handler must be
            // removed here.
            LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
        }

        private void LoadAndApplyFont(Locale overrideLocale = null) {
            if (localizedFont == null || localizedFont.IsEmpty) return;

            // OnLocaleChanged passes no locale, so a reload keeps whatever override is already
            // set.
            if (overrideLocale != null) {
                localizedFont.LocaleOverride = overrideLocale;
            }
            // Load; AssetChanged fires when done and on future locale changes.
            localizedFont.LoadAssetAsync().Completed += handle => {
                // On failure the error is only logged and the label keeps its current font.
                if (handle.Status == UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationStatus.Succeeded) {
                    OnFontChanged(handle.Result);
                } else {
                    Debug.LogError($"{nameof(MazeTextController)}: Failed to load localized font", this);
                }
            };
        }

        // Use if you want to change the LocaleOverride on a locale switch
        private void OnLocaleChanged(Locale locale) => LoadAndApplyFont();

        private void OnFontChanged(TMP_FontAsset newFont) {
            // Unity's null checks also skip a destroyed label or font.
            if (mazeLabel && newFont) {
                mazeLabel.font = newFont;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Add to the lap counter
        /// </summary>
        /// <param name="numberOfLaps">The number of laps to add</param>
        public async UniTask AddLap(int numberOfLaps = 1) {
            // Any amount is added as given, including zero or negative values.
            lapCount += numberOfLaps;
            if (lapsToLocKeys.TryGetValue(lapCount, out string locKey)) {
                string localizedString = await LocalizationUtils.GetLocalizedOSString(locKey);
                Debug.Log($"Setting maze text to {localizedString} [LapCount:{lapCount}]");
                mazeLabel.text = localizedString;
            }
        }

        public async UniTask SetGlitchText() {
            mazeLabel.text = await LocalizationUtils.GetLocalizedOSString(afterGlitchLocKey);
        }

        #endregion
    }
}
