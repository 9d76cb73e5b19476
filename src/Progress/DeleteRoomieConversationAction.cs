/*
 * Deletes the stored conversation named by conversationId for the chosen roomie through the
 * NextRoomsPersistenceRepository instance, then yields one frame. The action is not ignorable in
 * debug runs.
 */
using System.Collections;
using Program.NextRooms.Roomies;
using Progress.Actions;
using Progress.SaveData;
using UnityEngine;

namespace Progress
{
    public class DeleteRoomieConversationAction : DEAction
    {
        [SerializeField] private DERoomie roomie;
        [SerializeField] private string conversationId;
        public DEActionId ActionId => DEActionId.DeleteRoomieConversation;
        public bool IsDebugIgnorable => false;

        public IEnumerator Execute()
        {
            NextRoomsPersistenceRepository.Instance.DeleteConversationForRoomie(roomie, conversationId);
            yield return null;
        }
    }
}
