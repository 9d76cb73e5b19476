/*
 * Singleton that keeps one tower section scene loaded at a time and connects it to the tower view.
 * NavigateToTowerSection sets the section music (except for the seventh floor), unloads the other
 * tower scenes, loads the target scene additively, finds its TowerSceneController and activates
 * it. Activation disables the previous section's objects, enables the new ones and points the
 * section camera at the shared render texture and the raycaster. It then moves to the section's
 * initial room, initializes the scene's interactables and sends the section-loaded event. Most
 * getters forward to the current section controller and return null while none is active.
 * InitializeNavigation supplies the render texture that activation assigns to the camera and the
 * raw image.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using Cinemachine;
using Cysharp.Threading.Tasks;
using Event.Tower;
using Program.RenderTextureSoftware;
using Progress.SaveData.Tower;
using Program.Tower.Interactables;
using Program.Tower.Navigation;
using Program.Tower.Cutscene;
using SODefinitions.Tower;
using UnityEngine.SceneManagement;
using Utils;
using UnityEngine.UI;
using SceneManager = UnityEngine.SceneManagement.SceneManager;

namespace Program.Tower.Navigation
{
    public class TowerSceneNavigationController : MonoBehaviour
    {
        public static TowerSceneNavigationController Instance { get; private set; }

        [Header("UI References")]
        [SerializeField] private RawImage towerRawImage;
        [SerializeField] public TowerRoomNavigationController towerRoomNavigationController;

        [Header("Raycaster")]
        [SerializeField] private RenderTextureRaycaster renderTextureRaycaster;

        [Header("Tower Section References")]
        [SerializeField] private List<DETowerScene> AlltowerSections;
        
        private TowerSceneController currentTowerSceneController;
        private RenderTexture towerRenderTexture;
        private TowerInteractableController currentForwardNavigationInteractableController;
        private TowerController towerController;
        
        private void Awake()
        {
            // A second instance destroys its own GameObject and leaves the existing Instance in
            // place.
            if (Instance && Instance != this)
            {
                Destroy(gameObject);
            }
            else
            {
                Instance = this;
            }
            // The TowerController must be on the same GameObject; it is used to set the section
            // music.
            towerController = GetComponent<TowerController>();
        }

        private Camera GetActiveTowerSectionCamera()
        {
            return this.currentTowerSceneController?.GetTowerSectionBaseCamera();
        }

        public TowerInteractableController GetInteractableFromId(string interactableId)
        {
            // The lookup is limited to the room that the room navigation controller reports as
            // current.
            return this.currentTowerSceneController?.GetInteractableControllerFromId(towerRoomNavigationController.GetCurrentRoom().RoomName, interactableId);
        }

        public List<TowerInteractableController> GetAllInteractablesControllersFromRoom(DETowerRoomName roomName)
        {
            return this.currentTowerSceneController?.GetAllInteractablesFromRoom(roomName);
        }

        public CinemachineVirtualCamera GetMainCinemachineCamera()
        {
            return this.currentTowerSceneController?.GetMainCamera();
        }

        public CinemachineBrain GetTowerSectionCinemachineBrain()
        {
            return this.currentTowerSceneController?.GetTowerSectionCinemachineBrain();
        }

        public void SetActiveCameraById(string cameraId)
        {
            this.currentTowerSceneController?.SetCurrentActiveVirtualCamera(cameraId);
        }

        public TowerCutsceneController GetActiveTowerCutsceneController()
        {
            return this.currentTowerSceneController?.GetTowerCutsceneController();
        }

        public TowerNodeTransformRegistry GetTowerNodeRegistry(DETowerRoomName roomName)
        {
            // Unlike the other forwarding getters, this one has no null-conditional, so it
            // requires an active section.
            return this.currentTowerSceneController.GetTowerRoomNodeRegistry(roomName);
        }

        private string GetSceneNameForTowerSection(DETowerSection section)
        {
            // The first entry whose sectionId matches wins, so later entries for the same section
            // are ignored.
            return this.AlltowerSections.FirstOrDefault(deTowerScene => deTowerScene.sectionId == section).sceneName;
        }

        private TowerSceneController GetTowerSceneControllerFromTowerSection(DETowerSection towerSection)
        {
            // Searches every loaded scene and uses the first controller that reports the requested
            // section.
            return DESceneUtils.FindAllObjectsOfTypeAcrossScenes<TowerSceneController>()
                .FirstOrDefault(controller => controller.GetTowerSection() == towerSection);
        }

        public void SetCurrentForwardNavigation(TowerInteractableController interactableController)
        {
            currentForwardNavigationInteractableController = interactableController;
        }

        public void InitializeNavigation(RenderTexture renderTexture)
        {
            this.towerRenderTexture = renderTexture;
        }

        public void ResetTowerSections()
        {
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                Scene scene = SceneManager.GetSceneAt(i);

                if (!scene.IsTowerScene() || !scene.isLoaded)
                {
                    continue;
                }
                
                // Each unload is started without being awaited, and the current controller is
                // cleared at once so the getters return null.
                SceneManager.UnloadSceneAsync(scene);
            }

            currentTowerSceneController = null;
        }

        public async UniTask NavigateToTowerSection(DETowerSection section)
        {
            // The seventh floor keeps whatever music is already playing.
            if (section != DETowerSection.SeventhFloor)
            {
                towerController.SetSectionBGM(section);
            }

            var sceneName = GetSceneNameForTowerSection(section);

            // Iterating backwards keeps the indices of the scenes not yet visited valid while
            // scenes are unloaded. The target scene itself is never unloaded here.
            for (int i = SceneManager.sceneCount - 1; i >= 0; i--)
            {
                Scene scene = SceneManager.GetSceneAt(i);
                if (scene.IsTowerScene() && scene.name != sceneName)
                {
                    await SceneManager.UnloadSceneAsync(scene);
                }
            }
            
            await DESceneUtils.LoadSceneAdditively(sceneName);
            
            var newTowerSceneController = GetTowerSceneControllerFromTowerSection(section);
            // A missing controller is only logged; execution still continues into
            // ActivateTowerSection.
            if (!newTowerSceneController)
            {
                Debug.LogError($"Could not find tower section for enum {section}");
            }
            await ActivateTowerSection(newTowerSceneController);
        }

        private async UniTask ActivateTowerSection(TowerSceneController towerSceneController)
        {
            towerSceneController.InitializeTowerSceneControllerCamera();
            
            // On the first activation there is no previous section, so nothing is disabled.
            if (currentTowerSceneController)
            {
                DESceneUtils.DisableAllObjectsInScene(currentTowerSceneController.gameObject.scene);
            }
            currentTowerSceneController = towerSceneController;
            
            DESceneUtils.EnableAllObjectsInScene(currentTowerSceneController.gameObject.scene);

            var mainRenderingCamera = GetActiveTowerSectionCamera();

            // Without a base camera, no render target, raycaster camera or initial room is set,
            // but interactables are still initialized and the events are still sent.
            if (mainRenderingCamera)
            {
                mainRenderingCamera.targetTexture = towerRenderTexture;
                renderTextureRaycaster.RenderCamera = mainRenderingCamera;

                var initialDestinationRoomSO = currentTowerSceneController.GetInitialTowerRoom();
                if (initialDestinationRoomSO)
                {
                    // The room navigation is awaited before the interactables initialize, so their
                    // Initialize methods run with the initial room current. This matters for
                    // lookups such as GetInteractableFromId, which the outside gate uses during
                    // Initialize.
                    await towerRoomNavigationController.NavigateToRoom(initialDestinationRoomSO);
                }
            }

            // Each interactable returned for the scene subscribes to events here and sets its
            // enabled state from save data.
            towerSceneController.GetAllInteractablesFromScene().ForEach(interactable => { interactable.Initialize(); });
            towerRawImage.texture = towerRenderTexture;
            towerRoomNavigationController.DidFinishConfiguringRoom();
            // The loaded event is sent last, after room configuration and interactable
            // initialization are both done.
            DETowerEvent.Sender.SendHasLoadedTowerSectionEvent();
        }

        private static async Task LoadSceneAndDisableObjects(string sceneName)
        {
            Scene loadingScene = SceneManager.GetSceneByName(sceneName);
            if (!loadingScene.IsValid() && !loadingScene.isLoaded)
            {
                await DESceneUtils.LoadSceneAdditively(sceneName);
                Scene loadedScene = SceneManager.GetSceneByName(sceneName);
                if (loadedScene.IsValid())
                {
                    DESceneUtils.DisableAllObjectsInScene(loadedScene);
                }
            }
            else
            {
                DESceneUtils.DisableAllObjectsInScene(loadingScene);
            }
        }
    }
    
}
