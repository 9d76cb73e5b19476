/*
 * When its clip starts, and once per graph run, looks up HallwayDoor_DE in the NextRooms_Hallway
 * scene and triggers the glitch on the HallwayDoorController in its children.
 */
using UnityEngine;
using UnityEngine.Playables;
using Program.NextRooms.InteractableObjects.General;
using Utils;

namespace Cutscene.NextRooms {
    public class TimeMazeDoorGlitchBehaviour : PlayableBehaviour {
        private bool hasExecuted;

        public override void OnGraphStart(Playable playable) => hasExecuted = false;

        public override void OnBehaviourPlay(Playable playable, FrameData info) {
            if (hasExecuted) {
                Debug.Log("[TimeMazeDoorGlitchBehaviour] Already executed, skipping");
                return;
            }

            // Set before the lookup, so if the door is missing, no further search happens until
            // OnGraphStart clears the flag.
            hasExecuted = true;

            var doorGo = DESceneUtils.FindObjectInScene("NextRooms_Hallway", "HallwayDoor_DE");
            if (!doorGo) return;
            doorGo.GetComponentInChildren<HallwayDoorController>().GlitchTimeMazeDoor();
        }
    }
}
