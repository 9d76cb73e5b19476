/*
 * Clears the title glitch on every open window whose file path matches filepathToRemoveGlitch,
 * then yields one frame. If no window matches, nothing changes.
 */
using System.Collections;
using Progress.Actions;
using Windows;

namespace Progress
{
    public class DERemoveGlitchMultipleFileAction : DEAction
    {
        [UnityEngine.SerializeField] public string filepathToRemoveGlitch;
        public DEActionId ActionId => Actions.DEActionId.RemoveWindowTitleGlitch;
        public bool IsDebugIgnorable => true;
        public System.Collections.IEnumerator Execute()
        {
            foreach(WindowController windowController in DEWindowManager.Instance.GetAllWindowInstancesForFilepath(filepathToRemoveGlitch))
            {
                windowController.SetTitleGlitch(false);
            }
            yield return null;
        }
    }
}
