/*
 * Drives one taskbar tab: its icon, title, glitch effect, focus highlight and whether it can be
 * clicked. It is tied to one WindowController in both directions.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Windows;

namespace Taskbar
{
    /// <summary>
    /// A taskbar tab of an open window. Clicking it minimizes the focused window, or restores and focuses it.
    /// </summary>
    public class TabController : MonoBehaviour
    {
        [SerializeField] private Button button;
        [SerializeField] private Image icon;
        [SerializeField] private TMP_Text title;
        [SerializeField] private TMPTextGlitchController titleGlitchController;
        [SerializeField] private GameObject focusHighlight;

        public WindowController WindowController { get; private set; }

        private void Awake()
        {
            // The click handler is wired once, in Awake; with no button assigned, the tab cannot
            // be clicked.
            if (button) button.onClick.AddListener(OnTabClick);
        }

        public void SetupTab(Sprite iconSprite, string tabTitle)
        {
            if (icon) icon.sprite = iconSprite;
            SetTitle(tabTitle);
            // Every tab starts unfocused until SetFocused(true) is called.
            SetFocused(false);
        }

        public void UpdateWindowControllerReference(WindowController windowController)
        {
            WindowController = windowController;
            // Links both ways, so the window can reach its tab; passing null throws a
            // NullReferenceException here.
            windowController.SetTabController(this);
        }

        public void SetTitle(string tabTitle)
        {
            if (title) title.text = tabTitle;
        }

        public void SetFocused(bool isFocused)
        {
            if (focusHighlight) focusHighlight.SetActive(isFocused);
        }

        public void SetEnabled(bool isEnabled)
        {
            if (button) button.interactable = isEnabled;
        }

        public void SetTitleGlitch(bool enableGlitch)
        {
            if (!titleGlitchController) return;

            if (enableGlitch)
                titleGlitchController.ApplyGlitchPreset();
            else
                titleGlitchController.RemoveGlitchPreset();
        }

        public void OnTabClick()
        {
            if (!WindowController) return;

            // Minimizes only a window that is open, focused and minimizable. For example, a
            // focused window that cannot be minimized goes to OnMinimizedTabPress instead.
            if (!WindowController.IsMinimized() && WindowController.IsWindowOnFocus() && WindowController.IsMinimizable)
                WindowController.OnMinimizePress();
            else
                WindowController.OnMinimizedTabPress();
        }
    }
}
