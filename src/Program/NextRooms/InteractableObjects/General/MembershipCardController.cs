/*
 * Shows the membership card dialogue for one roomie, chosen by a serialized owner. Until the
 * BrokenCircuitsA puzzle is cleared, the lights-off dialogue is shown instead. Each dialogue has
 * only a Leave action.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Event.NextRooms;
using Models.NextRooms;
using Program.NextRooms.Player;
using Program.NextRooms.Roomies;
using UnityEngine;

namespace Program.NextRooms.InteractableObjects.General
{
    public class MembershipCardController : NextRoomsInteractable
    {
        /// <summary>
        /// Decides which entry of membershipCardDialogues is used. Only CJ and Kamarena have
        /// entries.
        /// </summary>
        [SerializeField] private DERoomie membershipCardOwner = DERoomie.CJ;
        [SerializeField] private string lightsOffDialogueId = "MembershipCard_LightsOff";

        /// <summary>
        /// An owner without an entry here gets no dialogue; InteractAction logs an error instead.
        /// </summary>
        private Dictionary<DERoomie, string> membershipCardDialogues = new()
        {
            { DERoomie.CJ, "CJMembership_InitialDialogue" },
            { DERoomie.Kamarena, "KamarenaMembership_InitialDialogue" }
        };
        
        private readonly Dictionary<DENextRoomsDialogue, System.Action> dialogueActions = new();
        
        protected override NextRoomsInteractableType InteractableType
        {
            get => NextRoomsInteractableType.Directional;
        }

        protected override NextRoomsInteractableAnimationType InteractableAnimationType
        {
            get => NextRoomsInteractableAnimationType.NoAnimation;
        }

        protected override string InteractableID
        {
            get => "XMax_membershipCard";
        }
        
        private void Start()
        {
            BindDialogueActions();
        }
        
        /// <summary>
        /// Runs once from Start. A second call would throw on the duplicate Leave key.
        /// </summary>
        private void BindDialogueActions()
        {
            var leaveDialogue = InteractableDialogues.GetDialogueById("Leave");
            dialogueActions.Add(leaveDialogue, DismissInteractable);
        }
        
        public override void InteractAction()
        {
            base.InteractAction();
            
            // The puzzle gate is checked before the owner lookup, so the lights-off dialogue
            // appears even for an owner with no entry.
            if (!Progress.SaveDataManager.Instance.IsPuzzleCleared(Progress.Puzzles.DEPuzzleId.BrokenCircuitsA))
            {
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(lightsOffDialogueId), dialogueActions);
                return;
            }

            // base.InteractAction has already run at this point, so an unmapped owner starts an
            // interaction but sends no conversation.
            if (!membershipCardDialogues.TryGetValue(membershipCardOwner, out var membershipCardDialogue))
            {
                Debug.LogError($"No membership card is available for Roomie {membershipCardOwner}");
                return;
            }
            
            DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(membershipCardDialogue), dialogueActions);
        }
    }
}
