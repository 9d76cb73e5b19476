/*
 * Timeline clip that presses a submenu entry in one of the open program windows when the clip
 * starts playing. The asset copies the software type, file name, menu name and submenu id into the
 * behaviour. On play, the behaviour asks the Taskbar object's TaskbarController for all open
 * windows. It takes the first window that matches by file path, or by software type when no file
 * name is set; if none matches, nothing is pressed.
 */
using System.Linq;
using Program;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Playables;
using Windows;
using Object = UnityEngine.Object;

namespace Cutscene.ContextMenu
{
    public class PressContextMenuButtonAsset : PlayableAsset
    {
        [SerializeField]
        private bool isUniqueInstanceProgram;
        
        [SerializeField]
        private DESoftwareType softwareType;
        
        [SerializeField] 
        private string fileName;
        
        [SerializeField]
        private string menuName;
        
        [SerializeField]
        private string subMenuId;
        
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var playable = ScriptPlayable<PressContextMenuButtonBehaviour>.Create(graph);

            var behaviour = playable.GetBehaviour();
            behaviour.softwareType = softwareType;
            behaviour.fileName = fileName;
            behaviour.menuName = menuName;
            behaviour.subMenuId = subMenuId;
            
            return playable;
        }
    }


    public class PressContextMenuButtonBehaviour : PlayableBehaviour
    {
        public DESoftwareType softwareType;
        public string fileName;
        public string menuName;
        public string subMenuId;
        public override void OnBehaviourPlay(Playable playable, FrameData info)
        {
            // GameObject.Find returns null when no active object has this name, so an active
            // Taskbar with a TaskbarController must exist while the clip plays.
            var windows = GameObject.Find("Taskbar")
                .GetComponent<TaskbarController>()
                .GetAllOpenWindows();
            
            // A blank or whitespace-only file name selects by software type. Any other value must
            // equal the window's Filepath exactly, which is the only way to tell apart two open
            // windows of the same type.
            var window = windows.FirstOrDefault(window => fileName.IsNullOrWhitespace() 
                    ? window.softwareType == softwareType
                    : window.Filepath == fileName);

            if (window != null)
            {
                window.PressSubMenu(menuName, subMenuId);
            }
        }
    }
}
