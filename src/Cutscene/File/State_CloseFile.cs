/*
 * Timeline clip that closes windows when it starts. The asset copies its settings onto
 * CloseFileBehavior. The behaviour either closes every open window except an exception list and
 * one fixed filepath, or closes only the windows whose filepath exactly matches one target. Each
 * close slides or uses the default animation, based on the flag for that mode.
 */
namespace Cutscene.File
{
    using Program;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.Playables;
    using Windows;

    public class CloseFileAsset : PlayableAsset
    {
        [SerializeField] private bool closeAllFiles;
        [SerializeField] private string filepathToClose;
        [SerializeField] private bool doCloseAnimation;
        /// <summary>
        /// Read only in close-all mode, where it must be non-null because Contains is called on it.
        /// </summary>
        [SerializeField] private List<string> exceptionFilepaths;
        [SerializeField] private bool doCloseAnimationInAllFiles;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var playable = ScriptPlayable<CloseFileBehavior>.Create(graph);
            var behaviour = playable.GetBehaviour();
            behaviour.FilepathToClose = filepathToClose;
            behaviour.doCloseAnimation = doCloseAnimation;
            behaviour.CloseAllFiles = closeAllFiles;
            behaviour.doCloseAnimationInAllFiles = doCloseAnimationInAllFiles;
            behaviour.ExceptionFilepaths = exceptionFilepaths;
            return playable;
        }
    }

    public class CloseFileBehavior : PlayableBehaviour
    {
        public bool CloseAllFiles;
        
        public bool doCloseAnimation;
        
        public bool doCloseAnimationInAllFiles;
        
        public List<string> ExceptionFilepaths;
        
        public string FilepathToClose;

        public override void OnBehaviourPlay(Playable playable, FrameData info)
        {
            if (CloseAllFiles) {
                var openFileWindows = DEWindowManager.Instance.GetAllWindows();
                // The loop runs from the end so indices stay valid if closing a window removes it
                // from the list being walked.
                for (var i = openFileWindows.Count - 1; i >= 0; i--) {
                    var openFileWindow = openFileWindows[i];
                    if (ExceptionFilepaths.Contains(openFileWindow.Filepath)) continue;
                    // The window with this exact filepath is always kept open in close-all mode,
                    // whether or not it appears in ExceptionFilepaths.
                    if (openFileWindow.Filepath == "soft_Pizarro") continue;
                    openFileWindow.CloseWindow(doCloseAnimationInAllFiles ? DEWindowCloseAnimation.Slide : DEWindowCloseAnimation.Default);
                }
            }
            else {
                // Results are filtered again by exact string equality and copied with ToList, so
                // closing walks a fixed snapshot.
                var windows = DEWindowManager.Instance.GetAllWindowInstancesForFilepath(FilepathToClose)
                    .Where(window => window.Filepath == FilepathToClose).ToList();
                for (var i = windows.Count - 1; i >= 0; i--) {
                    windows[i].CloseWindow(doCloseAnimation ? DEWindowCloseAnimation.Slide : DEWindowCloseAnimation.Default);
                }
            }
        }
    }
}
