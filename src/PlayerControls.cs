// The wrapper class the Input System generates from the game's PlayerControls.inputactions asset (the asset
// itself is not in the sources): the action maps and actions the scripts use, in the generated shape.
// The asset's bindings are not known: the buttons bound here are the plainest guess (the mouse buttons, Escape, Enter, the
// arrows, E, any key), for the keys and clicks of the start to reach the actions; the rest are triggered directly.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Utilities;

public partial class PlayerControls : IInputActionCollection2, IDisposable
{
    /// <summary>
    /// Owned by this wrapper: the constructor builds it, Dispose destroys it, and every map and
    /// action below belongs to it.
    /// </summary>
    public InputActionAsset asset { get; }

    /// <summary>
    /// Each lookup passes throwIfNotFound: true, so a name that does not match the JSON makes
    /// construction throw instead of leaving a field null.
    /// </summary>
    public PlayerControls()
    {
        // FromJson builds a new asset on every construction, so two PlayerControls instances hold
        // separate actions, each with its own enabled state and callbacks. Nothing is enabled
        // here: actions stay disabled until Enable is called on the wrapper, a map or an action.
        asset = InputActionAsset.FromJson(@"{
        ""name"": ""PlayerControls"",
        ""maps"": [
            {
                ""name"": ""Gameplay"",
                ""actions"": [
                    { ""name"": ""Click"", ""type"": ""Button"", ""expectedControlType"": ""Button"" },
                    { ""name"": ""RightClick"", ""type"": ""Button"", ""expectedControlType"": ""Button"" },
                    { ""name"": ""KeyboardInput"", ""type"": ""Button"", ""expectedControlType"": ""Button"" },
                    { ""name"": ""MouseScroll"", ""type"": ""Value"", ""expectedControlType"": ""Vector2"" },
                    { ""name"": ""MouseMove"", ""type"": ""Value"", ""expectedControlType"": ""Vector2"" },
                    { ""name"": ""NavigationBack"", ""type"": ""Button"", ""expectedControlType"": ""Button"" },
                    { ""name"": ""NavigationForward"", ""type"": ""Button"", ""expectedControlType"": ""Button"" },
                    { ""name"": ""MazeMovement"", ""type"": ""Value"", ""expectedControlType"": ""Vector2"" },
                    { ""name"": ""MazeRotation"", ""type"": ""Value"", ""expectedControlType"": ""Axis"" },
                    { ""name"": ""MazeRun"", ""type"": ""Button"", ""expectedControlType"": ""Button"" },
                    { ""name"": ""DemoRestart"", ""type"": ""Button"", ""expectedControlType"": ""Button"" }
                ],
                ""bindings"": [
                    { ""path"": ""<Mouse>/leftButton"", ""action"": ""Click"" },
                    { ""path"": ""<Mouse>/rightButton"", ""action"": ""RightClick"" },
                    { ""path"": ""<Keyboard>/anyKey"", ""action"": ""KeyboardInput"" }
                ]
            },
            {
                ""name"": ""Mall"",
                ""actions"": [
                    { ""name"": ""AdvanceConversation"", ""type"": ""Button"", ""expectedControlType"": ""Button"" },
                    { ""name"": ""Escape"", ""type"": ""Button"", ""expectedControlType"": ""Button"" }
                ],
                ""bindings"": [
                    { ""path"": ""<Keyboard>/enter"", ""action"": ""AdvanceConversation"" },
                    { ""path"": ""<Keyboard>/escape"", ""action"": ""Escape"" }
                ]
            },
            {
                ""name"": ""MallPlayer"",
                ""actions"": [
                    { ""name"": ""Interact"", ""type"": ""Button"", ""expectedControlType"": ""Button"" },
                    { ""name"": ""PlayerMovement"", ""type"": ""Value"", ""expectedControlType"": ""Vector2"" }
                ],
                ""bindings"": [
                    { ""path"": ""<Keyboard>/e"", ""action"": ""Interact"" }
                ]
            },
            {
                ""name"": ""FullScreenSequence"",
                ""actions"": [
                    { ""name"": ""AdvanceCutscene"", ""type"": ""Button"", ""expectedControlType"": ""Button"" },
                    { ""name"": ""ShowPauseMenu"", ""type"": ""Button"", ""expectedControlType"": ""Button"" }
                ],
                ""bindings"": [
                    { ""path"": ""<Keyboard>/enter"", ""action"": ""AdvanceCutscene"" },
                    { ""path"": ""<Keyboard>/escape"", ""action"": ""ShowPauseMenu"" }
                ]
            },
            {
                ""name"": ""PSOD"",
                ""actions"": [
                    { ""name"": ""PressAnyKey"", ""type"": ""Button"", ""expectedControlType"": ""Button"" }
                ],
                ""bindings"": [
                    { ""path"": ""<Keyboard>/anyKey"", ""action"": ""PressAnyKey"" }
                ]
            },
            {
                ""name"": ""SettingsScreen"",
                ""actions"": [
                    { ""name"": ""ExitSettings"", ""type"": ""Button"", ""expectedControlType"": ""Button"" },
                    { ""name"": ""Submit"", ""type"": ""Button"", ""expectedControlType"": ""Button"" }
                ],
                ""bindings"": [
                    { ""path"": ""<Keyboard>/escape"", ""action"": ""ExitSettings"" },
                    { ""path"": ""<Keyboard>/enter"", ""action"": ""Submit"" }
                ]
            },
            {
                ""name"": ""SettingAdjust"",
                ""actions"": [
                    { ""name"": ""AdjustLeft"", ""type"": ""Button"", ""expectedControlType"": ""Button"" },
                    { ""name"": ""AdjustRight"", ""type"": ""Button"", ""expectedControlType"": ""Button"" }
                ],
                ""bindings"": [
                    { ""path"": ""<Keyboard>/leftArrow"", ""action"": ""AdjustLeft"" },
                    { ""path"": ""<Keyboard>/rightArrow"", ""action"": ""AdjustRight"" }
                ]
            },
            {
                ""name"": ""Sketchy"",
                ""actions"": [
                    { ""name"": ""Undo"", ""type"": ""Button"", ""expectedControlType"": ""Button"" },
                    { ""name"": ""Redo"", ""type"": ""Button"", ""expectedControlType"": ""Button"" }
                ]
            },
            {
                ""name"": ""Terminal"",
                ""actions"": [
                    { ""name"": ""PressAnyKey"", ""type"": ""Button"", ""expectedControlType"": ""Button"" }
                ],
                ""bindings"": [
                    { ""path"": ""<Keyboard>/anyKey"", ""action"": ""PressAnyKey"" }
                ]
            },
            {
                ""name"": ""TitleScreen"",
                ""actions"": []
            },
            {
                ""name"": ""DebugMenu"",
                ""actions"": [
                    { ""name"": ""OpenCloseMenu"", ""type"": ""Button"", ""expectedControlType"": ""Button"" },
                    { ""name"": ""ShowcaseDebug"", ""type"": ""Button"", ""expectedControlType"": ""Button"" }
                ]
            }
        ],
        ""controlSchemes"": []
    }");
        // Gameplay
        m_Gameplay = asset.FindActionMap("Gameplay", throwIfNotFound: true);
        // The left mouse button is the only binding for Click.
        m_Gameplay_Click = m_Gameplay.FindAction("Click", throwIfNotFound: true);
        // RightClick is bound to the right mouse button.
        m_Gameplay_RightClick = m_Gameplay.FindAction("RightClick", throwIfNotFound: true);
        // Bound to the keyboard's anyKey control, so any key press triggers it.
        m_Gameplay_KeyboardInput = m_Gameplay.FindAction("KeyboardInput", throwIfNotFound: true);
        // MouseScroll and MouseMove have no bindings, so ReadValue on them returns a zero vector.
        m_Gameplay_MouseScroll = m_Gameplay.FindAction("MouseScroll", throwIfNotFound: true);
        m_Gameplay_MouseMove = m_Gameplay.FindAction("MouseMove", throwIfNotFound: true);
        // NavigationBack and NavigationForward are buttons with no binding, so no device press
        // reaches them.
        m_Gameplay_NavigationBack = m_Gameplay.FindAction("NavigationBack", throwIfNotFound: true);
        m_Gameplay_NavigationForward = m_Gameplay.FindAction("NavigationForward", throwIfNotFound: true);
        // MazeMovement is a Vector2 value and MazeRotation a single axis, so readers use
        // ReadValue<Vector2> and ReadValue<float> respectively.
        m_Gameplay_MazeMovement = m_Gameplay.FindAction("MazeMovement", throwIfNotFound: true);
        m_Gameplay_MazeRotation = m_Gameplay.FindAction("MazeRotation", throwIfNotFound: true);
        // MazeRun and DemoRestart are also buttons without bindings.
        m_Gameplay_MazeRun = m_Gameplay.FindAction("MazeRun", throwIfNotFound: true);
        m_Gameplay_DemoRestart = m_Gameplay.FindAction("DemoRestart", throwIfNotFound: true);
        // Mall
        m_Mall = asset.FindActionMap("Mall", throwIfNotFound: true);
        // Enter drives AdvanceConversation here, AdvanceCutscene in FullScreenSequence and Submit
        // in SettingsScreen; each of those maps that is enabled reacts to the same press.
        m_Mall_AdvanceConversation = m_Mall.FindAction("AdvanceConversation", throwIfNotFound: true);
        // Escape is likewise bound in three maps: here, in ShowPauseMenu and in ExitSettings.
        m_Mall_Escape = m_Mall.FindAction("Escape", throwIfNotFound: true);
        // MallPlayer
        m_MallPlayer = asset.FindActionMap("MallPlayer", throwIfNotFound: true);
        // E triggers Interact.
        m_MallPlayer_Interact = m_MallPlayer.FindAction("Interact", throwIfNotFound: true);
        // PlayerMovement is a Vector2 value with no binding, so ReadValue<Vector2> on it gives (0,
        // 0).
        m_MallPlayer_PlayerMovement = m_MallPlayer.FindAction("PlayerMovement", throwIfNotFound: true);
        // FullScreenSequence
        m_FullScreenSequence = asset.FindActionMap("FullScreenSequence", throwIfNotFound: true);
        // These lookups mirror the JSON map of the same name; renaming either side makes this
        // throw.
        m_FullScreenSequence_AdvanceCutscene = m_FullScreenSequence.FindAction("AdvanceCutscene", throwIfNotFound: true);
        m_FullScreenSequence_ShowPauseMenu = m_FullScreenSequence.FindAction("ShowPauseMenu", throwIfNotFound: true);
        // PSOD
        m_PSOD = asset.FindActionMap("PSOD", throwIfNotFound: true);
        // PSOD and Terminal each define their own PressAnyKey on anyKey; they are distinct
        // actions, enabled and read separately.
        m_PSOD_PressAnyKey = m_PSOD.FindAction("PressAnyKey", throwIfNotFound: true);
        // SettingsScreen
        m_SettingsScreen = asset.FindActionMap("SettingsScreen", throwIfNotFound: true);
        // ExitSettings is on Escape and Submit on Enter.
        m_SettingsScreen_ExitSettings = m_SettingsScreen.FindAction("ExitSettings", throwIfNotFound: true);
        m_SettingsScreen_Submit = m_SettingsScreen.FindAction("Submit", throwIfNotFound: true);
        // SettingAdjust
        m_SettingAdjust = asset.FindActionMap("SettingAdjust", throwIfNotFound: true);
        // The left and right arrows are two button actions, not one axis.
        m_SettingAdjust_AdjustLeft = m_SettingAdjust.FindAction("AdjustLeft", throwIfNotFound: true);
        m_SettingAdjust_AdjustRight = m_SettingAdjust.FindAction("AdjustRight", throwIfNotFound: true);
        // Sketchy
        m_Sketchy = asset.FindActionMap("Sketchy", throwIfNotFound: true);
        // This map has no bindings, so no device press reaches Undo or Redo.
        m_Sketchy_Undo = m_Sketchy.FindAction("Undo", throwIfNotFound: true);
        m_Sketchy_Redo = m_Sketchy.FindAction("Redo", throwIfNotFound: true);
        // Terminal
        m_Terminal = asset.FindActionMap("Terminal", throwIfNotFound: true);
        // Looked up in the Terminal map, so this yields a different action object from PSOD's.
        m_Terminal_PressAnyKey = m_Terminal.FindAction("PressAnyKey", throwIfNotFound: true);
        // TitleScreen
        m_TitleScreen = asset.FindActionMap("TitleScreen", throwIfNotFound: true);
        // DebugMenu
        m_DebugMenu = asset.FindActionMap("DebugMenu", throwIfNotFound: true);
        // Neither DebugMenu action has a binding in the JSON.
        m_DebugMenu_OpenCloseMenu = m_DebugMenu.FindAction("OpenCloseMenu", throwIfNotFound: true);
        m_DebugMenu_ShowcaseDebug = m_DebugMenu.FindAction("ShowcaseDebug", throwIfNotFound: true);
    }

    /// <summary>
    /// Object.Destroy defers destruction to the end of the current frame. The readonly action
    /// fields are not cleared and keep their references.
    /// </summary>
    public void Dispose()
    {
        UnityEngine.Object.Destroy(asset);
    }

    /// <summary>
    /// Forwards to the asset with no copy kept, so a mask set here filters the bindings of every
    /// map at once.
    /// </summary>
    public InputBinding? bindingMask
    {
        get => asset.bindingMask;
        set => asset.bindingMask = value;
    }

    /// <summary>
    /// Null lets the actions use any device; a list restricts them to those devices.
    /// </summary>
    public ReadOnlyArray<InputDevice>? devices
    {
        get => asset.devices;
        set => asset.devices = value;
    }

    /// <summary>
    /// Empty, because the JSON declares no control schemes.
    /// </summary>
    public ReadOnlyArray<InputControlScheme> controlSchemes => asset.controlSchemes;

    /// <summary>
    /// Checks membership in this wrapper's own asset, so an action from another PlayerControls
    /// instance returns false even when it has the same name.
    /// </summary>
    public bool Contains(InputAction action) => asset.Contains(action);

    /// <summary>
    /// Yields the actions of every map, in the asset's order.
    /// </summary>
    public IEnumerator<InputAction> GetEnumerator() => asset.GetEnumerator();

    /// <summary>
    /// The non-generic form that IEnumerable requires, forwarding to the generic one.
    /// </summary>
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>
    /// Enables every map at once, including DebugMenu and the maps that share Enter and Escape; a
    /// map's own Enable switches just that map.
    /// </summary>
    public void Enable() => asset.Enable();

    /// <summary>
    /// Disables all maps, including those that were enabled one by one.
    /// </summary>
    public void Disable() => asset.Disable();

    /// <summary>
    /// Every binding of every map, flattened into one sequence.
    /// </summary>
    public IEnumerable<InputBinding> bindings => asset.bindings;

    /// <summary>
    /// Returns null when nothing matches unless throwIfNotFound is true. A bare "PressAnyKey" names
    /// actions in both PSOD and Terminal, while "PSOD/PressAnyKey" picks one map.
    /// </summary>
    public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false) => asset.FindAction(actionNameOrId, throwIfNotFound);

    /// <summary>
    /// Returns the index of the first binding that matches the mask, or -1 when none does, and sets
    /// action to that binding's action.
    /// </summary>
    public int FindBinding(InputBinding bindingMask, out InputAction action) => asset.FindBinding(bindingMask, out action);

    // Gameplay
    private readonly InputActionMap m_Gameplay;
    /// <summary>
    /// Actions are cached once in the constructor, so the accessor structs return them without a
    /// name search on each call.
    /// </summary>
    private readonly InputAction m_Gameplay_Click;
    private readonly InputAction m_Gameplay_RightClick;
    private readonly InputAction m_Gameplay_KeyboardInput;
    private readonly InputAction m_Gameplay_MouseScroll;
    private readonly InputAction m_Gameplay_MouseMove;
    private readonly InputAction m_Gameplay_NavigationBack;
    private readonly InputAction m_Gameplay_NavigationForward;
    private readonly InputAction m_Gameplay_MazeMovement;
    private readonly InputAction m_Gameplay_MazeRotation;
    private readonly InputAction m_Gameplay_MazeRun;
    private readonly InputAction m_Gameplay_DemoRestart;
    /// <summary>
    /// A view that holds only the wrapper reference; creating or copying it allocates nothing, and
    /// every copy sees the same actions.
    /// </summary>
    public struct GameplayActions
    {
        /// <summary>
        /// A default(GameplayActions) has a null wrapper, so any member of it throws
        /// NullReferenceException; get the view from the Gameplay property instead.
        /// </summary>
        private PlayerControls m_Wrapper;
        public GameplayActions(PlayerControls wrapper) { m_Wrapper = wrapper; }
        /// <summary>
        /// Each accessor returns the action cached in the constructor, the same object on every
        /// call.
        /// </summary>
        public InputAction Click => m_Wrapper.m_Gameplay_Click;
        public InputAction RightClick => m_Wrapper.m_Gameplay_RightClick;
        /// <summary>
        /// Fires on any key, so it also fires on keys that another enabled map binds, such as Enter
        /// or Escape.
        /// </summary>
        public InputAction KeyboardInput => m_Wrapper.m_Gameplay_KeyboardInput;
        public InputAction MouseScroll => m_Wrapper.m_Gameplay_MouseScroll;
        public InputAction MouseMove => m_Wrapper.m_Gameplay_MouseMove;
        public InputAction NavigationBack => m_Wrapper.m_Gameplay_NavigationBack;
        public InputAction NavigationForward => m_Wrapper.m_Gameplay_NavigationForward;
        public InputAction MazeMovement => m_Wrapper.m_Gameplay_MazeMovement;
        public InputAction MazeRotation => m_Wrapper.m_Gameplay_MazeRotation;
        public InputAction MazeRun => m_Wrapper.m_Gameplay_MazeRun;
        public InputAction DemoRestart => m_Wrapper.m_Gameplay_DemoRestart;
        /// <summary>
        /// Gives the map itself, for calls the struct does not forward.
        /// </summary>
        public InputActionMap Get() { return m_Wrapper.m_Gameplay; }
        /// <summary>
        /// Switches only this map's actions and leaves the other maps as they are.
        /// </summary>
        public void Enable() { Get().Enable(); }
        public void Disable() { Get().Disable(); }
        /// <summary>
        /// True while the map is enabled, whether that was done through this struct, the map itself
        /// or the wrapper's Enable.
        /// </summary>
        public bool enabled => Get().enabled;
        /// <summary>
        /// Lets the struct be passed wherever an InputActionMap is expected.
        /// </summary>
        public static implicit operator InputActionMap(GameplayActions set) { return set.Get(); }
    }
    /// <summary>
    /// Returns a fresh view on each access; this is cheap, since it only copies the wrapper
    /// reference.
    /// </summary>
    public GameplayActions Gameplay => new GameplayActions(this);

    // Mall
    private readonly InputActionMap m_Mall;
    private readonly InputAction m_Mall_AdvanceConversation;
    private readonly InputAction m_Mall_Escape;
    /// <summary>
    /// Same shape as GameplayActions, over the Mall map.
    /// </summary>
    public struct MallActions
    {
        private PlayerControls m_Wrapper;
        public MallActions(PlayerControls wrapper) { m_Wrapper = wrapper; }
        public InputAction AdvanceConversation => m_Wrapper.m_Mall_AdvanceConversation;
        public InputAction Escape => m_Wrapper.m_Mall_Escape;
        public InputActionMap Get() { return m_Wrapper.m_Mall; }
        public void Enable() { Get().Enable(); }
        public void Disable() { Get().Disable(); }
        /// <summary>
        /// Reads the Mall map's flag, which is false until something enables that map or the whole
        /// asset.
        /// </summary>
        public bool enabled => Get().enabled;
        public static implicit operator InputActionMap(MallActions set) { return set.Get(); }
    }
    /// <summary>
    /// Returns a new view each time, each bound to this wrapper's Mall map.
    /// </summary>
    public MallActions Mall => new MallActions(this);

    // MallPlayer
    private readonly InputActionMap m_MallPlayer;
    private readonly InputAction m_MallPlayer_Interact;
    private readonly InputAction m_MallPlayer_PlayerMovement;
    /// <summary>
    /// View over MallPlayer, whose PlayerMovement reads a zero vector while unbound.
    /// </summary>
    public struct MallPlayerActions
    {
        private PlayerControls m_Wrapper;
        public MallPlayerActions(PlayerControls wrapper) { m_Wrapper = wrapper; }
        public InputAction Interact => m_Wrapper.m_MallPlayer_Interact;
        public InputAction PlayerMovement => m_Wrapper.m_MallPlayer_PlayerMovement;
        public InputActionMap Get() { return m_Wrapper.m_MallPlayer; }
        public void Enable() { Get().Enable(); }
        public void Disable() { Get().Disable(); }
        public bool enabled => Get().enabled;
        public static implicit operator InputActionMap(MallPlayerActions set) { return set.Get(); }
    }
    public MallPlayerActions MallPlayer => new MallPlayerActions(this);

    // FullScreenSequence
    private readonly InputActionMap m_FullScreenSequence;
    private readonly InputAction m_FullScreenSequence_AdvanceCutscene;
    private readonly InputAction m_FullScreenSequence_ShowPauseMenu;
    /// <summary>
    /// View over FullScreenSequence, whose Enter and Escape bindings overlap those of the Mall and
    /// SettingsScreen maps.
    /// </summary>
    public struct FullScreenSequenceActions
    {
        private PlayerControls m_Wrapper;
        public FullScreenSequenceActions(PlayerControls wrapper) { m_Wrapper = wrapper; }
        public InputAction AdvanceCutscene => m_Wrapper.m_FullScreenSequence_AdvanceCutscene;
        public InputAction ShowPauseMenu => m_Wrapper.m_FullScreenSequence_ShowPauseMenu;
        public InputActionMap Get() { return m_Wrapper.m_FullScreenSequence; }
        public void Enable() { Get().Enable(); }
        public void Disable() { Get().Disable(); }
        public bool enabled => Get().enabled;
        public static implicit operator InputActionMap(FullScreenSequenceActions set) { return set.Get(); }
    }
    public FullScreenSequenceActions FullScreenSequence => new FullScreenSequenceActions(this);

    // PSOD
    private readonly InputActionMap m_PSOD;
    private readonly InputAction m_PSOD_PressAnyKey;
    public struct PSODActions
    {
        private PlayerControls m_Wrapper;
        public PSODActions(PlayerControls wrapper) { m_Wrapper = wrapper; }
        /// <summary>
        /// The only action in this map; anyKey fires it for any key.
        /// </summary>
        public InputAction PressAnyKey => m_Wrapper.m_PSOD_PressAnyKey;
        public InputActionMap Get() { return m_Wrapper.m_PSOD; }
        public void Enable() { Get().Enable(); }
        public void Disable() { Get().Disable(); }
        public bool enabled => Get().enabled;
        public static implicit operator InputActionMap(PSODActions set) { return set.Get(); }
    }
    public PSODActions PSOD => new PSODActions(this);

    // SettingsScreen
    private readonly InputActionMap m_SettingsScreen;
    private readonly InputAction m_SettingsScreen_ExitSettings;
    private readonly InputAction m_SettingsScreen_Submit;
    /// <summary>
    /// View over SettingsScreen; a press of Enter or Escape also triggers the matching action of
    /// any other enabled map that binds that key.
    /// </summary>
    public struct SettingsScreenActions
    {
        private PlayerControls m_Wrapper;
        public SettingsScreenActions(PlayerControls wrapper) { m_Wrapper = wrapper; }
        public InputAction ExitSettings => m_Wrapper.m_SettingsScreen_ExitSettings;
        /// <summary>
        /// Bound to Enter, the same key as the Mall and FullScreenSequence advance actions.
        /// </summary>
        public InputAction Submit => m_Wrapper.m_SettingsScreen_Submit;
        public InputActionMap Get() { return m_Wrapper.m_SettingsScreen; }
        public void Enable() { Get().Enable(); }
        public void Disable() { Get().Disable(); }
        public bool enabled => Get().enabled;
        public static implicit operator InputActionMap(SettingsScreenActions set) { return set.Get(); }
    }
    public SettingsScreenActions SettingsScreen => new SettingsScreenActions(this);

    // SettingAdjust
    private readonly InputActionMap m_SettingAdjust;
    private readonly InputAction m_SettingAdjust_AdjustLeft;
    private readonly InputAction m_SettingAdjust_AdjustRight;
    /// <summary>
    /// View over SettingAdjust; each arrow is its own button, so reading a direction means checking
    /// both.
    /// </summary>
    public struct SettingAdjustActions
    {
        private PlayerControls m_Wrapper;
        public SettingAdjustActions(PlayerControls wrapper) { m_Wrapper = wrapper; }
        /// <summary>
        /// Left arrow only, with no composite pairing it with AdjustRight.
        /// </summary>
        public InputAction AdjustLeft => m_Wrapper.m_SettingAdjust_AdjustLeft;
        public InputAction AdjustRight => m_Wrapper.m_SettingAdjust_AdjustRight;
        public InputActionMap Get() { return m_Wrapper.m_SettingAdjust; }
        public void Enable() { Get().Enable(); }
        public void Disable() { Get().Disable(); }
        public bool enabled => Get().enabled;
        public static implicit operator InputActionMap(SettingAdjustActions set) { return set.Get(); }
    }
    public SettingAdjustActions SettingAdjust => new SettingAdjustActions(this);

    // Sketchy
    private readonly InputActionMap m_Sketchy;
    private readonly InputAction m_Sketchy_Undo;
    private readonly InputAction m_Sketchy_Redo;
    /// <summary>
    /// View over Sketchy, whose Undo and Redo are plain buttons without bindings.
    /// </summary>
    public struct SketchyActions
    {
        private PlayerControls m_Wrapper;
        public SketchyActions(PlayerControls wrapper) { m_Wrapper = wrapper; }
        public InputAction Undo => m_Wrapper.m_Sketchy_Undo;
        public InputAction Redo => m_Wrapper.m_Sketchy_Redo;
        public InputActionMap Get() { return m_Wrapper.m_Sketchy; }
        public void Enable() { Get().Enable(); }
        public void Disable() { Get().Disable(); }
        /// <summary>
        /// Reflects the Sketchy map's flag even though no device press can trigger its actions.
        /// </summary>
        public bool enabled => Get().enabled;
        public static implicit operator InputActionMap(SketchyActions set) { return set.Get(); }
    }
    public SketchyActions Sketchy => new SketchyActions(this);

    // Terminal
    private readonly InputActionMap m_Terminal;
    private readonly InputAction m_Terminal_PressAnyKey;
    /// <summary>
    /// View over Terminal; enabling it leaves PSOD's action of the same name disabled.
    /// </summary>
    public struct TerminalActions
    {
        private PlayerControls m_Wrapper;
        public TerminalActions(PlayerControls wrapper) { m_Wrapper = wrapper; }
        /// <summary>
        /// Bound to anyKey, the same control as PSOD's PressAnyKey, so with both maps enabled one
        /// press fires both.
        /// </summary>
        public InputAction PressAnyKey => m_Wrapper.m_Terminal_PressAnyKey;
        public InputActionMap Get() { return m_Wrapper.m_Terminal; }
        public void Enable() { Get().Enable(); }
        public void Disable() { Get().Disable(); }
        public bool enabled => Get().enabled;
        public static implicit operator InputActionMap(TerminalActions set) { return set.Get(); }
    }
    public TerminalActions Terminal => new TerminalActions(this);

    // TitleScreen
    private readonly InputActionMap m_TitleScreen;
    /// <summary>
    /// TitleScreen has no actions, so this view offers only the map-level members, and enabling it
    /// changes just the enabled flag.
    /// </summary>
    public struct TitleScreenActions
    {
        private PlayerControls m_Wrapper;
        public TitleScreenActions(PlayerControls wrapper) { m_Wrapper = wrapper; }
        public InputActionMap Get() { return m_Wrapper.m_TitleScreen; }
        public void Enable() { Get().Enable(); }
        public void Disable() { Get().Disable(); }
        public bool enabled => Get().enabled;
        public static implicit operator InputActionMap(TitleScreenActions set) { return set.Get(); }
    }
    public TitleScreenActions TitleScreen => new TitleScreenActions(this);

    // DebugMenu
    private readonly InputActionMap m_DebugMenu;
    private readonly InputAction m_DebugMenu_OpenCloseMenu;
    private readonly InputAction m_DebugMenu_ShowcaseDebug;
    /// <summary>
    /// View over DebugMenu; both of its actions are unbound buttons.
    /// </summary>
    public struct DebugMenuActions
    {
        private PlayerControls m_Wrapper;
        public DebugMenuActions(PlayerControls wrapper) { m_Wrapper = wrapper; }
        public InputAction OpenCloseMenu => m_Wrapper.m_DebugMenu_OpenCloseMenu;
        public InputAction ShowcaseDebug => m_Wrapper.m_DebugMenu_ShowcaseDebug;
        public InputActionMap Get() { return m_Wrapper.m_DebugMenu; }
        /// <summary>
        /// Enable on the wrapper switches this map on as well, not just this call.
        /// </summary>
        public void Enable() { Get().Enable(); }
        public void Disable() { Get().Disable(); }
        public bool enabled => Get().enabled;
        public static implicit operator InputActionMap(DebugMenuActions set) { return set.Get(); }
    }
    public DebugMenuActions DebugMenu => new DebugMenuActions(this);
}
