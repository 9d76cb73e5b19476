/*
 * Keeps two queues of inactive, pre-built icon objects, one for explorer icons and one for dialog
 * icons, parented under the FileRenderer object; a single instance of it persists across scene
 * loads. The pools are rebuilt when Initialize runs and on each scene load, but only in a desktop
 * scene. A rebuild destroys the old root's children and any queued objects, finds the new root by
 * tag, then creates iconPoolSize objects of each prefab. Get methods dequeue an icon, or
 * instantiate a new one when the queue is empty; Return methods deactivate the icon, reparent it
 * and enqueue it.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Utils;
namespace Program.FileExplorer
{
    public class SelectableIconPool : OS.SceneBootstrappable
    {
        /// <summary>
        /// Set by the first instance to wake; later duplicates destroy themselves.
        /// </summary>
        public static SelectableIconPool Instance { get; private set; }

        [Header("Object Pool Settings")] 
        [SerializeField] private int iconPoolSize = 150;
        [SerializeField] private GameObject iconPrefab;
        [SerializeField] private GameObject iconDialogPrefab;
        private readonly Queue<GameObject> iconPool = new();
        private readonly Queue<GameObject> dialogIconPool = new();

        private Transform selectableIconPoolRoot;
        private UniTaskCompletionSource poolReadySource = new();
        private bool isPoolReady;
        public override OS.DESceneType[] GetTargetScenes()
        {
            return new[] { OS.DESceneType.Login, OS.DESceneType.Desktop };
        }

        public override UniTask Initialize()
        {
            var activeScene = SceneManager.GetActiveScene();
            // Initialize and the sceneLoaded handler can both rebuild for the same scene; each
            // rebuild throws away the previous icons.
            InitializeIconPools(activeScene);
            return UniTask.CompletedTask;
        }

        private void Awake()
        {
            if (Instance && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            // Surviving scene changes keeps the queues and the scene subscription alive between
            // scenes.
            DontDestroyOnLoad(gameObject);
        }

        private void OnEnable()
        {
            SceneManager.sceneLoaded += OnSceneLoad;
        }

        private void OnDisable()
        {
            SceneManager.sceneLoaded -= OnSceneLoad;
        }

        private void OnSceneLoad(Scene scene, LoadSceneMode sceneMode)
        {
            InitializeIconPools(scene);
        }

        private void InitializePool()
        {
            for (var i = 0; i < iconPoolSize; i++)
            {
                var icon = Instantiate(iconPrefab, selectableIconPoolRoot);
                icon.SetActive(false);
                iconPool.Enqueue(icon);
            }

            for (var i = 0; i < iconPoolSize; i++)
            {
                var icon = Instantiate(iconDialogPrefab, selectableIconPoolRoot);
                icon.SetActive(false);
                dialogIconPool.Enqueue(icon);
            }

            // Both queues are filled before waiters are released.
            poolReadySource.TrySetResult();
        }

        private void InitializeIconPools(Scene currentScene)
        {
            // Scenes that are not desktop scenes leave the pools unchanged.
            if (!DesktopExplorerUtils.IsDesktopScene(currentScene))
            {
                return;
            }
            if (selectableIconPoolRoot)
            {
                // Destroys every child of the previous root, including icons currently in use;
                // Destroy takes effect at the end of the frame.
                foreach (Transform child in selectableIconPoolRoot)
                {
                    Destroy(child.gameObject);
                }
            }
            var fileRenderer = GameObject.FindGameObjectWithTag("FileRenderer");
            if (!fileRenderer)
            {
                Debug.LogError("FileRenderer not found; cannot initialize icon pool.");
                // Completing the source even on failure keeps waiters from hanging; the pools are
                // left as they were.
                poolReadySource.TrySetResult();
                return;
            }
            selectableIconPoolRoot = fileRenderer.transform;
            FlushAllPools();
            poolReadySource.TrySetResult();
            // The old source is completed before it is replaced, so a task handed out earlier
            // still finishes; InitializePool then completes the new one.
            poolReadySource = new UniTaskCompletionSource();
            InitializePool();
        }

        public void ReturnSelectableIconToPool(GameObject selectableIcon)
        {
            selectableIcon.SetActive(false);
            selectableIcon.transform.SetParent(selectableIconPoolRoot);
            // Scale is reset because the layout it sat in may have changed it.
            selectableIcon.transform.localScale = Vector3.one;
            iconPool.Enqueue(selectableIcon);
        }

        public GameObject GetSelectableIconFromPool()
        {
            if (iconPool.Any())
            {
                var toReturn = iconPool.Dequeue();
                toReturn.transform.localScale = Vector3.one;
                return toReturn;
            }

            Debug.LogWarning("Exhausted pool of selectableIcons, creating new one");
            // Extra icons made here join the queue when returned, so the pool grows beyond
            // iconPoolSize.
            return Instantiate(iconPrefab, selectableIconPoolRoot);
        }

        public void ReturnDialogIconToPool(GameObject dialogIcon)
        {
            dialogIcon.SetActive(false);
            dialogIcon.transform.SetParent(selectableIconPoolRoot);
            dialogIcon.transform.localScale = Vector3.one;
            dialogIconPool.Enqueue(dialogIcon);
        }

        public GameObject GetDialogIconFromPool()
        {
            if (dialogIconPool.Any())
            {
                var toReturn = dialogIconPool.Dequeue();
                toReturn.transform.localScale = Vector3.one;
                return toReturn;
            }

            Debug.LogWarning("Exhausted pool of dialogIcons, creating new one");
            // As with explorer icons, an overflow dialog icon is added to the queue once it is
            // returned.
            return Instantiate(iconDialogPrefab, selectableIconPoolRoot);
        }
        
        private void FlushAllPools()
        {
            while (iconPool.Count > 0)
            {
                Destroy(iconPool.Dequeue());
            }
            while (dialogIconPool.Count > 0)
            {
                Destroy(dialogIconPool.Dequeue());
            }
        }

        public UniTask HasFinishLoading()
        {
            // Returns the current source's task, which is already complete once a rebuild has
            // finished.
            return isPoolReady ? UniTask.CompletedTask : poolReadySource.Task;
        }

    }
}
