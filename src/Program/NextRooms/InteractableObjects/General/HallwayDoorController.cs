/*
 * A hallway door that loads sceneToGo when unlocked and opens a locked-door dialogue otherwise.
 * The lock state comes from whether roomie is in the saved available list, with special rules for
 * the time maze and a set of first-floor scenes, and the inspector override applied last.
 * Initialize computes the state and subscribes to mall events, and ReceiveMessage recomputes it on
 * roomie and conversation events. An unlocked interaction locks input and the window, then the
 * UseDoor coroutine walks the player through the door and sends the scene-load event.
 * GlitchTimeMazeDoor unlocks and reveals the door with a one-second fade and glitch tween.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Event;
using Event.NextRooms;
using Models.NextRooms;
using OS;
using Program.NextRooms.Player;
using Program.NextRooms.Roomies;
using UnityEngine;
using Utils;

namespace Program.NextRooms.InteractableObjects.General
{
    public class HallwayDoorController : NextRoomsInteractable, IDESubscriber<DEMallEvent>
    {
        private static readonly int Glitch = Shader.PropertyToID("_Glitch");
        private static readonly int GlitchStrength = Shader.PropertyToID("_GlitchStrength");
        private const string OpenDoor = "OpenDoor";

        [SerializeField]
        private Animator animator;
        
        [SerializeField]
        private string LockedDoorDialogueID = "Hallway_Door_LockedDoor";

        /// <summary>
        /// Only Leave is bound, so the locked-door dialogue can do nothing but dismiss.
        /// </summary>
        private Dictionary<DENextRoomsDialogue, Action> dialogueActions =
            new Dictionary<DENextRoomsDialogue, Action>();

        [SerializeField]
        private DEScene sceneToGo;

        [SerializeField]
        private string desiredSpawnPoint;

        [SerializeField]
        private DERoomie roomie;

        [SerializeField]
        private BoxCollider boxCollider;

        [SerializeField]
        private Transform doorAnimationExitPoint;

        [SerializeField]
        private Transform doorAnimationStartPoint;

        [SerializeField]
        private SpriteRenderer doorSpriteRenderer;

        [SerializeField]
        private Renderer glitchDoorRenderer;

        /// <summary>
        /// When true, forceDoorUnlocked replaces every computed lock state. It is applied at the
        /// end of Initialize and ReceiveMessage and again at the start of InteractAction.
        /// </summary>
        [SerializeField]
        private bool overrideDoorState;

        [SerializeField]
        private bool forceDoorUnlocked;

        private bool isDoorUnlocked;

        private const float FadeInDuration = 1f;
        private const float GlitchStrengthTarget = 0.1f;

        protected override NextRoomsInteractableType InteractableType =>
            NextRoomsInteractableType.Directional;

        protected override NextRoomsInteractableAnimationType InteractableAnimationType =>
            NextRoomsInteractableAnimationType.NoAnimation;

        protected override string InteractableID => "HallwayDoor";

        private void Start()
        {
            BindDialogueActions();
        }

        private void BindDialogueActions()
        {
            var dialogue = InteractableDialogues.GetDialogueById("Leave");
            dialogueActions.Add(dialogue, DismissInteractable);
        }

        public override void Initialize()
        {
            base.Initialize();

            // Clears the re-entry guard; InteractAction sets it to true and never clears it.
            IsInteracting = false;

            // The subscription lasts until OnDestroy, not just while the component is enabled.
            DEMallObserver.Instance.AddSubscriber(this);

            var availableRoomies = Progress.SaveData.NextRoomsPersistenceRepository.Instance.GetAvailableRoomies();
            isDoorUnlocked = availableRoomies.Contains(roomie);

            // A locked door's sprite is both tinted black and hidden, so only unlocked doors are
            // visible.
            doorSpriteRenderer.color = isDoorUnlocked ? Color.white : Color.black;
            doorSpriteRenderer.gameObject.SetActive(isDoorUnlocked);

            if (sceneToGo == DEScene.NextRoomTimeMaze)
            {
                // The time maze needs both the unlock flag and the door cutscene; this replaces
                // the roomie-based result.
                isDoorUnlocked = Progress.SaveData.NextRoomsPersistenceRepository.Instance.IsTimeMazeUnlocked() &&
                                 Progress.SaveData.NextRoomsPersistenceRepository.Instance.HasSeenTimeMazeDoorCutscene();
                doorSpriteRenderer.color = isDoorUnlocked ? Color.white : Color.black;
                doorSpriteRenderer.gameObject.SetActive(isDoorUnlocked);
                
                glitchDoorRenderer.material.SetFloat(Glitch, isDoorUnlocked ? 1f : 0f);
                var glitchVal = isDoorUnlocked ? GlitchStrengthTarget : 0;
                // The x and y components become 0.1 when unlocked and 0 when locked, and z is
                // kept. The three-argument Vector4 constructor sets w to 0.
                var originalGlitchVal = glitchDoorRenderer.material.GetVector(GlitchStrength).z;
                glitchDoorRenderer.material.SetVector(GlitchStrength, new Vector4(glitchVal, glitchVal, originalGlitchVal));
            }
            else if (sceneToGo is DEScene.NextRoomsMallFirstFloor
                     or DEScene.NextRoomArtStore or DEScene.NextRoomPetStore
                     or DEScene.NextRoomVHSStore or DEScene.NextRoomMagicStore or DEScene.NextRoomJanitorCloset)
            {
                // These scenes are unlocked regardless of roomie availability.
                Debug.Log($"Unlocking {sceneToGo} as setup for First Floor");
                isDoorUnlocked = true;
                doorSpriteRenderer.color = isDoorUnlocked ? Color.white : Color.black;
                doorSpriteRenderer.gameObject.SetActive(isDoorUnlocked);
            }

            if (overrideDoorState)
                isDoorUnlocked = forceDoorUnlocked;
        }

        private void OnDestroy()
        {
            DEMallObserver.Instance.DeleteSubscriber(this);
        }

        public override void InteractAction()
        {
            // Blocks a second interaction while a door transition is running.
            if (IsInteracting) return;

            if (overrideDoorState)
                isDoorUnlocked = forceDoorUnlocked;

            if (isDoorUnlocked)
            {
                if (IsInteracting) return;

                // Input, window controls and the cursor are locked before the coroutine starts, so
                // the player cannot act during the walk.
                DEMallEvent.Sender.SendSetNavigationButtonVisibilityEvent(false);

                IsInteracting = true;

                playerMovementController.DisablePlayerManualMovement();
                playerInteractionController.DeactivateCheckForInteractions();
                var window = Windows.DEWindowManager.Instance.GetWindow(DESoftwareType.Mall);
                window.SetCanMinimizeWindow(false);
                window.SetCanCloseWindow(false);
                DEInput.InputController.Instance.SetVirtualCursorImage(Desktop.DECursor.Loading);

                StartCoroutine(UseDoor());
            }
            else
            {
                var d = InteractableDialogues.GetDialogueById(LockedDoorDialogueID);
                // Locked doors play a sound and show the locked dialogue; no state changes.
                Audio.AudioController.PlayOneShot(Audio.FMODEvents.Instance.nr_lockedDoor, GlitchStrengthTarget);
                DEMallEvent.Sender.SendConversationEvent(d, dialogueActions);
            }
        }

        /// <summary>
        /// Sequence: walk to the start point, turn to its rotation, play the player's open-door
        /// animation, wait 0.5 s, run the door animation, play a sound, wait 0.5 s, disable the
        /// collider, walk to the exit point, then load the scene.
        /// </summary>
        private IEnumerator UseDoor()
        {
            playerMovementController.DisablePlayerManualMovement();
            
            yield return playerMovementController.MoveToLocation(doorAnimationStartPoint.position);
            // The UniTask rotation is wrapped with ToCoroutine so this coroutine waits for it to
            // finish.
            yield return playerMovementController.RotateTowardsQuaternionSmooth(doorAnimationStartPoint.rotation, 5f, 5f).ToCoroutine();
            playerAnimationController.PlayAnimation(DENextRoomsPlayerAnimation.OpenDoor);

            yield return new WaitForSeconds(.5f);

            yield return animator.TriggerAndWaitForAnimation(OpenDoor);
            // The time maze door has its own sound; every other door uses the generic open sound.
            if (sceneToGo is DEScene.NextRoomTimeMaze)
            {
                Audio.AudioController.PlayOneShot(Audio.FMODEvents.Instance.nr_timeMazeDoor, GlitchStrengthTarget);
            }
            else
            {
                Audio.AudioController.PlayOneShot(Audio.FMODEvents.Instance.nr_openDoor, GlitchStrengthTarget);
            }

            yield return new WaitForSeconds(.5f);

            // Turned off only after the door has opened, just before the walk to the exit point.
            boxCollider.enabled = false;

            yield return playerMovementController.MoveToLocation(doorAnimationExitPoint.position);
            // True only when the destination is one of the two mall floor scenes; it is passed
            // along with the scene-load event.
            var isChangingFloor = sceneToGo == DEScene.NextRoomsMallFirstFloor ||
                                sceneToGo == DEScene.NextRoomsMallSecondFloor;
            
            DEMallEvent.Sender.SendNextRoomSceneLoadedEvent(InteractableID, sceneToGo, desiredSpawnPoint, isChangingFloor);
        }

        public void ReceiveMessage(DEMallEvent mallEvent)
        {
            // Only these three event types trigger a recompute; all others are ignored.
            switch (mallEvent.Type)
            {
                case MallEventType.UnlockRoomie:
                case MallEventType.StartConversation:
                case MallEventType.FinishConversation:
                    var availableRoomies = Progress.SaveData.NextRoomsPersistenceRepository.Instance.GetAvailableRoomies();
                    isDoorUnlocked = availableRoomies.Contains(roomie);
                    doorSpriteRenderer.color = isDoorUnlocked ? Color.white : Color.black;
                    doorSpriteRenderer.gameObject.SetActive(isDoorUnlocked);
                    if (sceneToGo == DEScene.NextRoomTimeMaze)
                    {
                        // Here the time maze checks only the unlock flag, not the cutscene, and
                        // the glitch material is not updated.
                        isDoorUnlocked = Progress.SaveData.NextRoomsPersistenceRepository.Instance.IsTimeMazeUnlocked();
                        doorSpriteRenderer.color = isDoorUnlocked ? Color.white : Color.black;
                        doorSpriteRenderer.gameObject.SetActive(isDoorUnlocked);
                    }
                    else if (sceneToGo is DEScene.NextRoomsMallFirstFloor
                             or DEScene.NextRoomArtStore or DEScene.NextRoomPetStore
                             or DEScene.NextRoomVHSStore or DEScene.NextRoomMagicStore or DEScene.NextRoomJanitorCloset)
                    {
                        Debug.Log($"Unlocking {sceneToGo} as setup for First Floor");
                        isDoorUnlocked = true;
                        doorSpriteRenderer.color = isDoorUnlocked ? Color.white : Color.black;
                        doorSpriteRenderer.gameObject.SetActive(isDoorUnlocked);
                    }

                    if (overrideDoorState)
                        isDoorUnlocked = forceDoorUnlocked;

                    break;
            }
        }

        /// <summary>
        /// Sets the door to unlocked without checking roomie or override; the next ReceiveMessage
        /// recompute can replace that value. Renderer.material gives this renderer its own material
        /// instance, so other doors are unaffected.
        /// </summary>
        public void GlitchTimeMazeDoor()
        {
            isDoorUnlocked = true;
            
            doorSpriteRenderer.gameObject.SetActive(true);
            // Starts fully transparent so the one-second fade brings the sprite in from nothing.
            doorSpriteRenderer.color = new Color(1f, 1f, 1f, 0f);
            doorSpriteRenderer.DOFade(1f, 1f)
                .SetEase(Ease.InOutSine);
            
            glitchDoorRenderer.material.SetFloat(Glitch, 1f);
            
            var initialGlitchValue = glitchDoorRenderer.material.GetVector(GlitchStrength);
            // The tween runs from (0, 0, z, w) to (0.1, 0.1, z, w) over one second, changing only
            // x and y and keeping the material's z and w.
            var startGlitchValue = new Vector4(0f, 0f, initialGlitchValue.z, initialGlitchValue.w);
            var endGlitchValue = new Vector4(GlitchStrengthTarget, GlitchStrengthTarget, initialGlitchValue.z,
                initialGlitchValue.w);
            
            glitchDoorRenderer.material.SetVector(GlitchStrength, startGlitchValue);
            
            glitchDoorRenderer.material.DOVector(endGlitchValue, GlitchStrength, 1f)
                .SetEase(Ease.InOutSine);
        }
    }
}
