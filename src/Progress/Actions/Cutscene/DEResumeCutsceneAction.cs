/*
 * Resumes the shared controller's cutscene when one is loaded and paused, then finishes after
 * yielding a single frame.
 */
using System.Collections;
using Cutscene;

namespace Progress.Actions.Cutscene
{
    public class DEResumeCutsceneAction : DEAction
    {
        public DEActionId ActionId => DEActionId.ResumeCutscene;
        public bool IsDebugIgnorable => true;

        public IEnumerator Execute()
        {
            var cutsceneController = CutsceneController.Instance;
            var playingCutscene = cutsceneController.GetCurrentPlayingCutsceneId();
            var cutsceneState = cutsceneController.GetCutsceneState();
            // Only a paused state is resumed, so playing or stopped cutscenes are left as they
            // are.
            if (playingCutscene != DECutscene.None && cutsceneState == DECutsceneState.Paused)
            {
                cutsceneController.ResumeCutscene();
            }
            yield return null;
        }
    }
}
