/*
 * Runs the debug menu window, which survives scene loads and rebuilds a grid of puzzle buttons for
 * the current user. Its public handlers switch desktops, reset save data or the session, change
 * the locale and toggle the mall debug UI. Most handlers end by reloading a scene and calling
 * RefreshPuzzleData, which recreates the buttons and rewrites the started and cleared puzzle
 * labels. Scene loads are reported back to DebugMenuManager, so its reference follows this object.
 * Button rebuilds are followed by a one-frame layout pass that disables and later re-enables every
 * layout component under the menu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Audio;
using Cysharp.Threading.Tasks;
using DEInput;
using Event;
using OS;
using Progress;
using Progress.Puzzles;
using Progress.SaveData;
using Progress.SaveData.Tower;
using Program;
using Program.Mall;
using Program.Settings;
using Settings;
using Sirenix.Utilities;
using SODefinitions.Puzzle;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utils;
using Windows;

namespace DebugMenu
{
    public class DebugMenuController : MonoBehaviour, Program.TabSoftware.ITabContainer
    {
        [Header("Puzzle Section")]
        [SerializeField] private TMP_Text startedPuzzlesLabel;
        [SerializeField] private TMP_Text clearedPuzzlesLabel;
        [SerializeField] private GridLayoutGroup puzzleGrid;
        [SerializeField] private Button puzzleButtonPrefab;

        [SerializeField] private RectTransform windowBodyRectTransform;

        [SerializeField] private GameObject miscTab;
        /// <summary>
        /// Tab content roots, indexed to match the tab buttons. DidSelectTab activates only the
        /// entry at the selected tab's index.
        /// </summary>
        [SerializeField] private List<GameObject> areaGroup;
        [SerializeField] private TabGroupController tabGroupController;
        
        [SerializeField] private ActionContainer unlockAllPolaroidsActionsContainer;

        private void Awake()
        {
            // DontDestroyOnLoad only acts on root objects, so the menu is detached from its parent
            // first. It then persists and handles every scene load until it is destroyed.
            transform.SetParent(null);
            DontDestroyOnLoad(gameObject);
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        private async void Start()
        {
            InputController.Instance.EnableMouseInput();
            
            // The tab container is registered before the puzzle data is built. The rest of Start
            // runs only after this await completes.
            await tabGroupController.SetTabContainer(this, true);
            
            RefreshPuzzleData();
            ConfigurePuzzleButtons();
            SceneCheckForDesktop(SceneManager.GetActiveScene());
        }
        
        private void OnDestroy()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // Each load hands this instance back to the manager, which uses that reference to
            // decide whether the next toggle spawns or destroys the menu.
            DebugMenuManager.Instance.SetDebugMenuControllerInstance(this);
            SceneCheckForDesktop(scene);
        }

        private void SceneCheckForDesktop(Scene scene)
        {
            // Only desktop scenes refresh the puzzle grid and labels. Other scene types leave them
            // as they were.
            if (DesktopExplorerUtils.IsDesktopScene(scene))
            {
                RefreshPuzzleData();
                return;
            }

            DESceneType sceneType = DesktopExplorerUtils.GetSceneType(scene);

            if (sceneType == DESceneType.TitleScreen)
            {
                return;
            }
        }

        public void OnCloseButtonClick()
        {
            Destroy(gameObject);
        }

        public void SwitchDesktop(string desktop)
        {
            AudioController.Instance.StopAllSound(DEUser.NotSet);
            // Sound is stopped and save data is reinitialised before the name is matched. An
            // unrecognised name therefore still has those effects but loads no scene.
            SaveDataManager.Instance.Initialize();
            
            switch (desktop)
            {
                case "Halibut":
                    OpenHalibut();
                    break;
                case "M4x":
                    OpenMax();
                    break;
                case "Admin":
                    OpenAdmin();
                    break;
                case "Guppy":
                    OpenGuppy();
                    break;
                case "SafeMode":
                    OpenSafeMode();
                    break;
                default:
                    return;
            }
        }
        
        private void OpenHalibut()
        {
            SaveDataManager.Instance.SetCurrentUser(DEUser.Halibut);
            DESceneUtils.LoadOrReloadScene(DEScene.HalibutDesktop);
        }
        
        private void OpenMax()
        {
            // The user and both NextRooms values are written before the scene load starts.
            SaveDataManager.Instance.SetCurrentUser(DEUser.Maximus);
            NextRoomsPersistenceRepository.Instance.SetHasUnlockedMaxsJournal(true);
            NextRoomsPersistenceRepository.Instance.SetUserRecoveryQuestionIndex(3);
            DESceneUtils.LoadOrReloadScene(DEScene.MaxDesktop);
        }
        
        private void OpenAdmin()
        {
            SaveDataManager.Instance.SetCurrentUser(DEUser.Admin);
            TowerPersistenceRepository.Instance.SetHasUnlockedAdminsJournal(true);
            TowerPersistenceRepository.Instance.SetHasUnlockedAdminsProfilePassword(true);
            DESceneUtils.LoadOrReloadScene(DEScene.AdminDesktop);
        }
        
        private void OpenGuppy()
        {
            GuppyPersistenceRepository.Instance.SetGuppyChapterEnabled(true);
            SaveDataManager.Instance.SetSoftwareInstalled(DESoftwareType.ColorLens);
            
            // This user is paired with the MaxDesktop scene. The permission level is derived from
            // the user and stored before the user itself.
            var user = DEUser.GMaximus;
            
            SaveDataManager.Instance.SetPermissionLevel(DesktopExplorerUtils.GetPermissionForUser(user));
            SaveDataManager.Instance.SetCurrentUser(user);
            DESceneUtils.LoadOrReloadScene(DEScene.MaxDesktop);
        }
        
        private void OpenSafeMode()
        {
            GuppyPersistenceRepository.Instance.SetIsStuckInSafeMode(true);
            
            var user = DEUser.SafeMode;
            
            SaveDataManager.Instance.SetPermissionLevel(DesktopExplorerUtils.GetPermissionForUser(user));
            SaveDataManager.Instance.SetCurrentUser(user);
            DESceneUtils.LoadOrReloadScene(DEScene.SafeModeDesktop);
        }

        public void ResetSession()
        {
            SessionController.Instance.ResetSession();
        }
        
        public void CloseAllTabs()
        {
            WindowSpawnerController.Instance.CloseAllTabs();
        }
        public async void UnlockAllPolaroids()
        { 
            await unlockAllPolaroidsActionsContainer.RunActionsAsUniTask();
        }
        
        private void ConfigurePuzzleButtons()
        {
            if (!puzzleGrid)
            {
                return;
            }

            // Destroy is deferred to the end of the frame, so the old buttons remain until then.
            // The layout pass started below waits a frame before rebuilding.
            foreach (Transform child in puzzleGrid.transform)
            {
                Destroy(child.gameObject);
            }

            var curUser = SaveDataManager.Instance.GetCurrentUser();

            // The early returns below leave the grid empty, because its children were already
            // destroyed.
            if (curUser == DEUser.NotSet)
            {
                return;
            }

            var progressController = ProgressController.Instance;
            
            if (progressController == null)
            {
                return;
            }

            var puzzleList = progressController.GetPuzzlesForUser(curUser);

            foreach (DEPuzzle puzzle in puzzleList)
            {
                var newButton = Instantiate(puzzleButtonPrefab, puzzleGrid.transform);
                newButton.GetComponentInChildren<TMP_Text>().text = puzzle.name;
                // The foreach variable is scoped per iteration, so each lambda keeps its own
                // puzzle id. The UniTask returned by the handler is discarded, so the button does
                // not wait for it.
                newButton.onClick.AddListener(() => OnPuzzleButtonClick(puzzle.puzzleId));
            }
            
            ForceFixLayout();
        }

        public void RefreshPuzzleData()
        {
            ConfigurePuzzleButtons();

            // If the save manager returns null, the null-conditional passes null instead of a
            // list.
            startedPuzzlesLabel.text = DesktopExplorerUtils.GetStringifiedPuzzleList(SaveDataManager.Instance.GetStartedPuzzles()?.ToList());
            clearedPuzzlesLabel.text = DesktopExplorerUtils.GetStringifiedPuzzleList(SaveDataManager.Instance.GetClearedPuzzles()?.ToList());
        }

        public async void RestartSaveData()
        {
            // Steps run in a fixed order. Save data is rebuilt, in-memory progress is dropped, and
            // settings and audio snapshots are reloaded. The user and permission are then derived
            // from the active scene. Finally journals are pre-unlocked: Maximus gets Guppy's and
            // Max's, Admin gets those plus Admin's, and other users get none.
            OSBootstrapper.Instance.RestartBuildAndSaveData();
            
            // Clear any local in-memory state
            ProgressController.Instance?.ClearProgressInMemory();

            await DESettingsProvider.LoadSettings();

            AudioController.Instance.PrepareGlobalSnapshots(true);
            
            DEUser currentUser = DesktopExplorerUtils.GetCurrentUserForActiveScene();
            DEPermissionLevel curPermissionLevel = DesktopExplorerUtils.GetPermissionForUser(currentUser);

            SaveDataManager.Instance.SetCurrentUser(currentUser);
            SaveDataManager.Instance.SetPermissionLevel(curPermissionLevel);

            switch (currentUser)
            {
                case DEUser.Maximus:
                    CavePersistenceRepository.Instance.SetHasUnlockedGuppysJournal(true);
                    NextRoomsPersistenceRepository.Instance.SetHasUnlockedMaxsJournal(true);
                    break;
                case DEUser.Admin:
                    CavePersistenceRepository.Instance.SetHasUnlockedGuppysJournal(true);
                    NextRoomsPersistenceRepository.Instance.SetHasUnlockedMaxsJournal(true);
                    TowerPersistenceRepository.Instance.SetHasUnlockedAdminsJournal(true);
                    break;
            }
            
            // Close all windows otherwise they wont behave correctly
            if (DesktopExplorerUtils.IsDesktopScene(SceneManager.GetActiveScene()))
            {
                // Find returns null when no object is named Taskbar, in which case GetComponent
                // throws before any window is closed.
                var taskbarController = GameObject.Find("Taskbar").GetComponent<TaskbarController>();
                var allOpenWindows = taskbarController.GetAllOpenWindows();

                foreach (var window in allOpenWindows)
                {
                    window.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation, false, false);
                }
            }

            // When the mall sandbox scene is loaded, it is unloaded and awaited before the active
            // scene is force-reloaded. Because this method is async void, callers cannot await the
            // whole sequence.
            if (DESceneUtils.IsSceneLoaded("MallHallway_Sandbox"))
            {
                await SceneManager.UnloadSceneAsync("MallHallway_Sandbox");
            }
            
            DESceneUtils.ForceReloadScene();
            RefreshPuzzleData();
        }

        public void English()
        {
            // Each language handler selects a locale by its identifier code, force-reloads the
            // active scene, then refreshes the puzzle grid and labels.
            LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.GetLocale(new LocaleIdentifier("en-US"));
            DESceneUtils.ForceReloadScene();
            RefreshPuzzleData();
        }

        public void Spanish()
        {
            LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.GetLocale(new LocaleIdentifier("es-MX"));
            DESceneUtils.ForceReloadScene();
            RefreshPuzzleData();
        }
        
        public void SimplifiedChinese()
        {
            LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.GetLocale(new LocaleIdentifier("zh-CN"));
            DESceneUtils.ForceReloadScene();
            RefreshPuzzleData();
        }
        
        public void French()
        {
            LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.GetLocale(new LocaleIdentifier("fr-FR"));
            DESceneUtils.ForceReloadScene();
            RefreshPuzzleData();
        }
        
        public void Russian()
        {
            LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.GetLocale(new LocaleIdentifier("ru-RU"));
            DESceneUtils.ForceReloadScene();
            RefreshPuzzleData();
        }
        
        public void Portuguese()
        {
            LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.GetLocale(new LocaleIdentifier("pt-BR"));
            DESceneUtils.ForceReloadScene();
            RefreshPuzzleData();
        }

        public void Japanese()
        {
            LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.GetLocale(new LocaleIdentifier("ja-JP"));
            DESceneUtils.ForceReloadScene();
            RefreshPuzzleData();
        }

        public void TraditionalChinese()
        {
            LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.GetLocale(new LocaleIdentifier("zh-Tw"));
            DESceneUtils.ForceReloadScene();
            RefreshPuzzleData();
        }
        
        public void ToggleMallMovementDebugUI()
        {
            // The NextRooms window is found by its instantiated clone name. If none exists, the
            // toggle does nothing.
            var mallNextRoomGo = GameObject.Find("NextRooms(Clone)");

            if (!mallNextRoomGo)
            {
                return;
            }

            var mallNextRoomController = mallNextRoomGo.GetComponent<NextRoomWindowController>();
            mallNextRoomController.ToggleDebugUI();
        }
        
        private async UniTask OnPuzzleButtonClick(DEPuzzleId puzzleId)
        {
            // Progress is reset and awaited before the puzzle's file is opened. Only a non-blank
            // mapped path opens a file, while the file-system reload event and the label refresh
            // happen either way.
            await DesktopExplorerUtils.ResetProgressToPuzzle(puzzleId);
            
            string filepath = FilePathToPuzzleIdMapper.GetFilepathByPuzzleId(puzzleId);

            if (!filepath.IsNullOrWhitespace())
            {
                DECoroutineRunner.Run(new DEOpenFileAction { filepathToOpen = filepath }.Execute());
            }
            DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.FileSystemReload));
            
            
            RefreshPuzzleData();
        }
        
        private void ForceFixLayout()
        {
            // The true argument includes inactive children, so hidden tab areas are reset too.
            LayoutGroup[] layoutGroups = base.gameObject.GetComponentsInChildren<LayoutGroup>(true);
            ContentSizeFitter[] contentSizeFitters = base.gameObject.GetComponentsInChildren<ContentSizeFitter>(true);

            foreach (LayoutGroup group in layoutGroups)
            {
                group.enabled = false;
            }

            foreach (ContentSizeFitter fitter in contentSizeFitters)
            {
                fitter.enabled = false;
            }
            
            StartCoroutine(ReenableComponents(layoutGroups, contentSizeFitters));
        }

        private IEnumerator ReenableComponents(LayoutGroup[] layoutGroups, ContentSizeFitter[] contentSizeFitters)
        {
            // Waiting one frame lets the destroyed buttons disappear and the new ones register.
            // Only then are the components re-enabled and every group rebuilt immediately.
            yield return null;

            foreach (LayoutGroup group in layoutGroups)
            {
                group.enabled = true;
            }
            foreach (ContentSizeFitter fitter in contentSizeFitters)
            {
                fitter.enabled = true;
            }

            foreach (LayoutGroup group in layoutGroups)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(group.GetComponent<RectTransform>());
            }
        }

        public async UniTask DidSelectTab(TabButtonController selectedTab)
        {
            // An index that matches no entry leaves every area hidden.
            int activeTabIndex = tabGroupController.GetActiveIndexOfTab(selectedTab);
            for (var index = 0; index < areaGroup.Count; index++)
            {
                areaGroup[index].SetActive(index == activeTabIndex);
            }
        }
    }
}
