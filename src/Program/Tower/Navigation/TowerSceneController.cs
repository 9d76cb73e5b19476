/*
 * Holds one tower scene's serialized lookups: virtual cameras by id, interactables and node
 * transform registries per room, and a forward-navigation interactable per node and direction.
 * Other tower code queries these lookups. Camera switching works through Cinemachine priority,
 * where the matching virtual camera gets 10 and every other gets 1. While the component is enabled
 * it listens to DETowerEvent to enter and leave a temporary camera. On that event it also hands
 * the interactable of an entered transition node to TowerSceneNavigationController as its forward
 * navigation.
 */
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using Event;
using Event.Tower;
using Program.Tower.Interactables;
using Program.Tower.Cutscene;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.Serialization;

namespace Program.Tower.Navigation
{
    public class TowerSceneController : SerializedMonoBehaviour, IDESubscriber<DETowerEvent>
    {
        [SerializeField] private DETowerSection currentTowerSection;
        [SerializeField] private CinemachineBrain cinemachineBrain;
        /// <summary>
        /// Id of the camera GetMainCamera returns. FormerlySerializedAs keeps data saved under the
        /// old field name, and SetCurrentActiveVirtualCamera overwrites it with the id it
        /// activates.
        /// </summary>
        [SerializeField, FormerlySerializedAs("mainCamera")] private string rootCameraId;
        [SerializeField] private TowerCutsceneController towerCutsceneController;
        [SerializeField] private SODefinitions.Tower.DETowerRoomSO initialTowerRoom;
        /// <summary>
        /// Odin serialization is used because Unity does not serialize dictionaries, including ones
        /// with tuple keys.
        /// </summary>
        [SerializeField, OdinSerialize] private Dictionary<string, CinemachineVirtualCamera> towerSceneCameras;
        [SerializeField, OdinSerialize] private Dictionary<DETowerRoomName, List<TowerInteractableController>> interactableControllersPerRoom;
        [SerializeField, OdinSerialize] private Dictionary<DETowerRoomName, TowerNodeTransformRegistry> roomNodeRegistryDictionary;
        [SerializeField, OdinSerialize] private Dictionary<(string, DETowerDirection), TowerInteractableController> forwardNavigationInteractableForNodeDirection;

        private string currentCameraId;
        /// <summary>
        /// Camera id saved on entering a temporary camera, so that ExitTempCamera can return to it.
        /// </summary>
        private string tempCameraId;

        private int activeCameraPriority = 10;
        private int nonActiveCameraPriority = 1;
        
        private void OnEnable()
        {
            DETowerObserver.Instance.AddSubscriber(this);
        }

        private void OnDisable()
        {
            DETowerObserver.Instance.DeleteSubscriber(this);
        }
        public TowerCutsceneController GetTowerCutsceneController()
        {
            return towerCutsceneController;
        }

        /// <summary>
        /// Activates the serialized root camera, giving it priority 10 and every other scene camera
        /// priority 1.
        /// </summary>
        public void InitializeTowerSceneControllerCamera()
        {
            SetCurrentActiveVirtualCamera(rootCameraId);
        }
        public DETowerSection GetTowerSection()
        {
            return currentTowerSection;
        }
        /// <summary>
        /// The indexer throws KeyNotFoundException if rootCameraId is not a key in
        /// towerSceneCameras.
        /// </summary>
        public CinemachineVirtualCamera GetMainCamera()
        {
            return towerSceneCameras[rootCameraId];
        }
        /// <summary>
        /// A matching id becomes the live camera and also the new rootCameraId. An unknown id drops
        /// every camera to priority 1 and leaves rootCameraId unchanged, yet currentCameraId still
        /// records the unknown id.
        /// </summary>
        public void SetCurrentActiveVirtualCamera(string cameraId)
        {
            foreach (var camera in towerSceneCameras)
            {
                if(camera.Key == cameraId)
                {
                    camera.Value.Priority = activeCameraPriority;
                    rootCameraId = camera.Key;
                }
                else
                {
                    camera.Value.Priority = nonActiveCameraPriority;
                }
            }
            currentCameraId = cameraId;
        }
        public TowerInteractableController GetInteractableControllerFromId(DETowerRoomName towerRoomName, string interactableId)
        {
            if (!interactableControllersPerRoom.ContainsKey(towerRoomName))
            {
                Debug.LogError($"RoomName {towerRoomName} not found in current TowerScene");
                return null;
            }
            // Takes the first controller in the room's list whose interactable has this id, so
            // with duplicate ids the earlier entry wins.
            var interactableController =
                interactableControllersPerRoom[towerRoomName].FirstOrDefault(
                    controller => controller.GetTowerInteractable().interactableID == interactableId);
            if (interactableController)
            {
                return interactableController;
            }
            Debug.LogError($"{interactableId} not found in room {towerRoomName}");
            return null;
        }

        public List<TowerInteractableController> GetAllInteractablesFromRoom(DETowerRoomName towerRoomName)
        {
            // Returns null for a room with no entry.
            return interactableControllersPerRoom.GetValueOrDefault(towerRoomName);
        }
        public List<TowerInteractableController> GetAllInteractablesFromScene()
        {
            // Flattens every room's list into one new list, or yields null if the dictionary
            // itself is null.
            return interactableControllersPerRoom?.Values.SelectMany(list => list).ToList();
        }
        
        public SODefinitions.Tower.DETowerRoomSO GetInitialTowerRoom()
        {
            return initialTowerRoom;
        }

        public TowerNodeTransformRegistry GetTowerRoomNodeRegistry(DETowerRoomName roomName)
        {
            if (roomNodeRegistryDictionary == null)
            {
                Debug.LogError("Current tower scene does NOT have a room node registry and IT NEEDS ONE");
                return null;
            }
            // Throws KeyNotFoundException for a room missing from a non-null dictionary.
            return roomNodeRegistryDictionary[roomName];
        }

        public Camera GetTowerSectionBaseCamera()
        {
            return cinemachineBrain.OutputCamera;
        }

        public CinemachineBrain GetTowerSectionCinemachineBrain()
        {
            return cinemachineBrain;
        }

        public void ReceiveMessage(DETowerEvent deEvent)
        {
            switch (deEvent.Type)
            {
                // Two ChangeToTempCamera events in a row overwrite the saved id with the first
                // temporary camera's id, so ExitTempCamera returns to that temporary camera.
                case TowerEventType.ChangeToTempCamera:
                    tempCameraId = currentCameraId;
                    SetCurrentActiveVirtualCamera(deEvent.TowerSceneCameraId);
                    break;
                case TowerEventType.ExitTempCamera:
                    SetCurrentActiveVirtualCamera(tempCameraId);
                    tempCameraId = "";
                    break;
                // Sent by TowerRoomNavigationController when a position flagged as a section
                // transition is reached or spawned on.
                case TowerEventType.DidEnterTransitionNode:
                    var transitionNodeInteractable = GetNavigationInteractableFromNodePosition(deEvent.TransitionNodeId, deEvent.TransitionNodeDirection);
                    if (transitionNodeInteractable)
                    {
                        TowerSceneNavigationController.Instance.SetCurrentForwardNavigation(transitionNodeInteractable);
                    }
                    break;
                case TowerEventType.ActivateTowerRipple:
                    break;
            }
        }

        private TowerInteractableController GetNavigationInteractableFromNodePosition(string nodeId,
            DETowerDirection direction)
        {
            if (forwardNavigationInteractableForNodeDirection == null)
            {
                return null;
            }
            // TryGetValue leaves interactable null when the key is missing, and that null is
            // returned.
            forwardNavigationInteractableForNodeDirection.TryGetValue((nodeId, direction), out var interactable);
            if (interactable)
            {
                Debug.LogWarning(
                    $"TowerSceneController: Fetching unregistered interactable controller for node {nodeId} with position {direction}");
            }
            return interactable;
        }
    }
}
