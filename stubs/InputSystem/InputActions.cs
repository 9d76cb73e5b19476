// Stand-in for the Input System's actions (UnityEngine.InputSystem): actions, maps and assets (read from .inputactions JSON), with a stand-in way to trigger an action; an enabled action follows the device buttons its bindings name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum InputActionType
    {
        Value,
        Button,
        PassThrough
    }

    public enum InputActionPhase
    {
        Disabled,
        Waiting,
        Started,
        Performed,
        Canceled
    }

    public struct InputBinding
    {
        public string name { get; set; }
        public string id { get; set; }
        public string path { get; set; }
        public string interactions { get; set; }
        public string processors { get; set; }
        public string groups { get; set; }
        public string action { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }

        public InputBinding(string path, string action = null, string groups = null, string processors = null, string interactions = null, string name = null)
        {
            this.path = path;
            this.action = action;
            this.groups = groups;
            this.processors = processors;
            this.interactions = interactions;
            this.name = name;
            id = Guid.NewGuid().ToString();
            isComposite = isPartOfComposite = false;
        }

        public override string ToString() => $"{action}:{path}";
    }

    public struct InputControlScheme
    {
        public string name { get; }
        public string bindingGroup { get; }

        public InputControlScheme(string name, string bindingGroup = null)
        {
            this.name = name;
            this.bindingGroup = bindingGroup ?? name;
        }
    }

    public interface IInputActionCollection : IEnumerable<InputAction>
    {
        InputBinding? bindingMask { get; set; }
        ReadOnlyArray<InputDevice>? devices { get; set; }
        ReadOnlyArray<InputControlScheme> controlSchemes { get; }
        bool Contains(InputAction action);
        void Enable();
        void Disable();
    }

    public interface IInputActionCollection2 : IInputActionCollection
    {
        IEnumerable<InputBinding> bindings { get; }
        InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false);
        int FindBinding(InputBinding mask, out InputAction action);
    }

    public sealed class InputAction : IDisposable
    {
        internal static readonly List<InputAction> s_Enabled = new List<InputAction>();

        private readonly List<InputBinding> bindingList = new List<InputBinding>();
        private object value;
        private int startedFrame = -1, performedFrame = -1, canceledFrame = -1;

        public InputAction(string name = null, InputActionType type = default, string binding = null,
            string interactions = null, string processors = null, string expectedControlType = null)
        {
            this.name = name;
            this.type = type;
            this.expectedControlType = expectedControlType;
            id = Guid.NewGuid();
            if (!string.IsNullOrEmpty(binding))
                bindingList.Add(new InputBinding(binding, name, interactions: interactions, processors: processors));
        }

        public string name { get; }
        public InputActionType type { get; }
        public Guid id { get; internal set; }
        public string expectedControlType { get; set; }
        public InputActionMap actionMap { get; internal set; }
        public ReadOnlyArray<InputBinding> bindings => bindingList.ToArray();
        public bool enabled { get; private set; }
        public InputActionPhase phase { get; private set; } = InputActionPhase.Disabled;
        public bool triggered => WasPerformedThisFrame();

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        internal void AddBinding(InputBinding binding) => bindingList.Add(binding);

        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            phase = InputActionPhase.Waiting;
            s_Enabled.Add(this);
        }

        /// <summary>Disabling an action in progress cancels it.</summary>
        public void Disable()
        {
            if (!enabled) return;
            if (phase == InputActionPhase.Started || phase == InputActionPhase.Performed) Release();
            enabled = false;
            phase = InputActionPhase.Disabled;
            s_Enabled.Remove(this);
        }

        public void Dispose() => Disable();

        public TValue ReadValue<TValue>() where TValue : struct => Convert<TValue>(value);

        public object ReadValueAsObject() => value;

        public bool IsPressed() => phase == InputActionPhase.Started || phase == InputActionPhase.Performed;
        public bool WasPressedThisFrame() => startedFrame == Time.frameCount || performedFrame == Time.frameCount;
        public bool WasPerformedThisFrame() => performedFrame == Time.frameCount;
        public bool WasReleasedThisFrame() => canceledFrame == Time.frameCount;

        /// <summary>
        /// Stand-in only: presses and holds the action with a value (1 for a button when none is given):
        /// started (unless pass-through) then performed. Does nothing and answers false while it is disabled.
        /// </summary>
        public bool Press(object newValue = null)
        {
            if (!enabled) return false;
            value = newValue ?? (type == InputActionType.Button ? 1f : null);
            if (type != InputActionType.PassThrough && phase != InputActionPhase.Started && phase != InputActionPhase.Performed)
            {
                startedFrame = InputSystem.NextInputFrame;
                Raise(InputActionPhase.Started, started);
            }
            performedFrame = InputSystem.NextInputFrame;
            Raise(InputActionPhase.Performed, performed);
            return true;
        }

        /// <summary>Stand-in only: lets a pressed action go: canceled, and its value back to default.</summary>
        public bool Release()
        {
            if (!enabled || (phase != InputActionPhase.Started && phase != InputActionPhase.Performed)) return false;
            value = null;
            canceledFrame = InputSystem.NextInputFrame;
            Raise(InputActionPhase.Canceled, canceled);
            phase = InputActionPhase.Waiting;
            return true;
        }

        /// <summary>Stand-in only: a full press: started, performed with the value, then canceled.</summary>
        public bool Trigger(object newValue = null)
        {
            if (!Press(newValue)) return false;
            Release();
            return true;
        }

        /// <summary>A binding path names the control ("&lt;Keyboard&gt;/escape", "&lt;Mouse&gt;/leftButton"; any case).</summary>
        internal bool IsBoundTo(InputControl control) => bindingList.Any(b =>
            string.Equals(b.path, $"<{control.device.name}>/{control.name}", StringComparison.OrdinalIgnoreCase));

        private void Raise(InputActionPhase newPhase, Action<CallbackContext> listeners)
        {
            phase = newPhase;
            // The context's control is always null in this stub. The Input System gives the
            // control that drove the action.
            listeners?.Invoke(new CallbackContext(this, newPhase, value, null));
        }

        /// <summary>
        /// This stub turns a bool into 1 or 0 and converts other IConvertible values with
        /// ChangeType. The Input System does no such conversion and throws when TValue does not
        /// match the value type of the driving control.
        /// </summary>
        internal static TValue Convert<TValue>(object raw) where TValue : struct
        {
            switch (raw)
            {
                case null:
                    return default;
                case TValue typed:
                    return typed;
                case bool b when typeof(TValue) != typeof(bool):
                    return Convert<TValue>(b ? 1f : 0f);
                case IConvertible convertible when typeof(IConvertible).IsAssignableFrom(typeof(TValue)):
                    return (TValue)System.Convert.ChangeType(convertible, typeof(TValue), System.Globalization.CultureInfo.InvariantCulture);
                default:
                    throw new InvalidOperationException($"Cannot read a {typeof(TValue).Name} from an action holding a {raw.GetType().Name}");
            }
        }

        public override string ToString() => actionMap != null ? $"{actionMap.name}/{name}" : name;

        public struct CallbackContext
        {
            private readonly InputActionPhase contextPhase;
            private readonly object contextValue;

            internal CallbackContext(InputAction action, InputActionPhase phase, object value, InputControl control)
            {
                this.action = action;
                contextPhase = phase;
                contextValue = value;
                this.control = control;
            }

            public InputAction action { get; }
            public InputControl control { get; }
            public InputActionPhase phase => action == null ? InputActionPhase.Disabled : contextPhase;
            public bool started => phase == InputActionPhase.Started;
            public bool performed => phase == InputActionPhase.Performed;
            public bool canceled => phase == InputActionPhase.Canceled;

            public TValue ReadValue<TValue>() where TValue : struct => Convert<TValue>(contextValue);
            public object ReadValueAsObject() => contextValue;

            public override string ToString() => $"{{ action={action} phase={phase} value={contextValue} }}";
        }
    }

    public sealed class InputActionMap : IInputActionCollection2, IDisposable
    {
        private readonly List<InputAction> actionList = new List<InputAction>();

        public InputActionMap(string name = null)
        {
            this.name = name;
            id = Guid.NewGuid();
        }

        public string name { get; }
        public Guid id { get; internal set; }
        public InputActionAsset asset { get; internal set; }
        public ReadOnlyArray<InputAction> actions => actionList.ToArray();
        public bool enabled => actionList.Any(a => a.enabled);
        /// <summary>
        /// bindingMask and devices are only stored and filter nothing in this stub. The Input
        /// System uses only the bindings that match the mask and only the controls of the listed
        /// devices.
        /// </summary>
        public InputBinding? bindingMask { get; set; }
        public ReadOnlyArray<InputDevice>? devices { get; set; }
        public ReadOnlyArray<InputControlScheme> controlSchemes => asset?.controlSchemes ?? default;
        public IEnumerable<InputBinding> bindings => actionList.SelectMany(a => a.bindings);

        public InputAction AddAction(string actionName, InputActionType type = default, string binding = null,
            string interactions = null, string processors = null, string groups = null, string expectedControlType = null)
        {
            var action = new InputAction(actionName, type, expectedControlType: expectedControlType) { actionMap = this };
            if (!string.IsNullOrEmpty(binding))
                action.AddBinding(new InputBinding(binding, actionName, groups, processors, interactions));
            actionList.Add(action);
            return action;
        }

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            InputAction found = actionList.FirstOrDefault(a =>
                string.Equals(a.name, actionNameOrId, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(a.id.ToString(), actionNameOrId.Trim('{', '}'), StringComparison.OrdinalIgnoreCase));
            if (found == null && throwIfNotFound)
                throw new ArgumentException($"No action '{actionNameOrId}' in map '{name}'", nameof(actionNameOrId));
            return found;
        }

        /// <summary>
        /// This stub matches only path and groups, by exact string. The Input System's mask
        /// matching also checks name, action and id when the mask sets them.
        /// </summary>
        public int FindBinding(InputBinding mask, out InputAction action)
        {
            int index = 0;
            foreach (InputAction candidate in actionList)
            foreach (InputBinding binding in candidate.bindings)
            {
                if ((mask.path == null || mask.path == binding.path) && (mask.groups == null || mask.groups == binding.groups))
                {
                    action = candidate;
                    return index;
                }
                index++;
            }
            action = null;
            return -1;
        }

        public bool Contains(InputAction action) => action != null && actionList.Contains(action);

        public void Enable() => actionList.ForEach(a => a.Enable());
        public void Disable() => actionList.ForEach(a => a.Disable());
        public void Dispose() => Disable();

        public IEnumerator<InputAction> GetEnumerator() => actionList.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString() => asset != null ? $"{asset.name}:{name}" : name;
    }

    public class InputActionAsset : ScriptableObject, IInputActionCollection2
    {
        private readonly List<InputActionMap> maps = new List<InputActionMap>();
        private readonly List<InputControlScheme> schemes = new List<InputControlScheme>();

        public ReadOnlyArray<InputActionMap> actionMaps => maps.ToArray();
        public ReadOnlyArray<InputControlScheme> controlSchemes => schemes.ToArray();
        /// <summary>
        /// As on the map, both are only stored here and restrict nothing.
        /// </summary>
        public InputBinding? bindingMask { get; set; }
        public ReadOnlyArray<InputDevice>? devices { get; set; }
        public bool enabled => maps.Any(m => m.enabled);
        public IEnumerable<InputBinding> bindings => maps.SelectMany(m => m.bindings);

        /// <summary>Reads an asset in the .inputactions JSON layout: name, maps (actions, bindings), controlSchemes.</summary>
        public static InputActionAsset FromJson(string json)
        {
            JObject root = JObject.Parse(json);
            var asset = CreateInstance<InputActionAsset>();
            asset.name = (string)root["name"] ?? "";
            foreach (JToken mapJson in root["maps"] ?? new JArray())
            {
                InputActionMap map = asset.AddActionMap((string)mapJson["name"]);
                if (Guid.TryParse((string)mapJson["id"], out Guid mapId)) map.id = mapId;
                foreach (JToken actionJson in mapJson["actions"] ?? new JArray())
                {
                    Enum.TryParse((string)actionJson["type"], true, out InputActionType type);
                    // Only an action's type, name, expected control type and id are read here. The
                    // interactions and processors the JSON gives for the action are dropped,
                    // whereas the Input System keeps them.
                    InputAction action = map.AddAction((string)actionJson["name"], type,
                        expectedControlType: (string)actionJson["expectedControlType"]);
                    if (Guid.TryParse((string)actionJson["id"], out Guid actionId)) action.id = actionId;
                }
                foreach (JToken bindingJson in mapJson["bindings"] ?? new JArray())
                {
                    var binding = new InputBinding((string)bindingJson["path"], (string)bindingJson["action"],
                        (string)bindingJson["groups"], (string)bindingJson["processors"], (string)bindingJson["interactions"],
                        (string)bindingJson["name"])
                    {
                        id = (string)bindingJson["id"],
                        isComposite = (bool?)bindingJson["isComposite"] ?? false,
                        isPartOfComposite = (bool?)bindingJson["isPartOfComposite"] ?? false
                    };
                    // A binding naming an action the map does not have is dropped in this stub.
                    // The Input System keeps it among the map's bindings.
                    map.FindAction(binding.action ?? "")?.AddBinding(binding);
                }
            }
            foreach (JToken schemeJson in root["controlSchemes"] ?? new JArray())
                asset.schemes.Add(new InputControlScheme((string)schemeJson["name"], (string)schemeJson["bindingGroup"]));
            return asset;
        }

        public InputActionMap AddActionMap(string mapName)
        {
            var map = new InputActionMap(mapName) { asset = this };
            maps.Add(map);
            return map;
        }

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            InputActionMap found = maps.FirstOrDefault(m =>
                string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(m.id.ToString(), nameOrId.Trim('{', '}'), StringComparison.OrdinalIgnoreCase));
            if (found == null && throwIfNotFound)
                throw new ArgumentException($"Cannot find action map '{nameOrId}' in '{name}'", nameof(nameOrId));
            return found;
        }

        /// <summary>Finds "Action", "Map/Action" or an action id.</summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            int slash = actionNameOrId.IndexOf('/');
            InputAction found = slash >= 0
                ? FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1))
                : maps.Select(m => m.FindAction(actionNameOrId)).FirstOrDefault(a => a != null);
            if (found == null && throwIfNotFound)
                throw new ArgumentException($"No action '{actionNameOrId}' in '{name}'", nameof(actionNameOrId));
            return found;
        }

        public int FindBinding(InputBinding mask, out InputAction action)
        {
            int offset = 0;
            foreach (InputActionMap map in maps)
            {
                int index = map.FindBinding(mask, out action);
                if (index >= 0) return offset + index;
                offset += map.bindings.Count();
            }
            action = null;
            return -1;
        }

        public int FindControlSchemeIndex(string schemeName) =>
            schemes.FindIndex(s => string.Equals(s.name, schemeName, StringComparison.OrdinalIgnoreCase));

        public bool Contains(InputAction action) => action?.actionMap?.asset == this;

        public void Enable() => maps.ForEach(m => m.Enable());
        public void Disable() => maps.ForEach(m => m.Disable());

        public IEnumerator<InputAction> GetEnumerator() => maps.SelectMany(m => m).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class InputActionReference : ScriptableObject
    {
        public InputAction action { get; private set; }
        public InputActionAsset asset => action?.actionMap?.asset;

        public static InputActionReference Create(InputAction action)
        {
            var reference = CreateInstance<InputActionReference>();
            reference.action = action;
            return reference;
        }

        public static implicit operator InputAction(InputActionReference reference) => reference?.action;
    }
}
