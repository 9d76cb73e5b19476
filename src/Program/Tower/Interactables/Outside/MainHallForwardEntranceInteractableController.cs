/*
 * Keeps the main hall forward entrance disabled until puzzles A_1AOrb and A_1BPortrait are both
 * cleared in save data, or until EnableOnGateOpening forces it. The SetIsInteractableEnabled
 * override ANDs every request with that flag, so other callers cannot enable it early.
 */
using System.Linq;
using Progress;
using Progress.Puzzles;

namespace Program.Tower.Interactables.Outside
{
    public class MainHallForwardEntranceInteractableController : TowerInteractableController
    {
        private bool isBeatenState = false;
        public override void Initialize()
        {
            base.Initialize();
            isBeatenState = CheckForDisableGate();
            SetIsInteractableEnabled(isBeatenState);
        }

        public void EnableOnGateOpening()
        {
            // The flag must be set first; otherwise the override would turn the following true
            // request back into false.
            isBeatenState = true;
            SetIsInteractableEnabled(true);
        }
        
        public override void SetIsInteractableEnabled(bool isEnabled)
        {
            base.SetIsInteractableEnabled(isEnabled && isBeatenState);
        }

        private bool CheckForDisableGate()
        {
            var beatenPuzzles = SaveDataManager.Instance.GetClearedPuzzles().ToArray();
            return beatenPuzzles.Contains(DEPuzzleId.A_1AOrb) && beatenPuzzles.Contains(DEPuzzleId.A_1BPortrait);
        }
    }
}
