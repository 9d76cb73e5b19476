/*
 * Restores the screen saver setting in one of two ways. By default it uses the screen saver and
 * wait time that the control panel returns as cached. When forceScreensaverType is set, it uses
 * the configured screenSaver with a fixed 300-second wait time. In both branches the wait time is
 * applied before the screen saver. Each call is awaited in turn, and each passes false as its
 * second argument.
 */
using Cysharp.Threading.Tasks;
using OS;
using OS.ScreenSaver;
using UnityEngine;

namespace Progress.Actions
{
    public class DERecoverScreenSaverAction : DEAction
    {
        [SerializeField] private bool forceScreensaverType;
        [SerializeField] private DEScreenSaver screenSaver;

        public DEActionId ActionId => DEActionId.RecoverScreenSaver;

        public bool IsDebugIgnorable => false;

        public System.Collections.IEnumerator Execute()
        {
            ControlPanelController controlPanelController = ControlPanelController.Instance;

            if (!forceScreensaverType)
            {
                DEScreenSaver cachedPreviousScreenSaver = controlPanelController.GetCachedScreenSaver();
                float cachedPreviousWaitTime = controlPanelController.GetCachedScreenSaverWaitTime();
                yield return controlPanelController.SetScreenSaverWaitTime(cachedPreviousWaitTime, false).ToCoroutine();
                yield return controlPanelController.SetScreenSaver(cachedPreviousScreenSaver, false).ToCoroutine();
            }
            else
            {
                // The 300-second value is fixed here. It does not come from any serialized field.
                yield return controlPanelController.SetScreenSaverWaitTime(300f, false).ToCoroutine();
                yield return controlPanelController.SetScreenSaver(screenSaver, false).ToCoroutine();
            }
        }
    }
}
