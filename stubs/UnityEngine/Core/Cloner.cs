// Stand-in for Unity's Instantiate copy: clones a GameObject tree with its components (serialized fields copied,
// references into the original tree pointed at the clone's own parts) or copies a single asset (Material, ScriptableObject…).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly s_Stubs = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new();

        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion rotation)
        {
            if (Object.Dead(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo is null)
            {
                var copy = (Object)Blank(original.GetType());
                map[original] = copy;
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject) { EngineLoop.Send(copy, "Awake"); EngineLoop.Send(copy, "OnEnable"); }
                return copy;
            }
            var pairs = new List<(Component src, Component dst)>();
            EngineLoop.Suspend();
            try
            {
                var root = CopyTree(srcGo, map, pairs);
                foreach (var (src, dst) in pairs) CopyFields(src, dst, map);
                root.name = srcGo.name + "(Clone)";
                if (parent is not null) root.transform.SetParent(parent, worldStays);
                if (position.HasValue) { root.transform.position = position.Value; root.transform.rotation = rotation; }
                EngineLoop.Refresh(root);
            }
            finally { EngineLoop.Resume(); }
            return (Object)map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.name) { m_Active = src.m_Active, layer = src.layer, tag = src.tag, hideFlags = src.hideFlags };
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.CopyFrom(src.transform);
            foreach (var c in src.m_Components)
            {
                if (c is Transform) continue;
                var k = (Component)Blank(c.GetType());
                if (c is Behaviour b) ((Behaviour)k).m_Enabled = b.m_Enabled;
                go.Attach(k);
                map[c] = k;
                pairs.Add((c, k));
            }
            foreach (var child in src.transform.m_Children)
                CopyTree(child.gameObject, map, pairs).transform.AttachTo(go.transform);
            return go;
        }

        internal static object Blank(Type t)
        {
            var ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (ctor != null) return ctor.Invoke(null);
            var o = RuntimeHelpers.GetUninitializedObject(t);
            (o as Object)?.InitIdentity();
            return o;
        }

        // Unity's serializer leaves no serialized field null: strings, lists, arrays and [Serializable] classes
        // (UnityEvents among them) are created empty when a component is added.
        internal static void FillSerialized(object o, int depth)
        {
            if (depth > 7 || o.GetType().Assembly == s_Stubs) return;
            foreach (var f in Fields(o.GetType()))
            {
                if (f.GetValue(o) != null) continue;
                var t = f.FieldType;
                object v = t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0)
                    : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? Activator.CreateInstance(t)
                    : !t.IsAbstract && !t.IsValueType && !typeof(Object).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false)
                      && t.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(t) : null;
                if (v == null) continue;
                f.SetValue(o, v);
                if (!t.IsArray && v is not string && v is not IList) FillSerialized(v, depth + 1);
            }
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (var f in Fields(src.GetType())) f.SetValue(dst, Map(f.GetValue(src), map, 0));
        }

        // Fields Unity would serialize (public or [SerializeField]/[SerializeReference]) of the project's types;
        // every field of the stand-ins' own types, whose state lives in private fields. Engine base types are left out.
        static FieldInfo[] Fields(Type type)
        {
            if (s_Fields.TryGetValue(type, out var cached)) return cached;
            var list = new List<FieldInfo>();
            for (var k = type; k != null && !IsEngineBase(k); k = k.BaseType)
                foreach (var f in k.GetFields(Declared))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute)) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (k.Assembly != s_Stubs && (f.IsInitOnly || !(f.IsPublic || f.GetCustomAttributes(true).Any(IsSerializeAttribute)))) continue;
                    list.Add(f);
                }
            return s_Fields[type] = list.ToArray();
        }

        static bool IsSerializeAttribute(object a) { var n = a.GetType().Name; return n.StartsWith("Serialize") || n.StartsWith("OdinSerialize"); }

        static bool IsEngineBase(Type k) => k == typeof(Object) || k == typeof(Component) || k == typeof(Behaviour) || k == typeof(MonoBehaviour)
                                            || k == typeof(ScriptableObject) || k == typeof(GameObject) || typeof(Transform).IsAssignableFrom(k);

        static object Map(object v, Dictionary<object, object> map, int depth)
        {
            if (v is null || v is string) return v;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            // A serializable struct of the project gets its references mapped too (the boxed value is already a copy).
            if (t.IsValueType && depth <= 8 && t.Assembly != s_Stubs && t.Assembly != typeof(object).Assembly && t.IsDefined(typeof(SerializableAttribute), false))
                foreach (var f in Fields(t)) f.SetValue(v, Map(f.GetValue(v), map, depth + 1));
            if (t.IsValueType || v is Delegate || depth > 8) return v;
            if (v is Array a)
            {
                var r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(Map(a.GetValue(i), map, depth + 1), i);
                return r;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var r = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) r.Add(Map(e, map, depth + 1));
                return r;
            }
            // Dictionaries are copied with their keys and values mapped, unlike Unity, whose
            // serializer skips dictionary fields, so a Unity clone never gets the original's
            // entries.
            if (v is IDictionary d && t.GetConstructor(Type.EmptyTypes) != null)
            {
                var r = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in d) r[Map(e.Key, map, depth + 1)] = Map(e.Value, map, depth + 1);
                return r;
            }
            if (!t.IsDefined(typeof(SerializableAttribute), false) || t.Assembly == typeof(object).Assembly) return v;
            // The copy takes the value's runtime type, so a subclass survives, while Unity's
            // serializer without [SerializeReference] stores such a field as its declared type.
            var copy = Blank(t);
            foreach (var f in Fields(t)) f.SetValue(copy, Map(f.GetValue(v), map, depth + 1));
            return copy;
        }
    }
}
