/*
 * Waits a tenth of a second, then loads the HalibutPSOD scene in Single mode, which unloads every
 * scene currently loaded.
 */
using System.Collections;
using OS;
using Progress.Actions;
using Utils;

namespace Progress
{
    public class DETransitionScene : DEAction
    {
        public DEActionId ActionId => Actions.DEActionId.PlayGlitch;
        public bool IsDebugIgnorable => true;
        public System.Collections.IEnumerator Execute()
        {
            yield return new UnityEngine.WaitForSeconds(0.1f);
            DESceneUtils.LoadScene(DEScene.HalibutPSOD, UnityEngine.SceneManagement.LoadSceneMode.Single);
        }
    }
}
