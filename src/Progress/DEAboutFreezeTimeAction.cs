/*
 * Drives the taskbar clock's time settings to freeze or thaw in-game time. Execute opens the clock
 * through the taskbar, waits while isOpenClockRunning is true, and then takes the
 * TimeSettingsController. For a freeze it moves the shown date toward the serialized eclipse date
 * by simulated stepper clicks, year first, then month, then day, and only then calls FreezeTime. A
 * thaw calls ThawTime directly, though the clock is still opened first.
 */
using Progress.Actions;
using Program;
using System;
using System.Collections;
using UnityEngine;

namespace Progress
{
    [Serializable]
    public class DEAboutFreezeTimeAction : DEAction
    {
        public DEActionId ActionId => DEActionId.AboutFreezeTime;

        /// <summary>
        /// This is the target date. Each part is compared with the matching part of the saved
        /// current date to work out how many stepper clicks are needed.
        /// </summary>
        [SerializeField] private int eclipseYear;
        [SerializeField] private int eclipseMonth;
        [SerializeField] private int eclipseDay;

        public TimeFreezeType freezeType;
        public enum TimeFreezeType
        {
            Freeze,
            Thaw
        }
        private enum TimeStepperType
        {
            Year,
            Month,
            Day
        }

        public IEnumerator Execute()
        {
            TaskbarController taskbarController = GameObject.Find("Taskbar").GetComponent<TaskbarController>();

            taskbarController.DidClickOnClock();

            while(taskbarController.isOpenClockRunning)
            {
                yield return null;
            }

            TimeSettingsController timeSettingsController = taskbarController.GetTimeSettingsInstance();
            switch (freezeType)
            {
                case TimeFreezeType.Freeze:
                    // We need a little delay so the sequence starts after the canvas is ~90% on screen //
                    yield return new WaitForSeconds(.5f);

                    // Each diff is current minus target. If the current year is three above
                    // eclipseYear, diff is 3 and the minus stepper is clicked three times. A
                    // negative diff clicks plus, and a zero diff clicks nothing.
                    DateTime computerTime = SaveDataManager.Instance.GetCurrentDateTime();

                    yield return DECoroutineRunner.Run(TimeChangeSequence(computerTime.Year - eclipseYear, TimeStepperType.Year, timeSettingsController));
                    yield return DECoroutineRunner.Run(TimeChangeSequence(computerTime.Month - eclipseMonth, TimeStepperType.Month, timeSettingsController));
                    yield return DECoroutineRunner.Run(TimeChangeSequence(computerTime.Day - eclipseDay, TimeStepperType.Day, timeSettingsController));

                    timeSettingsController.FreezeTime();

                    // Holds the coroutine for one second after freezing before the action
                    // finishes.
                    yield return new WaitForSeconds(1f);

                    break;
                case TimeFreezeType.Thaw:
                    timeSettingsController.ThawTime();

                    break;
            }

            yield return new WaitForEndOfFrame();
        }

        /// <summary>
        /// Picks the plus and minus stepper pair for the given field, then runs
        /// AutoChangeTimeSettings with the one that moves the value toward the target. The sign of
        /// diff chooses the direction and its size sets the click count.
        /// </summary>
        IEnumerator TimeChangeSequence(int diff, TimeStepperType stepperType, TimeSettingsController timeSettingsController)
        {
            Action plusStepper = null;
            Action minusStepper = null;

            switch (stepperType)
            {
                case TimeStepperType.Year:
                    plusStepper = timeSettingsController.YearStepperPlusClick;
                    minusStepper = timeSettingsController.YearStepperMinusClick;
                    break;
                case TimeStepperType.Month:
                    plusStepper = timeSettingsController.MonthStepperPlusClick;
                    minusStepper = timeSettingsController.MonthStepperMinusClick;
                    break;
                case TimeStepperType.Day:
                    plusStepper = timeSettingsController.DayStepperPlusClick;
                    minusStepper = timeSettingsController.DayStepperMinusClick;
                    break;
            }

            if (diff < 0)
            {
                yield return DECoroutineRunner.Run(AutoChangeTimeSettings(diff, plusStepper));
            }
            else if (diff > 0)
            {
                yield return DECoroutineRunner.Run(AutoChangeTimeSettings(diff, minusStepper));
            }
        }

        IEnumerator AutoChangeTimeSettings(int times, Action stepperMethod)
        {
            // Math.Abs lets callers pass a signed difference. Clicks are spaced 0.1 s apart, so a
            // difference of 5 takes about half a second.
            for (int i = 0; i < Math.Abs(times); i++)
            {
                stepperMethod();
                yield return new WaitForSeconds(.1f);
            }

            yield return new WaitForEndOfFrame();
        }

        public bool IsDebugIgnorable => true;
    }
}
