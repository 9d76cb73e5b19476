/*
 * Blinks a prompt label between two localized strings, swapping them every animationDuration
 * seconds. LocalizeStrings must finish first, because until then both cached strings are null.
 */
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Program.Mall.UI
{
    public class NextRoomPressToInteractController : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text label;

        private string keyDownId = "NextRoomsUI_PressToInteractDown";
        private string keyUpId = "NextRoomsUI_PressToInteractUp";

        [SerializeField]
        private float animationDuration = 1f;

        private float elapsedTime;
        
        private string keyDownLocalizedString;
        private string keyUpLocalizedString;

        private void Awake()
        {
            // Starting at the full duration makes the first Update swap the label at once instead
            // of after one interval.
            elapsedTime = animationDuration;
        }

        public async UniTask LocalizeStrings()
        {
            keyDownLocalizedString = await Utils.LocalizationUtils.GetLocalizedNextRoomsString(keyDownId);
            keyUpLocalizedString = await Utils.LocalizationUtils.GetLocalizedNextRoomsString(keyUpId);
        }

        private void Update()
        {
            elapsedTime += UnityEngine.Time.deltaTime;

            if (elapsedTime < animationDuration) return;
            
            // Any text other than the down string, including the initial text, switches to the
            // down string. The down string switches to the up string.
            label.text = label.text == keyDownLocalizedString ? keyUpLocalizedString : keyDownLocalizedString;
            elapsedTime = 0f;
        }

        private string UpdateLabelState(string text, string newId)
        {
            var pattern = "name=\"[^\"]*\"";
            var newText = System.Text.RegularExpressions.Regex.Replace(text, pattern, "name=\"" + newId + "\"");
            return newText;
        }
    }
}
