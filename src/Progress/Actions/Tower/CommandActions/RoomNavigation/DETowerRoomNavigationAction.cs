/*
 * Performs one Tower navigation step, either moving forward or turning left or right, as chosen by
 * the serialized direction.
 */
using System;
using System.Collections;
using Cysharp.Threading.Tasks;
using OS;
using UnityEngine;

namespace Progress.Actions.Tower.CommandActions.RoomNavigation
{
  using Program.Tower.Navigation;

  [Serializable]
  public class DETowerRoomNavigationAction : DEAction
  {
    [SerializeField] private DERoomNavigationDirection direction;
    public DEActionId ActionId => DEActionId.TowerNavigation;
    public bool IsDebugIgnorable => true;

    public IEnumerator Execute()
    {
      // The switch picks the matching navigation call and the coroutine waits on it. Any other
      // enum value throws ArgumentOutOfRangeException before anything moves.
      yield return direction switch
      {
        DERoomNavigationDirection.Forward => TowerRoomNavigationController.Instance.MoveForward().ToCoroutine(),
        DERoomNavigationDirection.Left => TowerRoomNavigationController.Instance.TurnLeft().ToCoroutine(),
        DERoomNavigationDirection.Right => TowerRoomNavigationController.Instance.TurnRight().ToCoroutine(),
        _ => throw new ArgumentOutOfRangeException()
      };
    }
  }
}
