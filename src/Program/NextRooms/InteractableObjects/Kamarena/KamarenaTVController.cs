/*
 * Makes the Kamarena TV interactable. Interacting sends its initial dialogue, and the only bound
 * option, Leave, dismisses the interaction. It also takes part in the audio emitter lifecycle:
 * InitializeEmmiter does nothing and DestroyEmmiter stops tvAudioEventInstance.
 */
using System;
using Cysharp.Threading.Tasks;
using Program.NextRooms.Player;
using UnityEngine;
using System.Collections.Generic;
using Audio;
using Event.NextRooms;
using Models.NextRooms;
using Progress.SaveData;
using Utils;
using DG.Tweening;
using Files;
using Program.NextRooms.Roomies;
using Progress;
using Program.Mall;
using Program.NextRooms.Cutscene;
using TMPro;
using Progress.Puzzles;
using FMODUnity;
using FMOD.Studio;

namespace Program.NextRooms.InteractableObjects.Kamarena
{
    public class KamarenaTVController : NextRoomsInteractable, INextRoomsAudioEmmiter
    {
        [SerializeField] private string initialDialogueId = "KamarenaTV_InitialDialogue";

        /// <summary>
        /// Filled in Start and sent with the conversation, so choosing Leave calls
        /// DismissInteractable.
        /// </summary>
        private Dictionary<DENextRoomsDialogue, System.Action> dialogueActions = new Dictionary<DENextRoomsDialogue, System.Action>();
        private FMOD.Studio.EventInstance tvAudioEventInstance;
        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Directional;
        protected override NextRoomsInteractableAnimationType InteractableAnimationType => NextRoomsInteractableAnimationType.NoAnimation;
        protected override string InteractableID => "XKamarena_TV";

        void Start()
        {
            BindDialogueActions();
        }
        private void BindDialogueActions()
        {
            DENextRoomsDialogue leave = InteractableDialogues.GetDialogueById("Leave");
            dialogueActions.Add(leave, DismissInteractable);
        }

        public override void InteractAction()
        {
            base.InteractAction();
            // base.InteractAction runs first, and then the initial dialogue is sent with the bound
            // actions.
            DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(initialDialogueId), dialogueActions);
        }

        #region INextRoomsAudioEmmiter
        public void InitializeEmmiter()
        {
        }

        public void DestroyEmmiter()
        {
            AudioController.Instance.StopOneShotEvent(tvAudioEventInstance);
        }
        #endregion

    }
}
