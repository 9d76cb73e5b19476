/*
 * Stops a countdown timer, but only in showcase builds. In any other build, or when no game object
 * named CountDownTimer(Clone) exists, it ends at once.
 */
using Program;
using Utils;
using UnityEngine;

namespace Progress.Actions
{
    public class DEStopCountdownTimerAction : DEAction
    {
        /// <summary>
        /// Neither property is assigned anywhere here, so they return the default value of
        /// DEActionId and false.
        /// </summary>
        public DEActionId ActionId { get; }
        public bool IsDebugIgnorable { get; }

        public System.Collections.IEnumerator Execute()
        {
            if (!BuildType.IsShowcase)
            {
                yield break;
            }

            GameObject countdownTimer  = GameObject.Find("CountDownTimer(Clone)");
            if (!countdownTimer)
            {
                yield break;
            }
            CountdownController countdownController = countdownTimer.GetComponent<CountdownController>();
            countdownController.Stop();
            yield return null;
        }
    }
}
