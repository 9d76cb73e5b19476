/*
 * Starts an open-file action for a fixed chrono file as its own interruptable coroutine, then
 * immediately plays the F7 chrono interlude cutscene. The result of RunCoroutine is not yielded
 * on, so the file opening is not waited for.
 */
using System.Collections;
using Cutscene;

namespace Progress.Actions.Tower
{
    public class DEF7ChronoOpenAction : DEAction
    {
        public DEActionId ActionId => DEActionId.F7ChronoOpen;
        public bool IsDebugIgnorable => true;


        private readonly string f7ChronoFilepath = "tower_chrono/08-29-1997.res";
        public IEnumerator Execute()
        {
            // action to open the "08-29-1997.res" file
            Utils.DEInterruptableCoroutine.RunCoroutine(new DEOpenFileAction
            {
                checkForDuplicate = false,
                filepathToOpen = f7ChronoFilepath,
                dependsOnSoftware = false
            }.Execute());
            
            // Starts in the same step as the file action, so the cutscene and the file opening
            // proceed together.
            CutsceneController.Instance.PlayCutscene(DECutscene.TowerF7ChronoInterlude);
            yield return null;
        }
    }
}
