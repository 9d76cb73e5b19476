/*
 * Sets the configured screen saver and, if setWaitTime is set, its wait time as well, which
 * defaults to 30 seconds. The screen saver call is awaited before the wait time call.
 */
using System;
using Cysharp.Threading.Tasks;
using OS;
using OS.ScreenSaver;
using UnityEngine;

namespace Progress.Actions
{
    [Serializable]
    public class DESetScreenSaverAction : DEAction
    {
        [SerializeField] public DEScreenSaver screenSaver;
        [SerializeField] public bool setWaitTime;
        [SerializeField] public float screenSaverWaitTime = 30.0f;
        /// <summary>
        /// Passed as the second argument to both setters. DERecoverScreenSaverAction passes that
        /// same argument as false.
        /// </summary>
        [SerializeField] private bool cachePreviousScreenSaver;

        public DEActionId ActionId => DEActionId.SetScreenSaver;
        
        public bool IsDebugIgnorable => false;

        public System.Collections.IEnumerator Execute()
        {
            ControlPanelController controlPanelController = ControlPanelController.Instance;
            
            yield return controlPanelController.SetScreenSaver(screenSaver, cachePreviousScreenSaver).ToCoroutine();
            
            // When setWaitTime is false, this action leaves the wait time alone and
            // screenSaverWaitTime is ignored.
            if (setWaitTime)
            {
                yield return controlPanelController.SetScreenSaverWaitTime(screenSaverWaitTime, cachePreviousScreenSaver).ToCoroutine();
            }
        }
    }
}
