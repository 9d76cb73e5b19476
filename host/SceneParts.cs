using System;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host
{
    /// <summary>Blank scene parts the host's builders (and the tests through them) make, as a scene or prefab would hold them.</summary>
    public static class SceneParts
    {
        public static T NewObject<T>(string name, Action<T> wire = null) where T : Component
        {
            var go = new GameObject(name);
            go.SetActive(false);
            var component = go.AddComponent<T>();
            wire?.Invoke(component);
            go.SetActive(true);
            return component;
        }

        public static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        /// <summary>A child object holding a component of the given type.</summary>
        public static T Part<T>(GameObject parent, string name) where T : Component => Child(parent, name).AddComponent<T>();

        /// <summary>A child object that is a button (its Image the graphic a click hits).</summary>
        public static Button ButtonChild(GameObject parent, string name)
        {
            var go = Child(parent, name);
            go.AddComponent<Image>();
            return go.AddComponent<Button>();
        }

        /// <summary>Makes the object a button whose click calls the target's method (with the argument set with it), as a listener
        /// set in the editor does.</summary>
        public static Button ButtonCalling(GameObject go, Object target, string method, object argument = null)
        {
            go.AddComponent<Image>();
            var button = go.AddComponent<Button>();
            button.onClick.AddPersistentListener(target, method, argument);
            return button;
        }

        // Gives each empty serialized reference to a GameObject or an engine component a child object of its own, as the prefab would.
        public static T Wire<T>(T component) where T : Component
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var type = component.GetType(); type.Assembly != typeof(GameObject).Assembly; type = type.BaseType)
                foreach (var f in type.GetFields(flags).Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !(f.GetValue(component) as Object)))
                {
                    var fieldType = f.FieldType == typeof(TMP_Text) ? typeof(TextMeshProUGUI) : f.FieldType == typeof(LayoutGroup) ? typeof(VerticalLayoutGroup)
                        : f.FieldType == typeof(Selectable) ? typeof(Button) : f.FieldType;
                    if (fieldType == typeof(GameObject)) f.SetValue(component, Child(component.gameObject, f.Name));
                    else if (typeof(Transform).IsAssignableFrom(fieldType)) f.SetValue(component, Child(component.gameObject, f.Name).transform);
                    else if (typeof(Component).IsAssignableFrom(fieldType) && !fieldType.IsAbstract && fieldType.Assembly == typeof(GameObject).Assembly)
                    {
                        var child = Child(component.gameObject, f.Name);
                        if (typeof(Selectable).IsAssignableFrom(fieldType)) child.AddComponent<Image>();
                        f.SetValue(component, child.AddComponent(fieldType));
                    }
                }
            return component;
        }
    }
}
