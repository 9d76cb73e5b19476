/*
 * Acts on the saved state of the chess-room chessboard. In the "default" state it runs the pawn
 * pickup action container, and in the after-pawn state it closes the chessboard folder window if
 * one is open. Any other state does nothing.
 */
using System.Collections;
using OS;
using Progress.SaveData.Tower;
using SODefinitions.Puzzle;
using UnityEngine;

namespace Progress.Actions.Tower.CommandActions.Gadmin
{
  using Windows;

  public class CheckChessboardStateAction : DEAction
  {
    [SerializeField] private ActionContainer pickUpPawnActions;
    public DEActionId ActionId => DEActionId.GAdminCheckChessboardState;
    public bool IsDebugIgnorable => false;

    private readonly string chessboardInteractableId = "int_GChessRoom_chessboard";
    private readonly string afterPawnState = "int_GChessRoom_chessboard_afterPawn";

    private readonly string chessboardFilepath = "root/chessboard.folder";

    public IEnumerator Execute()
    {
      var interactableState = TowerPersistenceRepository.Instance.GetInteractableState(chessboardInteractableId);

      // The two checks compare against different strings, so at most one branch runs per call.
      if (interactableState == "default") pickUpPawnActions.RunActions();

      if (interactableState == afterPawnState) {
        var chessboardWindow = DEWindowManager.Instance.GetWindow(chessboardFilepath);
        if (chessboardWindow) chessboardWindow.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation, false, true);
      }

      yield return null;
    }
  }
}
