/*
 * Builds one start menu row and drives its title color as it is pressed, released and deselected.
 * Setup shows a title, icon and height, and adds a chevron for submenu rows. It wires the button
 * to pass the given option to a caller-supplied action and then fire a serialized dismiss event. A
 * toggle flag makes every second release clear the event system's selection. A ThemeHandler
 * created in Awake and cleaned up in OnDestroy feeds theme events into ApplyTheme, which recolors
 * the button states.
 */
using DEInput;
using SODefinitions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SODefinitions.Themes;
using ViewModels;

namespace StartMenu
{
    public class OldStartMenuRowController : MonoBehaviour, IThemeable, Event.IDESubscriber<Event.DEThemeEvent>
    {
        [SerializeField]
        private TMP_Text title;

        [SerializeField]
        private Button button;

        [SerializeField]
        private UnityEngine.Events.UnityEvent dismissAction;
        
        [SerializeField]
        private Image image;

        [SerializeField]
        private Image chevron;

        /// <summary>
        /// Set by SetupStartMenuButton; when true, DismissAction does nothing, so choosing a
        /// submenu row leaves the start menu open.
        /// </summary>
        private bool isSubmenu;

        /// <summary>
        /// Flipped on each ClickUpTextColor; it starts false, so the first release keeps the white
        /// text and the second one resets it.
        /// </summary>
        private bool toggled;

        private InputController inputController;

        /// <summary>
        /// The option passed to setup; SetDeselectedState hides its drawer, if it has one.
        /// </summary>
        private DEStartMenuOption cachedStartSubMenu;

        private ThemeHandler themeHandler;

        void Awake()
        {
            themeHandler = new ThemeHandler(this);
            themeHandler.Initialize();
        }
        
        void OnDestroy()
        {
            themeHandler.Cleanup();
        }
        
        void Start()
        {
            inputController = InputController.Instance;
        }

        public void SetupStartMenuButton(string title, float height, Sprite icon, UnityEngine.Events.UnityEvent<DEStartMenuOption> action,  DEStartMenuOption actionObject, bool isSubmenu)
        {
            this.isSubmenu = isSubmenu;
            this.title.text = title;
            cachedStartSubMenu = actionObject;
            
            // Listeners run in the order added: the caller's action with the option first, then
            // the serialized dismiss event. Each setup call adds another pair.
            button.onClick.AddListener(() =>
            {
                action.Invoke(actionObject);
            });
            
            button.onClick.AddListener(dismissAction.Invoke);

            var rt = gameObject.GetComponent<RectTransform>();
            // Keeps the current width and replaces only the height.
            rt.sizeDelta = new Vector2(rt.sizeDelta.x, height);
            image.sprite = icon;

            // The chevron is only ever switched on here; non-submenu rows keep whatever state the
            // prefab has.
            if(isSubmenu)
            {
                chevron.gameObject.SetActive(true);
            }
        }

        public void ApplyTheme(DETheme deTheme)
        {
            // A new ColorBlock starts with every field zeroed. The highlighted, pressed and
            // selected states share one active color, and colorMultiplier is set to 1 because its
            // zero default would scale every tint to black.
            var colors = new ColorBlock();

            colors.normalColor = deTheme.DefaultBg;
            colors.highlightedColor = deTheme.PrimaryActive;
            colors.pressedColor = deTheme.PrimaryActive;
            colors.selectedColor = deTheme.PrimaryActive;;
            colors.disabledColor = deTheme.DisabledColor;
            colors.colorMultiplier = 1;

            button.colors = colors;
        }

        public void ReceiveMessage(Event.DEThemeEvent deEvent)
        {
            ApplyTheme(deEvent.DETheme);
        }

        public void ClickDownTextColor()
        {
            title.color = Color.white;
        }

        public void ClickUpTextColor()
        {
            // Example: first release with toggled false leaves the text white and sets toggled
            // true. The second release clears the selection, turns the text black and sets toggled
            // back to false.
            if(toggled)
            {
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
                title.color = Color.black;
            }

            toggled = !toggled;
        }

        public void OnDeselect()
        {
            title.color = Color.black;
        }

        /// <summary>
        /// Resets the toggle so the next press and release cycle starts from the first-release
        /// state.
        /// </summary>
        public void SetDeselectedState()
        {
            toggled = false;
            title.color = Color.black;
            cachedStartSubMenu.drawer?.SetActive(false);
        }

        public void DismissAction()
        {
            // Submenu rows neither dismiss the menu nor reset their state.
            if (isSubmenu) return;
            inputController.DismissStartMenu();
            SetDeselectedState();
        }
    }
}
