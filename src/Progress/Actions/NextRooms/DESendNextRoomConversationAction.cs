/*
 * Starts a one-off NextRooms conversation in the open Mall window. An opening dialogue built from
 * the configured loc keys offers a single option, and the dialogue for that option is bound to an
 * action that dismisses the interaction UI and gives control back to the player. If the window is
 * not open, it only logs a warning.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using OS;
using Event.NextRooms;
using Models.NextRooms;
using UnityEngine;
using UnityEngine.Serialization;


namespace Progress.Actions.NextRooms
{
  using Program.Mall;
  using Program.NextRooms.Roomies;
  using Windows;

  public class DESendNextRoomConversationAction : DEAction
  {
    [SerializeField] private List<string> locKeys;
    [SerializeField] private string finishDialogueOption;
    [SerializeField] private bool isNotification;
    private Dictionary<DENextRoomsDialogue, Action> dialogueBindings;

    public DEActionId ActionId => DEActionId.SendNextRoomConversation;
    public bool IsDebugIgnorable => true;

    public IEnumerator Execute()
    {
      var nextRoomsWindow = DEWindowManager.Instance.GetWindow(Program.DESoftwareType.Mall);

      if (!nextRoomsWindow) {
        Debug.LogWarning("Attempted to send NextRooms Conversation without the NextRooms open");
        yield break;
      }

      var nextRoomsController = nextRoomsWindow.GetComponent<NextRoomWindowController>();

      // A new binding map is built on each run, so a second Execute does not keep the previous
      // run's entries.
      dialogueBindings = new Dictionary<DENextRoomsDialogue, Action>();

      var initialDialogue = new DENextRoomsDialogue
      {
        dialogueId = "DESendNextRoomConversationAction",
        dialogueLocKeys = locKeys.ToArray(),
        options = new[] { finishDialogueOption }
      };

      // The finish dialogue uses finishDialogueOption as its id, its only text key and its action
      // binding; with an option of "done", all three would be "done".
      var finishDialogue = new DENextRoomsDialogue
      {
        dialogueId = finishDialogueOption,
        dialogueLocKeys = new[] { finishDialogueOption },
        actionBinding = finishDialogueOption
      };

      // The bound action is keyed by the finish dialogue object itself, and it hides the
      // interaction UI before re-enabling player controls.
      dialogueBindings.Add(finishDialogue, () =>
      {
        nextRoomsController.DismissInteractionUI();
        nextRoomsController.EnableNextRoomPlayerControls();
      });

      DEMallEvent.Sender.SendConversationEvent(initialDialogue, dialogueBindings, null, null, isNotification, "",
        DERoomie.None);
      yield return null;
    }
  }
}
