// Stand-in for UnityEngine.Object: identity, name, hide flags, lifetime (Destroy at the end of the frame), Unity's null equality, Instantiate and the Find look-ups.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public enum FindObjectsInactive { Exclude, Include }

    public class Object
    {
        static int s_NextId;
        int m_InstanceID;
        string m_Name;
        internal bool m_Destroyed, m_DestroyQueued;

        public Object() { InitIdentity(); }

        internal void InitIdentity() { m_InstanceID = ++s_NextId; m_Destroyed = m_DestroyQueued = false; }

        /// <summary>
        /// Reading name on a destroyed object still gives the stored name here, while Unity throws
        /// MissingReferenceException.
        /// </summary>
        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => m_Name;
        internal virtual void SetName(string value) => m_Name = value;

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => m_InstanceID;

        public override string ToString() => m_Destroyed ? "null" : $"{name} ({GetType().FullName})";

        // A destroyed object compares equal to null and converts to false, as in Unity.
        internal static bool Dead(Object o) => o is null || o.m_Destroyed;
        public static bool operator ==(Object x, Object y) => x is null ? Dead(y) : y is null ? Dead(x) : ReferenceEquals(x, y);
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object exists) => !Dead(exists);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t) { if (!Dead(obj)) EngineLoop.QueueDestroy(obj, t); }
        public static void DestroyImmediate(Object obj) { if (!Dead(obj)) EngineLoop.DestroyNow(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            // For a child object, this moves the whole hierarchy through its root; Unity applies
            // DontDestroyOnLoad only to root objects and warns for others.
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (!Dead(go)) go.transform.root.gameObject.m_Scene = SceneManager.DontDestroyScene;
        }

        public static Object Instantiate(Object original) => Cloner.Clone(original, null, false, null, default);
        public static Object Instantiate(Object original, Transform parent) => Cloner.Clone(original, parent, false, null, default);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Cloner.Clone(original, parent, instantiateInWorldSpace, null, default);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Clone(original, null, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Cloner.Clone(original, parent, true, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, position, rotation, parent);

        // A null type finds nothing (SceneBootstrapper asks with the type of a prefab's missing SceneBootstrappable).
        public static Object FindObjectOfType(Type type) => type == null ? null : FindAll(type, false).FirstOrDefault();
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static T[] FindObjectsOfType<T>() where T : Object => FindAll(typeof(T), false).Cast<T>().ToArray();
        public static T FindFirstObjectByType<T>() where T : Object => FindFirstObjectByType<T>(FindObjectsInactive.Exclude);
        public static T FindFirstObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object
            => (T)FindAll(typeof(T), findObjectsInactive == FindObjectsInactive.Include).FirstOrDefault();

        // Live objects in the loaded scenes (prefab assets left out), in creation order.
        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            if (type == typeof(GameObject))
                return EngineLoop.s_Objects.ToArray().Where(g => !g.m_Destroyed && !g.IsAsset && (includeInactive || g.activeInHierarchy));
            return EngineLoop.s_Components.ToArray().Where(c => !c.m_Destroyed && type.IsInstanceOfType(c) && !c.gameObject.IsAsset
                                                              && (includeInactive || c.gameObject.activeInHierarchy));
        }
    }
}
