/*
 * Runs a full-screen sequence, one step at a time. PlaySequence turns off global input, hooks the
 * pause action and localizes the prompt strings. It then awaits each step that is not skipped, and
 * afterwards runs the post-sequence actions, turns off the screen saver and turns input back on.
 * Cutscene steps wait for a cutscene-end message that arrives through ReceiveMessage. Interactive
 * steps set what the player may do, may switch the camera and run a binder command named after the
 * step, then wait for a trigger volume, a matching NotifyInteraction call or a timer. Flags set by
 * callbacks and polled with UniTask.WaitUntil link each step to its completion, and OnEnable must
 * run before PlaySequence because it captures the controls object.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Cutscene;
using DEInput;
using Event;
using Event.FullScreenSequence;
using OS.FullScreenSequence.Cutscene;
using OS.FullScreenSequence.UI;
using OS.ScreenSaver;
using Program.Mall;
using Program.Mall.UI;
using Program.NextRooms.CameraZones;
using Program.NextRooms.Player;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.InputSystem;

namespace OS.FullScreenSequence.Main
{
    public class FullScreenSequenceManager : SerializedMonoBehaviour, IMallUIListener,
                                             IDESubscriber<DEFFSCutsceneEvent>
    {
        #region Components

        [SerializeField] private PlayerMovementController    playerMovementController;
        [SerializeField] private PlayerInteractionController interactionController;

        [SerializeField] private ScreenSaverController screenSaverController;

        [SerializeField] private FSSCutsceneController cutsceneController;

        /// <summary>
        /// Keys are the trigger ids that steps name in triggerVolumeId; the lookup is an exact
        /// string match, and Odin serialization lets the dictionary be edited in the inspector.
        /// </summary>
        [OdinSerialize]
        private Dictionary<string, SequenceTrigger> triggerRegistry;

        [SerializeField]
        private FullScreenSequenceBinder                               sequenceBinder;
        [SerializeField] private NextRoomPressToInteractController     pressToInteractUI;
        [SerializeField] private GameObject                            letterBoxUI;
        [SerializeField] private GameObject                            pauseUI;
        [SerializeField] private Desktop.VirtualMouseController        virtualMouseController;
        [SerializeField] private DEScreenSaver                         screensaverType;
        /// <summary>
        /// While true, AdvanceCutscene ignores the advance input entirely.
        /// </summary>
        public                   bool                                  isCutscenePauseMenuVisible;
        /// <summary>
        /// Cleared before each cutscene plays and set by ReceiveMessage on a cutscene-end event;
        /// PlayCutsceneStep polls it to know when to continue.
        /// </summary>
        private                  bool                                  isCutsceneComplete;
        [SerializeField]
        private bool showDebugLogs = true;
        #endregion

        #region Instances

        private PlayerControls fullScreenSequenceControls;

        /// <summary>
        /// Holds the tag of the current Interaction step; it is not cleared when the step ends, so
        /// a later matching NotifyInteraction still sets the flag, and the next wait resets that
        /// flag.
        /// </summary>
        private string currentInteractionTargetTag;
        private bool   hasInteractedWithTarget;
        private int    currentStepIndex = -1;

        // fss -> full screen sequence
        private static FullScreenSequenceBinder fssBinder;
        /// <summary>
        /// Read only by TogglePauseMenu to decide whether to open or close the pause UI; the step
        /// loop does not check it.
        /// </summary>
        private bool                            isSequencePaused;
        private SequenceData                    currentSequence;
        /// <summary>
        /// Records whether the last step allowed movement, so Pause/ResumePlayerControllable only
        /// switch movement when it was granted.
        /// </summary>
        private bool                            isPlayerControllable;

        #endregion

        #region Monobehaviour

        private void Awake()
        {
            // Static copy so ExecuteBinderCommand can reach the binder without an instance; if
            // several managers wake, the last Awake wins.
            fssBinder        = sequenceBinder;
            isSequencePaused = false;
        }

        private void OnEnable()
        {
            // Subscribing here is what delivers the cutscene-end messages that let
            // PlayCutsceneStep finish.
            DEFFSCutsceneObserver.Instance.AddSubscriber(this);
            interactionController.MallUIListener       = this;
            interactionController.playerMovementController = playerMovementController;
            
            // Without an InputController the controls field stays unset, so the pause and advance
            // handlers cannot be attached later.
            if (!InputController.Instance)
            {
                Debug.LogError("NO INPUT CONTROLLER INSTANCE FOUND");
                return;
            }

            fullScreenSequenceControls = InputController.Instance.PlayerControls;
        }


        private void OnDisable()
        {
            interactionController.MallUIListener       = null;
            interactionController.playerMovementController = null;
            DEFFSCutsceneObserver.Instance?.DeleteSubscriber(this);
            // Removes the pause handler that PlaySequence attached.
            fullScreenSequenceControls.FullScreenSequence.ShowPauseMenu.performed -= TogglePauseMenu;
            
        }

        #endregion

        #region Sequence Life Cycle

        public SequenceData GetCurrentSequence() => currentSequence;

        public async UniTask PlaySequence(SequenceData sequence)
        {

            // Input stays non-interactable for the whole sequence and is turned back on only after
            // every step and the post-sequence actions finish.
            InputController.Instance.SetInputInteractable(false);
            currentSequence = sequence;
            // Removing before adding keeps the handler registered once when sequences are played
            // again; removing a handler that was never added does nothing.
            fullScreenSequenceControls.FullScreenSequence.ShowPauseMenu.performed -= TogglePauseMenu;
            fullScreenSequenceControls.FullScreenSequence.ShowPauseMenu.performed += TogglePauseMenu;
            // ensure ui strings are localized
            await pressToInteractUI.LocalizeStrings();
            
            foreach (var step in sequence.steps)
            {
                // Skipped steps leave player control, camera and UI exactly as the previous step
                // left them.
                if( step.debugSkip )
                    continue;
                
                switch (step.stepType)
                {
                    case SequenceStepType.Cutscene:
                        await PlayCutsceneStep(step);
                        break;
                    case SequenceStepType.Interactive:
                        await PlayInteractiveStep(step);
                        break;
                    default:
                        Debug.LogError($"{step.stepType} is not a valid Sequence Step Type");
                        // Throwing ends PlaySequence, so the post-sequence actions and the input
                        // restore below do not run.
                        throw new System.ArgumentOutOfRangeException();
                }
            }

            await sequence.postSequenceSteps.RunActionsAsUniTask();
            ControlPanelController.Instance.DeActivateScreenSaver(screenSaverController, screensaverType);


            InputController.Instance.SetInputInteractable(true);
        }

        /// <summary>
        /// Button method to return to the game
        /// </summary>
        public void HidePauseMenu()
        {
            // TogglePauseMenu never reads its argument, so a default context works. Called while
            // unpaused, this opens the menu rather than hiding it.
            TogglePauseMenu(new InputAction.CallbackContext());
        }

        private void TogglePauseMenu(InputAction.CallbackContext callbackContext)
        {
            if (isSequencePaused)
            {
                isSequencePaused = false;
                pauseUI.SetActive(false);
                InputController.Instance.ResetVirtualCursor();
            }
            else
            {
                isSequencePaused = true;
                pauseUI.SetActive(true);
                InputController.Instance.UpdateVirtualCursorInScene(virtualMouseController);
            }
        }

        #endregion

        #region Sequence Steps

        private async UniTask PlayCutsceneStep(SequenceStep step)
        {
            // Movement and interaction are locked before the id check, so a step with no cutscene
            // still leaves the player locked until the next interactive step.
            SetPlayerControllable(false, false);

            if (step.cutsceneId == DEFSSCutscene.None)
            {
                Debug.LogWarning($"[FullScreenSequenceManager] Step '{step.stepName}' has no cutscene assigned!");
                return;
            }

            // Reset before playing so that a true left over from an earlier cutscene does not end
            // this wait at once.
            isCutsceneComplete = false;
            fullScreenSequenceControls.FullScreenSequence.AdvanceCutscene.performed += AdvanceCutscene;

            // The letterbox is shown unless the sequence sets disableUI.
            letterBoxUI.SetActive(!currentSequence.disableUI);
            cutsceneController.PlayCutscene(step.cutsceneId);

            // Wait for cutscene to complete
            await UniTask.WaitUntil(() => isCutsceneComplete);


            fullScreenSequenceControls.FullScreenSequence.AdvanceCutscene.performed -= AdvanceCutscene;
            letterBoxUI.SetActive(false);

            LogDebug($"Cutscene {step.cutsceneId} completed");
        }

        private void AdvanceCutscene(InputAction.CallbackContext obj)
        {
            if (isCutscenePauseMenuVisible)
                return;

            // Acts only while a cutscene is paused: a first press while text is typing finishes
            // the text, and the next press resumes playback and skips the current clip.
            if (cutsceneController.IsCutscenePlaying() &&
                cutsceneController.GetCutsceneState() == DECutsceneState.Paused)
            {
                if (FSSFloatingTextManager.Instance.IsTextTyping())
                {
                    FSSFloatingTextManager.Instance.SkipActiveTypewriter();
                }
                else
                {
                    cutsceneController.ResumeAndSkipCurrentClip();
                }
            }
        }

        private async UniTask WaitForTrigger(SequenceStep step)
        {
            var trigger = GetTriggerById(step.triggerVolumeId);

            // A missing trigger makes the step complete at once instead of blocking the sequence.
            if (!trigger)
            {
                Debug.LogError($"[FullScreenSequenceManager] Step '{step.stepName}' trigger not found: {step.triggerVolumeId}");
                return;
            }

            // Cleared first so that a volume entered earlier, including during the step's binder
            // command, does not complete the step immediately.
            trigger.ResetTrigger();
            LogDebug($"Waiting for trigger: {step.triggerVolumeId}");
            await UniTask.WaitUntil(() => trigger.IsTriggered);
            LogDebug($"Trigger completed: {step.triggerVolumeId}");
        }

        private SequenceTrigger GetTriggerById(string triggerId)
        {
            if (string.IsNullOrEmpty(triggerId))
            {
                Debug.LogError("[FullScreenSequenceManager] Trigger ID is null or empty!");
                return null;
            }

            if( triggerRegistry.TryGetValue(triggerId, out var trigger) )
                return trigger;

            // Lists every registered key to help match a misspelled id.
            Debug.LogError($"[FullScreenSequenceManager] Trigger not found: {triggerId}. Available: {string.Join(", ", triggerRegistry.Keys)}");

            return null;
        }

        private async UniTask WaitForTimer(SequenceStep step)
        {
            LogDebug($"Waiting for {step.waitTime} seconds");
            // waitTime is in seconds, so a value of 2.5 gives a 2500 ms delay, and 0 completes on
            // the next frame.
            await UniTask.Delay(System.TimeSpan.FromSeconds(step.waitTime));
            LogDebug("Timer completed");
        }

        private async UniTask WaitForInteraction(SequenceStep step)
        {
            if (string.IsNullOrEmpty(step.interactionTargetTag))
            {
                Debug.LogError($"[FullScreenSequenceManager] Step '{step.stepName}' has no interaction target tag!");
                return;
            }

            // The flag is reset before the tag is set, so only a NotifyInteraction call after this
            // point with exactly this tag can complete the step.
            hasInteractedWithTarget     = false;
            currentInteractionTargetTag = step.interactionTargetTag;
            
            LogDebug($"Waiting for interaction with tag: {step.interactionTargetTag}");
            await UniTask.WaitUntil(() => hasInteractedWithTarget);
        }

        /// <summary>
        /// Called from outside; ids that differ from the current target tag are ignored.
        /// </summary>
        public void NotifyInteraction(string interactionId)
        {
            if (interactionId == currentInteractionTargetTag)
            {
                hasInteractedWithTarget = true;
            }
        }

        private async UniTask PlayInteractiveStep(SequenceStep step)
        {
            // The step's own flags decide movement and interaction, undoing the lock applied by
            // any earlier cutscene step.
            SetPlayerControllable(step.allowPlayerMovement, step.allowPlayerInteraction);
            
            if (!step.cameraId.IsNullOrWhitespace())
            {
                CameraZoneManager.Instance.SwitchActiveCamera(step.cameraId);
                LogDebug($"Activated camera: {step.cameraId}");
            }

            // The binder command runs to completion before the completion condition is armed.
            await sequenceBinder.RunBinding(step.stepName);

            switch (step.completionType)
            {
                case InteractiveCompletionType.Trigger:
                    await WaitForTrigger(step);
                    break;
                case InteractiveCompletionType.Interaction:
                    await WaitForInteraction(step);
                    break;
                case InteractiveCompletionType.Timer:
                    await WaitForTimer(step);
                    break;
                default:
                    // Unlike an unknown step type, an unknown completion type only logs, and the
                    // step ends at once.
                    Debug.LogError($"[FullScreenSequenceManager] Unknown completion type: {step.completionType}");
                    break;
            }
        }

        /// <summary>
        /// Fire-and-forget: the caller does not wait for the binding, and it uses the binder stored
        /// in Awake.
        /// </summary>
        public static void ExecuteBinderCommand(string commandName) => fssBinder.RunBinding(commandName).Forget();

        #endregion

        #region Player Control Methods (called from Binder via Unity Events)

        public void SetPlayerPosition(Transform newTransform)
        {
            playerMovementController.TeleportTo(newTransform);
        }

        /// <summary>
        /// Movement and interaction are switched separately; only the movement choice is remembered
        /// in isPlayerControllable.
        /// </summary>
        private void SetPlayerControllable(bool allowMovement, bool allowInteraction)
        {
            if (allowMovement)
            {
                playerMovementController.EnablePlayerManualMovement();
                isPlayerControllable = true;
            }
            else
            {
                playerMovementController.DisablePlayerManualMovement();
                isPlayerControllable = false;
            }

            if (allowInteraction)
                interactionController.ActivateCheckForInteractions();
            else
                interactionController.DeactivateCheckForInteractions();

            LogDebug($"Player state - Movement: {allowMovement}, Interaction: {allowInteraction}");
        }

        /// <summary>
        /// Leaves isPlayerControllable unchanged, so ResumePlayerControllable can later restore
        /// movement.
        /// </summary>
        public void PausePlayerControllable()
        {
            if (isPlayerControllable)
            {
                playerMovementController.DisablePlayerManualMovement();
            }
        }

        public void ResumePlayerControllable()
        {
            if (isPlayerControllable)
            {
                playerMovementController.EnablePlayerManualMovement();
            }
        }

        #endregion

        #region DI Event Handling

        public void ReceiveMessage(DEFFSCutsceneEvent cutsceneEvent)
        {
            // Other event types are ignored, and the cutscene id is not checked, so any cutscene
            // end finishes the current cutscene wait.
            if (cutsceneEvent.CutsceneEventType == FFSCutsceneEventType.CutsceneEnd)
            {
                isCutsceneComplete = true;
                LogDebug($"Received cutscene finished event for: {cutsceneEvent.Cutscene}");
            }
        }

        #endregion

        #region Debug

        private void LogDebug(string message)
        {
            // Warnings and errors in this class go through Debug directly and are not affected by
            // this switch.
            if (showDebugLogs)
            {
                Debug.Log($"[FullScreenSequenceManager] {message}");
            }
        }

        #endregion

        #region IMallUIListener

        public void EnableInteractionUI() => pressToInteractUI.gameObject.SetActive(true);

        /// <summary>
        /// Disable and Dismiss both just hide the prompt.
        /// </summary>
        public void DisableInteractionUI() => pressToInteractUI.gameObject.SetActive(false);

        public void DismissInteractionUI() => pressToInteractUI.gameObject.SetActive(false);

        /// <summary>
        /// These debug movement callbacks do nothing here.
        /// </summary>
        public void UpdateDebugMovementX(float x) { }

        public void UpdateDebugMovementZ(float x) { }
        #endregion
    }
}
