/*
 * Tracks the most recent opened file path and mall interaction ID for the desktop scene, and keeps
 * one scene-wide instance reachable through a static accessor. It registers with the OS and mall
 * event observers in Start and unregisters in OnDestroy. OS file-open events update the stored
 * path. Each mall event stores its interactable ID and then sends a progress evaluation event, so
 * the progress system re-checks puzzle conditions.
 */
using Cysharp.Threading.Tasks;
using Event;
using Event.NextRooms;
using OS;
using Progress.Puzzles;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Progress
{
    public class InteractionTracker : SceneBootstrappable, IDESubscriber<DEOSEvent>, IDESubscriber<DEMallEvent>
    {
        public string LastOpenedFilepath { get; private set; }
        public string LastInteractionId { get; private set; }

        /// <summary>
        /// Backs Instance: Awake sets it, and the getter searches the scene when it is unset or
        /// points at a destroyed object.
        /// </summary>
        private static InteractionTracker instance;

        public override DESceneType[] GetTargetScenes() => new[] { DESceneType.Desktop };

        public override UniTask Initialize()
        {
            return UniTask.CompletedTask;
        }

        private void Start()
        {
            DEOSObserver.Instance.AddSubscriber(this);    
            DEMallObserver.Instance.AddSubscriber(this);    
        }

        private void OnDestroy()
        {
            DEOSObserver.Instance.DeleteSubscriber(this); 
            DEMallObserver.Instance.DeleteSubscriber(this); 
        }

        public static InteractionTracker Instance
        {
            get
            {
                if(instance) return instance;
                instance = FindObjectOfType<InteractionTracker>();
                return instance;
            }
        }
        
        /// <summary>
        /// A second tracker destroys its whole GameObject, so the first one awake stays the
        /// instance.
        /// </summary>
        private void Awake()
        {
            if (instance && instance != this)
            {
                Destroy(gameObject);
            }
            else
            {
                instance = this;
            }
        }

        /// <summary>
        /// Events without file data are ignored, and any event type other than FileOpened leaves
        /// the stored path unchanged.
        /// </summary>
        public void ReceiveMessage(DEOSEvent osEvent)
        {
            if(osEvent.FileData == null) return;
            
            if (osEvent.OSEventType == DEOSEventType.FileOpened)
            {
                LastOpenedFilepath = osEvent.FileData.file.GetFilepath();
            }
            else
            {
                LastOpenedFilepath = LastOpenedFilepath;
            }
        }

        /// <summary>
        /// The ID is stored before the progress evaluation event is sent.
        /// </summary>
        public void ReceiveMessage(DEMallEvent mallEvent)
        {
            LastInteractionId = mallEvent.InteractableID;
            DEOSEvent.Sender.SendProgressEvaluationEvent();
        }
    }
}
