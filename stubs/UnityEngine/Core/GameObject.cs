// Stand-in for UnityEngine.GameObject: components, active state, tag/layer, scene membership, the Find look-ups and SendMessageUpwards.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new();
        internal bool m_Active = true;
        internal SceneData m_Scene; // meaningful on root objects

        public Transform transform { get; }
        public GameObject gameObject => this;
        /// <summary>
        /// Any int is stored as the layer here, while Unity accepts only layers 0 to 31 and reports
        /// an error for other values.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is stored as the tag here, while Unity throws for a tag that is not defined
        /// in the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Type.EmptyTypes) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            m_Scene = SceneManager.SceneForNewObject();
            // Every object carries a RectTransform (a Transform), so UI and 3D code both find what they look for.
            transform = new RectTransform();
            Attach(transform);
            EngineLoop.s_Objects.Add(this);
            foreach (var t in components) AddComponent(t);
        }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            m_Components.Add(c);
            EngineLoop.Register(c);
        }

        internal SceneData RootScene => transform.root.gameObject.m_Scene;
        internal bool IsAsset => ReferenceEquals(RootScene, SceneManager.s_AssetScene);

        public Scene scene => new Scene(RootScene?.handle ?? 0);
        public bool activeSelf => m_Active;
        public bool activeInHierarchy => m_Active && (transform.m_Parent is null || transform.m_Parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (m_Active == value) return;
            m_Active = value;
            EngineLoop.Refresh(this);
        }

        public bool CompareTag(string tag) => this.tag == tag;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType)) return transform;
            foreach (var a in componentType.GetCustomAttributes(true).Where(a => a.GetType().Name.StartsWith("RequireComponent")))
                foreach (var f in a.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
                    if (f.GetValue(a) is Type req && !req.IsAbstract && GetComponent(req) == null) AddComponent(req);
            var c = (Component)Activator.CreateInstance(componentType, true);
            Cloner.FillSerialized(c, 0);
            Attach(c);
            EngineLoop.Sync(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in m_Components) if (c is T t) return t;
            return default;
        }

        public T[] GetComponents<T>() => m_Components.OfType<T>().ToArray();

        public Component GetComponent(Type type) => m_Components.FirstOrDefault(type.IsInstanceOfType);

        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public bool TryGetComponent(Type type, out Component component) { component = GetComponent(type); return component is not null; }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (var g in Subtree(includeInactive))
                foreach (var c in g.m_Components) if (c is T t) return t;
            return default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Subtree(includeInactive).SelectMany(g => g.m_Components).OfType<T>().ToArray();

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t is not null; t = t.m_Parent)
                if (t.gameObject.activeInHierarchy)
                    foreach (var c in t.gameObject.m_Components) if (c is T found) return found;
            return default;
        }

        /// <summary>Calls the named method (public or private, no parameter) on every MonoBehaviour of this object and of its ancestors.</summary>
        public void SendMessageUpwards(string methodName)
        {
            for (var t = transform; t is not null; t = t.m_Parent)
                foreach (var c in t.gameObject.m_Components.OfType<MonoBehaviour>().ToArray()) EngineLoop.Send(c, methodName);
        }

        // This object and its descendants, depth first; inactive branches are skipped unless asked for.
        internal List<GameObject> Subtree(bool includeInactive = true)
        {
            var acc = new List<GameObject>();
            if (includeInactive || activeInHierarchy) Walk(this, includeInactive, acc);
            return acc;
        }

        static void Walk(GameObject g, bool includeInactive, List<GameObject> acc)
        {
            acc.Add(g);
            foreach (var t in g.transform.m_Children)
                if (includeInactive || t.gameObject.m_Active) Walk(t.gameObject, includeInactive, acc);
        }

        static IEnumerable<GameObject> Live() => FindAll(typeof(GameObject), false).Cast<GameObject>();

        /// <summary>
        /// The name is compared whole with each object's name, so a name containing '/' matches
        /// only an object named that way; Unity walks such a name as a path through the hierarchy.
        /// </summary>
        public static GameObject Find(string name) => Live().FirstOrDefault(g => g.name == name);
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        /// <summary>
        /// A tag no object carries gives null here, and FindGameObjectsWithTag gives an empty
        /// array; Unity throws for a tag that is not defined in the project.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => Live().FirstOrDefault(g => g.tag == tag);
        public static GameObject[] FindGameObjectsWithTag(string tag) => Live().Where(g => g.tag == tag).ToArray();
    }
}
