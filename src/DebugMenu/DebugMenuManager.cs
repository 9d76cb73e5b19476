/*
 * Keeps one persistent manager that opens and closes the debug menu window from an input action
 * chosen by build type. It caches the scene's window canvas on initialization and after every
 * scene load. It spawns the menu and a virtual cursor under that canvas and tracks the spawned
 * menu in one field, which the menu itself updates on scene loads.
 */
using Cysharp.Threading.Tasks;
using DEInput;
using OS;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Utils;

namespace DebugMenu
{
    public class DebugMenuManager : SceneBootstrappable
    {
        public static DebugMenuManager Instance;
        
        [SerializeField] private GameObject virtualCursor;
        [SerializeField] private GameObject debugMenuWindow;
        
        private PlayerControls playerControls;
        private bool isOpen = false;
        
        private Canvas windowCanvas;
        
        private GameObject debugMenu;
        public override UniTask Initialize()
        {
            windowCanvas = GameObject.Find("WindowCanvas").GetComponent<Canvas>();
            return UniTask.CompletedTask;
        }

        void Awake()
        {
            // A second manager destroys itself and returns before subscribing, so the input and
            // scene handlers are registered only once.
            if (Instance && Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            else
            {
                Instance = this;

                DontDestroyOnLoad(gameObject);
            }
            
            playerControls = InputController.Instance.PlayerControls;
            
            // Dev, QA and debug builds use the OpenCloseMenu action, and showcase builds use the
            // ShowcaseDebug action. Other builds bind neither, so the menu cannot be toggled.
            if (DEBuildConfig.IsBuildDevOrQa() || DEBuildConfig.IsDebugBuild())
            {
                playerControls.DebugMenu.OpenCloseMenu.performed += ToggleDebugMenu;
            }
            else if (BuildType.IsShowcase) // Toggling this for build type Showcase
            {
                playerControls.DebugMenu.ShowcaseDebug.performed += ToggleDebugMenu;
            }
            
            SceneManager.sceneLoaded += OnSceneLoaded;
        }
        
        private void OnDestroy()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // The canvas is looked up again after each load. With no object named WindowCanvas,
            // Find returns null and GetComponent throws.
            windowCanvas = GameObject.Find("WindowCanvas").GetComponent<Canvas>();
        }

        private void ToggleDebugMenu(InputAction.CallbackContext context)
        {
            // A menu destroyed elsewhere compares equal to null under Unity's equality, so the
            // next toggle spawns a new one.
            if (debugMenu == null)
            {
                SpawnDebugMenu();
                return;
            }
            
            Destroy(debugMenu);
            debugMenu = null;
        }

        /// <summary>
        /// Without a main camera, both sizes are 0, which places the menu at (-width - 20, -20).
        /// </summary>
        private static float ResolutionX => Camera.main ? Camera.main.pixelWidth : 0;
        
        private static float ResolutionY => Camera.main ? Camera.main.pixelHeight : 0;

        private void SpawnDebugMenu()
        {
            if (GameObject.FindWithTag("VirtualCursor") == null)
            {
                Instantiate(virtualCursor, windowCanvas.transform);
            }
            float scaleFactor = windowCanvas.scaleFactor;
            // Half the camera's pixel size divided by the canvas scale gives canvas units. For
            // example, 1920x1080 at scale 2 gives (480, 270), and a 300-wide menu is placed at
            // (160, 250), which is 20 units in from that corner.
            Vector3 topRightOfScreen = new Vector3(ResolutionX * 0.5f, ResolutionY * 0.5f, 0) / scaleFactor;
            
            debugMenu = Instantiate(debugMenuWindow, windowCanvas.transform);
            var debugMenuTransform = debugMenu.GetComponent<RectTransform>();
            debugMenuTransform.anchoredPosition = new Vector2(topRightOfScreen.x - debugMenuTransform.sizeDelta.x - 20, topRightOfScreen.y - 20);
        }

        public void SetDebugMenuControllerInstance(DebugMenuController debugMenuController)
        {
            debugMenu = debugMenuController.gameObject;
        }

        public override DESceneType[] GetTargetScenes()
        {
            return new DESceneType[1];
        }
    }
}
