/*
 * Runs a sticker puzzle on three face doors. Sticker images from the sticker pack are dragged over
 * face slots in the 3D scene and snapped into place. When every slot on the current door holds its
 * expected sticker, the door opens and the door index advances. Collider events cache which
 * sticker overlaps which slot, OS mouse events start or cancel the snap coroutine, and
 * SnapStickerToDoor marks the slot and then calls HasChosenCorrectDoor. The current door index and
 * the third door's glitched flag are saved. The first time the third door is solved it glitches
 * instead of opening and switches to a different expected sticker set.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Audio;
using Cysharp.Threading.Tasks;
using Event;
using Program;
using Program.Mall;
using Program.NextRooms.CameraZones;
using Program.NextRooms.InteractableObjects.SecondFloor.UnderConstruction;
using Program.Pizarro;
using Progress.Actions.NextRooms;
using Progress.SaveData;
using UnityEngine;
using Windows;
using Debug = UnityEngine.Debug;

namespace Progress.Puzzles.Maximus.Mall {
    [CreateAssetMenu(fileName = "M-XUnderConstruction", menuName = "DEPuzzle/Max/M-XUnderConstruction", order = 1)]
    public class DEPuzzleUnderConstruction : DEPuzzle, IDESubscriber<DEImage3DColliderEvent> {
        /// <summary>
        /// Interactable whose RoomTableController glitches together with the third door.
        /// </summary>
        [SerializeField] public string thirdTableInteractableId;

        /// <summary>
        /// Sticker directory id. It is compared both with the first path segment of collider events
        /// and with the parentDirectoryID of files in OS mouse events.
        /// </summary>
        [SerializeField] public string stickerPackDirectoryId;
        [SerializeField] private List<string> usedItems;
        private Camera camera;
        /// <summary>
        /// Maps door index 0 to 2 to its scene interactable; an index missing here makes
        /// HasChosenCorrectDoor log an error and return.
        /// </summary>
        private readonly Dictionary<int, string> doorsInteractableId;
        /// <summary>
        /// Keys pair a slot collider id with a sticker path, as "SlotId-&gt;path". A value is true
        /// once that exact sticker has snapped onto that slot, so a wrong sticker never matches a
        /// key.
        /// </summary>
        private readonly Dictionary<string, bool> firstDoorDict;
        /// <summary>
        /// Slot collider ids (the part before "-&gt;") that currently hold a snapped sticker,
        /// correct or not. A slot stays blocked for further snaps until an Exit event frees it.
        /// </summary>
        private readonly HashSet<string> filledDoorSlots;
        /// <summary>
        /// The last sticker–slot pair seen on Enter. Exit does not clear it, and MouseUp reads it.
        /// </summary>
        private string cachedOverlappingString;
        private readonly Dictionary<string, bool> secondDoorDict;
        private readonly Dictionary<string, bool> thirdDoorDict;
        /// <summary>
        /// Expected set for door 2 after it has glitched: grief eyes paired with the bliss mouth.
        /// </summary>
        private readonly Dictionary<string, bool> thirdDoorGlitchedDict;
        /// <summary>
        /// Entry of doorToFacesDict for currentDoorIndex, refreshed on each collider event that
        /// passes the guards.
        /// </summary>
        private Dictionary<string, bool> currentDoorState;
        /// <summary>
        /// 0 to 2 while doors remain; 3 means every door is open, and collider events are then
        /// ignored.
        /// </summary>
        private int currentDoorIndex;
        /// <summary>
        /// Working copies per door, built in InitializePuzzle, so slot marks do not change the
        /// template dictionaries.
        /// </summary>
        private readonly Dictionary<int, Dictionary<string, bool>> doorToFacesDict;
        private string faceDoorFilePath;
        private DEInput.InputController inputController;
        /// <summary>
        /// Set on Enter and cleared on Exit, on MouseDown over a sticker, and when a snap finishes;
        /// a MouseUp snaps only while both are set.
        /// </summary>
        private Collider cachedSelectedSlotCollider;
        private string cachedStickerImageFilePath;
        private Coroutine snappingCoroutine;
        /// <summary>
        /// Length of the snap movement in seconds.
        /// </summary>
        private float snappingDuration;

        /// <summary>
        /// Sets defaults; Unity applies serialized asset values such as stickerPackDirectoryId
        /// after this runs.
        /// </summary>
        public DEPuzzleUnderConstruction() {
            stickerPackDirectoryId = "stickerPack";
            snappingDuration = 0.1f;
            faceDoorFilePath = "underConstruction/faceless.img";
            doorsInteractableId = new Dictionary<int, string> {
                { 0, "XUnderConstruction_FaceDoor0" },
                { 1, "XUnderConstruction_FaceDoor1" },
                { 2, "XUnderConstruction_FaceDoor2" }
            };
            doorToFacesDict = new Dictionary<int, Dictionary<string, bool>>();
            firstDoorDict = new Dictionary<string, bool> {
                { "FirstDoorEyes->stickerPack/bliss_eyes.img", false },
                { "FirstDoorMouth->stickerPack/bliss_mouth.img", false }
            };
            secondDoorDict = new Dictionary<string, bool> {
                { "SecondDoorEyes->stickerPack/wrath_eyes.img", false },
                { "SecondDoorMouth->stickerPack/wrath_mouth.img", false }
            };

            thirdDoorDict = new Dictionary<string, bool> {
                { "ThirdDoorEyes->stickerPack/grief_eyes.img", false },
                { "ThirdDoorMouth->stickerPack/grief_mouth.img", false }
            };

            thirdDoorGlitchedDict = new Dictionary<string, bool> {
                { "ThirdDoorEyes->stickerPack/grief_eyes.img", false },
                { "ThirdDoorMouth->stickerPack/bliss_mouth.img", false }
            };
            filledDoorSlots = new HashSet<string>();
        }

        public override List<DEPizarroTalkToMeDialogue> PizarroTalkToMeDialogues => new List<DEPizarroTalkToMeDialogue> {
            new(
                "MAX_TalkToMe_UnderConstruction", DEPizarroAnimation.None)
        };

        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipDialogues => new List<DEPizarroSystemTipDialogue> {
            new(
                "Max_Tip_UnderConstruction", DEPizarroSystemTipPriority.Puzzle, DEPizarroAnimation.None),
            new(
                "Max_Tip_General_10", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None)
        };

        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipCompletedDialogues => new List<DEPizarroSystemTipDialogue> {
            new(
                "Max_Tip_UnderConstruction", DEPizarroSystemTipPriority.Puzzle, DEPizarroAnimation.None),
            new(
                "Max_Tip_General_10", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None)
        };

        public override List<DEUser> User => new List<DEUser> { DEUser.Maximus };

        public override void InitializePuzzle() {
            base.InitializePuzzle();
            camera = Camera.main;
            inputController = DEInput.InputController.Instance;
            DEImage3DColliderObserver.Instance.AddSubscriber(this);

            // Restored from save so a reload resumes at the same door.
            currentDoorIndex = NextRoomsPersistenceRepository.Instance.GetUnderConstructionCurrentDoorIndex();

            // Cleared because Dictionary.Add throws on a key that already exists, which would
            // happen on a second initialization.
            doorToFacesDict.Clear();
            // Copies start with every slot false, so placement progress on a door is not kept
            // across initializations.
            var firstDoorStates = new Dictionary<string, bool>(firstDoorDict);
            var secondDoorStates = new Dictionary<string, bool>(secondDoorDict);
            doorToFacesDict.Add(0, firstDoorStates);
            doorToFacesDict.Add(1, secondDoorStates);

            // Once the glitch has been saved, door 2 uses the glitched set from the start.
            if (NextRoomsPersistenceRepository.Instance.GetUnderConstructionHasDoorGlitched()) {
                var thirdDoorGlitchedStates = new Dictionary<string, bool>(thirdDoorGlitchedDict);
                doorToFacesDict.Add(2, thirdDoorGlitchedStates);
            } else {
                var thirdDoorStates = new Dictionary<string, bool>(thirdDoorDict);
                doorToFacesDict.Add(2, thirdDoorStates);
            }
        }

        public override IEnumerator CompletePuzzle(bool isDebug = false) {
            // Base completion finishes before the used items are cleaned from the inventory.
            yield return base.CompletePuzzle(isDebug);
            var cleanupInventoryAction = new DECleanupInventoryAction {
                requireFileIds = usedItems
            };
            yield return cleanupInventoryAction.Execute();
        }

        public override void OnDestroy() {
            base.OnDestroy();
            DEImage3DColliderObserver.Instance.DeleteSubscriber(this);
        }

        /// <summary>
        /// Runs after every slot on the current door is marked true. It closes the door's sticker
        /// windows, then either glitches door 2 or opens the door and advances the saved index.
        /// </summary>
        private async UniTask HasChosenCorrectDoor(NextRoomsSceneController sceneController) {
            if (!doorsInteractableId.TryGetValue(currentDoorIndex, out string doorInteractableId)) {
                Debug.LogError($"[UnderConstruction]: couldnt find index: {currentDoorIndex} in doorsInteracrableId Dictionary");
                return;
            }

            var doorInteractable = sceneController.GetNextRoomsInteractable(doorInteractableId);
            if (!doorInteractable) {
                Debug.LogError($"[UnderConstruction]: There wasn't an interactable with id {doorInteractableId} in UnderConstruction Scene");
                return;
            }

            bool hasThirdDoorGlitched = NextRoomsPersistenceRepository.Instance.GetUnderConstructionHasDoorGlitched();

            // Half-second pause before the sticker windows close.
            await UniTask.Delay(System.TimeSpan.FromSeconds(0.5));

            // Split("->")[1] takes the sticker path from each key, e.g.
            // "stickerPack/bliss_eyes.img", and every open window for that path is closed.
            foreach (string key in doorToFacesDict[currentDoorIndex].Keys
                         .Select(key => key.Split("->")[1])
                         .ToList()) {
                foreach (var window in DEWindowManager.Instance.GetAllWindowInstancesForFilepath(key)) {
                    if (window) {
                        window.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation, false, false);
                    }
                }
            }

            // The first solution of door 2 without a saved glitch starts the glitch coroutine
            // without waiting for it, and the index does not advance. Door 2 stays current, with
            // the glitched set.
            if (!hasThirdDoorGlitched && doorInteractableId == "XUnderConstruction_FaceDoor2") {
                DECoroutineRunner.Instance.StartCoroutine(GlitchDoor(sceneController, doorInteractable));
            } else {
                await doorInteractable.GetComponent<FaceDoorController>().OpenDoor();
                // Pre-increment saves the next index, e.g. 1 becomes 2, and the value is then read
                // back from the repository. After door 2 opens, the index reaches 3.
                NextRoomsPersistenceRepository.Instance.SetUnderConstructionCurrentDoorIndex(++currentDoorIndex);
                currentDoorIndex = NextRoomsPersistenceRepository.Instance.GetUnderConstructionCurrentDoorIndex();
            }
        }

        /// <summary>
        /// Closes the door's dependent files and turns on three distortion effects with a glitch
        /// sound. After 1.2 seconds it glitches the table and the door, switches the expected set,
        /// saves the flag, turns the effects off and shows a blocking Pizarro message.
        /// </summary>
        private IEnumerator GlitchDoor(NextRoomsSceneController sceneController, Program.NextRooms.Player.NextRoomsInteractable doorInteractable) {
            var faceDoorController = doorInteractable.GetComponent<FaceDoorController>();

            faceDoorController.CloseDependantFiles();

            OS.Daemon.PostProcessingVFXController.Instance.SetHorizontalBlurDistortionActive(true);
            OS.Daemon.PostProcessingVFXController.Instance.SetHorizontalGlitchDistortionActive(true);
            OS.Daemon.PostProcessingVFXController.Instance.SetTextureDisplacementActive(true);

            AudioController.PlayOneShot(FMODEvents.Instance.glitch4);

            yield return new WaitForSeconds(1.2f);

            // The table glitches at the same moment as the door.
            sceneController.GetNextRoomsInteractable(thirdTableInteractableId)
                .GetComponent<RoomTableController>()
                ?.GlitchTable();

            faceDoorController.GlitchDoor();
            // From here on, door 2 is checked against the glitched set (grief eyes, bliss mouth).
            doorToFacesDict[2] = thirdDoorGlitchedDict;
            // Saved so later initializations load the glitched set, and so the next solution of
            // door 2 opens it instead of glitching again.
            NextRoomsPersistenceRepository.Instance.SetUnderConstructionHasDoorGlitched(true);

            OS.Daemon.PostProcessingVFXController.Instance.SetHorizontalBlurDistortionActive(false);
            OS.Daemon.PostProcessingVFXController.Instance.SetHorizontalGlitchDistortionActive(false);
            OS.Daemon.PostProcessingVFXController.Instance.SetTextureDisplacementActive(false);

            DEPizarroEvent.Sender.SendBlockingMessageEvent("Max_UnderConstruction_GlitchDoor", DEPizarroAnimation.Surprised, false);
        }

        public void ReceiveMessage(DEImage3DColliderEvent imageColliderEvent) {
            // Each guard returns early: no Mall window, all doors done, or a section other than
            // UnderConstruction. The index guard also keeps doorToFacesDict, which has only keys 0
            // to 2, from being read with 3.
            var mallWindowController = DEWindowManager.Instance.GetWindow(Program.DESoftwareType.Mall);

            if (!mallWindowController) {
                return;
            }

            if (currentDoorIndex > 2) {
                return;
            }

            if (mallWindowController.GetComponent<NextRoomWindowController>().NextRoomsSceneController.GetNextRoomSection() !=
                Program.NextRooms.Scene.DENextRoomSection.UnderConstruction) {
                return;
            }

            currentDoorState = doorToFacesDict[currentDoorIndex];
            // First path segment, e.g. "stickerPack/wrath_eyes.img" gives "stickerPack"; only that
            // directory counts as a sticker.
            var parentFilePath = imageColliderEvent.ImageFilePath.Split("/")[0];
            if (IsFilePathSticker(parentFilePath)) {
                // Builds the same key format as the door dictionaries, e.g.
                // "SecondDoorEyes->stickerPack/wrath_eyes.img".
                string overlappingString = imageColliderEvent.DiscoverableColliderId + "->" + imageColliderEvent.ImageFilePath;
                if (imageColliderEvent.ImageColliderEventType == DEImageColliderEventType.Enter) {
                    // Enter only caches the pair; the slot is marked true later, when the snap
                    // finishes.
                    cachedOverlappingString = overlappingString;
                    cachedSelectedSlotCollider = imageColliderEvent.DiscoverableColliderRef;
                    cachedStickerImageFilePath = imageColliderEvent.ImageFilePath;
                } else if (imageColliderEvent.ImageColliderEventType == DEImageColliderEventType.Exit) {
                    // Exit unmarks the pair if it was expected and frees the slot in
                    // filledDoorSlots whether the sticker was right or wrong.
                    if (currentDoorState.ContainsKey(overlappingString)) {
                        currentDoorState[overlappingString] = false;
                    }

                    filledDoorSlots.Remove(imageColliderEvent.DiscoverableColliderId);

                    cachedSelectedSlotCollider = null;
                    cachedStickerImageFilePath = null;
                }
            }

            // Logs Enter and Exit events only.
            if (imageColliderEvent.ImageColliderEventType == DEImageColliderEventType.Enter ||
                imageColliderEvent.ImageColliderEventType == DEImageColliderEventType.Exit) {
                Debug.Log("[3dCollisionEvent]: Received with Id:" + imageColliderEvent.DiscoverableColliderId + " " +
                          $"imageFilePath: {imageColliderEvent.ImageFilePath}" + "  type: " + imageColliderEvent.ImageColliderEventType);
            }
        }

        public override void ReceiveMessage(DEOSEvent osEvent) {
            base.ReceiveMessage(osEvent);
            switch (osEvent.OSEventType) {
                // Pressing on a sticker while a slot is cached drops the cached slot and stops any
                // running snap, so the sticker can be dragged away.
                case DEOSEventType.MouseDown when cachedSelectedSlotCollider && cachedStickerImageFilePath != null &&
                                                  osEvent.FileData != null &&
                                                  IsFilePathSticker(osEvent.FileData.file.parentDirectoryID):
                    cachedSelectedSlotCollider = null;
                    cachedStickerImageFilePath = null;
                    DECoroutineRunner.Instance.StopCoroutine(snappingCoroutine);
                    snappingCoroutine = null;
                    break;

                // Releasing a sticker over a cached, unfilled slot starts the snap. The slot id is
                // the part of the cached pair before "->", e.g. "FirstDoorMouth".
                case DEOSEventType.MouseUp when cachedSelectedSlotCollider && cachedStickerImageFilePath != null && osEvent.FileData != null &&
                                                IsFilePathSticker(osEvent.FileData.file.parentDirectoryID) &&
                                                !IsDoorSlotFilled(cachedOverlappingString.Split("->")[0]):
                    snappingCoroutine = DECoroutineRunner.Run(SnapStickerToDoor(cachedStickerImageFilePath, cachedSelectedSlotCollider,
                        currentDoorState, cachedOverlappingString));
                    break;
            }
        }

        private bool IsFilePathSticker(string directoryId) {
            return directoryId == stickerPackDirectoryId;
        }

        private bool IsDoorSlotFilled(string doorSlot) {
            return filledDoorSlots.Contains(doorSlot);
        }

        /// <summary>
        /// Moves the sticker window onto the face slot. The slot's world centre is converted to
        /// viewport coordinates of the player camera, then to a point inside the raw image that
        /// shows the 3D view, and then to a position on the main canvas.
        /// </summary>
        private IEnumerator SnapStickerToDoor(string stickerFileName, Collider faceCollider, Dictionary<string, bool> currentDoorState,
            string overlappingString) {
            // Only the first open window for the sticker path is moved.
            var stickerWindow = DEWindowManager.Instance.GetAllWindowInstancesForFilepath(stickerFileName).FirstOrDefault();
            if (!stickerWindow) {
                yield break;
            }

            var stickerGameObject = stickerWindow.gameObject;
            var canvas = inputController.GetMainCanvas();
            var stickerRect = stickerGameObject.GetComponent<RectTransform>();
            var stickerStartingPoint = stickerGameObject.transform.position;

            var mallWindowController = DEWindowManager.Instance.GetWindow(Program.DESoftwareType.Mall);
            if (!mallWindowController) {
                yield break;
            }

            var nextRoomsWindowController = mallWindowController.GetComponent<NextRoomWindowController>();
            var rawImage = nextRoomsWindowController.GetMainRawImage();
            var rawImageRect = rawImage.GetComponent<RectTransform>();
            var playerCamera = CameraZoneManager.Instance.GetCinemachineBrainBaseCamera();
            if (!playerCamera) {
                yield break;
            }

            var faceWorldPosition = faceCollider.bounds.center;
            // Viewport coordinates run from 0 to 1 across the camera view.
            Vector3 faceViewportPos = playerCamera.WorldToViewportPoint(faceWorldPosition);

            Rect rawImageRectInWorld = rawImageRect.rect;
            // Lerp maps viewport to raw-image local space; e.g. viewport x 0.5 in a rect from -400
            // to 400 gives x 0.
            var localPos = new Vector2(
                Mathf.Lerp(rawImageRectInWorld.xMin, rawImageRectInWorld.xMax, faceViewportPos.x),
                Mathf.Lerp(rawImageRectInWorld.yMin, rawImageRectInWorld.yMax, faceViewportPos.y)
            );

            Vector3 worldPoint = rawImageRect.TransformPoint(localPos);

            // The image's world point goes to screen space and then onto the canvas plane, both
            // through the main camera.
            Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(camera, worldPoint);

            Vector3 canvasWorldPoint;
            RectTransformUtility.ScreenPointToWorldPointInRectangle(canvas.GetComponent<RectTransform>(), screenPoint, camera,
                out canvasWorldPoint);
            // Offset by half the sticker size, left and up, keeping z; a 200 by 100 sticker moves
            // 100 left and 50 up.
            var finalPosition = new Vector3(canvasWorldPoint.x - stickerRect.sizeDelta.x / 2,
                canvasWorldPoint.y + stickerRect.sizeDelta.y / 2, stickerGameObject.transform.position.z);
            var elapsedTime = 0f;
            // Interpolates once per frame; at 0.1 seconds and 60 fps this is about six steps.
            while (elapsedTime <= snappingDuration) {
                float t = elapsedTime / snappingDuration;
                var position = Vector3.Lerp(stickerStartingPoint, finalPosition, t);
                stickerGameObject.gameObject.transform.position = position;
                elapsedTime += Time.deltaTime;
                yield return null;
            }

            // Cleared so a later MouseUp does not snap again with stale data.
            cachedSelectedSlotCollider = null;
            cachedStickerImageFilePath = null;

            // Only an expected pair turns true; a wrong sticker still fills the slot below.
            if (currentDoorState.ContainsKey(overlappingString)) {
                currentDoorState[overlappingString] = true;
            }

            filledDoorSlots.Add(overlappingString.Split("->")[0]);

            AudioController.PlayOneShot(FMODEvents.Instance.nr_stickerAdhesive);

            // Waits until the end of the frame before checking whether the door is complete.
            yield return new WaitForEndOfFrame();

            // When every pair on the door is true, the section is checked again and
            // HasChosenCorrectDoor is awaited through ToCoroutine.
            if (currentDoorState.Values.All(value => value)) {
                var sceneController = nextRoomsWindowController.NextRoomsSceneController;
                if (sceneController.GetNextRoomSection() != Program.NextRooms.Scene.DENextRoomSection.UnderConstruction) {
                    yield break;
                }

                yield return HasChosenCorrectDoor(sceneController).ToCoroutine();
            }
        }
    }
}
