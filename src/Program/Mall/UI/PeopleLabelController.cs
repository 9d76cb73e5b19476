/*
 * Each time the object is enabled, fills a label with a localized people count derived from save
 * data.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Program.Mall.UI
{
    public class PeopleLabelController : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text peopleLabel;
        
        private const string PeopleLabelUIIndicator = "nextrooms_ui_people_indicator"; 

        /// <summary>
        /// Async, so the text is written only after the localized lookup completes.
        /// </summary>
        private async void OnEnable()
        {
            var nextRoomsRepository = Progress.SaveData.NextRoomsPersistenceRepository.Instance;
            var isTimeMazeAvailable = nextRoomsRepository.IsTimeMazeUnlocked();
            var hasSeenTimeMazeDoorCutscene = nextRoomsRepository.HasSeenTimeMazeDoorCutscene();
            var isTimeMazeAvailableToSolve = isTimeMazeAvailable && hasSeenTimeMazeDoorCutscene;
            var isTimeMazeCompleted = Progress.SaveDataManager.Instance.IsPuzzleCleared(Progress.Puzzles.DEPuzzleId
                .M_MaxCorkBoard);

            // The count is 2 only when the time maze is unlocked, its door cutscene has been seen
            // and its puzzle is not yet cleared; otherwise it is 1. The number goes to the
            // localized string as a text argument.
            var numberOfPeople = (isTimeMazeAvailableToSolve && !isTimeMazeCompleted) ? 2 : 1;
            var arguments = new List<object> { $"{numberOfPeople}" };
            peopleLabel.text = await Utils.LocalizationUtils.GetLocalizedNextRoomsString(PeopleLabelUIIndicator, arguments);
        }
    }
}
