/*
 * Runs the Settings window. Awake hides every settings area, and ConfigureDefaultState registers
 * this object as the tab group's container, wires both buttons to close the window, records that
 * settings were opened, then titles and focuses the window. Tab selection flows from the tab group
 * into DidSelectTab, which shows only the area at the selected tab's index. Theme events recolor
 * the background.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Event;
using OS.Daemon;
using Program.TabSoftware;
using SODefinitions.Themes;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Windows;

namespace Program.Settings
{
    public class SettingsController : SoftwareController, IThemeable, IDESubscriber<DEThemeEvent>, ITabContainer
    {
        [SerializeField]private Button cancelBtn;
        [SerializeField]private Button applyBtn;
        /// <summary>
        /// Areas are matched to tabs by position: entry i is shown when the tab group reports
        /// active index i.
        /// </summary>
        [SerializeField]private List<GameObject> areaGroup;
        [SerializeField]private TabGroupController tabGroupController;
        
        [Header("UI References for Theme")]
        [SerializeField]private Image generalSettingsBackgroundImage;
        
        
        private ThemeHandler themeHandler;
        

        private void Awake()
        {
            themeHandler = new ThemeHandler(this);
            themeHandler.Initialize();
            
            // Fills the inherited WindowController from a component on the same GameObject;
            // ConfigureDefaultState uses it without a null check.
            TryGetComponent(out WindowController);

            // Every area starts hidden and stays hidden until a tab is selected through
            // DidSelectTab.
            for (int i = 0; i < areaGroup.Count; i++)
            {
                areaGroup[i].SetActive(false);
            }
        }

        private void OnDestroy()
        {
            themeHandler.Cleanup();
        }

        public override async void ConfigureDefaultState()
        {
            tabGroupController.SetTabContainer(this, true).Forget();
            
            cancelBtn.onClick.AddListener(CloseWindow);
            // Apply and Cancel behave the same here: each only closes the window.
            applyBtn.onClick.AddListener(CloseWindow);


            DaemonSystemDataController.CaptureData(DEDaemonMetric.OpenedSettings, true);
            var title = await LocalizationUtils.GetLocalizedSoftwareString("Settings_Title");
            
            // Tab index 1 is made non-interactable only when both hold: the current user is one
            // specific DEUser value, and the maze screen saver puzzle has been started.
            var puzzleScreenSaverUnlocked = Progress.SaveDataManager.Instance.GetCurrentUser() == Progress.DEUser.Maximus && Progress.SaveDataManager.Instance.IsPuzzleStarted(Progress.Puzzles.DEPuzzleId.M_MazeScreenSaver);
            if (puzzleScreenSaverUnlocked)
            {
                var tab = tabGroupController.GetTabFromIndex(1);
                tab.SetIsInteractable(false);
            }
            
            // The title is awaited first, so the window is finalized and then set up and focused
            // only after localization returns; the finalize call comes before setup.
            WindowController.FinalizeFirstTimeSpawning();
            WindowController.SetupAndFocusWindow(title, DESoftwareType.Settings, "soft_Settings", this);
        }
        
        private void CloseWindow()
        {
            WindowController.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation, false, false);
        }

        #region IThemeable

        public void ApplyTheme(DETheme deTheme)
        {
            generalSettingsBackgroundImage.color = deTheme.DefaultBg;
        }

        public void ReceiveMessage(DEThemeEvent deEvent)
        {
            ApplyTheme(deEvent.DETheme);
        }

        #endregion

        public async UniTask SetSettingsTabs(int index)
        {
            await tabGroupController.OnTabSelected(index);
        }

        #region ITabContainer
        
        public UniTask DidSelectTab(TabButtonController selectedTab)
        {
            var index = tabGroupController.GetActiveIndexOfTab(selectedTab);
            
            // Exactly one area is active afterwards. If the index matches no entry, for example a
            // negative one, every area ends up hidden.
            for (int i = 0; i < areaGroup.Count; i++)
            {
                areaGroup[i].SetActive(i == index);
            }
            
            return UniTask.CompletedTask;
        }
        
        #endregion
    }
}
