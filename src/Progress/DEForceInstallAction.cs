/*
 * Marks a program as installed in the save data and broadcasts a ProgramInstalled event. If the
 * program is already installed, it stops early and does neither. The save data is written before
 * the event is sent.
 */
using Event;
using OS;
using System.Collections;
using System.Linq;
using UnityEngine;

namespace Progress
{
    [System.Serializable]
    public class DEForceInstallAction : DEAction
    {
        [SerializeField]
        private Program.DESoftwareType softwareToInstall;

        public Actions.DEActionId ActionId => Actions.DEActionId.ForceInstall;

        public bool IsDebugIgnorable => false;

        public IEnumerator Execute()
        {
            var installedPrograms = SaveDataManager.Instance.GetSoftwareInstalled();
            if (installedPrograms.Contains(softwareToInstall))
            {
                // The early exit makes the action repeatable: a second run neither writes again
                // nor sends a duplicate event.
                yield break;
            }

            // Write into save data
            SaveDataManager.Instance.SetSoftwareInstalled(softwareToInstall);

            // Trigger event
            DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.ProgramInstalled, softwareToInstall));
            yield return null;
        }
    }
}
