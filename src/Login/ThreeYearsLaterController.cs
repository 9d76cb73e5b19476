using System.Collections;
using Audio;
using OS;
using Progress;
using UnityEngine;
using Utils;

namespace Login
{
    /// <summary>
    /// Transitions to the relevant login screen for the corresponding progression level
    /// after a PSOD or player login.
    /// </summary>
    public class ThreeYearsLaterController : MonoBehaviour
    {
        [SerializeField] private int countdownDuration;

        private void Start()
        {
            AudioController.Instance.ToggleWhiteNoiseAmbience(false);
            StartCoroutine(RestorePreviousSessionCoroutine());
        }

        /// <summary>
        /// Display a countdown until the Os restart.
        /// </summary>
        /// <returns></returns>
        private IEnumerator RestorePreviousSessionCoroutine()
        {
            // Waits one second per count, so countdownDuration 4 takes about four seconds. Zero or
            // less switches scenes immediately.
            for (float duration = countdownDuration; duration > 0f; duration--)
            {
                yield return new WaitForSeconds(1);
                // Silences all audio every second of the wait.
                AudioController.Instance.StopAllSound(DEUser.NotSet);
            }

            // reset the permission level back to what it is supposed to be for guppy
            SaveDataManager.Instance.SetPermissionLevel(DesktopExplorerUtils.GetPermissionForUser(DEUser.Guppy));
            // Both user and permission are set before the load, so GuppyDesktop opens as Guppy.
            SaveDataManager.Instance.SetCurrentUser(DEUser.Guppy);
            DESceneUtils.LoadScene(DEScene.GuppyDesktop);
        }
    }
}
