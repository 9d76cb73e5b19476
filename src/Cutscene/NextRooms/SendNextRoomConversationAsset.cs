/*
 * Timeline clip asset that hands a SendNextRoomConversationBehaviour the localization keys for its
 * conversation lines and the single option text that ends the conversation.
 */
using System.Collections.Generic;
using Models.NextRooms;
using Program.NextRooms.Roomies;
using UnityEngine;
using UnityEngine.Playables;

namespace Cutscene.NextRooms {
    public class SendNextRoomConversationAsset : PlayableAsset {
        [SerializeField] private List<string> locKeys;
        /// <summary>
        /// The behaviour uses this string as the only option shown, and also as the id, line key
        /// and action binding of the dialogue that dismisses the UI.
        /// </summary>
        [SerializeField] private string finishDialogueOption;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) {
            var playable = ScriptPlayable<SendNextRoomConversationBehaviour>.Create(graph);
            var behaviour = playable.GetBehaviour();

            behaviour.LocKeys = locKeys;
            behaviour.FinishDialogueOption = finishDialogueOption;

            return playable;
        }
    }
}
