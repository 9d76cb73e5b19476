/*
 * Runs a speaker prop that, when chosen from its dialogue, pauses the mall background music and
 * plays a music event with note particles until the event stops. The Interact dialogue option
 * starts playback; while it plays, a different dialogue is offered. FMOD reports the stop through
 * a callback, which only raises a volatile flag; Update picks the flag up on the next frame and
 * restores state there. Disabling the object or minimizing the window stops the event early.
 * Initialize must run before any playback, because it looks up the window controller that the
 * music methods use.
 */
using System;
using System.Collections.Generic;
using AOT;
using Audio;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Event.NextRooms;
using FMOD.Studio;
using Models;
using Models.NextRooms;
using Program.Mall;
using Program.NextRooms.Player;
using Program.NextRooms.Roomies;
using StringConstants;
using UnityEngine;
using Utils;
using Windows;

namespace Program.NextRooms.InteractableObjects.Femur
{
    public class FemurSpeakerController : NextRoomsInteractable
    {
        [SerializeField] private ParticleSystem noteParticles;
        
        /// <summary> Specific Dialogues </summary>
        [SerializeField] private string initialDialogueId = "FemurSpeaker_InitialDialogue";
        [SerializeField] private string musicPlayingDialogueId = "FemurSpeaker_AlreadyPlayingMusic";
        
        private bool isCDSpeakerPlaying;
        /// <summary>
        /// Maps each dialogue option to the action it triggers. It is filled once in Start and
        /// passed with every conversation event.
        /// </summary>
        private readonly Dictionary<DENextRoomsDialogue, Action> dialogueActions = new();
        private NextRoomWindowController nextRoomsController;
        
        protected override NextRoomsInteractableType InteractableType
        {
            get => NextRoomsInteractableType.Directional;
        }
        
        protected override NextRoomsInteractableAnimationType InteractableAnimationType
        {
            get => NextRoomsInteractableAnimationType.Interact;
        }
        
        protected override string InteractableID
        {
            get => "XFemur_Speaker";
        }
        
        private EventInstance cdPlayerEventInstance;
        /// <summary>
        /// Written by the FMOD callback and read and cleared in Update. It is volatile so the write
        /// made in the callback is seen by the frame loop.
        /// </summary>
        private volatile bool cdPlayerStoppedSignal;
        
        private void Start()
        {
            BindDialogueActions();
        }
        
        /// <summary>
        /// Consumes at most one stop signal per frame. Clearing the flag before handling it means a
        /// second STOPPED callback that arrives afterwards is handled on a later frame.
        /// </summary>
        private void Update()
        {
            if (!cdPlayerStoppedSignal)
                return;

            cdPlayerStoppedSignal = false;
            HandleCDPlayerStopped();
        }

        /// <summary>
        /// Undoes everything PlayCDSpeaker set up. It runs after a natural stop, from OnDisable,
        /// and whether or not music was playing.
        /// </summary>
        private void HandleCDPlayerStopped()
        {
            nextRoomsController.isPlayingInteractableOverrideTrack = false;
            isCDSpeakerPlaying = false;
            noteParticles.Stop();
            // Background music is resumed only while the window controller exists and is active
            // and enabled.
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
            
            // Caches the mall window's controller, which PlayCDSpeaker and HandleCDPlayerStopped
            // both rely on.
            var nextRoomsWindow = DEWindowManager.Instance.GetWindow(DESoftwareType.Mall);
            nextRoomsController = nextRoomsWindow.GetComponent<NextRoomWindowController>();
        }
        
        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so this must run only once. Start gives that.
        /// </summary>
        private void BindDialogueActions()
        {
            DENextRoomsDialogue playDialogue = InteractableDialogues.GetDialogueById("Interact");
            dialogueActions.Add(playDialogue, PlayCDSpeaker);

            DENextRoomsDialogue leaveDialogue = InteractableDialogues.GetDialogueById("Leave");
            dialogueActions.Add(leaveDialogue, DismissInteractable);
        }

        /// <summary>
        /// Marks the override track and pauses the background music before starting the event, then
        /// closes the interaction right away while the music keeps playing.
        /// </summary>
        private void PlayCDSpeaker()
        {
            nextRoomsController.isPlayingInteractableOverrideTrack = true;
            noteParticles.Play();
            nextRoomsController.PauseBackgroundMusic();
            isCDSpeakerPlaying = true;
            // The returned instance is kept so OnDisable and OnNextRoomsMinimized can stop this
            // exact event. The callback reports when it ends.
            cdPlayerEventInstance = AudioController.Instance.PlayOneShotEventWithCallback(FMODEvents.Instance.nr_femurCDPlayerMusic, FemurCDPlayerCallback);
            DismissInteractable();
        }

        /// <summary>
        /// The event is stopped only if it is still marked as playing. State is then reset at once
        /// rather than waiting for the STOPPED signal in Update, which no longer runs once the
        /// object is disabled.
        /// </summary>
        private void OnDisable()
        {
            if (isCDSpeakerPlaying)
            {
                AudioController.Instance.StopOneShotEvent(cdPlayerEventInstance);
            }
            HandleCDPlayerStopped();
        }

        /// <summary>
        /// Stops the music but leaves the state reset to the STOPPED callback and the next Update.
        /// </summary>
        public override void OnNextRoomsMinimized()
        {
            if (isCDSpeakerPlaying)
            {
                AudioController.Instance.StopOneShotEvent(cdPlayerEventInstance);
            }
            
            DismissInteractable();
        }

        /// <summary>
        /// Every callback type other than STOPPED is ignored, and OK is returned in all cases.
        /// </summary>
        [MonoPInvokeCallback(typeof(EVENT_CALLBACK))]
        private FMOD.RESULT FemurCDPlayerCallback(EVENT_CALLBACK_TYPE type, IntPtr instancePtr, IntPtr parameterPtr)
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
            
            // While music plays, the already-playing dialogue is shown instead of the initial one.
            // Both use the same action map.
            if (isCDSpeakerPlaying)
            {
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(musicPlayingDialogueId), dialogueActions);
                return;
            }
            
            DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(initialDialogueId), dialogueActions);
            return;
        }
    }
}
