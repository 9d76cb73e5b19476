/*
 * Switches the baked lightmaps of a mall section between the on and off sets, driven by whether
 * the BrokenCircuitsA puzzle is cleared. Start picks the set from save data, and ReceiveMessage
 * switches it again when that puzzle is completed. The progress subscription lasts only while the
 * component is enabled.
 */
using Event;
using Event.Progress;
using Program.NextRooms.Scene;
using Progress.Puzzles;
using UnityEngine;

namespace Program.NextRooms.InteractableObjects.General
{
    public class FirstFloorController : MonoBehaviour, IDESubscriber<DEProgressEvent>
    {
        [SerializeField]
        private DENextRoomSection currentSection;
        [SerializeField]
        private string onLightsId = "on";
        [SerializeField]
        private string offLightsId = "off";
        [SerializeField]
        private BakedLightsManager bakedLightsManager;
        
        private void OnEnable()
        {
            DEProgressObserver.Instance.AddSubscriber(this);
        }

        private void OnDisable()
        {
            DEProgressObserver.Instance.DeleteSubscriber(this);
        }

        private void Start()
        {
            var hasSeenLightsOffCutscene = Progress.SaveData.NextRoomsPersistenceRepository.Instance.GetHasSeenLightsOffCutscene();
            var puzzleChecker = Progress.SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.BrokenCircuitsA);
            // On the first floor both the puzzle and the lights-off cutscene are required; a
            // cleared puzzle with the cutscene unseen still gives the off set. Other sections need
            // only the puzzle.
            if (currentSection == DENextRoomSection.MallFirstFloor)
                bakedLightsManager.SetLightMapsFromId(puzzleChecker && hasSeenLightsOffCutscene ? onLightsId : offLightsId, false);
            else
                bakedLightsManager.SetLightMapsFromId(puzzleChecker ? onLightsId : offLightsId, false);
        }

        public void ReceiveMessage(DEProgressEvent progressEvent)
        {
            // Ignores every progress event except completion of BrokenCircuitsA. Unlike Start,
            // this path checks neither the cutscene flag nor the section, and it leaves the second
            // argument at its default.
            if (progressEvent.Type != DEProgressEventType.PuzzleCompleted) return;
            if (progressEvent.PuzzleId != DEPuzzleId.BrokenCircuitsA) return;
            var puzzleChecker = Progress.SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.BrokenCircuitsA);
            bakedLightsManager.SetLightMapsFromId(puzzleChecker ? onLightsId : offLightsId);
        }
    }
}
