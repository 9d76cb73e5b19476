/*
 * Runs a countdown shown as mm:ss that starts on a StartCountDown OS event and stops on
 * FinishCountDown, focusing the window and playing a sound for each. While it runs, Update
 * subtracts frame time, and at zero it ends the countdown, broadcasts FinishCountDown, records a
 * failed showcase metric and plays the end cutscene. Stop and Resume pause and continue it without
 * resetting the time.
 */
using Audio;
using Cutscene;
using Event;
using OS.Daemon;
using Program.Mall;
using Progress;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Windows;

namespace Program
{
    public class CountdownController : MonoBehaviour, IDESubscriber<DEOSEvent>
    {
        [SerializeField] private TMP_Text timerLabel;
        [SerializeField] private float initialTime = 600f;
        
        private float currentTime;
        private bool isTimerActive;
        private WindowController windowController;

        private void Start()
        {
            TryGetComponent(out windowController);
            // The time is set only here, so a finished countdown is not refilled by later
            // StartCountDown events.
            currentTime = initialTime;
            DisplayTime();
            windowController.FinalizeFirstTimeSpawning();
        }

        public void Update()
        {
            if (!isTimerActive)
            {
                return;
            }

            currentTime -= Time.deltaTime;
            DisplayTime();

            // Hitting zero turns the timer off first, so the steps below run only once.
            if (!(currentTime <= 0)) return;
            isTimerActive = false;
            AudioController.PlayOneShot(FMODEvents.Instance.countdownEnd, 0.1f);
            DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.FinishCountDown)); 
            // Overwrites what DisplayTime just wrote: at -0.3 s minutes is -1 and seconds 59,
            // which would print "00:59".
            timerLabel.text = "00:00";
            DaemonSystemDataController.CaptureData(DEDaemonMetric.FailedShowcaseDemo, true);
            TriggerEndCutscene();
        }
        
        private void OnEnable()
        {
            DEOSObserver.Instance.AddSubscriber(this);
        }
        
        private void OnDisable()
        {
            DEOSObserver.Instance.DeleteSubscriber(this);
        }
        
        public void ReceiveMessage(DEOSEvent osEvent)
        {
            switch (osEvent.OSEventType)
            {
                case DEOSEventType.StartCountDown:
                    windowController.FocusWindow();
                    isTimerActive = true;
                    AudioController.PlayOneShot(FMODEvents.Instance.countdownStart, 0.1f);
                    break;
                case DEOSEventType.FinishCountDown:
                    windowController.FocusWindow();
                    isTimerActive = false;
                    AudioController.PlayOneShot(FMODEvents.Instance.countdownEnd, 0.1f);
                    break;
            }
        }
        
        private void TriggerEndCutscene()
        {
            AudioController.Instance.StopAllSound(DEUser.NotSet);
            CutsceneController.Instance.PlayCutscene(DECutscene.HalibutCaveEnd);
        }

        public void Stop()
        {
            isTimerActive = false;
        }

        public void Resume()
        {
            isTimerActive = true;
        }

        /// <summary>
        /// Example: 125.7 s gives minutes 2 and seconds floor(5.7) = 5, printed "02:05"; Max keeps
        /// each field from showing a negative number.
        /// </summary>
        private void DisplayTime()
        {
            int minutes = Mathf.FloorToInt(currentTime / 60f);
            int seconds = Mathf.FloorToInt(currentTime - minutes * 60);
            timerLabel.text = $"{Mathf.Max(minutes, 0):00}:{Mathf.Max(seconds, 0):00}";
        }
    }
}
