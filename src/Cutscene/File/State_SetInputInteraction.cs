/*
 * Timeline clip that toggles whether the player can interact during a cutscene. It updates the
 * input controller's cutscene mode, the taskbar and, when a Mall window is open, the next-room
 * player controls.
 */
namespace Cutscene.File
{
    using DEInput;
    using Program.Mall;
    using UnityEngine;
    using UnityEngine.Playables;
    using Windows;

    public class SetInputInteractionAsset : PlayableAsset
    {
        [SerializeField] bool isInputInteractable;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var playable = ScriptPlayable<SetInputInteractionBehaviour>.Create(graph);
            var behavior = playable.GetBehaviour();
            behavior.IsInputInteractable = isInputInteractable;
            return playable;
        }
    }

    public class SetInputInteractionBehaviour : PlayableBehaviour
    {
        public bool IsInputInteractable;

        public override void OnBehaviourPlay(Playable playable, FrameData info)
        {
            // The flag is inverted: making input non-interactable turns cutscene input mode on.
            InputController.Instance.SetCutsceneInput(!IsInputInteractable);
            // This requires a GameObject named exactly "Taskbar" with a TaskbarController. If it
            // is missing, Find or GetComponent returns null and this call throws.
            GameObject.Find("Taskbar").GetComponent<TaskbarController>().SetTaskbarInteractable(!IsInputInteractable);

            var mallWindow = DEWindowManager.Instance.GetWindow(Program.DESoftwareType.Mall);

            // The Unity object bool test skips the Mall step when no Mall window exists or it has
            // been destroyed.
            if (mallWindow) {
                var mallManager = mallWindow.GetComponent<NextRoomWindowController>();
                if (IsInputInteractable)
                    mallManager.EnableNextRoomPlayerControls();
                else
                    mallManager.DisableNextRoomPlayerControls();
            }
        }
    }
}
