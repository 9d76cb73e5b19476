/*
 * Runs the screensaver settings panel. On enable it reads the active screensaver and wait time
 * from ControlPanelController, records them as the starting point and fills both dropdowns with
 * localized names. Picking a screensaver applies it to the control panel at once and swaps the
 * preview image, while a new wait time is only held in a field. ApplyScreenSaverSettings sends
 * both and makes them the baseline; CancelScreenSaverSettings sends the baseline back and closes
 * the window.
 */
using System;
using System.Collections.Generic;
using Event;
using OS;
using OS.ScreenSaver;
using OS.UI;
using SODefinitions.Themes;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;
using System.Linq;
using Progress;
using Cysharp.Threading.Tasks;
using Utils;
using Windows;

namespace Settings
{
    public class ScreenSaverSettingsController : SerializedMonoBehaviour, IThemeable, IDESubscriber<DEThemeEvent>
    {
        [Header("UI References")]
        [SerializeField] private DEDropdownController screenSaverSelectionDropdown;

        [SerializeField] private DEDropdownController screenSaverWaitTimeDropdown;

        [SerializeField] private Image previewImage;
        [SerializeField] private Button previewButton;

        [SerializeField] private Image topBorder;
        [SerializeField] private Image backgroundImage;
        [SerializeField] private WindowController settingsWindow;

        [Header("ScreenSaver Settings")]
        [SerializeField] private List<string> waitTimeOptions;

        /// <summary>
        /// Paired with waitTimeOptions by position: entry i is the wait time for the option named
        /// by key i.
        /// </summary>
        [SerializeField] private List<float> waitTimeValues;

        /// <summary>
        /// Screensavers removed from the selection dropdown.
        /// </summary>
        [SerializeField] private List<DEScreenSaver> screenSaversDenyList;


        private ControlPanelController controlPanelRef;

        private float currentScreenSaverWaitTime;
        private DEScreenSaver currentSelectedScreenSaver;

        private ThemeHandler themeHandler;
        private float initialScreenSaverWaitTime;
        private DEScreenSaver initialScreenSaver;
        private List<string> waitTimeOptionsLocalized = new();
        private List<string> allScreenSavers = new();
        private List<DEScreenSaver> filteredScreenSavers = new();

        void Awake()
        {
            themeHandler = new ThemeHandler(this);
            themeHandler.Initialize();
            controlPanelRef = ControlPanelController.Instance;
        }

        /// <summary>
        /// Runs on every enable; the lists are cleared so reopening the panel doesn't duplicate
        /// entries.
        /// </summary>
        public async void OnEnable()
        {
            allScreenSavers.Clear();
            waitTimeOptionsLocalized.Clear();
            currentSelectedScreenSaver = controlPanelRef.GetCurrentScreenSaver();
            initialScreenSaver = currentSelectedScreenSaver;

            currentScreenSaverWaitTime = controlPanelRef.GetScreenSaverWaitTime();
            initialScreenSaverWaitTime = currentScreenSaverWaitTime;

            DEScreenSaverMetadata metadata = controlPanelRef.GetScreenSaverMetadata(currentSelectedScreenSaver);
            previewImage.sprite = metadata.previewImage;

            filteredScreenSavers = Enum.GetValues(typeof(DEScreenSaver))
                .Cast<DEScreenSaver>()
                .Except(screenSaversDenyList)
                .ToList();

            allScreenSavers.Clear();
            // Names are awaited in order so allScreenSavers[i] names filteredScreenSavers[i]; the
            // current screensaver is then found by its localized name.
            foreach (DEScreenSaver screenSaverEnum in filteredScreenSavers)
            {
                string localizedName = await screenSaverEnum.GetScreenSaverLocalizedName();
                allScreenSavers.Add(localizedName);
            }

            int indexOfCurrentScreenSaver = allScreenSavers.IndexOf(await currentSelectedScreenSaver.GetScreenSaverLocalizedName());
            screenSaverSelectionDropdown.InitializeDropdown(allScreenSavers, indexOfCurrentScreenSaver);
            screenSaverSelectionDropdown.SetOnValueChangedListener(OnScreenSaverSelectionChanged);

            // Exact float match of the stored wait time against waitTimeValues.
            int currentWaitTimeIndex = waitTimeValues.IndexOf(currentScreenSaverWaitTime);

            // If 'Never' wasn't stored as it was in older versions, set it to the last option and don't make a new setting entry so we don't accidentally go back to screensavers when this option is presented
            if (currentWaitTimeIndex == -1)
            {
                // Only the dropdown position falls back; currentScreenSaverWaitTime keeps the
                // unmatched stored value, so Apply writes it back unchanged unless a wait time is
                // picked. Example: with four options the fallback index is 3.
                currentWaitTimeIndex = waitTimeOptions.Count - 1;
            }

            waitTimeOptionsLocalized.Clear();
            foreach (string waitTimeKey in waitTimeOptions)
            {
                // Each entry of waitTimeOptions is a localization key resolved to display text.
                waitTimeOptionsLocalized.Add(await LocalizationUtils.GetLocalizedOSString(waitTimeKey, null));
            }
            screenSaverWaitTimeDropdown.InitializeDropdown(waitTimeOptionsLocalized, currentWaitTimeIndex);
            screenSaverWaitTimeDropdown.SetOnValueChangedListener(OnScreenSaverWaitTimeChanged);
        }

        void OnDestroy()
        {
            themeHandler.Cleanup();
        }

        public void ReceiveMessage(DEThemeEvent deEvent)
        {
            ApplyTheme(deEvent.DETheme);
        }

        public void ApplyTheme(DETheme deTheme)
        {
            topBorder.color = deTheme.SecondaryInactive;
            backgroundImage.color = deTheme.DefaultBg;
        }

        private void OnScreenSaverWaitTimeChanged(int index, string stringValue)
        {
            currentScreenSaverWaitTime = waitTimeValues[index];
        }

        /// <summary>
        /// The choice reaches the control panel at once, before Apply, which is why Cancel sets the
        /// initial one back. The preview button stays disabled while SetScreenSaver runs, and the
        /// metadata is looked up before the await.
        /// </summary>
        private async void OnScreenSaverSelectionChanged(int index, string stringValue)
        {
            currentSelectedScreenSaver = filteredScreenSavers[index];
            previewButton.interactable = false;
            DEScreenSaverMetadata screenSaverMetadata = controlPanelRef.GetScreenSaverMetadata(currentSelectedScreenSaver);

            await controlPanelRef.SetScreenSaver(currentSelectedScreenSaver, false);
            previewButton.interactable = true;
            previewImage.sprite = screenSaverMetadata.previewImage;
        }

        public void PreviewScreenSaver()
        {
            controlPanelRef.PreviewScreenSaver();
        }

        public async void CancelScreenSaverSettings()
        {
            await controlPanelRef.SetScreenSaver(initialScreenSaver, false);
            await controlPanelRef.SetScreenSaverWaitTime(initialScreenSaverWaitTime, false);
            //Shut down the window
            settingsWindow.CloseWindow(DEWindowCloseAnimation.CenterAnimation, false, false);
        }

        public async void ApplyScreenSaverSettings()
        {
            // A destroyed or missing Unity object tests false, so the singleton is fetched again.
            if (!controlPanelRef)
            {
                controlPanelRef = ControlPanelController.Instance;
            }

            await controlPanelRef.SetScreenSaver(currentSelectedScreenSaver, false);
            await controlPanelRef.SetScreenSaverWaitTime(currentScreenSaverWaitTime, false);

            // Makes the applied values the new baseline for a later Cancel.
            UpdateInitialReferences();
        }

        private void UpdateInitialReferences()
        {
            initialScreenSaver = currentSelectedScreenSaver;
            initialScreenSaverWaitTime = currentScreenSaverWaitTime;
        }
    }
}
