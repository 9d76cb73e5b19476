/*
 * Pauses the cutscene on the active tower cutscene controller, but only when one is playing and it
 * is not already paused. Repeated pause actions therefore do nothing, and the action completes
 * after one frame.
 */
using Cutscene;
using Program.Tower.Cutscene;
using Program.Tower.Navigation;

namespace Progress.Actions.Tower.Cutscene
{
    /// <summary>
    /// Pause the current playing cutscene
    /// </summary>
    public class DEPauseTowerCutsceneAction : DEAction
    {
        public DEActionId ActionId => DEActionId.PauseTowerCutscene;
        public bool IsDebugIgnorable => true;

        public System.Collections.IEnumerator Execute()
        {
            var cutsceneController = TowerSceneNavigationController.Instance.GetActiveTowerCutsceneController();
            var currentPlayingCutscene = cutsceneController.GetCurrentPlayingCutsceneId();
            var cutsceneState = cutsceneController.GetCutsceneState();
            // None means there is nothing to pause, and the Paused check keeps PauseCutscene from
            // being called twice.
            if (currentPlayingCutscene != DETowerCutscene.None && cutsceneState != DECutsceneState.Paused)
            {
                cutsceneController.PauseCutscene();
            }
            
            yield return null;
        }
    }
}
