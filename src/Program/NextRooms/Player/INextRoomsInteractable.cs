/*
 * Contract for things the mall player can interact with; unless an implementer supplies its own,
 * the interaction distance is 5 and it counts as enabled.
 */
namespace Program.NextRooms.Player
{
    public interface INextRoomsInteractable
    {
        void Initialize();
        void InteractAction();
        public float GetMinDistanceForInteraction => 5;
        bool IsEnabled => true;
        NextRoomsInteractableType GetInteractableType();
        NextRoomsInteractableAnimationType GetInteractableAnimationType();

        void ToggleInteractionShader(bool toggle);

        void OnNextRoomsMinimized();
    }
}
