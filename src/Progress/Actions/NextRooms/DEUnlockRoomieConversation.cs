/*
 * Unlocks a conversation for a roomie in saved data, then notifies listeners through a Mall event
 * that carries the end-of-conversation callback.
 */
using System.Collections;
using OS;
using Event.NextRooms;
using Progress.SaveData;
using UnityEngine;
using UnityEngine.Serialization;

namespace Progress.Actions.NextRooms
{
  using Program.NextRooms.Roomies;

  public class DEUnlockRoomieConversation : DEAction
  {
    [SerializeField] public DERoomie roomie;
    [SerializeField] public string conversationId;
    public MallConversationEndCallback EndConversationCallback;
    public DEActionId ActionId => DEActionId.UnlockRoomieConversation;
    public bool IsDebugIgnorable => true;

    public IEnumerator Execute()
    {
      // A conversation that is already finished is not unlocked again and no event is sent; the
      // coroutine ends here.
      if (NextRoomsPersistenceRepository.Instance.IsRoomieConversationFinished(roomie, conversationId)) yield break;

      NextRoomsPersistenceRepository.Instance.UnlockConversationForRoomie(roomie, conversationId);
      DEMallEvent.Sender.UnlockConversation(roomie, conversationId, EndConversationCallback);
      yield return null;
    }
  }
}
