/*
 * Enables the forward entrance only once puzzle A_0Outside is cleared; EnableOnInteract lets other
 * code, such as the outside gate, enable it without that check.
 */
using Progress;
using Progress.Puzzles;

namespace Program.Tower.Interactables.Outside
{
    public class OutsideForwardEntranceInteractableController : TowerInteractableController
    {
        private bool isOutsidePuzzleBeaten = false;
        public override void Initialize()
        {
            base.Initialize();
            isOutsidePuzzleBeaten = SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.A_0Outside);
            SetIsInteractableEnabled(isOutsidePuzzleBeaten);
        }
        
        public void EnableOnInteract()
        {
            SetIsInteractableEnabled(true);
        }
    }
}
