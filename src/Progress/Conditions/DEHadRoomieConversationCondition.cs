/*
 * Condition met once the persistence repository records the configured conversation with the
 * configured roomie as finished; Completed wraps that synchronous lookup in an already-finished
 * UniTask.
 */
using System.Collections;
using Cysharp.Threading.Tasks;
using Event.NextRooms;
using Program.NextRooms.Roomies;
using Progress.SaveData;
using SODefinitions;
using UnityEngine;

namespace Progress.Conditions
{
    public class DEHadRoomieConversationCondition : DECondition
    {
        [SerializeField] private DERoomie roomie;
        [SerializeField] private string conversationId;

        public DEConditionId ConditionId => DEConditionId.HadRoomieConversation;

        public UniTask<bool> Completed()
        {
            return UniTask.FromResult(NextRoomsPersistenceRepository.Instance.IsRoomieConversationFinished(roomie, conversationId));
        }

        public IEnumerator ForceComplete()
        {
            // The roomie is added and its unlock event sent only when it is not already available,
            // so a repeated force-complete sends no second unlock event.
            if (!NextRoomsPersistenceRepository.Instance.GetAvailableRoomies().Contains(roomie))
            {
                NextRoomsPersistenceRepository.Instance.AddAvailableRoomie(roomie);
                DEMallEvent.Sender.SendNextRoomUnlockRoomieEvent(roomie);
            }
            
            NextRoomsPersistenceRepository.Instance.MarkConversationAsFinished(roomie, conversationId);
            yield return null;
        }
    }
}
