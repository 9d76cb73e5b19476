/*
 * Holds a list of NextRooms dialogues and finds one by its id.
 */
using System.Collections.Generic;
using System.Linq;

namespace Models.NextRooms
{
    public class DENextRoomsDialogueList
    {
        public List<DENextRoomsDialogue> dialogueList;

        public DENextRoomsDialogue GetDialogueById(string dialogueId)
        {
            // Returns the first dialogue whose id matches, or null when none does.
            return dialogueList.FirstOrDefault(dialogue => dialogue.dialogueId == dialogueId);
        }
    } 
}
