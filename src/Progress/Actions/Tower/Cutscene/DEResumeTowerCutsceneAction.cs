/*
 * Resumes the cutscene on the active tower cutscene controller, but only when one is playing and
 * its state is Paused. Resuming a running cutscene does nothing, and the action completes after
 * one frame.
 */
using Cutscene;
using Program.Tower.Cutscene;
using Program.Tower.Navigation;

namespace Progress.Actions.Tower.Cutscene
{
    /// <summary>
    /// Resume the paused cutscene
    /// </summary>
    public class DEResumeTowerCutsceneAction : DEAction
    {
        public DEActionId ActionId => DEActionId.ResumeTowerCutscene;
        public bool IsDebugIgnorable => true;

        public System.Collections.IEnumerator Execute()
        {
            var cutsceneController = TowerSceneNavigationController.Instance.GetActiveTowerCutsceneController();
            var currentPlayingCutscene = cutsceneController.GetCurrentPlayingCutsceneId();
            var cutsceneState = cutsceneController.GetCutsceneState();
            // Both conditions must hold, so a stray resume with nothing playing is ignored.
            if (currentPlayingCutscene != DETowerCutscene.None && cutsceneState == DECutsceneState.Paused)
            {
                cutsceneController.ResumeCutscene();
            }
            
            yield return null;
        }
    }
}
