/*
 * Timeline clip that opens a named context menu on an already open window. The asset copies its
 * settings into the behaviour when the graph is built. On play, the behaviour takes the first
 * matching open window from the taskbar, calls OpenMenu, and skips the call when nothing matches.
 */
using System.Linq;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Playables;

namespace Cutscene.ContextMenu
{
    public class OpenContextMenuAsset : PlayableAsset
    {
        [SerializeField]
        private bool isUniqueInstanceProgram;
        [SerializeField]
        private Program.DESoftwareType softwareType;
        [SerializeField]
        private string fileName;
        [SerializeField]
        private string menuName;
        
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) {
            var playable = ScriptPlayable<OpenContextMenuBehaviour>.Create(graph);
            var behaviour = playable.GetBehaviour();
            behaviour.softwareType = softwareType;
            behaviour.fileName = fileName;
            behaviour.menuName = menuName;
            return playable;
        }
    }

    public class OpenContextMenuBehaviour : PlayableBehaviour
    {
        public Program.DESoftwareType softwareType;
        public string fileName;
        public string menuName;
        public override void OnBehaviourPlay(Playable playable, FrameData info)
        {
            var openWindows = GameObject.Find("Taskbar").GetComponent<TaskbarController>().GetAllOpenWindows();
            // The rule is picked once before searching. A non-blank fileName compares Filepath
            // only; otherwise the first window of the given softwareType wins, so with several
            // instances of one program the taskbar's order decides.
            var window = fileName.IsNullOrWhitespace() ? openWindows.FirstOrDefault(window => window.softwareType == softwareType) : openWindows.FirstOrDefault(window => window.Filepath == fileName);
            
            if (window)
            {
                window.OpenMenu(menuName);
            }
        }
    }
}
