/*
 * Runs a speaker that plays a one-shot FMOD music track while pausing the Mall window's background
 * music and showing note particles. Start binds the "Interact" and "Leave" options to their
 * actions, and InteractAction picks a dialogue depending on whether the track is already playing.
 * When FMOD reports the track stopped, the callback only raises a volatile flag, and Update later
 * restores the particles, the override flag and the background music. Initialize must run before
 * PlayCDSpeaker, because it caches the window controller that both the play and stop paths use.
 */
using System;
using System.Collections.Generic;
using Audio;
using FMOD.Studio;
using FMODUnity;
using Models;
using Program.Mall;
using UnityEngine;
using Windows;
using Event.NextRooms;
using Models.NextRooms;
using Program.NextRooms.Player;

namespace Program.NextRooms.InteractableObjects.Max
{
    public class MaxSpeakerController : NextRoomsInteractable
    {
        [SerializeField] private string initialDialogueId = "MaxSpeaker_InitialDialogue";
        [SerializeField] private string musicPlayingDialogueId = "MaxSpeaker_AlreadyPlayingMusic";
        [SerializeField] private ParticleSystem noteParticles;

        /// <summary>
        /// Maps each dialogue option to the action it runs. It is filled once in Start and passed
        /// with every conversation event, so the option the player chooses calls its action here.
        /// </summary>
        private Dictionary<DENextRoomsDialogue, Action> dialogueActions = new Dictionary<DENextRoomsDialogue, Action>();
        
        private EventInstance speakerAudioEventInstance;
        
        private bool isCDSpeakerPlaying;
        
        private NextRoomWindowController nextRoomsController;
        private EventInstance cdPlayerEventInstance;
        /// <summary>
        /// Set by the FMOD callback and read in Update, so the stop handling and its Unity calls
        /// run from Update rather than inside the callback.
        /// </summary>
        private volatile bool cdPlayerStoppedSignal;

        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Directional;
        protected override NextRoomsInteractableAnimationType InteractableAnimationType => NextRoomsInteractableAnimationType.Interact;
        protected override string InteractableID => "XMax_Speaker";
        private void Start()
        {
            BindDialogueActions();
        }

        private void Update()
        {
            // Clearing the flag before handling means each STOPPED signal is handled once.
            if (!cdPlayerStoppedSignal) return;
            cdPlayerStoppedSignal = false;
            HandleCDPlayerStopped();
        }

        private void HandleCDPlayerStopped()
        {
            nextRoomsController.isPlayingInteractableOverrideTrack = false;
            noteParticles.Stop();
            isCDSpeakerPlaying = false;
            // The Unity object check skips resuming when the Mall window controller is gone or
            // inactive.
            if (nextRoomsController && nextRoomsController.isActiveAndEnabled)
            {
                nextRoomsController.ResumeBackgroundMusic();
            }
        }

        public override void Initialize()
        {
            base.Initialize();
            
            isCDSpeakerPlaying = false;
            noteParticles.Stop();

            // Caches the Mall window's controller; PlayCDSpeaker and HandleCDPlayerStopped both
            // depend on it being set here.
            var window = DEWindowManager.Instance.GetWindow(DESoftwareType.Mall);
            nextRoomsController = window.GetComponent<NextRoomWindowController>();
        }

        private void BindDialogueActions()
        {
            // Dictionary.Add throws if both ids resolve to the same dialogue object, so each
            // option needs its own entry.
            DENextRoomsDialogue interact = InteractableDialogues.GetDialogueById("Interact");
            dialogueActions.Add(interact, PlayCDSpeaker);
            
            DENextRoomsDialogue leave = InteractableDialogues.GetDialogueById("Leave");
            dialogueActions.Add(leave, DismissInteractable);
        }
        
        private void PlayCDSpeaker()
        {
            nextRoomsController.isPlayingInteractableOverrideTrack = true;
            noteParticles.Play();
            isCDSpeakerPlaying = true;
            // Keeps the instance so it can later be stopped and handed to PauseBackgroundMusic;
            // the callback reports when the track ends.
            cdPlayerEventInstance = AudioController.Instance.PlayOneShotEventWithCallback(FMODEvents.Instance.nr_maxCDPlayerMusic, MaxCDPlayerCallback);
            nextRoomsController.PauseBackgroundMusic(cdPlayerEventInstance);
            
            // The conversation closes right away while the music keeps playing.
            DismissInteractable();
        }

        private void OnDisable()
        {
            if (isCDSpeakerPlaying)
            {
                AudioController.Instance.StopOneShotEvent(cdPlayerEventInstance);
            }
            // Handled directly here because Update does not run while the component is disabled.
            HandleCDPlayerStopped();
        }

        public override void OnNextRoomsMinimized()
        {
            // Only stops the track; restoring the particles and the background music is left to
            // the STOPPED signal path.
            if (isCDSpeakerPlaying)
            {
                AudioController.Instance.StopOneShotEvent(cdPlayerEventInstance);
            }

            DismissInteractable();
        }

        /// <summary>
        /// The attribute lets this method be passed to native FMOD code under AOT compilation.
        /// Every callback type returns OK, and only STOPPED raises the signal.
        /// </summary>
        [AOT.MonoPInvokeCallback(typeof(EVENT_CALLBACK))]
        private FMOD.RESULT MaxCDPlayerCallback(EVENT_CALLBACK_TYPE type, IntPtr instancePtr, IntPtr parameterPtr)
        {
            if (type == EVENT_CALLBACK_TYPE.STOPPED)
            {
                cdPlayerStoppedSignal = true;
            }

            return FMOD.RESULT.OK;
        }
       
        public override void InteractAction()
        {
            base.InteractAction();

            // Both dialogues share the same action map, so the options behave the same whichever
            // opening line is shown.
            if (isCDSpeakerPlaying)
            {
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(musicPlayingDialogueId), dialogueActions);
            }
            else
            {
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(initialDialogueId), dialogueActions);
            }
        }
    }
}
