/*
 * Finds the scene's desktop bootstrapper and starts its safe-mode glitch setup without awaiting
 * it. The action completes after one frame while the glitch continues on its own.
 */
using System.Collections;
using Cysharp.Threading.Tasks;
using Program;
using Program.FileExplorer;
using UnityEngine;

namespace Progress.Actions.Tower.Cutscene {
    public class SafeModeDesktopGlitchAction : DEAction
    {
        public DEActionId ActionId => DEActionId.SafeModeTriggerDesktopGlitch;
        public bool IsDebugIgnorable => true;

        public IEnumerator Execute()
        {
            // FindObjectOfType returns null when no bootstrapper exists, and the next call would
            // then throw.
            var desktop = GameObject.FindObjectOfType<DesktopBootstrapper>();
            desktop.SetUpSafeModeGlitch().Forget();
            yield return null;
        }
    }
}
