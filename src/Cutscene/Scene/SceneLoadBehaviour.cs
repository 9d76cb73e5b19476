/*
 * On clip start, loads the configured scene in Single mode, which replaces all loaded scenes. It
 * first resets the session when moving from a desktop scene to a non-desktop one.
 */
using OS;
using Program;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using Utils;

namespace Cutscene.Scene {
    public class SceneLoadBehaviour : PlayableBehaviour {
        public DEScene scene;

        public override void OnBehaviourPlay(Playable playable, FrameData info) {
            // A desktop-to-desktop load, or any load that starts outside a desktop scene, keeps
            // the current session.
            if (DesktopExplorerUtils.IsDesktopScene(SceneManager.GetActiveScene()) &&
                !DesktopExplorerUtils.IsDesktopScene(DESceneUtils.GetSceneName(scene))) {
                SessionController.Instance.ResetSession();
            }

            DESceneUtils.LoadScene(scene, LoadSceneMode.Single);
        }
    }
}
