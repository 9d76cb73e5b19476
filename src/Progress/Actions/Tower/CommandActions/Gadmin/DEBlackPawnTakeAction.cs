/*
 * Removes the black pawn from the chessboard in the open Tower window and saves the chessboard
 * state as having had its black pawn picked up.
 */
using System.Collections;
using OS;
using Progress.Actions;
using Progress.Actions.Tower.CommandActions;
using SODefinitions.Puzzle;
using UnityEngine;
using UnityEngine.Serialization;
using DEActionId = Progress.Actions.DEActionId;

namespace Progress.Actions.Tower.CommandActions.Gadmin
{
  using Program.Tower.Interactables.ChessRoom;
  using Program.Tower.Navigation;
  using Windows;

  public class DEBlackPawnTakeAction : DEAction
  {
    public DEActionId ActionId => DEActionId.GAdminBlackPawnTake;
    public bool IsDebugIgnorable => true;
    private const string ChessboardInteractableId = "int_GChessRoom_chessboard";
    private const string ChessboardPickBlackPawnState = "int_GChessRoom_chessboard_pickedUpBlackPawn";

    public IEnumerator Execute()
    {
      // With no Tower window open, the action stops before touching either the scene or the saved
      // state.
      if (!DEWindowManager.Instance.GetWindow(Program.DESoftwareType.Tower)) {
        Debug.Log("calling tower action with no tower open");
        yield break;
      }

      // The as-cast gives null when the found interactable is not a
      // ChessboardInteractableController, and that skips the dissolve below.
      var interactable =
        TowerSceneNavigationController.Instance.GetInteractableFromId(ChessboardInteractableId) as
          ChessboardInteractableController;

      if (interactable) yield return interactable.DissolveAndDestroyBlackPawn();

      // The state is saved even when no chessboard interactable was found, as long as the Tower
      // window is open.
      global::Progress.SaveData.Tower.TowerPersistenceRepository.Instance.SetInteractableState(ChessboardInteractableId,
        ChessboardPickBlackPawnState);

      yield return null;
    }
  }
}
