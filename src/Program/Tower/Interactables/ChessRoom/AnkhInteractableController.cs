/*
 * Subscribes the ankh to tower events only while the component is enabled, and unsubscribes on
 * disable so an inactive ankh gets no messages.
 */
using Event;

namespace Program.Tower.Interactables.ChessRoom
{
    public class AnkhInteractableController : TowerInteractableController
    {
        public override void Initialize()
        {
            base.Initialize();
        }

        private void OnEnable()
        {
            DETowerObserver.Instance.AddSubscriber(this);
        }

        private void OnDisable()
        {
            DETowerObserver.Instance.DeleteSubscriber(this);
        }
    }
}
