// Stand-in for UnityEngine.EventSystems' event data: BaseEventData, PointerEventData and RaycastResult (plain state).
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Empty here, unlike Unity, whose AbstractEventData has Use, used and Reset.
    /// </summary>
    public abstract class AbstractEventData { }

    public class BaseEventData : AbstractEventData
    {
        protected readonly EventSystem m_EventSystem;
        /// <summary>
        /// Only the event system is kept, while Unity's BaseEventData also exposes
        /// currentInputModule and selectedObject.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public Vector2 scrollDelta { get; set; }
        public InputButton button { get; set; }
        public int clickCount { get; set; }
        public float clickTime { get; set; }
        public bool eligibleForClick { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
        public Camera enterEventCamera => pointerCurrentRaycast.module == null ? null : pointerCurrentRaycast.module.eventCamera;
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
        public BaseRaycaster module;
        /// <summary>Draw order inside the module's canvas: higher is drawn later, on top.</summary>
        public int depth;
        public int sortingOrder;
        public Vector2 screenPosition;
    }
}
