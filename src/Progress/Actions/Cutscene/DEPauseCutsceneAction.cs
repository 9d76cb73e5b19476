/*
 * Pauses the cutscene held by the shared controller, if one is playing, and finishes after
 * yielding a single frame.
 */
using System.Collections;
using Cutscene;

namespace Progress.Actions.Cutscene
{
    public class DEPauseCutsceneAction : DEAction
    {
        public DEActionId ActionId => DEActionId.PauseCutscene;
        public bool IsDebugIgnorable => true;

        public IEnumerator Execute()
        {
            var cutsceneController = CutsceneController.Instance;
            var playingCutscene = cutsceneController.GetCurrentPlayingCutsceneId();
            var cutsceneState = cutsceneController.GetCutsceneState();
            // Skipping when nothing plays or it is already paused keeps a repeated pause from
            // reaching the controller.
            if (playingCutscene != DECutscene.None && cutsceneState != DECutsceneState.Paused)
            {
                cutsceneController.PauseCutscene();    
            }
            yield return null;
        }
    }
}
