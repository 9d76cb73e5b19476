/*
 * Starts the glitch transition when a tower event names this interactable, but only if the player
 * stands at the window centre node and the persisted state is still "default".
 */
using Event.Tower;
using Program.Tower.Navigation;

namespace Program.Tower.Interactables.ChessRoom
{
    public class F7RightObjectInteractableController : GlitchTransitionInteractableController
    {
        private readonly string roomNodeCenterPos = "f2window_center";

        /// <summary>
        /// The event type is not checked, so a tower event of any type carrying this id goes on to
        /// the node and state tests.
        /// </summary>
        public override void ReceiveMessage(DETowerEvent deEvent)
        {
            if (deEvent.InteractableID != towerInteractableSO.interactableID)
            {
                return;
            }

            var currentRoomNode = TowerRoomNavigationController.Instance.GetCurrentNavigationState().currentNodeId; 
            if (currentRoomNode != roomNodeCenterPos)
            {
                return;
            }
            
            if (Progress.SaveData.Tower.TowerPersistenceRepository.Instance.GetInteractableState(
                    towerInteractableSO.interactableID) != "default")
                return;

            StartCoroutine(TransitionToObject());
        }
    }
}
