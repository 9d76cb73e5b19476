/*
 * Handles the under-construction room tables. Only the instance marked isThirdTable changes after
 * the door glitch. Initialize picks either the glitched or the initial set of third-table models
 * from the persisted glitch flag, and subscribes every table to color lens events. For the
 * glitched third table, ReceiveMessage moves the post-glitch model to a layer chosen by the lens
 * filter. InteractAction shows the glitched dialogue for that table after the glitch and the
 * standard dialogue otherwise. In both dialogues the only bound option is "Leave".
 */
using UnityEngine;
using Event;
using Event.NextRooms;
using System.Collections.Generic;
using static Program.NextRooms.Player.NextRoomsInteractableType;
using static Program.NextRooms.Player.NextRoomsInteractableAnimationType;
using System;
using Models.NextRooms;
using Utils;

namespace Program.NextRooms.InteractableObjects.SecondFloor.UnderConstruction
{
    public class RoomTableController : Player.NextRoomsInteractable, IDESubscriber<DEColorLensEvent>
    {

        #region PROPERTIES

        protected override Player.NextRoomsInteractableType InteractableType { get { return Directional; } }
        protected override Player.NextRoomsInteractableAnimationType InteractableAnimationType { get { return Interact; } }
        protected override string InteractableID { get { return "XUnderConstruction_RoomTable"; } }

        #endregion PROPERTIES

        #region SERIALIZED FIELDS

        [Header("Initial Dialogue Id")]
        [SerializeField] private string roomTableDialogueId = "RoomTable_InitialDialogue";
        [SerializeField] private string roomTableGlitchedDialogueId = "RoomTable3_GlitchedDialogue";
        [Space(15)]
        [SerializeField] private GameObject thirdTableWithoutFilter;
        [SerializeField] private GameObject thirdTableWithoutFilterAfterGlitching;
        [SerializeField] private GameObject thirdTableYellowFilter;
        [SerializeField] private GameObject thirdTableBlueFilter;
        /// <summary>
        /// Only when this is true does an instance swap models, react to lens events or use the
        /// glitched dialogue.
        /// </summary>
        [SerializeField] private bool isThirdTable;

        #endregion SERIALIZED FIELDS

        #region PRIVATE DICTIONARIES

        /// <summary>
        /// Holds only the "Leave" option, so both dialogues can only dismiss.
        /// </summary>
        private readonly Dictionary<DENextRoomsDialogue, System.Action> dialogueActions = new Dictionary<DENextRoomsDialogue, System.Action>();

        #endregion PRIVATE DICTIONARIES

        #region INITIALIZE

        private void Start() {
            BindDialogueActions();
        }

        private void OnDisable() {
            // The matching subscription is added in Initialize, not in OnEnable.
            DEColorLensObserver.Instance.DeleteSubscriber(this);
        }

        #endregion INITIALIZE

        #region IDESubscriber IMPLEMENTATION

        public void ReceiveMessage(DEColorLensEvent colorLensEvent) {
            // The glitch flag is read from persistence on every lens event rather than cached.
            bool hasGlitchedTable = Progress.SaveData.NextRoomsPersistenceRepository.Instance.GetUnderConstructionHasDoorGlitched();

            // Other tables, and the third table before the glitch, ignore every lens event.
            if (!isThirdTable || !hasGlitchedTable) {
                return;
            }

            // Only filter updates change the layer; other lens event types are ignored.
            if (colorLensEvent.ColorLensEventType != ColorLensEventType.UpdatedFilter) {
                return;
            }

            // Mapping: Red or None gives "3DObject", Blue gives "ExcludeBlueMask", Yellow gives
            // "ExcludeYellowMask". Any other filter value leaves the layer unchanged.
            ColorLensFilter filterRemoved = colorLensEvent.FilterColor;

            if (filterRemoved == ColorLensFilter.Red || filterRemoved == ColorLensFilter.None) {
                thirdTableWithoutFilterAfterGlitching.layer = LayerMask.NameToLayer("3DObject");
            }
            else if (colorLensEvent.FilterColor == ColorLensFilter.Blue) {
                thirdTableWithoutFilterAfterGlitching.layer = LayerMask.NameToLayer("ExcludeBlueMask");
            }
            else if (colorLensEvent.FilterColor == ColorLensFilter.Yellow) {
                thirdTableWithoutFilterAfterGlitching.layer = LayerMask.NameToLayer("ExcludeYellowMask");
            }
        }
        #endregion IDESubscriber IMPLEMENTATION

        #region OVERRIDE INTERACTABLE BASE CLASS
        public override void Initialize() {
            base.Initialize();
            bool hasDoorGlitched = Progress.SaveData.NextRoomsPersistenceRepository.Instance.GetUnderConstructionHasDoorGlitched();

            if (isThirdTable) {
                if (hasDoorGlitched) {
                    // Restores the glitched models on load once the glitch has been saved.
                    GlitchTable();
                }
                else {
                    SetThirdTableToInitialState();
                }
            }
            // Every table subscribes, including those that are not the third table, although
            // ReceiveMessage returns early for them.
            DEColorLensObserver.Instance.AddSubscriber(this, false);
        }
        #endregion OVERRIDE INTERACTABLE BASE CLASS

        #region INITIALIZE DIALOGUE ACTIONS
        private void BindDialogueActions() {
            DENextRoomsDialogue leaveDialogue = InteractableDialogues.GetDialogueById("Leave");
            dialogueActions.Add(leaveDialogue, DismissInteractable);
        }
        #endregion INITIALIZE DIALOGUE ACTIONS

        #region INTERACTION METHODS

        public override void InteractAction() {
            base.InteractAction();
            // Uses the same persisted flag as Initialize, so the dialogue matches the models on
            // screen.
            if (isThirdTable && Progress.SaveData.NextRoomsPersistenceRepository.Instance.GetUnderConstructionHasDoorGlitched()) {
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(roomTableGlitchedDialogueId), dialogueActions);
            }
            else { DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(roomTableDialogueId), dialogueActions); }
        }

        #endregion INTERACTION METHODS

        #region CHANGING TABLE MODELS

        /// <summary>
        /// Public, so it can be called from outside as well as from Initialize. It does nothing
        /// unless isThirdTable is set.
        /// </summary>
        public void GlitchTable() {
            if (!isThirdTable) {
                return;
            }

            // Swaps the original model for the post-glitch model and shows both filter models.
            thirdTableWithoutFilter.SetActive(false);
            thirdTableWithoutFilterAfterGlitching.SetActive(true);
            thirdTableBlueFilter.SetActive(true);
            thirdTableYellowFilter.SetActive(true);
        }

        private void SetThirdTableToInitialState() {
            if (!isThirdTable) {
                return;
            }

            // Exact inverse of GlitchTable: filter models and the post-glitch model hidden,
            // original model shown.
            thirdTableBlueFilter.SetActive(false);
            thirdTableYellowFilter.SetActive(false);
            thirdTableWithoutFilter.SetActive(true);
            thirdTableWithoutFilterAfterGlitching.SetActive(false);
        }

        #endregion CHANGING TABLE MODELS
    }
}
