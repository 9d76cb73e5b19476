/*
 * Timeline clip that makes an already open window hover one of its context submenus. The asset
 * copies its serialized settings into the behaviour when the graph builds the playable. On play,
 * the behaviour takes the first matching open window from the taskbar and calls HoverMenu, and
 * does nothing when no window matches.
 */
using System.Linq;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Playables;

namespace Cutscene.ContextMenu
{
    public class HoverContextSubMenuAsset : PlayableAsset
    {
        [SerializeField]
        private bool isUniqueInstanceProgram;
        [SerializeField]
        private Program.DESoftwareType softwareType;
        [SerializeField]
        private string fileName;
        [SerializeField]
        private string menuName;
        [SerializeField]
        private string subMenuId;
        
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) {
            var playable = ScriptPlayable<HoverContextSubMenuBehaviour>.Create(graph);
            var behaviour = playable.GetBehaviour();
            behaviour.softwareType = softwareType;
            behaviour.fileName = fileName;
            behaviour.menuName = menuName;
            behaviour.subMenuId = subMenuId;

            return playable;
        }
    }

    public class HoverContextSubMenuBehaviour : PlayableBehaviour
    {
        public Program.DESoftwareType softwareType;
        public string fileName;
        public string menuName;
        public string subMenuId;
        public override void OnBehaviourPlay(Playable playable, FrameData info)
        {
            // A GameObject named Taskbar carrying a TaskbarController must exist in the scene, or
            // this line throws before any window is searched.
            var openWindows = GameObject.Find("Taskbar").GetComponent<TaskbarController>().GetAllOpenWindows();
            // A non-blank fileName matches on Filepath; a null, empty or whitespace-only fileName
            // falls back to matching softwareType.
            var window = openWindows.FirstOrDefault(window => fileName.IsNullOrWhitespace() ? window.softwareType == softwareType : window.Filepath == fileName);

            if (window != null)
            {
                window.HoverMenu(menuName, subMenuId);
            }
        }
    }
}
