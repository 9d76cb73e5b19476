/*
 * When its clip starts, builds a one-off NextRooms conversation and sends it through the mall
 * event sender, but only if the Mall window is open. The main dialogue shows the configured lines
 * with one option. A second dialogue keyed by that option is bound to the window controller's
 * DismissInteractionUI, so choosing the option closes the interaction UI.
 */
using System.Collections.Generic;
using Event;
using Event.NextRooms;
using Models.NextRooms;
using Program;
using Program.Mall;
using Program.NextRooms.Roomies;
using UnityEngine;
using UnityEngine.Playables;
using Windows;

namespace Cutscene.NextRooms {
    public class SendNextRoomConversationBehaviour : PlayableBehaviour {
        public List<string> LocKeys;
        public string FinishDialogueOption;
        private Dictionary<DENextRoomsDialogue, System.Action> dialogueBindings;

        public override void OnBehaviourPlay(Playable playable, FrameData info) {
            var mallSystem = DEWindowManager.Instance.GetWindow(DESoftwareType.Mall);
            // With no open Mall window there is no controller to bind the finish action to, so the
            // conversation is skipped with a warning.
            if (!mallSystem) {
                Debug.LogWarning("Attempted to send NextRooms Conversation without the NextRooms open");
                return;
            }

            var nextRoomsController = mallSystem.GetComponent<NextRoomWindowController>();

            // A new dictionary is made on each play, so each sent conversation carries only this
            // play's binding.
            dialogueBindings = new Dictionary<DENextRoomsDialogue, System.Action>();
            var dialogue = new DENextRoomsDialogue {
                dialogueId = nameof(SendNextRoomConversationBehaviour),
                dialogueLocKeys = LocKeys.ToArray(),
                options = new[] { FinishDialogueOption }
            };

            var finishEvent = new DENextRoomsDialogue {
                dialogueId = FinishDialogueOption,
                dialogueLocKeys = new[] { FinishDialogueOption },
                actionBinding = FinishDialogueOption
            };

            // The key is the finish dialogue object itself, and the value is the controller's
            // dismiss method captured as a delegate.
            dialogueBindings.Add(finishEvent, nextRoomsController.DismissInteractionUI);

            DEMallEvent.Sender.SendConversationEvent(dialogue, dialogueBindings,
                null, null, false,
                string.Empty, DERoomie.None
            );
        }
    }
}
