using System;
using OS.Daemon;
using Progress;
using Steam;
using UnityEngine;

namespace OS.ScreenSaver
{
    /// <summary>
    /// Turns a screen saver on and off and reports how long it has been running.
    /// </summary>
    /// <remarks>
    /// Wall-clock time is captured in <see cref="ActivateScreenSaver"/> and
    /// accumulated in <see cref="DeactivateScreenSaver"/> (and when the component
    /// gets disabled), so the measurement is independent of <c>Time.timeScale</c>.
    ///
    /// The time spent is accumulated per user (<see cref="DEDaemonMetric.TimeSpentOnScreenSavers"/>
    /// and the Maximus-only <see cref="DEDaemonMetric.MaxTimeSpentOnScreenSavers"/>)
    /// and unlocks the Steam screen saver achievement after 10 minutes in total.
    /// </remarks>
    public class ScreenSaverController : MonoBehaviour
    {
        [SerializeField] private Camera screenSaverCamera;
        [SerializeField] private GameObject mainScreenSaverGO;
        /// <summary>
        /// When true, time spent never reaches any screen saver metric or the achievement.
        /// </summary>
        [SerializeField] private bool isFSS = false;

        /// <summary>
        /// Wall-clock time at which the currently-active screen saver turned on,
        /// or <c>default</c> when no screen saver is running.
        /// </summary>
        private DateTime _screenSaverActivatedAt;

        /// <summary>
        /// Method to activate the ScreenSaver
        /// </summary>
        public virtual void ActivateScreenSaver()
        {
            // Overwrites any earlier start time. Activating twice without deactivating drops the
            // first interval.
            _screenSaverActivatedAt = DateTime.UtcNow;

            mainScreenSaverGO.SetActive(true);
            screenSaverCamera.gameObject.SetActive(true);
        }

        /// <summary>
        /// Method to deactivate the ScreenSaver.
        /// </summary>
        public virtual void DeactivateScreenSaver()
        {
            AccumulateScreenSaverTime();

            // Unity's bool check is false for destroyed objects as well as null, so deactivating
            // during teardown does not throw.
            if (mainScreenSaverGO)
            {
                mainScreenSaverGO.SetActive(false);
            }

            if (screenSaverCamera)
            {
                screenSaverCamera.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Method to reset Screen Saver
        /// </summary>
        public void ResetScreenSaver()
        {
        }

        public virtual bool IsLockedInScreenSaver()
        {
            return false;
        }

        /// <summary>
        /// Covers a screen saver that is disabled while still running. If Deactivate has already
        /// run, the start time is default and nothing is added twice.
        /// </summary>
        private void OnDisable()
        {
            AccumulateScreenSaverTime();
        }

        /// <summary>
        /// Adds the wall-clock seconds of the screen saver that just turned off to
        /// every measurement the achievements rely on.
        /// </summary>
        private void AccumulateScreenSaverTime()
        {
            // The FSS screensavers are intermissions, not player-initiated screen
            // saving, so they must not count toward the screen saver metrics.
            if (isFSS)
            {
                return;
            }

            if (_screenSaverActivatedAt == default)
            {
                return;
            }

            var elapsedSeconds = (float)(DateTime.UtcNow - _screenSaverActivatedAt).TotalSeconds;
            // Cleared right after reading, so each activation is counted at most once.
            _screenSaverActivatedAt = default;

            var previousTotal = DaemonSystemDataController.GetData(DEDaemonMetric.TimeSpentOnScreenSavers);
            // A null value means nothing has been stored yet, so the total starts from 0.
            var total = (previousTotal != null ? Convert.ToSingle(previousTotal) : 0f) + elapsedSeconds;
            DaemonSystemDataController.CaptureData(DEDaemonMetric.TimeSpentOnScreenSavers, total);

            // Max-only measurement: only Maximus's screen savers count here.
            if (SaveDataManager.Instance.GetCurrentUser() == DEUser.Maximus)
            {
                var previousMaxTotal = DaemonSystemDataController.GetData(DEDaemonMetric.MaxTimeSpentOnScreenSavers);
                var maxTotal = (previousMaxTotal != null ? Convert.ToSingle(previousMaxTotal) : 0f) + elapsedSeconds;
                DaemonSystemDataController.CaptureData(DEDaemonMetric.MaxTimeSpentOnScreenSavers, maxTotal);
            }

            // Steam achievement: the user has spent at least 10 minutes in
            // screen savers in total.
            if (total >= 600f
                && !SteamAchievementService.Instance.IsAchievementUnlocked(SteamAchievementsConstants.TimeInScreenSavers))
            {
                // The threshold uses the all-user total. Example: a stored 540 s plus a 90 s
                // session gives 630 s and unlocks. The unlocked check skips repeat unlock calls.
                SteamAchievementService.Instance.UnlockAchievement(SteamAchievementsConstants.TimeInScreenSavers);
            }
        }
    }
}
