/*
 * A terminal command whose empty-argument reply depends on saved tower state: it reads the
 * chessboard interactable's persisted state and changes the reply in only one case.
 */
using Progress.SaveData.Tower;
using Sirenix.OdinInspector;
using SODefinitions.Puzzle;
using SODefinitions.TerminalSO;
using UnityEngine;

namespace SODefinitions.TerminalSO
{
    [CreateAssetMenu(fileName = "ChessboardExitCommandSO", menuName = "Terminal/CustomCommands/ChessboardExit", order = 1)]
    public class GAdminChessboardExitCommandSO : TerminalCommandSO
    {
        private readonly string defaultStateId = "default";
        private readonly string pickingUpPawnId = "CMD_Tower_ExitLookChessboard_PickedUpPawn";
        
        public override string GetEmptyArgumentOutputID()
        {
            var chessboardState = TowerPersistenceRepository.Instance.GetInteractableState("int_GChessRoom_chessboard");
            
            // In state "default" the picked-up-pawn key is returned; any other value falls back to
            // the serialized emptyArgumentOutputID.
            if (chessboardState == defaultStateId)
            {
                return pickingUpPawnId;
            }
            
            return base.GetEmptyArgumentOutputID();
        }
    }
}
