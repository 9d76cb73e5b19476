/*
 * Asks listeners to disable one Tower navigation button, sending "left" when isLeft is set and
 * "right" otherwise.
 */
using System;
using System.Collections;
using OS;
using Event.Tower;
using UnityEngine;
using UnityEngine.Serialization;

namespace Progress.Actions.Tower.CommandActions.RoomNavigation
{
  [Serializable]
  public class DETowerDisableNavigationButtonAction : DEAction
  {
    [SerializeField] private bool isLeft;
    public DEActionId ActionId => DEActionId.TowerDisableNavigationButton;
    public bool IsDebugIgnorable => true;

    public IEnumerator Execute()
    {
      DETowerEvent.Sender.SendDisableNavigationButtonEvent(isLeft ? "left" : "right");
      // yield break ends the coroutine at once, without waiting a frame after the event.
      yield break;
    }
  }
}
