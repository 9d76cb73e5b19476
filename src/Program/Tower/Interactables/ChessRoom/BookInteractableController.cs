/*
 * Listens for room events while enabled. It rereads the book's saved interactable state at
 * initialization and again whenever a state-change event names the book's id.
 */
using Event;
using Event.Tower;
using Progress.SaveData.Tower;

namespace Program.Tower.Interactables.ChessRoom
{
    public class BookInteractableController : TowerInteractableController, IDESubscriber<DETowerRoomEvent>
    {
        private const string BookUnlockedFigureheadState = "int_GChessRoom_book_unlockedFigurehead";
        /// <summary>
        /// The book's id is fixed here rather than taken from the scriptable object, and it is used
        /// both for the persistence lookup and to match incoming events.
        /// </summary>
        private const string BookInteractableId = "int_GChessRoom_book";
        
        public override void Initialize()
        {
            base.Initialize();
            CheckBookFigureheadState();
        }

        private void OnEnable()
        {
            DETowerRoomObserver.Instance.AddSubscriber(this);
        }

        private void OnDisable()
        {
            DETowerRoomObserver.Instance.DeleteSubscriber(this);
        }

        private void CheckBookFigureheadState()
        {
            var isFigureheadUnlocked =
                TowerPersistenceRepository.Instance.GetInteractableState(BookInteractableId) == BookUnlockedFigureheadState;
        }

        /// <summary>
        /// Events that are not InteractableStateChanged return early, as do state changes of other
        /// interactables, so only a change to this book triggers the recheck.
        /// </summary>
        public void ReceiveMessage(DETowerRoomEvent deEvent)
        {
            if (deEvent.EventType != DETowerRoomEventType.InteractableStateChanged)
            {
                return;
            }
            
            if (deEvent.InteractableId != BookInteractableId)
            {
                return;
            }
            
            CheckBookFigureheadState();
        }
    }
}
