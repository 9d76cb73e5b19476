namespace Program.Tower.Interactables
{
    /// <summary>
    /// Implement this interface if we need to predictably set the state
    /// of an interactable object.
    /// </summary>
    public interface ITowerInteractable
    {
        void Initialize();
        
        void OnHoverEnter();

        void OnHoverExit();
        
        void SetIsInteractableEnabled(bool isEnabled);

        /// <summary>
        /// State is passed as a string, so values are not checked at compile time.
        /// </summary>
        void SetState(string newState);
    }
}
