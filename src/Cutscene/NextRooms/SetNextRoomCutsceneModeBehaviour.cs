/*
 * On clip start, finds the open Mall window and sets cutscene mode on its NextRoomWindowController
 * to the configured flag. If the window isn't open, it only logs and changes nothing.
 */
using Program;
using Program.Mall;
using UnityEngine;
using UnityEngine.Playables;
using Windows;

namespace Cutscene.NextRooms {
    public class SetNextRoomCutsceneModeBehaviour : PlayableBehaviour {
        public bool IsCutsceneMode;

        public override void OnBehaviourPlay(Playable playable, FrameData info) {
            var mallSystem = DEWindowManager.Instance.GetWindow(DESoftwareType.Mall);

            if (mallSystem) {
                mallSystem.GetComponent<NextRoomWindowController>().SetNextRoomCutsceneMode(IsCutsceneMode);
            } else {
                Debug.Log("[SetNextRoomCutsceneModeBehaviour]: Couldn't find an open NextRoom Instance");
            }
        }
    }
}
