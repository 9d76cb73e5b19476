/*
 * Base behaviour for objects the player can interact with in NextRooms. On Awake it loads the
 * object's dialogue list by its ID when hasDialogue is set, then runs Initialize and OnAwake for
 * subclasses. InteractAction starts an interaction once, optionally switching to a dedicated
 * camera, playing the player's Interact pose and a sound. DismissInteractable undoes these steps
 * and, when asked, hands control back to PlayerInteractionController. IsInteracting blocks
 * re-entry until a dismissal clears it.
 */
using FMODUnity;
using Models.NextRooms;
using Audio;
using Program.NextRooms.CameraZones;
using Files;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;
using Event.NextRooms;

namespace Program.NextRooms.Player
{
    public abstract class NextRoomsInteractable : SerializedMonoBehaviour, INextRoomsInteractable
    {
        protected bool IsInteracting {get; set;}
        protected DENextRoomsDialogueList InteractableDialogues { get; set; }

        /// <summary>
        /// Awake is not virtual; subclasses add setup through Initialize and OnAwake, which run in
        /// that order after the dialogue load.
        /// </summary>
        protected void Awake()
        {
            if (hasDialogue)
            {
                // InteractableID is read from the subclass here, so it must already return its
                // value at Awake.
                InteractableDialogues = FileIO.LoadNextInteractableDialogueList(InteractableID);
            }

            Initialize();
            OnAwake();
        }

        protected virtual void OnAwake()
        {
        }

        public virtual void OnSceneFullyLoaded()
        {
        }
        
        protected abstract NextRoomsInteractableType InteractableType { get; }
        protected abstract NextRoomsInteractableAnimationType InteractableAnimationType { get; }

        protected abstract string InteractableID { get; }

        public virtual string GetInteractableId()
        {
            return InteractableID;
        }

        public virtual void Initialize()
        {
            return;
        }

        public virtual bool IsEnabled => true;

        public virtual void InteractAction()
        {
            // A second call while an interaction is open does nothing; only
            // DismissInteractable(true) or OnInteractionDismissed clears the flag.
            if (IsInteracting) return;
            IsInteracting = true;
            if (hasInteractiveCamera)
            {
                CameraZoneManager.Instance.SwitchActiveCamera(interactiveCameraId);
            }

            // Only the Interact animation type poses the player here; DismissInteractable uses the
            // same test to play FinishInteract, so the two stay paired.
            if (InteractableAnimationType == NextRoomsInteractableAnimationType.Interact)
            {
                playerAnimationController.PlayAnimation(DENextRoomsPlayerAnimation.Interact);
            }
            
            if (hasCustomInteractiveAudioEvent)
            {
                AudioController.PlayOneShot(customInteractionAudioEvent, 0.1f);
            }
            else
            {
                AudioController.PlayOneShot(FMODEvents.Instance.nr_baseInteract, 0.1f);
            }
        }

        public NextRoomsInteractableAnimationType GetInteractableAnimationType()
        {
            return InteractableAnimationType;
        }

        /// <summary>
        /// The highlight is switched by writing 1 or 0 to this shader property.
        /// </summary>
        protected static readonly int IsInteractable = Shader.PropertyToID("_Is_Interactable");

        [SerializeField] protected bool hasDialogue = true;
        [SerializeField] protected bool hasInteractiveCamera;
        [SerializeField] protected bool hasCustomInteractiveAudioEvent;
        [SerializeField] private EventReference customInteractionAudioEvent;
        [SerializeField] protected string interactiveCameraId;
        [SerializeField] protected Renderer vmRenderer;
        [SerializeField] protected List<Renderer> extraVmRenderers;

        [SerializeField] protected NextRoomsCharacterAnimationController playerAnimationController;
        [SerializeField] protected PlayerMovementController playerMovementController;
        [SerializeField]  protected PlayerInteractionController playerInteractionController; 

        public virtual void ToggleInteractionShader(bool isEnabled)
        {
            // Reading Renderer.material gives the renderer its own material instance, so the
            // highlight affects only this object.
            if (vmRenderer && vmRenderer.material)
            {
                vmRenderer.material.SetFloat(IsInteractable, isEnabled ? 1f : 0f);
            }

            foreach (var extraVmRenderer in extraVmRenderers)
            {
                extraVmRenderer.material.SetFloat(IsInteractable, isEnabled ? 1f : 0f);
            }
        }

        public virtual void OnNextRoomsMinimized()
        {
            DismissInteractable();
        }

        public NextRoomsInteractableType GetInteractableType()
        {
            return InteractableType;
        }

        /// <summary>
        /// Same as DismissInteractable(true), so movement and interaction input are handed back.
        /// </summary>
        public void DismissInteractable()
        {
            DismissInteractable(true);
        }

        /// <summary>
        /// Releases the player and this object without the animation, camera or conversation steps;
        /// it completes a dismissal made with reEnableMovement set to false.
        /// </summary>
        public void OnInteractionDismissed()
        {
            playerInteractionController.OnInteractionDismissed();
            IsInteracting = false;
        }
        
        public void DismissInteractable(bool reEnableMovement)
        {
            if (InteractableAnimationType == NextRoomsInteractableAnimationType.Interact)
            {
                playerAnimationController.PlayAnimation(DENextRoomsPlayerAnimation.FinishInteract);
            }

            // Goes back only when this object's camera is still active, so a camera chosen
            // elsewhere in the meantime is left alone.
            if (hasInteractiveCamera && interactiveCameraId == CameraZoneManager.Instance.GetActiveCameraId())
            {
                CameraZoneManager.Instance.GoToPreviousCamera(false);
            }

            if (hasDialogue)
            {
                // reEnableMovement is passed on to the end-of-conversation event, so the event's
                // handlers know whether movement comes back now.
                DEMallEvent.Sender.SendEndConversationEvent(reEnableMovement, true);
            }

            // When false, IsInteracting stays true and the player's controller keeps rejecting
            // input until OnInteractionDismissed is called.
            if (reEnableMovement)
            {
                playerInteractionController.OnInteractionDismissed();
                IsInteracting = false;
            }
        }
    }
}
