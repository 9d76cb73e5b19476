/*
 * Moves the Tower camera from one of three main-hall nodes to the orb room entrance through a
 * fixed sequence of navigation steps. Tower interaction is turned off while the camera moves, and
 * each step finishes before the next one starts.
 */
using System;
using System.Collections;
using Cysharp.Threading.Tasks;
using OS;
using UnityEngine;

namespace Progress.Actions.Tower.CommandActions.RoomNavigation
{
  using Program.Tower.Navigation;
  using Windows;

  public class DECameraNavigateToOrbRoomAction : DEAction
  {
    private readonly string mainHallEntranceNodeId = "mainHall_entrance";
    private readonly string mainHallCenterNodeId = "mainHall_center";

    private readonly string mainHallPortraitRoomNodeId = "mainHall_portraitRoomEntrance";
    public DEActionId ActionId => DEActionId.CameraNavigateToOrb;
    public bool IsDebugIgnorable => true;

    public IEnumerator Execute()
    {
      var towerWindowController = DEWindowManager.Instance.GetWindow(Program.DESoftwareType.Tower);

      var towerController = towerWindowController.GetComponent<Program.Tower.TowerController>();

      // Interaction is disabled only when the window has a TowerController; the same check guards
      // re-enabling it at the end.
      if (towerController) towerController.DisableInteraction();

      var navState = TowerRoomNavigationController.Instance.GetCurrentNavigationState();

      // From the entrance the route is forward, left, forward; from the centre it is one step
      // forward; from the portrait-room entrance it is two steps forward.
      if (navState.currentNodeId == mainHallEntranceNodeId) {
        yield return TowerRoomNavigationController.Instance.MoveForward().ToCoroutine();
        yield return TowerRoomNavigationController.Instance.TurnLeft().ToCoroutine();
        yield return TowerRoomNavigationController.Instance.MoveForward().ToCoroutine();
      } else if (navState.currentNodeId == mainHallCenterNodeId) {
        yield return TowerRoomNavigationController.Instance.MoveForward().ToCoroutine();
      } else if (navState.currentNodeId == mainHallPortraitRoomNodeId) {
        yield return TowerRoomNavigationController.Instance.MoveForward().ToCoroutine();
        yield return TowerRoomNavigationController.Instance.MoveForward().ToCoroutine();
      } else {
        // An unknown start node moves nothing, but the code still falls through to re-enable
        // interaction.
        Debug.LogError("Calling DECameraNavigateToOrbRoomAction from an invalid position");
      }

      // Restores interaction and sets the tower input state to true after the moves, whichever
      // branch ran.
      if (towerController) {
        towerController.EnableInteraction();
        towerController.SetTowerInputState(true);
      }
    }
  }
}
