/*
 * Drives the mascot's speech bubble. Public Initialize methods build a DEPizarroSpeechInstance,
 * and StartDialogue shows it through a typewriter whose speed and per-character sound depend on
 * the dialogue's mode. EndDialogue then attaches a reply bubble whose buttons either close the
 * bubble or request follow-up dialogue. The fields currentPizarroSpeechInstance,
 * currentSpeechBubble and dialogueInProgress tie these steps together, so a click while text is
 * still typing skips the typewriter and goes straight to EndDialogue. Poses are Animator bools
 * that are cleared before each change, and theme and debug-animation events arrive through the DE
 * observer subscriptions.
 */
using System;
using Audio;
using Cutscene;
using DEInput;
using Desktop;
using DG.Tweening;
using Event;
using FMODUnity;
using Models;
using Newtonsoft.Json;
using OS;
using OS.Daemon;
using SODefinitions.Themes;
using StringConstants;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Febucci.UI;
using Febucci.UI.Core.Parsing;
using Program.Pizarro;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

namespace Program
{
    /// <summary>
    /// Implements both IDESubscriber interfaces, so one instance receives theme events and Pizarro
    /// events through two ReceiveMessage overloads.
    /// </summary>
    public class PizarroController : MonoBehaviour, IThemeable, IDESubscriber<DEThemeEvent>, IDESubscriber<DEPizarroEvent>
    {
        /// <summary>
        /// Length of a whole pop animation, split evenly between its two tweens; for example 0.1
        /// gives 0.05 seconds to grow and 0.05 seconds to settle.
        /// </summary>
        [SerializeField] private float animationDuration = 0.1f;
        [SerializeField] private DG.Tweening.Ease animationEaseCurve = DG.Tweening.Ease.InOutQuad;
        /// <summary>
        /// Peak scale of every pop. Bubbles grow to this value, then tween back to 1 when opening
        /// or down to 0.8 when closing.
        /// </summary>
        [SerializeField] private float animationMaxScale = 1.1f;

       

        /// <summary>
        /// Made non-interactable by StartDialogue and enabled again by ResetPizarroBehavior when
        /// the dialogue ends.
        /// </summary>
        [SerializeField] private Button windowCloseButton;

        [SerializeField] private Animator pizarroAnim;
        /// <summary>
        /// Instantiated under this transform by StartDialogue, which reads a TypewriterByCharacter
        /// and a TMP_Text from its children, so the prefab must contain both.
        /// </summary>
        [SerializeField] private GameObject speechBubblePrefab;
        /// <summary>
        /// Instantiated as a child of the current speech bubble, so destroying the bubble removes
        /// the reply as well; the prefab must carry a ReplySpeechBubbleController.
        /// </summary>
        [SerializeField] private GameObject replySpeechBubblePrefab;
        [SerializeField] private Image pizarroSprite;
        [SerializeField] private Image pizarroWellLowerBorder;
        [SerializeField] private Button pizarroButton;

        /// <summary>
        /// The dialogue being shown, replaced by every Initialize call. EndDialogue, the click
        /// handlers and the reply callbacks all read it, so they act on whichever dialogue is
        /// current when they run.
        /// </summary>
        private DEPizarroSpeechInstance currentPizarroSpeechInstance;

        /// <summary>
        /// Only one bubble is kept at a time: StartDialogue destroys the previous one before
        /// creating the next, and CloseSpeechBubble destroys it after its shrink tween.
        /// </summary>
        private GameObject currentSpeechBubble;

        private ReplySpeechBubbleController currentReplySpeechBubble;

        /// <summary>
        /// True from StartDialogue until EndDialogue. While it is set, clicks skip the typewriter
        /// and end the dialogue instead of asking for new content.
        /// </summary>
        private bool dialogueInProgress;

        /// <summary>
        /// Set by the None animation or the None mode, and cleared by ResetPizarroBehavior when a
        /// dialogue ends.
        /// </summary>
        private bool mutePizarroSpeak;

        /// <summary>
        /// Sound played for each typed character. PizarroModeBehavior swaps it, and it keeps its
        /// value across dialogues until another mode changes it.
        /// </summary>
        private EventReference currentPizarroSpeakSFX;
        private EventReference pizarroSpeakCorruptedSFX;

        private EventReference pizarroWholeToneSFX;
        private EventReference pizarroSpeakGlitchSFX;
        private EventReference pizarroSpeakSFX;

        private TaskbarController taskbarController;
        /// <summary>
        /// Fetched again from each new speech bubble in StartDialogue, so it always points at the
        /// latest bubble's typewriter; it is null until the first dialogue starts.
        /// </summary>
        private TypewriterByCharacter typewriterByCharacter;

        /// <summary>
        /// Parameter names are hashed once. Every pose below is an Animator bool that
        /// ResetBackToIdle clears before a new pose is set.
        /// </summary>
        private static readonly int AnimateCorrupted = Animator.StringToHash("corrupted");
        private static readonly int AnimateGlitching = Animator.StringToHash("glitching");
        private static readonly int AnimateGlitchEmotive = Animator.StringToHash("glitch_emotive");
        private static readonly int AnimateIdleGlitched = Animator.StringToHash("idle_glitched");
        private static readonly int AnimateSus = Animator.StringToHash("sus");
        private static readonly int AnimateSassy = Animator.StringToHash("sassy");
        private static readonly int AnimateSurprised = Animator.StringToHash("surprised");
        private static readonly int AnimateWink = Animator.StringToHash("wink");
        private static readonly int AnimateShrug = Animator.StringToHash("shrug");
        private static readonly int AnimateOuch = Animator.StringToHash("ouch");
        private static readonly int AnimateMischevious = Animator.StringToHash("mischevious");
        private static readonly int AnimateMad = Animator.StringToHash("mad");
        private static readonly int AnimateHearts = Animator.StringToHash("hearts");
        private static readonly int AnimateAhem = Animator.StringToHash("ahem");

        /// <summary>
        /// These three values are passed to the typewriter's SetTypewriterSpeed according to the
        /// PizarroSpeechSpeed that the dialogue's mode selects.
        /// </summary>
        [SerializeField] private float slowSpeechSpeed;
        [SerializeField] private float normalSpeechSpeed;
        [SerializeField] private float fastSpeechSpeed;
        /// <summary>
        /// Copied into the typewriter's waitLong and waitMiddle when punctuation pauses are on;
        /// both become 0 when they are off.
        /// </summary>
        [SerializeField] private float longWaitPunctuation;
        [SerializeField] private float shortWaitPunctuation;

        /// <summary>
        /// Raised by the reply buttons with the follow-up dialogue id when that id contains "Tip"
        /// or "TalkToMe". SetPizarroDialogueActions replaces the handlers outright.
        /// </summary>
        public event Action<string> OnSystemTipRequested;
        public event Action<string> OnTalkToMeRequested;

        [SerializeField, TextArea]
        private string pizarroTestDialog;

        [SerializeField, TextArea] private string firstOptionButtonText;
        [SerializeField, TextArea] private string secondOptionButtonText;
        /// <summary>
        /// Chooses PlayInterruptableEvent instead of PlayOneShot for each typed character.
        /// </summary>
        [SerializeField] private bool interruptOnCharacterSound;
        [SerializeField] private bool stopImmediate;
        /// <summary>
        /// Animation that NamedButton uses together with the test dialog fields.
        /// </summary>
        [SerializeField] private DEPizarroAnimation pizarroAnimation;

        /// <summary>
        /// Caches dependencies and sounds. A scene object named Taskbar with a TaskbarController,
        /// and an FMODEvents instance, must both exist when Awake runs.
        /// </summary>
        private void Awake()
        {
            taskbarController = GameObject.Find("Taskbar").GetComponent<TaskbarController>();

            pizarroSpeakSFX = FMODEvents.Instance.pizarroSpeak;
            pizarroSpeakCorruptedSFX = FMODEvents.Instance.pizarroSpeakCorrupted;
            pizarroSpeakGlitchSFX = FMODEvents.Instance.pizarroSpeakGlitch;
            pizarroWholeToneSFX = FMODEvents.Instance.pizarroSpeakWholeTone;

            // CurrentPizarroSpeakSFX is meant to hold the current sound to be played for the current character.
            currentPizarroSpeakSFX = pizarroSpeakSFX;

            // Set listener in this code, because OnClick() triggers don't have fields to add ReplySpeechBubbleController
            pizarroButton.onClick.AddListener(TriggerPizarro);
        }

        /// <summary>
        /// Registers with the Pizarro observer whenever the object is enabled; the matching removal
        /// happens in OnDestroy, not in OnDisable.
        /// </summary>
        private void OnEnable()
        {
            DEPizarroObserver.Instance.AddSubscriber(this);
        }

        private void OnDestroy()
        {
            DEPizarroObserver.Instance.DeleteSubscriber(this);
        }

        /// <summary>
        /// Click handler for the lightbulb button. It always reports the click first, then takes
        /// one of three paths: finish the current dialogue, send the control panel's override
        /// dialogue as a debug event, or request whichever message is available.
        /// </summary>
        private void TriggerPizarro()
        {
            // Tell our pizarro event tracking system that we clicked on Pizarro
            DEOSEvent.Sender.SendClickedOnPizarroLightbulbEvent();
            // Skipping reveals the whole text at once. EndDialogue is called directly, so the
            // reply bubble appears without waiting for the typewriter to finish.
            if (dialogueInProgress)
            {
                typewriterByCharacter.SkipTypewriter();
                EndDialogue(currentPizarroSpeechInstance);
            }
            else if (ControlPanelController.Instance.GetOverridePizarroDialogue())
            {
                // if true, pizarro will show the custom override
                var debugJson = ControlPanelController.Instance.GetCustomPizarroDialogue();

                // and additionally if the animation is also overriden, grab both values and update

                var pizarroDebugAnimation = ControlPanelController.Instance.GetCustomPizarroAnimation();
                // Override path: the JSON and animation configured in the control panel are sent
                // as a debug message event instead of the normal message request.
                DEPizarroEvent.Sender.SendDebugMessageEvent(debugJson, pizarroDebugAnimation);
            }
            else
            {
                // Bust him out with a "Simple" animation only
                DEPizarroEvent.Sender.SendTriggerAvailablePizarroMessage();
            }
        }

        /// <summary>
        /// Removes the onMessage listener from the latest typewriter only.
        /// </summary>
        private void OnDisable()
        {
            if (typewriterByCharacter != null)
            {
                typewriterByCharacter.onMessage.RemoveListener(OnTypewriterMessage);
            }
        }

        /// <summary>
        /// Theme events only recolor the lower border of the well, using the theme's tertiary
        /// color.
        /// </summary>
        public void ReceiveMessage(DEThemeEvent deEvent)
        {
            ApplyTheme(deEvent.DETheme);
        }

        /// <summary>
        /// Of the Pizarro events, only DebugTriggerAnimation is handled here; it changes the pose
        /// without starting a dialogue.
        /// </summary>
        public void ReceiveMessage(DEPizarroEvent deEvent)
        {
            if (deEvent.EventType == DEPizarroEventType.DebugTriggerAnimation)
            {
                ChangePizarroAnimation(deEvent.PizarroAnimation);
            }
        }

        public void ApplyTheme(DETheme deTheme)
        {
            pizarroWellLowerBorder.color = deTheme.Tertiary;
        }

        /// <summary>
        /// Handles event markers embedded in the typed text; the typewriter raises them as it
        /// reaches each marker.
        /// </summary>
        private void OnTypewriterMessage(EventMarker eventMarker)
        {
            // Parsing ignores case, so a marker written as enddialogue still maps to EndDialogue.
            // A name that DEPizarroDialogueEvent does not define makes Enum.Parse throw.
            var dialogueEvent =
                Enum.Parse<DEPizarroDialogueEvent>(eventMarker.name, true);

            switch (dialogueEvent)
            {
                // Ending from inside the text shows the reply bubble, the same way a click does.
                case DEPizarroDialogueEvent.EndDialogue:
                    EndDialogue(currentPizarroSpeechInstance);
                    break;
                
                // Resumes the cutscene at the point in the text where the marker sits.
                case DEPizarroDialogueEvent.ResumeCutscene:
                    CutsceneController.Instance.ResumeCutscene();
                    break;
                
                case DEPizarroDialogueEvent.StartShowCountdown:
                    DEOSEvent.Sender.SendStartCountdown();
                    break;

                // These markers need no handling in this method, and any other value is ignored as
                // well.
                case DEPizarroDialogueEvent.SetSpeed:
                case DEPizarroDialogueEvent.Unskippable:
                default:
                    break;
            }
        }

        /// <summary>
        /// Initializes a Pizarro behavior where Pizarro has no features
        /// </summary>
        public void InitializeSimplePizarro(DELocalizedPizarroDialogue localizedPizarroDialogue,
            DEPizarroAnimation pizarroAnimation, Action secondReplyAction = null)
        {
            // A reply title counts as custom only when its localized option text is non-null. The
            // optional action is stored as the second reply's custom action.
            currentPizarroSpeechInstance = new DEPizarroSpeechInstance()
            {
                locId = localizedPizarroDialogue.locId,
                DialogueText = localizedPizarroDialogue.dialogueText,
                PizarroAnimation = pizarroAnimation,
                customOption1Title = localizedPizarroDialogue.firstOption != null,
                customOption2Title = localizedPizarroDialogue.secondOption != null,
                Option1SpeechBubbleButtonTitle = localizedPizarroDialogue.firstOption,
                Option2SpeechBubbleButtonTitle = localizedPizarroDialogue.secondOption,
                EventType = DEPizarroEventType.SimpleMessage,
                SecondReplyCustomAction = secondReplyAction
            };

            StartDialogue(currentPizarroSpeechInstance);
        }

        /// <summary>
        /// Works like InitializeSimplePizarro, but stores the optional action for the first reply.
        /// When it is set, EndDialogue gives the reply bubble that action plus CloseSpeechBubble.
        /// </summary>
        public void InitializeSimplePizarroWithCustomFirstReply(DELocalizedPizarroDialogue localizedPizarroDialogue,
            DEPizarroAnimation pizarroAnimation, Action firstReplyAction = null)
        {
            currentPizarroSpeechInstance = new DEPizarroSpeechInstance()
            {
                locId = localizedPizarroDialogue.locId,
                DialogueText = localizedPizarroDialogue.dialogueText,
                PizarroAnimation = pizarroAnimation,
                customOption1Title = localizedPizarroDialogue.firstOption != null,
                customOption2Title = localizedPizarroDialogue.secondOption != null,
                Option1SpeechBubbleButtonTitle = localizedPizarroDialogue.firstOption,
                Option2SpeechBubbleButtonTitle = localizedPizarroDialogue.secondOption,
                EventType = DEPizarroEventType.SimpleMessage,
                FirstReplyCustomAction = firstReplyAction
            };

            StartDialogue(currentPizarroSpeechInstance);
        }

        /// <summary>
        /// Initializes a Pizarro behavior where Pizarro has no features and should block the user from leaving the dialogue
        /// </summary>
        public void InitializeBlockingPizarro(DELocalizedPizarroDialogue localizedPizarroDialogue,
            DEPizarroAnimation pizarroAnimation)
        {
            // Sets only text and animation. The BlockingMessage type makes StartDialogue pass
            // false to SetInputInteractable, and EndDialogue passes true again afterwards.
            currentPizarroSpeechInstance = new DEPizarroSpeechInstance()
            {
                locId = localizedPizarroDialogue.locId,
                DialogueText = localizedPizarroDialogue.dialogueText,
                PizarroAnimation = pizarroAnimation,
                EventType = DEPizarroEventType.BlockingMessage
            };

            StartDialogue(currentPizarroSpeechInstance);
        }

        /// <summary>
        /// Initializes a Pizarro behavior where Pizarro can be triggered as Tip or TalkToMe type of messages
        /// </summary>
        public void InitializeAskPizarro(DELocalizedPizarroDialogue localizedPizarroDialogue,
            DEPizarroTalkToMeDialogue talkToMeDialogue = null, DEPizarroSystemTipDialogue systemTipDialogue = null)
        {
            // Accept leads to the system tip dialogue id and reject leads to the talk-to-me id. A
            // missing dialogue leaves its id null, and each animation field falls back to
            // PuzzleBeat when the dialogue it is read from is null.
            currentPizarroSpeechInstance = new DEPizarroSpeechInstance()
            {
                locId = localizedPizarroDialogue.locId,
                DialogueText = localizedPizarroDialogue.dialogueText,
                EventType = DEPizarroEventType.TriggerAvailablePizarroMessage,
                NextDialogueIdOnAccept = systemTipDialogue != null ? systemTipDialogue.dialogueId : null,
                NextDialogueIdOnReject = talkToMeDialogue != null ? talkToMeDialogue.dialogueId : null,
                TalkToMePizarroAnimation =
                    systemTipDialogue != null
                        ? systemTipDialogue.pizarroAnimation
                        : DEPizarroAnimation.PuzzleBeat,
                SystemTipPizarroAnimation =
                    talkToMeDialogue != null
                        ? talkToMeDialogue.pizarroAnimation
                        : DEPizarroAnimation.PuzzleBeat
            };

            StartDialogue(currentPizarroSpeechInstance);
        }

        public void InitializeCustomMessagePizarro(DELocalizedPizarroDialogue localizedPizarroDialogue,
            string opt1SpeechBubble, string opt2SpeechBubble, string option1ReplyDialogue, string option2ReplyDialogue)
        {
            // Marks both button titles as custom and uses the two reply ids as given for accept
            // and reject. AcceptOptionButtonPress and RejectOptionButtonPress then route each id
            // by whether it contains "Tip" or "TalkToMe".
            currentPizarroSpeechInstance = new DEPizarroSpeechInstance()
            {
                locId = localizedPizarroDialogue.locId,
                DialogueText = localizedPizarroDialogue.dialogueText,
                EventType = DEPizarroEventType.TriggerAvailablePizarroMessage,
                NextDialogueIdOnAccept = option1ReplyDialogue,
                NextDialogueIdOnReject = option2ReplyDialogue,
                customOption1Title = true,
                customOption2Title = true,
                Option1SpeechBubbleButtonTitle = opt1SpeechBubble,
                Option2SpeechBubbleButtonTitle = opt2SpeechBubble
            };

            StartDialogue(currentPizarroSpeechInstance);
        }

        public void InitializeCutscenePizarro(DELocalizedPizarroDialogue localizedPizarroDialogue,
            DEPizarroAnimation pizAnim, DEPizarroMode pizarroMode, bool dialogueIsUnskippable, bool disableReplyButton)
        {
            // The only initializer here that sets PizarroMode, which StartDialogue passes to
            // PizarroModeBehavior to choose speed, punctuation pauses and voice.
            // OnClickPizarroCutsceneBehavior reads the unskippable flag, and EndDialogue reads the
            // reply flag.
            currentPizarroSpeechInstance = new DEPizarroSpeechInstance()
            {
                locId = localizedPizarroDialogue.locId,
                DialogueText = localizedPizarroDialogue.dialogueText,
                PizarroAnimation = pizAnim,
                PizarroMode = pizarroMode,
                EventType = DEPizarroEventType.CutsceneMessage,
                DialogueIsUnskippable = dialogueIsUnskippable,
                DisableReplyButton = disableReplyButton
            };

            StartDialogue(currentPizarroSpeechInstance);
        }

        /// <summary>
        /// Every Initialize method ends here. Steps run in a fixed order: remove the old bubble,
        /// set the busy flag and input, change the pose, create the new bubble, wire and configure
        /// its typewriter, disable controls, start the pop tween, and assign the text last.
        /// </summary>
        private void StartDialogue(DEPizarroSpeechInstance dePizarroSpeechInstance)
        {
            // Queried once and reused, so the registration below and the input decision agree with
            // each other.
            var cutsceneIsPlaying = CutsceneController.Instance.IsCutscenePlaying();

            if (cutsceneIsPlaying)
            {
                // During a cutscene this controller registers itself with the cutscene controller,
                // and input state is left unchanged.
                CutsceneController.Instance.SetMascotControllerInstance(this);
            }

            // Uses Unity's overloaded bool check, so a bubble that was already destroyed elsewhere
            // is skipped as well.
            if (currentSpeechBubble)
            {
                Destroy(currentSpeechBubble);
            }

            // Set early, so clicks made during the pop tween already take the skip path.
            dialogueInProgress = true;

            if (!cutsceneIsPlaying)
            {
                // Every type except BlockingMessage passes true and keeps input interactable; a
                // blocking message passes false until EndDialogue restores it.
                var disableInputStates = dePizarroSpeechInstance.EventType != DEPizarroEventType.BlockingMessage;
                InputController.Instance.SetInputInteractable(disableInputStates);
            }

            // The ResetBackToIdle call inside clears the previous pose bools before the new pose
            // is set.
            ChangePizarroAnimation(dePizarroSpeechInstance.PizarroAnimation);

            currentSpeechBubble = Instantiate(speechBubblePrefab, transform);

            // Configure Typewriter, setting listeners
            typewriterByCharacter = currentSpeechBubble.GetComponentInChildren<TypewriterByCharacter>();
            // Listeners are wired on each new bubble because the typewriter is fetched again for
            // every bubble.
            typewriterByCharacter.onMessage.AddListener(OnTypewriterMessage);
            typewriterByCharacter.onCharacterVisible.AddListener(PlayPizarroOnCharacterSound);

            // Set the speed and waits for Pizarro's dialogue
            PizarroModeBehavior(dePizarroSpeechInstance.PizarroMode);

            // The window close button and the taskbar hint stay disabled until
            // ResetPizarroBehavior runs at the end of the dialogue.
            windowCloseButton.interactable = false;

            taskbarController.ChangeHintEnable(false);

            // Pop-in: the bubble tweens to animationMaxScale for half the duration, then back to 1
            // for the other half. With 0.1 and 1.1, that is 0.05 seconds up to 1.1, then 0.05
            // seconds down to 1.
            currentSpeechBubble.transform.DOScale(animationMaxScale, animationDuration / 2.0f)
                .SetEase(animationEaseCurve)
                .OnComplete(() =>
                {
                    currentSpeechBubble.transform.DOScale(1.0f, animationDuration / 2.0f).SetEase(animationEaseCurve);
                });

            // Both branches append PizarroConstants.PizarroEndDialogueTag. Empty text is replaced
            // by a placeholder message that includes the locId. A null text is not equal to "", so
            // it takes the first branch and shows only the tag.
            if (dePizarroSpeechInstance.DialogueText != "")
            {
                currentSpeechBubble.GetComponentInChildren<TMP_Text>().text =
                    dePizarroSpeechInstance.DialogueText + PizarroConstants.PizarroEndDialogueTag;
            }
            else
            {
                currentSpeechBubble.GetComponentInChildren<TMP_Text>().text =
                    "fallback text, please update me! - " + dePizarroSpeechInstance.locId +
                    PizarroConstants.PizarroEndDialogueTag;
            }
        }

        /// <summary>
        /// Finishes the typed part. It attaches a reply bubble chosen by event type, restores input
        /// for blocking messages, clears the busy flag and restrictions, and reports
        /// PizarroDialogueFinished. It is called by clicks and by the EndDialogue marker.
        /// </summary>
        private void EndDialogue(DEPizarroSpeechInstance dePizarroSpeechInstance)
        {
            // When the control panel disables reply bubbles, the whole switch is skipped, but the
            // cleanup below still runs.
            if (!ControlPanelController.Instance.GetDisablePizarroReplyBubble())
            {
                switch (dePizarroSpeechInstance.EventType)
                {
                    case DEPizarroEventType.SimpleMessage:
                    case DEPizarroEventType.BlockingMessage:
                        // Instantiate Pizarro new behaviours, such as new dialogue, setting sender or receiver messages
                        var newReplySpeechBubble = Instantiate(replySpeechBubblePrefab, currentSpeechBubble.transform);
                        // The reply is parented to the speech bubble, so when CloseSpeechBubble
                        // destroys the bubble the reply goes with it.
                        currentReplySpeechBubble = newReplySpeechBubble.GetComponent<ReplySpeechBubbleController>();

                        // With a first custom action, the first button runs that action and the
                        // other closes the bubble. Otherwise the default reply closes the bubble
                        // and null is passed as the second action.
                        if (dePizarroSpeechInstance.FirstReplyCustomAction != null)
                        {
                            currentReplySpeechBubble.ConfigureReplyButtonWithCustomFirstAction(
                                dePizarroSpeechInstance,
                                new UnityAction(dePizarroSpeechInstance.FirstReplyCustomAction.Invoke),
                                new UnityAction(CloseSpeechBubble));
                        }
                        else
                        {
                            currentReplySpeechBubble.ConfigureDefaultReplyButton(dePizarroSpeechInstance,
                                new UnityAction(CloseSpeechBubble), null);
                        }
                        break;

                    // Tip-style messages get two hint buttons that request follow-up dialogue
                    // instead of closing the bubble.
                    case DEPizarroEventType.TriggerAvailablePizarroMessage:
                        // Instantiate Pizarro new behaviours, such as new dialogue, setting sender or receiver messages
                        var newSecondReplySpeechBubble =
                            Instantiate(replySpeechBubblePrefab, currentSpeechBubble.transform);
                        currentReplySpeechBubble = newSecondReplySpeechBubble.GetComponent<ReplySpeechBubbleController>();

                        currentReplySpeechBubble.ConfigureHintReplies(dePizarroSpeechInstance,
                            new UnityAction(AcceptOptionButtonPress), new UnityAction(RejectOptionButtonPress));
                        break;

                    case DEPizarroEventType.CutsceneMessage:
                        // During a cutscene, or when the reply button is disabled, no reply is
                        // created and the cursor switches to the cutscene dialog image.
                        // OnClickPizarroCutsceneBehavior later restores the default cursor when it
                        // resumes the cutscene.
                        if (CutsceneController.Instance.IsCutscenePlaying() || dePizarroSpeechInstance.DisableReplyButton)
                        {
                            InputController.Instance.SetVirtualCursorImage(DECursor.CutsceneDialog);
                        }
                        else
                        {
                            // Instantiate Pizarro new behaviours, such as new dialogue, setting sender or receiver messages
                            var newDefaultReplySpeechBubble =
                                Instantiate(replySpeechBubblePrefab, currentSpeechBubble.transform);
                            currentReplySpeechBubble =
                                newDefaultReplySpeechBubble.GetComponent<ReplySpeechBubbleController>();
                            
                            currentReplySpeechBubble.ConfigureDefaultReplyButton(dePizarroSpeechInstance,
                                new UnityAction(CloseSpeechBubble), null);
                        }

                        break;
                }
            }

            // Pairs with StartDialogue, which passed false to SetInputInteractable for this type.
            if (dePizarroSpeechInstance.EventType == DEPizarroEventType.BlockingMessage)
            {
                InputController.Instance.SetInputInteractable(true);
            }

            dialogueInProgress = false;

            // Runs for every type: it re-enables the close button and the taskbar hint and clears
            // the mute flag.
            ResetPizarroBehavior();

            // Emit event that dialogue has been shown to user
            DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.PizarroDialogueFinished));
        }

        /// <summary>
        /// Accept reply: plays the button sound, pops the reply bubble, then settles the speech
        /// bubble. Only when both tweens finish does it route the accept id and request the next
        /// message.
        /// </summary>
        private void AcceptOptionButtonPress()
        {
            // Start dialogue depending on selected button. e.g. showing Tip Puzzle, Built in Chrome or Browser TalkToMe
            AudioController.PlayOneShot(FMODEvents.Instance.pizarroReplyButtonInteract);

            // The first tween scales the reply bubble and the second scales the speech bubble. The
            // routing code runs only in the innermost callback, about animationDuration after the
            // click.
            currentReplySpeechBubble.transform.DOScale(animationMaxScale, animationDuration / 2.0f)
                .SetEase(animationEaseCurve)
                .OnComplete(() =>
                {
                    currentSpeechBubble.transform.DOScale(1.0f, animationDuration / 2.0f)
                        .SetEase(animationEaseCurve)
                        .OnComplete((() =>
                            {
                                // The order of the id checks decides the route. An id containing
                                // "Tip" raises OnSystemTipRequested and sets the sound flag;
                                // otherwise an id containing "TalkToMe" raises
                                // OnTalkToMeRequested. For example "XTip1" takes the tip route,
                                // while a null id raises neither event and leaves the flag false.
                                var shouldPlaySound = false;
                                // Send events depending on what type of message this dialogue is
                                if (currentPizarroSpeechInstance.NextDialogueIdOnAccept?.Contains("Tip") == true)
                                {
                                    // Shall be added for maintenance / QAing purposes
                                    OnSystemTipRequested?.Invoke(currentPizarroSpeechInstance.NextDialogueIdOnAccept);
                                    shouldPlaySound = true;
                                }
                                else
                                {
                                    if (currentPizarroSpeechInstance.NextDialogueIdOnAccept?.Contains("TalkToMe") == true)
                                    {
                                        // Shall be added for maintenance / QAing purposes
                                        OnTalkToMeRequested?.Invoke(
                                            currentPizarroSpeechInstance.NextDialogueIdOnAccept);
                                    }
                                }

                                // Every accept counts as a hint request, whichever route the id
                                // took; the reject path records no such metric.
                                DaemonSystemDataController.CaptureIncrementData(DEDaemonMetric.HintsAsked);

                                // The follow-up message is requested even when neither event
                                // fired, using the id, the TalkToMe animation field and the sound
                                // flag.
                                DEPizarroEvent.Sender.SendSimpleMessageEvent(
                                    currentPizarroSpeechInstance.NextDialogueIdOnAccept,
                                    currentPizarroSpeechInstance.TalkToMePizarroAnimation,
                                    shouldPlaySound);
                            })
                        );
                });
        }

        /// <summary>
        /// Mirrors AcceptOptionButtonPress for the reject id, with the same tween chain and the
        /// same Tip-before-TalkToMe routing.
        /// </summary>
        private void RejectOptionButtonPress()
        {
            // Start dialogue depending on selected button. e.g. showing Tip Puzzle, Built in Chrome or Browser TalkToMe
            AudioController.PlayOneShot(FMODEvents.Instance.pizarroReplyButtonInteract);

            currentReplySpeechBubble.transform.DOScale(animationMaxScale, animationDuration / 2.0f)
                .SetEase(animationEaseCurve)
                .OnComplete(() =>
                {
                    currentSpeechBubble.transform.DOScale(1.0f, animationDuration / 2.0f)
                        .SetEase(animationEaseCurve)
                        .OnComplete((() =>
                            {
                                var shouldPlaySound = false;

                                // Send events depending on what type of message this dialogue is
                                if (currentPizarroSpeechInstance.NextDialogueIdOnReject?.Contains("Tip") == true)
                                {
                                    // Shall be added for maintenance / QAing purposes
                                    OnSystemTipRequested?.Invoke(currentPizarroSpeechInstance.NextDialogueIdOnReject);
                                    shouldPlaySound = true;
                                }
                                else
                                {
                                    if (currentPizarroSpeechInstance.NextDialogueIdOnReject?.Contains("TalkToMe") == true)
                                    {
                                        // Shall be added for maintenance / QAing purposes
                                        OnTalkToMeRequested?.Invoke(
                                            currentPizarroSpeechInstance.NextDialogueIdOnReject);
                                    }
                                }

                                // Uses the SystemTip animation field for the follow-up. Unlike
                                // accept, this path records no hint metric and reports the
                                // rejection afterwards.
                                DEPizarroEvent.Sender.SendSimpleMessageEvent(
                                    currentPizarroSpeechInstance.NextDialogueIdOnReject,
                                    currentPizarroSpeechInstance.SystemTipPizarroAnimation, shouldPlaySound);

                                DEOSEvent.Sender.SendDidRejectPizarroDialogueEvent();
                            })
                        );
                });
        }

        /// <summary>
        /// Assigns rather than adds, so earlier handlers are dropped; passing null clears an event.
        /// </summary>
        public void SetPizarroDialogueActions(Action<string> onTalkToMeRequested, Action<string> onSystemTipRequested)
        {
            OnTalkToMeRequested = onTalkToMeRequested;
            OnSystemTipRequested = onSystemTipRequested;
        }

        /// <summary>
        /// OK reply: plays the button sound and clears the pose at once, then pops the bubble up,
        /// shrinks it to 0.8 and destroys it. With a 0.1 duration, the bubble disappears after
        /// about 0.1 seconds.
        /// </summary>
        private void CloseSpeechBubble()
        {
            AudioController.PlayOneShot(FMODEvents.Instance.pizarroOkButtonInteract);
            ResetBackToIdle();

            currentSpeechBubble.transform.DOScale(animationMaxScale, animationDuration / 2.0f).SetEase(animationEaseCurve)
                .OnComplete(() =>
                {
                    currentSpeechBubble.transform.DOScale(0.8f, animationDuration / 2.0f)
                        .SetEase(animationEaseCurve)
                        .OnComplete((() =>
                            {
                                // The field is read when the tween ends, so this destroys
                                // whichever bubble is current at that moment.
                                Destroy(currentSpeechBubble);
                            })
                        );
                });
        }

        /// <summary>
        /// Used for the Hide pose; any other pose makes the sprite active again through
        /// ShowPizarro.
        /// </summary>
        private void HidePizarro()
        {
            pizarroSprite.gameObject.SetActive(false);
        }

        private void ShowPizarro()
        {
            pizarroSprite.gameObject.SetActive(true);
        }

        /// <summary>
        /// Every call starts from idle, so at most one pose bool is true afterwards.
        /// </summary>
        private void ChangePizarroAnimation(DEPizarroAnimation pizarroAnimation)
        {
            ResetBackToIdle();

            // Hide returns before the switch, which is why it has no case there and never reaches
            // the throwing default.
            if (pizarroAnimation == DEPizarroAnimation.Hide)
            {
                HidePizarro();
                return;
            }
            else
            {
                ShowPizarro();
            }

            switch (pizarroAnimation)
            {
                case DEPizarroAnimation.PuzzleBeat:
                {
                    // PuzzleBeat is a trigger named by the EnumMember attribute on the enum value,
                    // so that attribute must be present for Value to be read. ResetBackToIdle does
                    // not clear this trigger.
                    var enumMemberAttr =
                        (System.Runtime.Serialization.EnumMemberAttribute)Attribute.GetCustomAttribute(
                            pizarroAnimation.GetType().GetMember(pizarroAnimation.ToString())[0],
                            typeof(System.Runtime.Serialization.EnumMemberAttribute));
                    pizarroAnim.SetTrigger(enumMemberAttr.Value);
                    break;
                }

                case DEPizarroAnimation.Corrupted:
                    pizarroAnim.SetBool(AnimateCorrupted, true);
                    break;

                case DEPizarroAnimation.Glitching:
                    pizarroAnim.SetBool(AnimateGlitching, true);
                    break;

                case DEPizarroAnimation.GlitchEmotive:
                    pizarroAnim.SetBool(AnimateGlitchEmotive, true);
                    break;

                case DEPizarroAnimation.IdleGlitched:
                    pizarroAnim.SetBool(AnimateIdleGlitched, true);
                    break;

                case DEPizarroAnimation.Suspicious:
                    pizarroAnim.SetBool(AnimateSus, true);
                    break;

                case DEPizarroAnimation.Sassy:
                    pizarroAnim.SetBool(AnimateSassy, true);
                    break;

                case DEPizarroAnimation.Surprised:
                    pizarroAnim.SetBool(AnimateSurprised, true);
                    break;

                case DEPizarroAnimation.Wink:
                    pizarroAnim.SetBool(AnimateWink, true);
                    break;

                case DEPizarroAnimation.Shrug:
                    pizarroAnim.SetBool(AnimateShrug, true);
                    break;

                case DEPizarroAnimation.Ouch:
                    pizarroAnim.SetBool(AnimateOuch, true);
                    break;

                case DEPizarroAnimation.Mischevious:
                    pizarroAnim.SetBool(AnimateMischevious, true);
                    break;

                case DEPizarroAnimation.Mad:
                    pizarroAnim.SetBool(AnimateMad, true);
                    break;

                case DEPizarroAnimation.Hearts:
                    pizarroAnim.SetBool(AnimateHearts, true);
                    break;

                case DEPizarroAnimation.Ahem:
                    pizarroAnim.SetBool(AnimateAhem, true);
                    break;

                // None sets no pose, so the character stays idle, and it mutes speech until
                // ResetPizarroBehavior runs.
                case DEPizarroAnimation.None:
                    mutePizarroSpeak = true;
                    break;

                // Any enum value without a case here throws ArgumentOutOfRangeException.
                default:
                    throw new ArgumentOutOfRangeException(nameof(pizarroAnimation), pizarroAnimation, null);
            }
        }

        /// <summary>
        /// Clears all fourteen pose bools; the PuzzleBeat trigger is not touched.
        /// </summary>
        private void ResetBackToIdle()
        {
            pizarroAnim.SetBool(AnimateCorrupted, false);
            pizarroAnim.SetBool(AnimateGlitching, false);
            pizarroAnim.SetBool(AnimateGlitchEmotive, false);
            pizarroAnim.SetBool(AnimateIdleGlitched, false);
            pizarroAnim.SetBool(AnimateSus, false);
            pizarroAnim.SetBool(AnimateSassy, false);
            pizarroAnim.SetBool(AnimateSurprised, false);
            pizarroAnim.SetBool(AnimateWink, false);
            pizarroAnim.SetBool(AnimateShrug, false);
            pizarroAnim.SetBool(AnimateOuch, false);
            pizarroAnim.SetBool(AnimateMischevious, false);
            pizarroAnim.SetBool(AnimateMad, false);
            pizarroAnim.SetBool(AnimateHearts, false);
            pizarroAnim.SetBool(AnimateAhem, false);
        }

        /// <summary>
        /// The typewriter calls this for each revealed character. Whitespace plays nothing, so
        /// typing "a b" plays two sounds.
        /// </summary>
        private void PlayPizarroOnCharacterSound(char c)
        {
            if (char.IsWhiteSpace(c))
            {
                return;
            }

            if (interruptOnCharacterSound)
            {
                AudioController.PlayInterruptableEvent(currentPizarroSpeakSFX);
            }
            else
            {
                AudioController.PlayOneShot(currentPizarroSpeakSFX);
            }
        }

        /// <summary>
        /// Undoes the restrictions StartDialogue set: the close button and the taskbar hint become
        /// usable again.
        /// </summary>
        private void ResetPizarroBehavior()
        {
            mutePizarroSpeak = false;
            windowCloseButton.interactable = true;
            taskbarController.ChangeHintEnable(true);
        }

        /// <summary>
        /// Applies a mode to the freshly fetched typewriter by setting speed, punctuation pauses
        /// and voice.
        /// </summary>
        private void PizarroModeBehavior(DEPizarroMode pizarroMode)
        {
            switch (pizarroMode)
            {
                // Fast speech with no punctuation pauses, using the glitch voice.
                case DEPizarroMode.FastCorrupted:
                    SetPizarroSpeechSpeed(PizarroSpeechSpeed.Fast);
                    SetPizarroRespectPunctuation(false);

                    currentPizarroSpeakSFX = pizarroSpeakGlitchSFX;
                    break;

                // Slow speech that keeps punctuation pauses, also using the glitch voice.
                case DEPizarroMode.SlowCreepy:
                    SetPizarroSpeechSpeed(PizarroSpeechSpeed.Slow);
                    SetPizarroRespectPunctuation(true);

                    currentPizarroSpeakSFX = pizarroSpeakGlitchSFX;
                    break;

                // Normal speed with punctuation pauses, and the voice returns to the default
                // sound.
                case DEPizarroMode.Default:
                    SetPizarroSpeechSpeed(PizarroSpeechSpeed.Normal);
                    SetPizarroRespectPunctuation(true);

                    currentPizarroSpeakSFX = pizarroSpeakSFX;
                    break;

                // None only mutes. Speed, pauses and voice stay as the prefab and the previous
                // dialogue left them.
                case DEPizarroMode.None:
                    mutePizarroSpeak = true;
                    break;
            }
        }

        /// <summary>
        /// Maps the speed setting to its serialized value; any other value leaves the typewriter
        /// speed unchanged.
        /// </summary>
        private void SetPizarroSpeechSpeed(PizarroSpeechSpeed speed)
        {
            switch (speed)
            {
                case PizarroSpeechSpeed.Normal:
                    typewriterByCharacter.SetTypewriterSpeed(normalSpeechSpeed);
                    break;
                case PizarroSpeechSpeed.Slow:
                    typewriterByCharacter.SetTypewriterSpeed(slowSpeechSpeed);
                    break;
                case PizarroSpeechSpeed.Fast:
                    typewriterByCharacter.SetTypewriterSpeed(fastSpeechSpeed);
                    break;
            }
        }

        private void SetPizarroRespectPunctuation(bool respectPunctuation)
        {
            // Zero waits remove punctuation pauses entirely. For example, if longWaitPunctuation
            // is 0.5, turning pauses off gives waitLong 0 instead of 0.5.
            typewriterByCharacter.waitLong = respectPunctuation ? longWaitPunctuation : 0;
            typewriterByCharacter.waitMiddle = respectPunctuation ? shortWaitPunctuation : 0;
        }

        /// <summary>
        /// Cutscene click handler that reacts only to skippable CutsceneMessage dialogue. While
        /// text is typing, a click finishes it; once the text is finished, a click restores the
        /// default cursor and resumes the cutscene.
        /// </summary>
        public void OnClickPizarroCutsceneBehavior()
        {
            if (currentPizarroSpeechInstance.EventType != DEPizarroEventType.CutsceneMessage)
            {
                return;
            }

            // Unskippable dialogue ignores clicks both while typing and afterwards; a
            // ResumeCutscene marker in the text can still resume the cutscene.
            if (currentPizarroSpeechInstance.DialogueIsUnskippable)
            {
                return;
            }

            if (dialogueInProgress)
            {
                typewriterByCharacter.SkipTypewriter();
                EndDialogue(currentPizarroSpeechInstance);
            }
            else
            {
                InputController.Instance.SetVirtualCursorImage(DECursor.Default);
                CutsceneController.Instance.ResumeCutscene();
            }
        }

        /// <summary>
        /// Bubble clicks only finish the typing. Once the text is complete they do nothing, so
        /// closing is left to the reply buttons.
        /// </summary>
        public void OnClickPizarroSpeechBubble()
        {
            if (dialogueInProgress)
            {
                typewriterByCharacter.SkipTypewriter();
                EndDialogue(currentPizarroSpeechInstance);
            }
        }

        /// <summary>
        /// Builds a test dialogue from the serialized fields. Empty option texts become null, so
        /// their custom-title flags end up false, and the test text also serves as the locId.
        /// </summary>
        private void NamedButton()
        {
            var localizedPizarroDialogue = new DELocalizedPizarroDialogue()
            {
                locId = pizarroTestDialog,
                dialogueText = pizarroTestDialog,
                firstOption = firstOptionButtonText != "" ? firstOptionButtonText : null,
                secondOption = secondOptionButtonText != "" ? secondOptionButtonText : null
            };
            
            // Shown as a SimpleMessage with the serialized animation and no custom reply action.
            InitializeSimplePizarro(localizedPizarroDialogue, pizarroAnimation);
        }
    }
}
