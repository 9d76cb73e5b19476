/*
 * Describes one NextRooms dialogue, its options and the characters involved, and looks up the
 * localized text of its lines in the nextrooms_dialogues table.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Program.NextRooms.Roomies;
using Program.NextRooms.Player;
using Sirenix.Utilities;
using UnityEngine;
using Utils;

namespace Models.NextRooms
{
    public class DENextRoomsDialogue
    {
        const string NextRoomsLocalizationTable = "nextrooms_dialogues";

        public string actionBinding;
        public bool  showOptionsEveryTime;
        public string dialogueId;
        public bool isPersistant;
        public string[] dialogueLocKeys;
        public string[] options;
        public DERoomie roomie = DERoomie.None;
        public string roomieConversationDate;
        public NextRoomsCharacterAnimationController playerCharacterAnimatorController;
        public NextRoomsCharacterAnimationController roomieCharacterAnimatorController;

        public async Task<string> GetLocalizedDialogueText(int index = 0, IList<object> replacements = null)
        {
            // An index past the end yields an empty string. With an empty dialogueLocKeys, for
            // example, Length - 1 is -1, so even index 0 returns empty.
            if (index > dialogueLocKeys.Length - 1)
            {
                Debug.LogError(string.Format("Index: {0} out of bounds for dialogueLocKeys", index));
                return "";
            }

            string dialogueLocKey = dialogueLocKeys[index];
            string localizedText = await LocalizationUtils.GetSoftwareLocalizedString(NextRoomsLocalizationTable, dialogueLocKey, replacements);
            if (localizedText.IsNullOrWhitespace())
            {
                // A missing key is only logged; the looked-up text is still returned as it came
                // back.
                Debug.LogWarning("LocKey: " + dialogueLocKey + " not found in Table: " + NextRoomsLocalizationTable);
            }
            return localizedText;
        }
    }
}
