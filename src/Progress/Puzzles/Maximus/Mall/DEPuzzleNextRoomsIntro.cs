/*
 * Unlocks a roomie's first conversation when the mall reports that roomie unlocked. It subscribes
 * to mall events between InitializePuzzle and OnDestroy and passes UnlockRoomie events to a
 * helper. The helper maps Hazel, Kamarena and Femur to their serialized conversation ids and gives
 * each unlock to the NextRooms persistence repository.
 */
using System.Collections.Generic;
using Event;
using Event.NextRooms;
using Program;
using Program.Pizarro;
using Progress.SaveData;
using UnityEngine;
using UnityEngine.Rendering;
using Utils;

namespace Progress.Puzzles.Maximus.Mall
{
    [CreateAssetMenu(fileName = "M-NextRoomsIntro", menuName = "DEPuzzle/Max/M-NextRoomsIntro", order = 1)]
    public class DEPuzzleNextRoomsIntro : DEPuzzle, IDESubscriber<DEMallEvent>
    {
        /// <summary>
        /// These are inspector-set conversation ids, one per roomie, passed unchanged to
        /// UnlockConversationForRoomie.
        /// </summary>
        [SerializeField] private string kamarenaFirstConversationId = "MontsMovieInitialDialogue";
        [SerializeField] private string hazelFirstConversationId = "HazelInitialDialogue_Konami";
        [SerializeField] private string femurFirstConversationId = "FemurFirstConversation";

        public override List<DEUser> User => new() { DEUser.Maximus };

        public override List<DEPizarroTalkToMeDialogue> PizarroTalkToMeDialogues => new()
        {
            new DEPizarroTalkToMeDialogue("Generic_TalkToMe_18", DEPizarroAnimation.None)
        };

        public override void InitializePuzzle()
        {
            base.InitializePuzzle();
            DEMallObserver.Instance.AddSubscriber(this);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            DEMallObserver.Instance.DeleteSubscriber(this);
        }

        public void ReceiveMessage(DEMallEvent mallEvent)
        {
            // Only UnlockRoomie events reach the helper; this method ignores every other mall
            // event type, such as scene loads.
            if (mallEvent.Type == MallEventType.UnlockRoomie)
            {
                HandleUnlockRoomieEvent(mallEvent);
            }
        }

        private void HandleUnlockRoomieEvent(DEMallEvent mallEvent)
        {
            // A roomie other than these three falls through every branch and unlocks nothing.
            if (mallEvent.Roomie == global::Program.NextRooms.Roomies.DERoomie.Hazel)
            {
                // The repository receives both the roomie and the conversation id, so each unlock
                // is keyed to one roomie.
                NextRoomsPersistenceRepository.Instance.UnlockConversationForRoomie(global::Program.NextRooms.Roomies.DERoomie.Hazel, hazelFirstConversationId);
            }
            else if (mallEvent.Roomie == global::Program.NextRooms.Roomies.DERoomie.Kamarena)
            {
                NextRoomsPersistenceRepository.Instance.UnlockConversationForRoomie(global::Program.NextRooms.Roomies.DERoomie.Kamarena, kamarenaFirstConversationId);
            }
            else if (mallEvent.Roomie == global::Program.NextRooms.Roomies.DERoomie.Femur)
            {
                NextRoomsPersistenceRepository.Instance.UnlockConversationForRoomie(global::Program.NextRooms.Roomies.DERoomie.Femur, femurFirstConversationId);
            }
        }
    }
}
