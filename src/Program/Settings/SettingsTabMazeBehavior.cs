/*
 * When its object is clicked while the current user is Maximus and the maze screen-saver puzzle
 * has started, shows a centered warning notification; otherwise it does nothing. It changes no
 * state.
 */
using Progress;
using Event;
using Progress.Puzzles;
using UnityEngine;
using UnityEngine.EventSystems;
using Windows;

namespace Program.Settings
{
    public class SettingsTabMazeBehavior : MonoBehaviour, IPointerClickHandler
    {
        private const string alertTitleId = "CannotChangeScreenSaverDueToMazePuzzleTitle";
        private const string alertContentId = "CannotChangeScreenSaverDueToMazePuzzleBody";
        public void OnPointerClick(PointerEventData eventData)
        {
            var currentUser = SaveDataManager.Instance.GetCurrentUser();
            var mazePuzzleStarted = SaveDataManager.Instance.IsPuzzleStarted(DEPuzzleId.M_MazeScreenSaver);
            if (mazePuzzleStarted && currentUser == DEUser.Maximus)
            {
                // The two constants are passed as ids for the warning's title and body.
                DENotificationEvent.Sender.SendWarning(alertTitleId, alertContentId, WindowSpawningType.Centered);
            }
        }
    }
}
