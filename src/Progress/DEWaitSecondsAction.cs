/*
 * Pauses for secondsToWait of scaled time. It can first black out the desktop through the
 * ScreenSaverTransitioner component, which it finds by GameObject name.
 */
using System.Collections;
using OS.ScreenSaver;
using Progress.Actions;
using UnityEngine;

namespace Progress
{
    [System.Serializable]
    public class DEWaitSecondsAction : DEAction
    {
        [SerializeField] private float secondsToWait;
        [SerializeField] private bool withBlackoutFirst;
        public DEActionId ActionId => Actions.DEActionId.WaitSeconds;

        public System.Collections.IEnumerator Execute()
        {
            if (withBlackoutFirst)
            {
                // GameObject.Find only returns active objects. If none is named
                // ScreenSaverTransitioner, the blackout is skipped with an error log and the wait
                // still runs.
                var screenSaverTransitioner = GameObject.Find("ScreenSaverTransitioner");
                if (screenSaverTransitioner)
                {
                    var controller = screenSaverTransitioner.GetComponent<ScreenSaverTransitioner>();
                    controller.BlackoutDesktop();
                }
                else
                {
                    Debug.LogError("No ScreenSaverTransitioner found on scene");
                }
            }
            
            yield return new WaitForSeconds(secondsToWait);
            yield return new WaitForEndOfFrame();
        }

        public bool IsDebugIgnorable => true;
    }
}
