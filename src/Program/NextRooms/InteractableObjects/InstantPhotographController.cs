/*
 * A photograph pickup that completes in one interaction, with no dialogue: it runs its configured
 * actions, reports its id as an interaction event and removes itself.
 */
using Event.NextRooms;
using Program.NextRooms.Player;
using SODefinitions.Puzzle;
using UnityEngine;

namespace Program.NextRooms.InteractableObjects
{
    public class InstantPhotographController : NextRoomsInteractable
    {
        [SerializeField] private Renderer photoRenderer;
        
        [SerializeField] private ActionContainer interactionActionContainer;

        #region Base Startup

        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Omnidirectional;
        protected override NextRoomsInteractableAnimationType InteractableAnimationType => NextRoomsInteractableAnimationType.Pickup;

        #endregion
        
        protected override string InteractableID => "XVendingMachine_photograph";
        
        public override void InteractAction()
        {
            // The actions and the event are sent before Destroy, which Unity defers to the end of
            // the frame, so this method still finishes normally while the object is being removed.
            interactionActionContainer.RunActions();
            DEMallEvent.Sender.SendInteractionEvent(InteractableID);
            Destroy(this.gameObject);
        }

        public override void ToggleInteractionShader(bool isEnabled)
        {
            photoRenderer.material.SetFloat(IsInteractable, (isEnabled ? 1 : 0));
        }
    }
}
