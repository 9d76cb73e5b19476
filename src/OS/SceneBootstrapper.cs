/*
 * Builds the shared global objects for whichever scene is loading by instantiating a fixed list of
 * prefabs, one after another. A prefab is created only when no instance of its SceneBootstrappable
 * type is already loaded and it targets the active scene or Global. Awake starts BootstrapAsync
 * without awaiting it, and each new object's Initialize is awaited before the next prefab is
 * created. Once every listed system except the session controller is in place, the static
 * HasBootstrapCompleted flag is set and OnBootstrapComplete is raised. The session controller is
 * created only after that notification.
 */
using System;
using System.Linq;
using Audio;
using Cinemachine;
using Cutscene;
using Cysharp.Threading.Tasks;
using DebugMenu;
using DEInput;
using Files;
using OS.MusicManagement;
using OS.Daemon;
using OS.Themes;
using Program;
using Program.FileExplorer;
using Progress;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using Utils;
using Windows;
using NotificationController = Desktop.NotificationController;
using Progress.Migrations;
using Steam;

namespace OS
{
  /// <summary>
  /// Creates necessary desktop objects before game scene actually starts.
  /// Ex. When user is in the title screen, we still need to account for global objects, like the Audio Controller, in case we move to the Desktop scene.
  /// To use, create a new SceneBootstrappable class and reference the singleton of that class in Awake.
  /// </summary>
  [DefaultExecutionOrder(-100)]
  public class SceneBootstrapper : MonoBehaviour
  {
    [SerializeField]
    private AudioController audioControllerPrefab;

    [SerializeField]
    private PostProcessingVFXController daemonSysPrefab;

    [SerializeField]
    private InputController inputControllerPrefab;

    [SerializeField]
    private ProgressController progressController;

    [SerializeField]
    private OSBootstrapper osBootstrapper;

    [SerializeField]
    private FileFactory fileFactory;

    [SerializeField]
    private SaveDataManager saveDataManager;

    [SerializeField]
    private NotificationController notificationController;

    [SerializeField]
    private ControlPanelController controlPanelController;

    [SerializeField]
    private DEThemeManager deThemeManager;

    [SerializeField]
    private WindowSpawnerController windowSpawnerController;

    [SerializeField]
    private MusicManager musicManager;

    [SerializeField]
    private InteractionTracker interactionTracker;

    [SerializeField]
    private ActiveFolderTracker activeFolderTracker;

    [SerializeField]
    private CutsceneController cutsceneController;

    [SerializeField]
    private SessionController sessionController;

    [SerializeField]
    private DEWindowManager deWindowManager;

    [SerializeField]
    private SteamManager steamManager;

    [SerializeField]
    private DebugMenuManager debugMenuManager;

    [SerializeField]
    private SelectableIconPool selectableIconPool;

    /// <summary>
    /// Static, so it outlives any single scene; Awake resets it to false on every bootstrapper
    /// start. Callers should check it before relying on OnBootstrapComplete, because the event is
    /// raised once per bootstrap and a handler added later never sees that call.
    /// </summary>
    public static bool HasBootstrapCompleted { get; private set; }
    public static event Action OnBootstrapComplete;
    private void Awake()
    {
      HasBootstrapCompleted = false;
      // Awake cannot await, so the task is discarded with Forget and Awake returns at the first
      // await that actually suspends.
      BootstrapAsync().Forget();
    }

    private async UniTask BootstrapAsync()
    {
      // Called ahead of every prefab creation, so whatever the migrator does is finished before
      // any system below initializes.
      GameDataPathMigrator.RunIfNeeded();

      // Core systems
      await InstantiateIfNotExist(audioControllerPrefab.gameObject);
      // Each await lets the previous system's Initialize finish before the next prefab is
      // instantiated, so later entries can rely on earlier ones; reordering this list changes
      // which systems are ready while another initializes.
      await InstantiateIfNotExist(cutsceneController.gameObject);
      await InstantiateIfNotExist(daemonSysPrefab.gameObject);
      await InstantiateIfNotExist(inputControllerPrefab.gameObject);

      // Data layer
      await InstantiateIfNotExist(saveDataManager.gameObject);
      await InstantiateIfNotExist(fileFactory.gameObject);

      // Program systems
      await InstantiateIfNotExist(osBootstrapper.gameObject);
      await InstantiateIfNotExist(interactionTracker.gameObject);
      await InstantiateIfNotExist(selectableIconPool.gameObject);

      // Desktop/UI systems
      await InstantiateIfNotExist(notificationController.gameObject);
      await InstantiateIfNotExist(deWindowManager.gameObject);
      await InstantiateIfNotExist(windowSpawnerController.gameObject);
      await InstantiateIfNotExist(deThemeManager.gameObject);
      await InstantiateIfNotExist(controlPanelController.gameObject);

      // Media & audio
      await InstantiateIfNotExist(musicManager.gameObject);

      // Debug tools
      await InstantiateIfNotExist(debugMenuManager.gameObject);

      // Game state
      await InstantiateIfNotExist(progressController.gameObject);
      await InstantiateIfNotExist(activeFolderTracker.gameObject);

      await InstantiateIfNotExist(steamManager.gameObject);
      // Lets one frame pass after the last system is created before completion is announced.
      await UniTask.Yield();

      HasBootstrapCompleted = true;
      OnBootstrapComplete?.Invoke();

      // Created only after OnBootstrapComplete has fired, so its Initialize always runs with
      // HasBootstrapCompleted already true.
      await InstantiateIfNotExist(sessionController.gameObject);
    }

    private void Start()
    {
      // The audio controller is the first prefab handled, and its Instantiate call runs
      // synchronously inside Awake before any await suspends, so it exists by Start unless its
      // target scenes excluded this scene.
      AudioController.Instance.InitializeStartingAmbience();
    }

    private async UniTask InstantiateIfNotExist(GameObject prefab)
    {
      // Example: on the title screen, a prefab whose GetTargetScenes lists neither TitleScreen nor
      // Global is skipped.
      DESceneType currentScene = SceneManager.GetActiveScene().GetSceneType();
      var bootstrappable = prefab.GetComponent<SceneBootstrappable>();
      var objectFromScene = FindObjectOfType(bootstrappable?.GetType());

      // Skips prefabs without a SceneBootstrappable component and types that already have a loaded
      // instance, so reloading a scene does not create a second copy.
      if (!bootstrappable || objectFromScene)
      {
        return;
      }

      var supportedScenes = bootstrappable.GetTargetScenes();
      if (!supportedScenes.Contains(currentScene) && !supportedScenes.Contains(DESceneType.Global))
      {
        return;
      }

      // Initialize is called on the new copy's component, not on the prefab's, and awaited so the
      // caller's sequence waits for it.
      await Instantiate(prefab).GetComponent<SceneBootstrappable>().Initialize();
    }

    private void ConfigureSaveDataManager(SaveDataManager saveManager, Scene currentScene)
    {
      if (currentScene.GetSceneType() != DESceneType.TitleScreen)
      {
        saveManager.Initialize();
      }

      var currentUser = DesktopExplorerUtils.GetCurrentUserForActiveScene();

      if (currentUser == DEUser.NotSet || saveManager.GetCurrentUser() != DEUser.NotSet)
      {
        return;
      }

      saveManager.SetCurrentUser(currentUser);
      saveManager.SetPermissionLevel(currentUser.GetPermissionForUser());
    }
  }
}
