// Stand-in for UnityEngine.EventSystems' UIBehaviour, BaseRaycaster and EventSystem (selection and raycasts; no input module; the object the host's pointer stands over).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        // The engine finds these messages by name; being virtual, a subclass's override is the one that runs.
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }

        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        internal static readonly List<BaseRaycaster> active = new List<BaseRaycaster>();

        public abstract Camera eventCamera { get; }
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);

        protected override void OnEnable() { base.OnEnable(); if (!active.Contains(this)) active.Add(this); }
        protected override void OnDisable() { active.Remove(this); base.OnDisable(); }
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> systems = new List<EventSystem>();
        private GameObject selected;
        private bool selecting;
        private GameObject pointed;
        private Vector2 pointedAt;

        internal bool alreadySelecting => selecting;

        public static EventSystem current => systems.Count > 0 ? systems[0] : null;

        public GameObject currentSelectedGameObject => selected;

        protected override void OnEnable() { base.OnEnable(); if (!systems.Contains(this)) systems.Add(this); }
        protected override void OnDisable() { systems.Remove(this); base.OnDisable(); }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        /// <summary>Deselects the current object (IDeselectHandler) and selects the new one (ISelectHandler).</summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (selecting)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            selecting = true;
            try
            {
                if (selected == this.selected) return;
                ExecuteEvents.Execute(this.selected, pointer, ExecuteEvents.deselectHandler);
                this.selected = selected;
                ExecuteEvents.Execute(selected, pointer, ExecuteEvents.selectHandler);
            }
            finally { selecting = false; }
        }

        /// <summary>Stand-in only: the pointer stands over this object at this screen point, as a screen shows it there above
        /// all else (the host lays no parts out): a raycast at that point hits the object, then its ancestors, and nothing else.</summary>
        public void PointAt(GameObject target, Vector2 screenPoint) => (pointed, pointedAt) = (target, screenPoint);

        /// <summary>The object the pointer stands over at this point (within a pixel), if any.</summary>
        internal GameObject PointedAt(Vector2 position) =>
            pointed != null && pointed.activeInHierarchy && (position - pointedAt).sqrMagnitude < 1f ? pointed : null;

        /// <summary>Asks every active raycaster and sorts the hits top-most first (where the pointer stands over an object: it, then its ancestors).</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (var module in BaseRaycaster.active.ToArray())
                if (module != null && module.IsActive()) module.Raycast(eventData, raycastResults);
            var pointedObject = PointedAt(eventData.position);
            var sorted = pointedObject != null
                ? raycastResults.OrderBy(r => Height(pointedObject.transform, r.gameObject.transform)).ToList()
                : raycastResults.OrderByDescending(r => r.sortingOrder).ThenByDescending(r => r.depth).ToList();
            raycastResults.Clear();
            raycastResults.AddRange(sorted);
        }

        // How many levels the ancestor stands above the node.
        private static int Height(Transform node, Transform ancestor)
        {
            var height = 0;
            for (var t = node; t != null && t != ancestor; t = t.parent) height++;
            return height;
        }
    }
}
