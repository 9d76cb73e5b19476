/*
 * Controls one of several face doors in the under-construction area, told apart by doorIndex.
 * Initialize compares the persisted current door index with this door's index to hide doors
 * already passed. It also applies the glitch look to the third door when the persisted glitch flag
 * is set. Talking to a door offers to open the inventory folder in the Mall window. OpenDoor ends
 * the conversation, dissolves the door through a shared MaterialPropertyBlock over
 * dissolveDuration, closes the inventory and deactivates the door. The property block is created
 * in Initialize, so GlitchDoor and DissolvePainting need Initialize to run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Audio;
using Windows;
using Cysharp.Threading.Tasks;
using Event.NextRooms;
using Models.NextRooms;
using Program.Mall;
using Program.NextRooms.Player;
using Program.NextRooms.Roomies;
using UnityEngine;
using Progress.SaveData;
using UnityEngine.Serialization;
using Utils;

namespace Program.NextRooms.InteractableObjects.SecondFloor.UnderConstruction
{
    public class FaceDoorController : NextRoomsInteractable
    {
        /// <summary>
        /// Compared with the persisted current door index. For example, with a current index of 2,
        /// doors 0 and 1 start hidden and door 2 stays.
        /// </summary>
        [SerializeField] private int doorIndex;
        [SerializeField] private bool isThirdDoor;
        private const string GuiltyDialogueId = "FaceDoor_GuiltyDialogue";
        [SerializeField] private string faceDoorDialogueId = "FaceDoor_InitialDialogue";
        [SerializeField] private string faceDoorDialogueWithCameraId = "FaceDoor_InitialDialogueWithCamera";
        [SerializeField] private string inventoryFilePath = "nextRooms/inventory.folder";
        [SerializeField] private string inventoryFileNameLocKey = "filename_core_inventory";
        private string faceDoorInteractingId = "Generic_Interacting_PuzzleOption";
        private Dictionary<DENextRoomsDialogue, Action> dialogueActions = new Dictionary<DENextRoomsDialogue, Action>();
        
        [SerializeField] private Renderer faceDoorRenderer;

        /// <summary>
        /// Shader property ids are cached once and shared by every door.
        /// </summary>
        private static readonly int Dissolve = Shader.PropertyToID("_Dissolve");
        private static readonly int Glitch = Shader.PropertyToID("_Glitch");
        
        [SerializeField] private bool useCameraMode = true;
        [SerializeField] private float dissolveDuration = 1.5f;
        
        private MaterialPropertyBlock propertyBlock;
      
        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Directional;
        protected override NextRoomsInteractableAnimationType InteractableAnimationType => NextRoomsInteractableAnimationType.Interact;
        protected override string InteractableID => "XUnderConstruction_FaceDoor";

        public override void Initialize()
        {
            base.Initialize();

            // A door is gone only when the current index is strictly greater, so the current door
            // itself stays visible.
            var shouldBeGone = (NextRoomsPersistenceRepository.Instance.GetUnderConstructionCurrentDoorIndex()) > doorIndex;
            propertyBlock = new MaterialPropertyBlock();
            faceDoorRenderer.GetPropertyBlock(propertyBlock);
            // A Dissolve value of 1 is the fully dissolved state that DissolvePainting ends on; 0
            // leaves the door intact.
            propertyBlock.SetFloat(Dissolve, shouldBeGone ? 1 : 0);
            faceDoorRenderer.SetPropertyBlock(propertyBlock);
            
            gameObject.SetActive(!shouldBeGone);
            
            var shouldGlitch = NextRoomsPersistenceRepository.Instance.GetUnderConstructionHasDoorGlitched();
            // Only the door marked as third shows the glitch, and only when the persisted flag is
            // set.
            if (isThirdDoor && shouldGlitch)
            {
                GlitchDoor();
            }
        }

        /// <summary>
        /// Appends the index so each door gets its own id, for example
        /// "XUnderConstruction_FaceDoor2".
        /// </summary>
        public override string GetInteractableId()
        {
            return $"{InteractableID}{doorIndex}";
        }

        private void Start()
        {
            BindDialogueActions();
        }
        
        private void BindDialogueActions()
        {
            DENextRoomsDialogue posterDialogue = InteractableDialogues.GetDialogueById("OpenInventory");
            dialogueActions.Add(posterDialogue, OpenInventory);
            
            DENextRoomsDialogue leave = InteractableDialogues.GetDialogueById("Leave");
            
            dialogueActions.Add(leave, DismissFaceDoor);
        }
        public override void OnNextRoomsMinimized()
        {
            if (!IsInteracting) return;

            // The Mall window and its controller are looked up each time; the null-conditional and
            // Unity checks skip closing when either is missing.
            var mallWindow = DEWindowManager.Instance.GetWindow(DESoftwareType.Mall)?.GetComponent<NextRoomWindowController>();
            if (mallWindow)
            {
                mallWindow.CloseInventory();
            }

            DismissInteractable();
        }

        private void DismissFaceDoor()
        {
            DismissInteractable();
            var mallWindow = DEWindowManager.Instance.GetWindow(DESoftwareType.Mall)?.GetComponent<NextRoomWindowController>();
            if (mallWindow)
            {
                mallWindow.CloseInventory();
            }

        }
        
        private async void OpenInventory()
        {
            var mallWindow = DEWindowManager.Instance.GetWindow(DESoftwareType.Mall)?.GetComponent<NextRoomWindowController>();
            if (mallWindow)
            {
                // Awaited so the inventory exists before its instance is fetched below.
                await mallWindow.OpenInventory(false);
            }

            var inventoryInstance = mallWindow?.GetInventoryInstance();
            // Closing the inventory window dismisses the interaction.
            inventoryInstance?.AddCloseWindowCallback(DismissInteractable);
            
            
            var fileExplorer = inventoryInstance?.GetComponent<FileExplorerController>();
            // Turns off the explorer's go-to-document and up buttons for the inventory view opened
            // here.
            fileExplorer?.SetGoToDocumentButtonState(false);
            fileExplorer?.SetUpButtonState(false);
            
            RenderInteractingConversation();
        }       
        
        public override void InteractAction()
        {
            // Assigned before the base call so the camera setting from useCameraMode is already in
            // place when the base runs.
            hasInteractiveCamera = useCameraMode;
            base.InteractAction();
            
            var hasBeenGlitched = NextRoomsPersistenceRepository.Instance.GetUnderConstructionHasDoorGlitched();
            // The guilty dialogue appears only on the door with index 2 after the glitch flag is
            // set; every other case uses the initial dialogue.
            if (hasBeenGlitched && doorIndex == 2)
            {
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(GuiltyDialogueId), dialogueActions);
            }
            else
            {
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(faceDoorDialogueId), dialogueActions);
            }
        }

        private async void RenderInteractingConversation()
        {
            DENextRoomsDialogue interactingDialogue = InteractableDialogues.GetDialogueById(faceDoorInteractingId);
            // For example, a localized name "inventory" becomes "inventory.folder".
            string inventoryFileName = await LocalizationUtils.GetLocalizedFileNamesString(inventoryFileNameLocKey) + ".folder";
            var replacements = new List<(string, IList<object>)>
            {
                (faceDoorInteractingId, new object[] { inventoryFileName })
            };
            DEMallEvent.Sender.SendConversationEvent(interactingDialogue, dialogueActions, replacements);
            
        }

        public async UniTask OpenDoor()
        {
            DEMallEvent.Sender.SendEndConversationEvent(false, true);
            // The coroutine is awaited as a UniTask, so dismissal and deactivation wait until the
            // dissolve has finished.
            await DissolvePainting(1f, dissolveDuration).ToUniTask();
            DismissFaceDoor();
            gameObject.SetActive(false);
        }

        public void CloseDependantFiles()
        {
            DismissFaceDoor();
        }

        public void GlitchDoor()
        {
            propertyBlock.SetFloat(Glitch, 1);
            faceDoorRenderer.SetPropertyBlock(propertyBlock);
        }

        /// <summary>
        /// Interpolates Dissolve linearly from its current value. For example, starting at 0 with a
        /// duration of 1.5 s, the value after 0.75 s is 0.5. Mathf.Lerp clamps t, so the last frame
        /// cannot overshoot.
        /// </summary>
        private IEnumerator DissolvePainting(float targetValue, float duration)
        {
            // Guards against being called before Initialize has created the block.
            if (propertyBlock == null)
            {
                Debug.LogError("Property block has not been initialized");
                yield break;
            }
            
            float startValue = propertyBlock.GetFloat(Dissolve);
            float elapsed = 0f;
            
            AudioController.PlayWallpaper3DOneshot(FMODEvents.Instance.nr_dissolve, transform);

            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float t = elapsed / duration;
                float lerpValue = Mathf.Lerp(startValue, targetValue, t);
                Debug.Log("Setting Material Instance property: " + lerpValue);
                
                propertyBlock.SetFloat(Dissolve, lerpValue);
                faceDoorRenderer.SetPropertyBlock(propertyBlock);
                
                yield return null;
            }

            // Sets the exact target after the loop and clears the glitch, so the final state does
            // not depend on frame timing.
            propertyBlock.SetFloat(Dissolve, targetValue);
            propertyBlock.SetFloat(Glitch, 0);
            faceDoorRenderer.SetPropertyBlock(propertyBlock);
        }
    }
}
