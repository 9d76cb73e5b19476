// The screen, the mouse and the keyboard of the start: typed lines that show what the canvases hold and click, type and press keys
// on it, beside the developer console. Each runs inside a frame (a press and its release over the next frames).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using DEInput;
using OS;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Windows;
using Object = UnityEngine.Object;

namespace Host
{
    public static class Devices
    {
        private static readonly string[] Lines = { "screen", "click", "double-click", "right-click", "type", "key", "call" };

        private static GameObject entered;

        /// <summary>Runs a device line inside the next frame; false when the line's first word names no device line.</summary>
        public static bool RunNextFrame(string line)
        {
            var trimmed = line.TrimStart();
            var space = trimmed.IndexOf(' ');
            var word = (space < 0 ? trimmed : trimmed.Substring(0, space)).TrimEnd();
            var text = space < 0 ? "" : trimmed.Substring(space + 1);
            var rest = text.Trim();
            if (!Lines.Contains(word)) return false;

            switch (word)
            {
                case "screen": InFrames(ShowScreen); break;
                case "click": Click(rest, PointerEventData.InputButton.Left, 1); break;
                case "double-click": Click(rest, PointerEventData.InputButton.Left, 2); break;
                case "right-click": Click(rest, PointerEventData.InputButton.Right, 1); break;
                case "type": InFrames(() => TypeText(text)); break;
                case "key": PressKey(rest); break;
                case "call": InFrames(() => Call(rest)); break;
            }
            return true;
        }

        // Runs each step at the start of a frame of its own, the first in the next frame, as the console runs a line from its Update.
        private static void InFrames(params Action[] steps)
        {
            var next = 0;
            Action run = null;
            run = () =>
            {
                if (next == steps.Length - 1) EngineLoop.EarlyUpdate -= run;
                steps[next++]();
            };
            EngineLoop.EarlyUpdate += run;
        }

        // ---- screen ----

        // The active scene, the screen saver while one shows (it covers the desktop, on no canvas), then what the canvases show
        // outside the windows, then each window, the focused one first.
        private static void ShowScreen()
        {
            Console.WriteLine($"scene {SceneManager.GetActiveScene().name}");
            var controlPanel = Object.FindObjectOfType<ControlPanelController>();
            if (controlPanel && controlPanel.isScreenSaverShowing) Console.WriteLine($"screen saver {controlPanel.GetCurrentScreenSaver()}");
            var windows = DEWindowManager.Instance ? DEWindowManager.Instance.GetAllWindows() : new List<WindowController>();
            var focused = DEWindowManager.Instance ? DEWindowManager.Instance.GetCurrentFocusedWindow() : null;
            foreach (var root in Roots()) Show(root, windows);
            for (var i = windows.Count - 1; i >= 0; i--)
            {
                var window = windows[i];
                if (!window || !window.gameObject.activeInHierarchy) continue;
                Console.WriteLine($"window {PathOf(window.transform)} {window.softwareType}{(window == focused ? " (focused)" : "")}");
                Show(window.transform, null);
            }
        }

        private static void Show(Transform node, List<WindowController> windows)
        {
            if (!node.gameObject.activeInHierarchy) return;
            if (windows != null && node.TryGetComponent(out WindowController window) && windows.Contains(window)) return;
            if (node.GetComponentInParent<Canvas>() != null)
            {
                var (kind, text) = KindAndText(node.gameObject);
                var selected = EventSystem.current && EventSystem.current.currentSelectedGameObject == node.gameObject ? " (selected)" : "";
                if (kind != null) Console.WriteLine($"  {PathOf(node)}  {kind}{selected}{(text == null ? "" : $"  \"{text}\"")}");
            }
            for (var i = 0; i < node.childCount; i++) Show(node.GetChild(i), windows);
        }

        // What the object is to the player: an input field, a button… or the game's component that takes the click; null if it shows nothing.
        private static (string kind, string text) KindAndText(GameObject go)
        {
            var text = go.GetComponent<TMP_Text>();
            var input = go.GetComponent<TMP_InputField>();
            if (input != null && input.enabled) return ("input", input.text);
            var selectable = go.GetComponents<Selectable>().FirstOrDefault(s => s.enabled);
            if (selectable != null)
            {
                var kind = selectable switch
                {
                    Button => "button", Toggle toggle => toggle.isOn ? "toggle on" : "toggle off", Slider slider => $"slider {slider.value}",
                    Scrollbar => "scrollbar", TMP_Dropdown dropdown => $"dropdown {dropdown.value}", _ => selectable.GetType().Name
                };
                return (selectable.IsInteractable() ? kind : kind + " (not interactable)", text != null && text.enabled ? text.text : null);
            }
            var handler = go.GetComponents<MonoBehaviour>().FirstOrDefault(c => c.enabled && (c is IPointerClickHandler || c is IPointerDownHandler
                || c is IPointerUpHandler || c is IPointerEnterHandler));
            if (handler != null) return (handler.GetType().Name, text != null && text.enabled ? text.text : null);
            if (text != null && text.enabled && !string.IsNullOrEmpty(text.text)) return ("text", text.text);
            return (null, null);
        }

        private static IEnumerable<Transform> Roots() =>
            Object.FindObjectsOfType<Transform>().Where(t => t.parent == null && t.gameObject.activeSelf);

        private static string PathOf(Transform node) => node.parent == null ? Segment(node) : PathOf(node.parent) + "/" + Segment(node);

        // An object's name, with "#n" when n-1 active siblings before it bear the same name (the icons of a desktop, a list's rows).
        private static string Segment(Transform node)
        {
            if (node.parent == null) return node.name;
            var same = Children(node.parent).Where(child => child.name == node.name && child.gameObject.activeSelf).ToList();
            return same.Count > 1 ? $"{node.name}#{same.IndexOf(node) + 1}" : node.name;
        }

        // A path segment names the object ("Title") or, with "#n", the n-th active of its name among its siblings.
        private static bool Matches(Transform node, string segment) =>
            node.name == segment || (segment.Contains('#') && Segment(node) == segment);

        private static string NameOf(string segment) => segment.Contains('#') ? segment.Substring(0, segment.LastIndexOf('#')) : segment;

        // A path from a scene root ("WindowCanvas/Taskbar"); a path or a bare name that starts at the first active object of its first name.
        private static GameObject Find(string path)
        {
            var names = path.Split('/');
            var starts = Roots().Where(root => root.name == names[0])
                .Concat(Roots().SelectMany(root => Named(root, NameOf(names[0]))).Where(node => Matches(node, names[0])));
            foreach (var start in starts)
            {
                var node = start;
                for (var i = 1; node != null && i < names.Length; i++)
                    node = Children(node).FirstOrDefault(child => Matches(child, names[i]) && child.gameObject.activeSelf);
                if (node != null) return node.gameObject;
            }
            return null;
        }

        private static IEnumerable<Transform> Named(Transform node, string name)
        {
            if (!node.gameObject.activeSelf) return Enumerable.Empty<Transform>();
            var below = Children(node).SelectMany(child => Named(child, name));
            return node.name == name ? below.Prepend(node) : below;
        }

        private static IEnumerable<Transform> Children(Transform node) => Enumerable.Range(0, node.childCount).Select(node.GetChild);

        private static GameObject FindOrSay(string path)
        {
            var target = path.Length == 0 ? null : Find(path);
            if (target == null) Console.WriteLine($"[Host] No active object at '{path}'");
            return target;
        }

        // ---- mouse ----

        // The pointer goes over the object (the centre of its rect, where the screen shows it: EventSystem.PointAt), then its button
        // goes down and up (twice for a double click), through the mouse device: the game's actions bound to the button see it.
        // When the game's InputController handles the pointer (the scene has its virtual cursor) and the object is what its pointer
        // hits, the InputController sends the pointer events; otherwise the start sends what Unity's input module sends: enter, down,
        // up and click, to the object's handler of each.
        private static void Click(string path, PointerEventData.InputButton button, int clicks)
        {
            GameObject target = null;
            var byGame = false;
            var control = button == PointerEventData.InputButton.Left ? Mouse.current.leftButton : Mouse.current.rightButton;
            var steps = new List<Action>
            {
                () =>
                {
                    target = FindOrSay(path);
                    if (target == null) return;
                    var position = ScreenPoint(target);
                    Mouse.current.position.Set(position);
                    if (EventSystem.current) EventSystem.current.PointAt(target, position);
                    Enter(target);
                }
            };
            for (var click = 1; click <= clicks; click++)
            {
                var count = click;
                steps.Add(() =>
                {
                    if (target == null) return;
                    if (count == 1) byGame = GameTakesThePointer() && Hits(target);
                    if (!byGame && target) SendClick(target, button, count);
                    if (byGame || !GameTakesThePointer()) control.Press();
                });
                steps.Add(() => control.Release());
            }
            InFrames(steps.ToArray());
        }

        // The centre of the object's rect on the screen.
        private static Vector2 ScreenPoint(GameObject target)
        {
            var canvas = target.GetComponentInParent<Canvas>();
            var camera = canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
            var world = target.transform is RectTransform rect ? rect.TransformPoint(rect.rect.center) : target.transform.position;
            return RectTransformUtility.WorldToScreenPoint(camera, world);
        }

        // The InputController follows the mouse with the scene's virtual cursor and raycasts from it.
        private static bool GameTakesThePointer()
        {
            var cursor = GameObject.FindWithTag("VirtualCursor");
            return InputController.Instance && InputController.Instance.isActiveAndEnabled && cursor && cursor.activeInHierarchy && EventSystem.current;
        }

        // The virtual cursor stands where the mouse went (the frame after), and its raycast hits the object first, or, where the
        // object takes no raycast (a title over an icon), its part on the same canvas that does.
        private static bool Hits(GameObject target)
        {
            var pointer = InputController.Instance.GetCurrentVirtualPointerData();
            if ((pointer.position - Mouse.current.position.ReadValue()).sqrMagnitude >= 1f) return false;
            var results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(new PointerEventData(EventSystem.current) { position = pointer.position }, results);
            return results.Count > 0 && target.transform.IsChildOf(results[0].gameObject.transform)
                && results[0].gameObject.GetComponentInParent<Canvas>() == target.GetComponentInParent<Canvas>();
        }

        // What Unity's input module sends as the pointer moves over the object: exit to what it left, enter to the object.
        private static void Enter(GameObject target)
        {
            if (entered == target) return;
            var data = new PointerEventData(EventSystem.current) { position = Mouse.current.position.ReadValue(), pointerEnter = target };
            if (entered) Send(entered, data, ExecuteEvents.pointerExitHandler);
            Send(target, data, ExecuteEvents.pointerEnterHandler);
            entered = target;
        }

        private static void SendClick(GameObject target, PointerEventData.InputButton button, int clickCount)
        {
            var eventSystem = EventSystem.current;
            var data = new PointerEventData(eventSystem)
            {
                position = Mouse.current.position.ReadValue(), button = button, clickCount = clickCount, clickTime = Time.unscaledTime,
                eligibleForClick = true, pointerEnter = target
            };
            data.pressPosition = data.position;
            data.pointerPress = Send(target, data, ExecuteEvents.pointerDownHandler) ?? Handler<IPointerClickHandler>(target);
            if (eventSystem != null) eventSystem.SetSelectedGameObject(Handler<ISelectHandler>(target), data);
            Send(target, data, ExecuteEvents.pointerUpHandler);
            Send(target, data, ExecuteEvents.pointerClickHandler);
        }

        // As Unity's ExecuteEvents.ExecuteHierarchy: the nearest object from the target up that handles the event gets it.
        private static GameObject Send<T>(GameObject target, BaseEventData data, ExecuteEvents.EventFunction<T> function) where T : IEventSystemHandler
        {
            var handler = Handler<T>(target);
            if (handler != null) ExecuteEvents.Execute(handler, data, function);
            return handler;
        }

        private static GameObject Handler<T>(GameObject target) where T : IEventSystemHandler
        {
            for (var node = target.transform; node != null; node = node.parent)
                if (node.gameObject.GetComponents<Component>().Any(c => c is T && (!(c is Behaviour behaviour) || behaviour.isActiveAndEnabled)))
                    return node.gameObject;
            return null;
        }

        // ---- keyboard ----

        private static TMP_InputField FocusedInputField()
        {
            var selected = EventSystem.current ? EventSystem.current.currentSelectedGameObject : null;
            var input = selected ? selected.GetComponent<TMP_InputField>() : null;
            return input != null && input.isFocused ? input : null;
        }

        private static void TypeText(string text)
        {
            var input = FocusedInputField();
            if (input == null)
            {
                Console.WriteLine("[Host] No input field has the keyboard focus (click one first)");
                return;
            }
            foreach (var character in text) input.TypeCharacter(character);
        }

        // A key goes down in one frame and up in the next, through the keyboard device: the actions bound to it see it, and code
        // that reads the keyboard sees it pressed this frame. Enter and Backspace also reach the focused input field.
        private static void PressKey(string name)
        {
            var key = KeyNamed(name);
            if (key == null)
            {
                Console.WriteLine($"[Host] No key '{name}' (a UnityEngine.InputSystem.Key name: Enter, Escape, Backspace, UpArrow, A, Digit1…)");
                return;
            }
            KeyControl control = Keyboard.current[key.Value];
            InFrames(() =>
            {
                var input = FocusedInputField();
                control.Press();
                if (input == null) return;
                if (key == Key.Enter || key == Key.NumpadEnter) input.Submit();
                else if (key == Key.Backspace) input.Backspace();
            }, () => control.Release());
        }

        private static Key? KeyNamed(string name)
        {
            if (name.Length == 1 && char.IsDigit(name[0])) name = "Digit" + name;
            if (new[] { "Up", "Down", "Left", "Right" }.Contains(name, StringComparer.OrdinalIgnoreCase)) name += "Arrow";
            if (string.Equals(name, "Return", StringComparison.OrdinalIgnoreCase)) name = "Enter";
            return Enum.TryParse(name, true, out Key key) && key != Key.None && Enum.IsDefined(key) ? key : null;
        }

        // ---- call ----

        // "<path> <Component>.<Method> [argument]": what a persistent listener set in the editor does.
        private static void Call(string line)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            for (var i = 1; i < words.Length; i++)
            {
                var dot = words[i].IndexOf('.');
                if (dot <= 0) continue;
                var target = Find(string.Join(" ", words.Take(i)));
                if (target == null) continue;
                var componentName = words[i].Substring(0, dot);
                var methodName = words[i].Substring(dot + 1);
                var argument = i + 1 < words.Length ? string.Join(" ", words.Skip(i + 1)) : null;
                var component = target.GetComponents<Component>().FirstOrDefault(c => c.GetType().Name == componentName || c.GetType().FullName == componentName);
                if (component == null)
                {
                    Console.WriteLine($"[Host] {PathOf(target.transform)} has no {componentName}");
                    return;
                }
                var method = component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                    .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == (argument == null ? 0 : 1));
                if (method == null)
                {
                    Console.WriteLine($"[Host] {componentName} has no public {methodName} taking {(argument == null ? "no argument" : "one argument")}");
                    return;
                }
                object[] arguments;
                try { arguments = argument == null ? Array.Empty<object>() : new[] { ConvertArgument(argument, method.GetParameters()[0].ParameterType) }; }
                catch (Exception e) when (e is FormatException || e is InvalidCastException || e is ArgumentException || e is OverflowException)
                {
                    Console.WriteLine($"[Host] '{argument}' is not a {method.GetParameters()[0].ParameterType.Name}");
                    return;
                }
                try { method.Invoke(component, arguments); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                return;
            }
            Console.WriteLine($"[Host] Usage: call <path> <Component>.<Method> [argument] (no active object with such a component in '{line}')");
        }

        private static object ConvertArgument(string value, Type type)
        {
            if (type == typeof(string)) return value;
            if (type.IsEnum) return Enum.Parse(type, value, true);
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
