/*
 * Waits 0.1 seconds of scaled time, then loads the configured scene through DESceneUtils.
 */
using System.Collections;
using UnityEngine;

namespace Progress
{
    public class DEGoToScene : DEAction
    {
        [SerializeField]
        private OS.DEScene sceneToTransitionTo;

        public Actions.DEActionId ActionId => Actions.DEActionId.GoToScene;

        public bool IsDebugIgnorable => true;

        public IEnumerator Execute()
        {
            yield return new WaitForSeconds(0.1f);
            Utils.DESceneUtils.LoadScene(this.sceneToTransitionTo);
        }
    }
}
