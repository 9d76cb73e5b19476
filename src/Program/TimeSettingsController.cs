/*
 * Drives a date and time settings window. It reads the current time from SaveDataManager and
 * renders it into year, month, day, 12-hour clock, AM/PM and weekday labels using the selected
 * locale, then mirrors it onto ClockSettingsController's hands and moon phase. Stepper buttons
 * build an edited DateTime that is kept in localDateTime; the first edit sets hasChangedTime,
 * which stops the per-second refresh so later steppers build on the edited value.
 * DETimeSettingsEvent messages can disable the buttons, pin an override time (optionally animating
 * the hands), or restore the saved time. Freezing and overriding both pause the live refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Event;
using OS;
using OS.Daemon;
using Progress;
using Progress.Puzzles;
using SODefinitions.Themes;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using Windows;

namespace Program
{
    /// <summary>
    /// Receives theme events to recolour its widgets and time-settings events that control the
    /// displayed time from outside the window.
    /// </summary>
    public class TimeSettingsController : MonoBehaviour, IThemeable, IDESubscriber<DEThemeEvent>,
        IDESubscriber<DETimeSettingsEvent>
    {
        [SerializeField] public TMP_Text yearLabel;
        [SerializeField] public TMP_Text monthLabel;
        [SerializeField] public TMP_Text dayLabel;
        [SerializeField] public TMP_Text hourDigitLabel;
        [SerializeField] public TMP_Text minuteDigitLabel;
        [SerializeField] public TMP_Text amPmLabel;
        [SerializeField] public TMP_Text dayOfWeekLabel;
        [SerializeField] public List<Image> dividers;
        /// <summary>
        /// Shown by FreezeTime and hidden by ThawTime, in step with isTimeFrozen.
        /// </summary>
        [SerializeField] private GameObject freezeFilter;
        /// <summary>
        /// The steppers that DisableInteractions locks and ThawTime unlocks.
        /// </summary>
        [SerializeField] private List<Button> buttons;
        [SerializeField] private Button cancelBtn;
        [SerializeField] private Button applyBtn;
        [SerializeField] private ClockSettingsController clockSettingsController;
        [SerializeField] private List<Button> thematicButtons;

        /// <summary>
        /// ThawTime dereferences this field, so SetTaskbarControllerInstance must run before any
        /// thaw.
        /// </summary>
        private TaskbarController taskbarController;
        /// <summary>
        /// Time of the last live refresh; Update compares against it to refresh at most once per
        /// second.
        /// </summary>
        private DateTime lastUpdateTime;
        private ThemeHandler themeHandler;
        /// <summary>
        /// Either flag being set stops the live refresh in Update.
        /// </summary>
        private bool isTimeFrozen;
        private bool isTimeOverriden;
        /// <summary>
        /// When isTimeOverriden is set, UpdateTime shows this value instead of the value it was
        /// given.
        /// </summary>
        private DateTime overrideDateTime;
        private WindowController windowController;

        // Track user modifications
        private bool hasChangedTime;
        /// <summary>
        /// The last DateTime passed through UpdateTime. Once hasChangedTime is set, every stepper
        /// reads it instead of the saved time, so edits accumulate.
        /// </summary>
        private DateTime localDateTime;

        private void Awake()
        {
            // windowController is needed later by SetupTimeSettings and the Cancel button.
            TryGetComponent(out windowController);
            themeHandler = new ThemeHandler(this);
            themeHandler.Initialize();
            DETimeSettingsObserver.Instance.AddSubscriber(this, false);
            UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
            cancelBtn.onClick.AddListener(OnCancelClicked);
            applyBtn.onClick.AddListener(OnApplyClicked);
        }

        private void OnDestroy()
        {
            DEOSEvent.Sender.SendClosedDateTimeEvent();
            themeHandler.Cleanup();
            DETimeSettingsObserver.Instance.DeleteSubscriber(this);
            UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
        }

        private void OnLocaleChanged(UnityEngine.Localization.Locale newLocale)
        {
            UpdateTime();
        }

        /// <summary>
        /// The default overridenTime is DateTime's zero value, so callers that set isTimeOverriden
        /// should also pass a time.
        /// </summary>
        public void SetupTimeSettings(bool isTimeFrozen, bool isTimeOverriden, DateTime overridenTime = new DateTime())
        {
            this.isTimeFrozen = isTimeFrozen;
            this.isTimeOverriden = isTimeOverriden;
            overrideDateTime = overridenTime;
            windowController.FinalizeFirstTimeSpawning();
        }

        private void Start()
        {
            lastUpdateTime = DateTime.Now;
            UpdateTime();

            // Only checked once the time maze puzzle has been started.
            if (SaveDataManager.Instance.GetStartedPuzzles().Contains(DEPuzzleId.NextRoomsTimeMazeA))
                CheckTimeMazeShouldDisableButtons();
        }

        private void CheckTimeMazeShouldDisableButtons()
        {
            // Disables the steppers when the Mall window is open and its active scene is the time
            // maze.
            var nrw = DEWindowManager.Instance.GetWindow(DESoftwareType.Mall);
            if (!nrw) return;

            var currentScene = nrw?.GetComponent<Mall.NextRoomWindowController>().CurrentActiveNextRoomScene;
            if (currentScene == DEScene.NextRoomTimeMaze) DisableInteractions();
        }

        private void Update()
        {
            // After a manual edit the live clock stops, so the edited value is not overwritten by
            // the saved time.
            if (hasChangedTime)
                return;

            // Refreshes at most once per second, and only while the time is neither frozen nor
            // overridden.
            if (DateTime.Now - lastUpdateTime >= TimeSpan.FromSeconds(1) && !isTimeFrozen && !isTimeOverriden)
            {
                UpdateTime();
                lastUpdateTime = DateTime.Now;
            }
        }

        public void SetTaskbarControllerInstance(TaskbarController taskbarController)
        {
            this.taskbarController = taskbarController;
        }

        public void YearStepperPlusClick() => YearStepperChange(1);
        public void YearStepperMinusClick() => YearStepperChange(-1);

        public void MonthStepperPlusClick() => MonthStepperChange(1);
        public void MonthStepperMinusClick() => MonthStepperChange(-1);

        public void DayStepperPlusClick() => DayStepperChange(1);
        public void DayStepperMinusClick() => DayStepperChange(-1);

        public void HourStepperPlusClick() => HourStepperChange(1);
        public void HourStepperMinusClick() => HourStepperChange(-1);

        public void MinuteStepperPlusClick() => MinuteStepperChange(1);

        public void MinuteStepperMinusClick() => MinuteStepperChange(-1);

        public void AmPmStepperClick()
        {
            var systemDateTime = hasChangedTime ? localDateTime : SaveDataManager.Instance.GetCurrentDateTime();
            // Flips between AM and PM by shifting the hour 12: 9 becomes 21, 15 becomes 3, 0
            // becomes 12, and 12 becomes 0.
            var toggleHour = systemDateTime.Hour < 12 ? systemDateTime.Hour + 12 : systemDateTime.Hour - 12;
            var newDateTime = new DateTime(systemDateTime.Year, systemDateTime.Month, systemDateTime.Day,
                toggleHour, systemDateTime.Minute, systemDateTime.Second);

            UpdateTime(true, newDateTime);
        }

        public void FreezeTime()
        {
            freezeFilter.SetActive(true);
            isTimeFrozen = true;
            DisableInteractions();
        }

        /// <summary>
        /// Only locks the buttons. It leaves isTimeFrozen and the filter alone, so the live clock
        /// keeps updating.
        /// </summary>
        private void DisableInteractions()
        {
            foreach (var button in buttons) button.interactable = false;
        }

        public void ThawTime()
        {
            freezeFilter.SetActive(false);
            isTimeFrozen = false;
            foreach (var button in buttons) button.interactable = true;
            // Thawing also clears the taskbar's clock-disabled flag.
            taskbarController.isClockDisabled = false;
        }

        private void SetOverridenDateTime(DateTime timeEventDateTime, bool animated, float animationSpeed)
        {
            overrideDateTime = timeEventDateTime;
            isTimeOverriden = true;

            if (animated)
            {
                // Labels update immediately, but the hands are skipped here so that AnimateClock
                // moves them instead of UpdateClock snapping them.
                UpdateTime(skipClockHands: true);
                // AnimateClock gets a 12-hour value: an hour of 0 becomes 12 and 13 becomes 1.
                var hours = timeEventDateTime.Hour % 12 == 0 ? 12 : timeEventDateTime.Hour % 12;

                clockSettingsController.AnimateClock(hours, timeEventDateTime.Minute, animationSpeed,
                    isTimeOverriden);
            }
            else
            {
                UpdateTime();
            }
        }

        private void RestoreDefaultDateTime(bool animated = false, float animationSpeed = 1f)
        {
            // Clears both the override and any manual edit, so Update resumes the live refresh
            // unless the time is frozen.
            isTimeOverriden = false;
            hasChangedTime = false;

            if (animated)
            {
                // The animation target is read separately from the saved time, because UpdateTime
                // below only updates the labels.
                var currentTime = SaveDataManager.Instance.GetCurrentDateTime();
                var currentHours = currentTime.Hour % 12 == 0 ? 12 : currentTime.Hour % 12;
                UpdateTime(skipClockHands: true);

                clockSettingsController.AnimateClock(currentHours, currentTime.Minute, animationSpeed, false);
            }
            else
            {
                UpdateTime();
            }
        }

        private void OnCancelClicked()
        {
            windowController.CloseWindow();
        }

        private void OnApplyClicked()
        {
            DENotificationEvent.Sender.SendWarning("TimeSettingsApplyChangesTitle",
                "TimeSettingsApplyChangesError");
        }

        private void YearStepperChange(int change)
        {
            var systemDateTime = hasChangedTime ? localDateTime : SaveDataManager.Instance.GetCurrentDateTime();
            var newYear = systemDateTime.Year + change;
            // A change of 0 only clamps the day into the new year's month. For example, 29 Feb
            // 2024 plus one year calls CalculateDayChange(2025, 2, 29, 0); 29 exceeds 28, so the
            // result is 28.
            var newDay = CalculateDayChange(newYear, systemDateTime.Month, systemDateTime.Day, 0);
            var newDateTime = new DateTime(newYear, systemDateTime.Month, newDay,
                systemDateTime.Hour, systemDateTime.Minute, systemDateTime.Second);

            UpdateTime(manualChange: true, newDateTime);
        }

        private void MonthStepperChange(int change)
        {
            var systemDateTime = hasChangedTime ? localDateTime : SaveDataManager.Instance.GetCurrentDateTime();
            var newMonth = systemDateTime.Month + change;
            // The month wraps without carrying into the year: December plus one becomes January of
            // the same year.
            newMonth = newMonth > 12 ? 1 : newMonth < 1 ? 12 : newMonth;

            var newDay = CalculateDayChange(systemDateTime.Year, newMonth, systemDateTime.Day, 0);
            var newDateTime = new DateTime(systemDateTime.Year, newMonth, newDay,
                systemDateTime.Hour, systemDateTime.Minute, systemDateTime.Second);

            UpdateTime(manualChange: true, newDateTime);
        }

        private void DayStepperChange(int change)
        {
            var systemDateTime = hasChangedTime ? localDateTime : SaveDataManager.Instance.GetCurrentDateTime();
            var newDay = CalculateDayChange(systemDateTime.Year, systemDateTime.Month, systemDateTime.Day, change);
            var newDateTime = new DateTime(systemDateTime.Year, systemDateTime.Month, newDay,
                systemDateTime.Hour, systemDateTime.Minute, systemDateTime.Second);

            UpdateTime(manualChange: true, newDateTime);
        }

        /// <summary>
        /// Returns day plus change when it fits the month. An overflow past the month's end wraps
        /// to 1, while an underflow, or an out-of-range day with a zero change, gives the last day.
        /// For example, Jan 31 plus 1 gives 1, Jan 1 minus 1 gives 31, and day 31 in April with a
        /// change of 0 gives 30. The month is never changed here.
        /// </summary>
        private int CalculateDayChange(int year, int month, int day, int change)
        {
            var daysInInputMonth = DateTime.DaysInMonth(year, month);
            if (day + change >= 1 && day + change <= daysInInputMonth)
                return day + change;

            return change != 0 && day + change >= 1 ? 1 : daysInInputMonth;
        }

        private void HourStepperChange(int change)
        {
            var systemDateTime = hasChangedTime ? localDateTime : SaveDataManager.Instance.GetCurrentDateTime();
            var newHour = systemDateTime.Hour + change;
            // The hour wraps within the same date: 23 plus 1 becomes 0 without advancing the day.
            newHour = newHour > 23 ? 0 : newHour < 0 ? 23 : newHour;

            var newDateTime = new DateTime(systemDateTime.Year, systemDateTime.Month, systemDateTime.Day,
                newHour, systemDateTime.Minute, systemDateTime.Second);

            UpdateTime(manualChange: true, newDateTime);
        }

        private void MinuteStepperChange(int change)
        {
            var systemDateTime = hasChangedTime ? localDateTime : SaveDataManager.Instance.GetCurrentDateTime();
            var newMinute = systemDateTime.Minute + change;
            var newHour = systemDateTime.Hour;

            // Minute wraps carry into the hour: 10:59 plus one gives 11:00, and 00:00 minus one
            // gives 23:59. The hour wrap below does not carry into the day.
            switch (newMinute)
            {
                case > 59:
                    newMinute = 0;
                    newHour++;
                    break;
                case < 0:
                    newMinute = 59;
                    newHour--;
                    break;
            }

            if (newHour > 23) newHour = 0;
            if (newHour < 0) newHour = 23;

            var newDateTime = new DateTime(systemDateTime.Year, systemDateTime.Month, systemDateTime.Day,
                newHour, newMinute, systemDateTime.Second);
            UpdateTime(manualChange: true, newDateTime);
        }

        private void UpdateTime(bool manualChange = false, DateTime? newDateTime = null, bool skipClockHands = false)
        {
            // A manual change marks the time as edited even when no value is supplied. In that
            // case the method returns without redrawing anything.
            if (manualChange)
                hasChangedTime = true;

            if (manualChange && !newDateTime.HasValue)
                return;

            var systemDateTime = newDateTime ?? SaveDataManager.Instance.GetCurrentDateTime();
            // Stores the underlying value rather than the override, so steppers keep editing it
            // even while an override is being shown.
            localDateTime = systemDateTime;
            var displayTime = isTimeOverriden ? overrideDateTime : systemDateTime;
            // Month, AM/PM and weekday names are formatted with a culture built from the selected
            // locale's code, which is why a locale change triggers a redraw.
            var culture = new System.Globalization.CultureInfo(LocalizationSettings.SelectedLocale.Identifier.Code);

            yearLabel.text = displayTime.Year.ToString();
            monthLabel.text = displayTime.ToString("MMM", culture);
            dayLabel.text = displayTime.Day.ToString("D2");
            // Converts to 12-hour form: 0 becomes 12 and 13 becomes 1.
            var hours = displayTime.Hour % 12 == 0 ? 12 : displayTime.Hour % 12;
            hourDigitLabel.text = hours.ToString();
            // Pads the minute to two digits, so 7 shows as "07".
            minuteDigitLabel.text = displayTime.Minute < 10 ? $"0{displayTime.Minute}" : displayTime.Minute.ToString();
            amPmLabel.text = displayTime.ToString("tt", culture);
            dayOfWeekLabel.text = displayTime.ToString("dddd", culture);

            if (!skipClockHands)
                clockSettingsController.UpdateClock(hours, displayTime.Minute, isTimeOverriden);

            // The moon phase is updated even when the hands are skipped.
            clockSettingsController.UpdateMoonPhase(displayTime);

            // Only manual edits broadcast the time-changed event and count the TimeChanged metric.
            // The braced block below runs only when manualChange is true.
            if (!manualChange) return;
            {
                DEOSEvent.Sender.SendTimeChangedEvent(displayTime);
                DaemonSystemDataController.CaptureIncrementData(DEDaemonMetric.TimeChanged);
            }
        }

        public void ApplyTheme(DETheme deTheme)
        {
            thematicButtons.ForEach(button => button.image.color = deTheme.DefaultBg);
            dividers.ForEach(divider => divider.color = deTheme.SecondarySeparator);
        }

        public void ReceiveMessage(DEThemeEvent deEvent)
        {
            ApplyTheme(deEvent.DETheme);
        }

        /// <summary>
        /// Any event type not handled here throws ArgumentOutOfRangeException.
        /// </summary>
        public void ReceiveMessage(DETimeSettingsEvent timeEvent)
        {
            switch (timeEvent.EventType)
            {
                case DETimeSettingsType.DisableTimeInteractions:
                    DisableInteractions();
                    break;
                case DETimeSettingsType.SetDateTime:
                    SetOverridenDateTime(timeEvent.dateTime, timeEvent.animated, timeEvent.animationSpeed);
                    break;
                case DETimeSettingsType.RestoreDefaultDateTime:
                    RestoreDefaultDateTime(timeEvent.animated, timeEvent.animationSpeed);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
