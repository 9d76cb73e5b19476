using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Event;
using OS;
using Windows;

namespace Progress
{
    /// <summary>
    /// Tracks which file explorer folder filepath was most recently shown/opened.
    /// Uses Most Recently Used (MRU) ordering.
    /// </summary>
    public class ActiveFolderTracker : SceneBootstrappable, IDESubscriber<DEFileExplorerEvent>
    {
        /// <summary>
        /// Cached singleton reference. Unity's overloaded bool test treats a destroyed tracker as
        /// missing, so the getter searches the scene again. It returns null when no tracker exists.
        /// </summary>
        private static ActiveFolderTracker instance;
        
        public static ActiveFolderTracker Instance
        {
            get
            {
                if (instance)
                {
                    return instance;
                }
                
                instance = FindObjectOfType<ActiveFolderTracker>();
                return instance;
            }
        }
        
        private void Awake()
        {
            // A second tracker destroys its own GameObject, so the first one stays the instance
            // and is the only one that subscribes in Start.
            if(instance && instance != this)
            {
                Destroy(gameObject);
                return;
            }
            
            instance = this;
        }
        
        private void Start()
        {
            // Subscribe to file explorer events
            DEFileExplorerObserver.Instance.AddSubscriber(this);
        }
        
        private void OnDestroy()
        {
            // Unsubscribe from file explorer events
            DEFileExplorerObserver.Instance.DeleteSubscriber(this);
        }
        
        /// <summary>
        /// Gets the filepath of the most recently shown/opened file explorer folder.
        /// </summary>
        public string CurrentActiveFolderFilepath => orderedFolders.FirstOrDefault(x => x.Explorer).Filepath;
        
        public void ReceiveMessage(DEFileExplorerEvent e)
        {
            PromoteToFront(e.FileExplorerInstance, e.Filepath);
        }
        
        /// <summary>
        /// Promotes an explorer/folder path to the front of the active list.
        /// </summary>
        private void PromoteToFront(FileExplorerController explorer, string filepath)
        {
            // A null or destroyed explorer is ignored. The removal below also drops entries whose
            // explorer was destroyed, so each live explorer appears at most once.
            if (!explorer)
            {
                return;
            }
            
            // Remove any existing entry for this explorer
            orderedFolders.RemoveAll(x => !x.Explorer || x.Explorer == explorer);
            
            // Add to front with new filepath
            orderedFolders.Insert(0, (explorer, filepath));
        }
        
        public override DESceneType[] GetTargetScenes()
        {
            return new[] { DESceneType.Desktop };
        }

        public override UniTask Initialize()
        {
            return UniTask.CompletedTask;
        }
        
        /// <summary>
        /// Most recent first. The active-folder getter skips destroyed explorers. With no live
        /// entry it gets the default tuple, so its filepath is null.
        /// </summary>
        private readonly List<(FileExplorerController Explorer, string Filepath)> orderedFolders = new();
    }
}
