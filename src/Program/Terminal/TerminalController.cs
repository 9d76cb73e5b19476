using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using DEInput;
using Event;
using OS.Daemon;
using Progress; 
using SODefinitions.TerminalSO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Utils;
using Windows;
using Time = UnityEngine.Time;

namespace Program.Terminal
{
    /// <summary>
    /// Drives one terminal window. Rows are printed into the current line layout, and submitted
    /// input goes either to an active listener or through command construction to the interpreter.
    /// DETerminalEvent messages trigger scripted output.
    /// </summary>
    public class TerminalController : SoftwareController, IDESubscriber<DETerminalEvent>
    {
        #region Serialized Fields
        [SerializeField] private TMPro.TMP_InputField inputFieldText;
        [FormerlySerializedAs("terminalLineLayout")] [SerializeField] private VerticalLayoutGroup terminalMainLineLayout; 
        [SerializeField] private VerticalLayoutGroup tempTerminalLineLayout; 
        [SerializeField] private GameObject tempTerminalPanel;
        [SerializeField] private TerminalScroller scroller;
        [FormerlySerializedAs("terminalPromptInput")] [SerializeField] private Program.Terminal.InputPrompt.TerminalPromptTextController terminalPromptText; // controlling the terminal cursor and game terminal tagging
        [SerializeField] private ScrollRect terminalScrollRect;
        [SerializeField] private TerminalInterpreter terminalInterpreter;
        
        [SerializeField] private GameObject terminalOutput;
        [SerializeField] private GameObject terminalSubmittedInput;
        
        [SerializeField] private GameObject terminalTowerPrefab;
        #endregion Prefabs 

        #region Private Fields
        // Terminal instance variables
        private VerticalLayoutGroup currentLineLayout;  // the vertical container we are adding terminal rows to
        private List<GameObject> promptInputRows =new List<GameObject>();
        private Program.Terminal.Tower.TerminalTowerBeacon terminalTowerBeacon;
        /// <summary>
        /// Set only at the end of Awake. Start awaits it, so the bootcopy and window finalization
        /// run after the command list has been handed to the interpreter.
        /// </summary>
        private TaskCompletionSource<bool> awakeTaskCompletion = new TaskCompletionSource<bool>();
        private bool hasSetupFirstTime;
        private bool shouldPrintBootcopy; // set to false if bootcopy has already been printed
        private bool isCutsceneModeEnabled;
        private string inputPromptText;
        private float savedVerticalPosition; // saves the vertical position when we switch to the temp table temporarily
        
        // Scroller and Layout
        private RectTransform terminalLineLayoutRectTransform;
        private bool isInputEnabled;
        #endregion Private Fields

        #region Terminal Variables

        // Tower Terminal Navigation 
        private bool hasInitTower;
        /// <summary>
        /// Used by ValidateInput and InputChange. Both handlers clear replaceTextWithNoPlaceholder
        /// after one use, so each setting of the flag causes at most one replacement.
        /// </summary>
        private string promptTextWithoutPlaceholder;
        private bool replaceTextWithNoPlaceholder;

        #endregion Tower Navigation Terminal Variables

        #region Value Box

        // These commands will be present in all Terminal instances 
        // Unknown command will be shown if player tries a command that does not exist
        [SerializeField] private TerminalCommandSO unknownCommandSO;
        [SerializeField] private TerminalCommandSO helpCommandSO;
        [SerializeField] private TerminalCommandSO morehelpCommandSO;
        
        // Valid terminal commands and parameters
        [SerializeField] private List<TerminalCommandSO> currentTerminalCommands;
        [SerializeField] private List<TerminalParameterSO> currentTerminalParameters;

        // Shell commands
        [SerializeField] private List<TerminalCommandSO> shellCommands;

        // listening mode
        private bool isInListeningMode = false;
        private ITerminalCommandListener currentListener;
        private string storedInputPromptText;

        // hijacked input 
        private bool isTerminalHijacked;
        private TerminalCommandSO hijackCommand;
        #endregion Value Box

        #region Event Commands Debug Invoker
        
        [Multiline, SerializeField] private string printOutput;
        [SerializeField] private bool printOutputWithNewLine;
        [SerializeField] private bool printOutputRegainUserControl;
        
        [Multiline, SerializeField] private string printLoadingOutput;
        [SerializeField] private bool loadingOutputWithNewLine;
        [SerializeField] private float loadingOutputDuration;
        [SerializeField] private float loadingOutputInterval; // How often the "/" changes
        [SerializeField] private string loadingOutputSuccessMessage;
        [SerializeField] private bool loadingOutputRegainUserControl;
        
        [Multiline, SerializeField] private string printCountdownOutput;
        [SerializeField] private bool countdownOutputWithNewLine;
        [SerializeField] private float countdownOutputDuration;
        [SerializeField] private string countdownOutputSuccessMessage;
        [SerializeField] private bool countdownOutputRegainUserControl;
        #endregion Event Commands Debug Invoker

        #region Awake

        /// <summary>
        /// Awake is async void and Unity does not wait for it, so code that needs the registered
        /// commands awaits this task instead.
        /// </summary>
        public Task AwakeCompleted => awakeTaskCompletion.Task;
        private async void Awake()
        {
            // Retrieve terminal window controller for opening/closing the terminal window
            gameObject.TryGetComponent<WindowController>(out WindowController);
            
            // add interface subscriber
            DETerminalObserver.Instance.AddSubscriber(this);

            // add in reference to game terminal prompt on instance 
            promptInputRows.Add(terminalPromptText.gameObject);

            // configure further important reference variables 
            SetCurrentLineLayout(terminalMainLineLayout); // we want to store a reference for our line layout container for consistent access

            // create input prompt text 
            // this is done at runtime since it is customizable by the user
            string currentUser = SaveDataManager.Instance.GetCurrentUserString(); // get username ID from save manager
            // {%1} is filled with the current user string. SetInputPromptText then wraps the
            // result in a color tag.
            SetInputPromptText(Utils.StringExtensions.ReplaceArgs("X:/users/{%1}>", new[] { currentUser }));
            terminalPromptText.CustomizePromptText(inputPromptText);

            // Help commands are appended at runtime so every instance has them, and before the
            // list is passed to the interpreter below. A later ReplaceCurrentTerminalCommands
            // keeps only Clear entries, which removes these again.
            currentTerminalCommands.AddRange(new []
            {
                helpCommandSO,
                morehelpCommandSO,
            });
            
            await terminalInterpreter.SetCurrentValidParameters(currentTerminalCommands, currentTerminalParameters);
            
            awakeTaskCompletion.SetResult(true); // notify coroutine waiting on completed task that this is finished 
        }

        #endregion Awake 

        #region Text Terminal Type Customization

        public void SetInputPromptText(string newPromptText)
        {
            // Because the prompt is wrapped in a color tag, DeletePlaceholderInText removes the
            // whole prompt from any text that contains it.
            inputPromptText = "<color=#5ce65c>" + newPromptText + "</color>";
            terminalPromptText.CustomizePromptText(inputPromptText);
        }
        
        /// <summary>
        /// Retargets the scroll rect and scroller at the given layout, hides the previous layout's
        /// parent and shows the new one's. On the first call from Awake there is no previous
        /// transform, so nothing is hidden.
        /// </summary>
        private void SetCurrentLineLayout(VerticalLayoutGroup lineLayout)
        {
            var previousLineLayout = terminalLineLayoutRectTransform;
            currentLineLayout = lineLayout;
            terminalLineLayoutRectTransform =
                currentLineLayout.GetComponent<RectTransform>(); // not always the main line layout so we make sure we have this... for generating terminal lines 

            terminalScrollRect.content = terminalLineLayoutRectTransform;
            scroller.SetUpScrollerContent(terminalLineLayoutRectTransform); // this allows the updating of the scroller

            if (previousLineLayout)
            {
                previousLineLayout.parent.gameObject.SetActive(false);
            }
            // Shown after the hide, so passing the layout that is already current leaves it
            // visible.
            terminalLineLayoutRectTransform.parent.gameObject.SetActive(true);
        }

        #endregion Text Terminal Type Customization

        #region Core 
        /// <summary>
        /// This function gets called on the frame before the first frame of the window is produced.
        /// </summary>
        private async void Start()
        {
            // make sure that input field focus does start 
            inputFieldText.ActivateInputField();

            inputFieldText.onSubmit.AddListener(SubmitKeyPressed);
            inputFieldText.onValueChanged.AddListener(InputChange);
            // onValidateInput runs for each typed character before it is inserted.
            inputFieldText.onValidateInput += (_, _, addedChar) => ValidateInput(addedChar);

            // Wait until awake has completed deferring to other awakes until needing the result of this function
            await AwakeCompleted;

            // ConfigureDefaultState sets this only while hasSetupFirstTime is false. The bootcopy
            // then sets hasSetupFirstTime, so reopening the window does not print it again.
            if (shouldPrintBootcopy)
                await ConfigureWithStartupStringCommand("Bootcopy");
            
            WindowController.FinalizeFirstTimeSpawning();
        }

        private void Update()
        {
            // While global input is off, the field is deactivated on every frame and the refocus
            // below is skipped.
            if (!InputController.Instance.GetInputInteractivity())
            {
                // turn off the input field if it should be interactable 
                if (inputFieldText.isFocused)
                {
                    inputFieldText.DeactivateInputField();
                }
                return;
            }
            
            // Make sure the input field stays focused if we are in window view 
            if (!inputFieldText.isFocused && WindowController.IsWindowOnFocus() && !isCutsceneModeEnabled)
            {
                inputFieldText.ActivateInputField();
            }
        }

        private void OnDestroy()
        {
            // Removes this instance from the observer so events are no longer delivered to a
            // destroyed controller.
            DETerminalObserver.Instance.DeleteSubscriber(this);
        }
        #endregion Core 
        
        #region Event Messages
        public void SetBeaconInstance(Program.Terminal.Tower.TerminalTowerBeacon beacon)
        {
            terminalTowerBeacon = beacon;
        }
        public async void ReceiveMessage(DETerminalEvent deEvent)
        {
            // Other event types return here before input is locked, so they leave the prompt
            // untouched.
            if (deEvent.EventType != DETerminalEventType.PrintOutput
                && deEvent.EventType != DETerminalEventType.PrintLoadingOutput
                && deEvent.EventType != DETerminalEventType.PrintCountdownOutput
                && deEvent.EventType != DETerminalEventType.ClearOutput
                && deEvent.EventType != DETerminalEventType.PrintDaemonSysMetricSequence)
                return;

            // Input is locked for every handled event and stays locked afterwards unless the event
            // sets ShouldRegainUserControl.
            ToggleTerminalInputCutsceneMode(true);

            switch (deEvent.EventType)
            {
                case DETerminalEventType.PrintOutput:
                    await PrintOutput(deEvent.Output);
                    break;
                case DETerminalEventType.PrintLoadingOutput:
                    await PrintLoadingOutput(deEvent.Output, deEvent.Duration, deEvent.LoadingInterval, deEvent.SuccessMessage);
                    break;
                case DETerminalEventType.PrintCountdownOutput:
                    await PrintCountdownOutput(deEvent.Output, deEvent.Duration, deEvent.SuccessMessage);
                    break;
                case DETerminalEventType.ClearOutput:
                    ClearTerminal();
                    break;
                case DETerminalEventType.PrintDaemonSysMetricSequence:
                    await PrintDaemonSysMetricSequence();
                    break;
            }
            
            if (deEvent.ShouldRegainUserControl)
            {
                ToggleTerminalInputCutsceneMode(false);
            }
            
            scroller.OnNewTerminalActivity();
        }

        #endregion Event Messages 
        
        #region Terminal Specific Methods
        public void ClearTerminal()
        {
            ClearTerminalOutput();
            inputFieldText.text = "";
        }

        public async Task ConfigureWithStartupStringCommand(string cmd)
        {
            // The Shell source looks commands up in shellCommands, not in currentTerminalCommands.
            // hasSetupFirstTime is set only after the whole output has finished.
            await OutputSequence(cmd, TerminalCommandSource.Shell);
            hasSetupFirstTime = true;
        }

        public List<TerminalCommandSO> GetCurrentTerminalCommands()
        {
            // Returns the live list, so changes made by callers affect command lookup.
            return currentTerminalCommands;
        }
        #endregion Terminal Specific Methods 
    
        #region Input Text Handlers
        public void ToggleTerminalInputCutsceneMode(bool isInCutscene)
        {
            // Assigned first because ResetPrompt returns early while cutscene mode is on. Leaving
            // cutscene mode relies on that check passing.
            this.isCutsceneModeEnabled = isInCutscene;
            
            if (isInCutscene)
            {
                // turn off prompt rows 
                foreach (GameObject promptInputRow in promptInputRows)
                {
                    promptInputRow.gameObject.SetActive(false);
                }
                
                // rule out user input during cutscene 
                inputFieldText.DeactivateInputField();
                inputFieldText.interactable = false;
            }
            else
            {
                //turn on prompt rows 
                inputFieldText.interactable = true;
                ResetPrompt();
                scroller.OnNewTerminalActivity();
            }
        }

        /// <summary>
        /// This method is called when the Submit/Enter key is pressed.
        /// </summary>
        /// <param name="input"></param>
        private async void SubmitKeyPressed(string input) 
        {
            if (terminalTowerBeacon)
            {
                // While the beacon disables input, the submission is dropped and not even echoed.
                // Otherwise the beacon sees the input before the terminal processes it.
                if (terminalTowerBeacon.isInputDisabled)
                {
                    return;
                }

                await terminalTowerBeacon.DidSubmitInputThroughTerminal(input);
            }

            await SubmitInput(input);
        }

        /// <summary>
        /// This method is called when updating the terminal history with user input. 
        /// </summary>
        /// <param name="input"></param>
        public async UniTask SubmitInput(string input, TerminalCommandSource source = TerminalCommandSource.PromptInput)
        {
            input = DeletePlaceholderInText(input); // we do this because the input field includes the placeholder text still, so we need to remove that first

            // The line is echoed into the history with the current prompt as its prefix. Empty
            // input is still echoed, but it is not interpreted.
            var clone = Instantiate(terminalSubmittedInput, currentLineLayout.transform);

            var clonedPrompt = clone.GetComponent<InputPrompt.TerminalPromptTextController>();
            
            var outputController = clone.GetComponent<TerminalOutputController>();
            
            
            if (!outputController)    
            return;

            // We pass in the input prompt text as the prompt text for this line.
            if (!clone) return;
            await outputController.ConfigureOutput(input, inputPromptText);
            
            // Clear the input prompt now that the input has been committed to the terminal history.
            ResetPrompt();

            // Don't continue if the player didn't enter anything. 
            if (input == string.Empty) return;

            // In listening mode, command lookup is bypassed entirely, including the special
            // handling of Clear.
            if (isInListeningMode)
            {
                await HandleListeningInput(input);
                // Don't interpret normally
            }
            else
            {
                await OutputSequence(input, source);
            }
            
            if (terminalTowerBeacon)
            {
                // Called only after interpretation or listener handling has finished.
                terminalTowerBeacon.DidFinishSubmittingCommandInput();
            }
        }

        /// need to use characters because we use this with texts of different sizes
        private char ValidateInput(char input)
        {
            // Runs before the typed character is inserted, so the character lands on the
            // placeholder-free text.
            if (replaceTextWithNoPlaceholder)
            {  
                replaceTextWithNoPlaceholder = false;
                inputFieldText.text = promptTextWithoutPlaceholder;
            }

            return input;
        }

        private void InputChange(string input)
        {
            // isInputEnabled defaults to false, so the placeholder replacement and scroll update
            // are skipped until SetTerminalInputState(true).
            if (!isInputEnabled) return;
            
            if(replaceTextWithNoPlaceholder)    
            {
                replaceTextWithNoPlaceholder = false; 
                inputFieldText.text = DeletePlaceholderInText(input);
            }

            scroller.OnNewTerminalActivity();
        }

        /// <summary>
        /// This removes specific patterns that match the color changing pattern.
        ///
        /// Tags that match the prefix and suffix are:
        /// - Color tags (match "<color=" + any string + ">" and "</color>")
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private string DeletePlaceholderInText(string text)
        {
            // The lazy match removes each color-tagged span together with its contents. For
            // example, "<color=#5ce65c>X:/></color>ls" becomes "ls". An opening tag without a
            // closing tag is left in place.
            return Regex.Replace(text, @"<color=.*?>.*?</color>", string.Empty, RegexOptions.IgnoreCase);
        }
        #endregion Input Text Handlers
        
        #region Response

        /// <summary>
        /// Centralized responsive state management machine.
        /// </summary>
        /// <param name="input"></param>
        private async UniTask OutputSequence(string input, TerminalCommandSource source)
        {
            await InterpretCommand(input, source);
        }
        
        /// <summary>
        /// Command interpreter should construct a `Command` as a function of the state it is in (e.g. navigating inventory, using chatbot). 
        /// Then the next state can be constructed after the command is interpreted 
        /// </summary>
        /// <param name="input"></param>
        /// <param name="source"></param>
        private async UniTask InterpretCommand(string input, TerminalCommandSource source )
        {
            // Note -- Command is a struct and cannot be null checked
            
            // parse the string and see if it contains any known commands or parameters
            TerminalCommand command = await ConstructCommand(input, source);
            
            // Special case for clear command since we need to clear all the lines 
            if (command.CommandSO)
            {
                // Clear is handled here because it removes rows from this controller's layout.
                // Every other type goes to the interpreter, with a flag that is true for
                // TowerNavigation input.
                switch (command.CommandType)
                {
                    case TerminalCommandType.Clear:
                        ClearTerminal();
                        break;
                    default: // all other types
                        await terminalInterpreter.InterpretCommand(command, source == TerminalCommandSource.TowerNavigation);
                        break;
                }
            }
            else
            {
                // ConstructCommand substitutes unknownCommandSO for unmatched input, so this
                // branch runs only when that fallback is unassigned.
                Debug.Log("TerminalController Error - received unhandled command type");
            }
        }
        
        #endregion Response 
        
        #region Create + Add New Input Rows

        public async UniTask<TerminalOutputController> PrintOutput(string output)
        {
            // Empty output creates no row, and the caller receives null.
            if (output == string.Empty) return null;
            GameObject clone = Instantiate(terminalOutput, currentLineLayout.transform);
            TerminalOutputController outputController = clone.GetComponent<TerminalOutputController>();
            
            // Passing an empty prompt here so we use nothing as the prompt text.
            await outputController.ConfigureOutput(output, "");
            scroller.OnNewTerminalActivity();
            
            return outputController;
        }

        /// <summary>
        /// This will print output into the temporary layout, which can be left again via ExitQuittableOutput. 
        /// </summary>
        /// <param name="output"></param>
        public async UniTask PrintQuittableOutput(string output)
        {
            // Later prints also go to the temporary layout and the scroll rect follows it until
            // ExitQuittableOutput.
            SetCurrentLineLayout(tempTerminalLineLayout);
            
            await PrintOutput(output);
        }

        public void ExitQuittableOutput()
        {
            // Switching back first hides the temp panel. Destroy is deferred to the end of the
            // frame, so removing children while iterating the transform is fine.
            SetCurrentLineLayout(terminalMainLineLayout);

            // destroy all the children in the temp folder
            foreach (Transform child in tempTerminalLineLayout.transform)
            {
                Destroy(child.gameObject);
            }
        }

        public void CloseTerminalInstance()
        {
            WindowController.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation);
        }

        /// <summary>
        /// The spinner advances at most once per frame. Resetting intervalTime to 0 drops any
        /// overshoot, so with duration 2 and interval 0.25 there are about eight updates. A
        /// duration of 0 or less goes straight to the success line.
        /// </summary>
        public async UniTask PrintLoadingOutput(string output, float duration, float interval, string successMessage)
        {
            // The "/" changes every interval
            string[] loadingSuffixes = { "... |", "... /", "... -", "... \\" };
            
            // Print initial output
            var outputMessage = await PrintOutput(output + " " + loadingSuffixes[0]);
            
            float elapsedTime = 0f;
            float intervalTime = 0f;
            int suffixIndex = 0;
            
            while (elapsedTime < duration)
            {
                elapsedTime += Time.deltaTime;
                intervalTime += Time.deltaTime;
                
                // Check if it's time to update the suffix
                if (intervalTime >= interval)
                {
                    // Cycle through the suffixes
                    suffixIndex = (suffixIndex + 1) % loadingSuffixes.Length;
                    await outputMessage.UpdateOutput(output + " " + loadingSuffixes[suffixIndex]);
                    intervalTime = 0f;
                }
                
                // Wait for a frame
                await UniTask.Yield();
            }
            
            await outputMessage.UpdateOutput(output + " ... " + successMessage);
        }
        
        private async UniTask PrintCountdownOutput(string output, float duration, string successMessage)
        {
            // F0 shows whole seconds, so duration 3 starts at "3" and then counts down about once
            // per second. Mathf.Max keeps the value from going negative on the last frame.
            float displayedTime = duration;
            var outputMessage = await PrintOutput($"{output} ... {displayedTime:F0}");
            
            float elapsedTime = 0f;
            float intervalTime = 0f;
            
            while (elapsedTime < duration)
            {
                elapsedTime += Time.deltaTime;
                intervalTime += Time.deltaTime;
                displayedTime = Mathf.Max(0, duration - elapsedTime);
                
                // Update the seconds once per second
                if (intervalTime >= 1f)
                {
                    await outputMessage.UpdateOutput($"{output} ... {displayedTime:F0}");
                    intervalTime = 0f;
                }

                // Wait for a frame
                await UniTask.Yield();
            }
            
            // Unlike the loading output, the success message replaces the whole line without the
            // original text.
            await outputMessage.UpdateOutput(successMessage);
        }
        
        /// <summary>
        /// Prints an uninstall output, containing a custom progress text,
        /// a progress bar, and a success message.
        /// Also allows for callbacks upon the start of each segment.
        /// </summary>
        /// <param name="progressText">The base to display, like [1] Uninstalling X Program</param>
        /// <param name="segments">The segments of the progress bar. All segments must be sequential (10, 25, 50, 100, etc) and the last must be 100</param>
        /// <param name="successMessage"></param>
        public async UniTask PrintUninstallOutput(string progressText, List<TerminalUninstallSegment> segments,
            string successMessage)
        {
            // Segments run in list order. Each bar update comes before that segment's start
            // actions, followed by a wait of segmentDuration seconds. The final line always shows
            // 100%, and an empty list jumps from 0 straight to 100.
            await PrintOutput(progressText);
            var outputMessage = await PrintOutput(FormatProgressBar(0));

            foreach (var segment in segments)
            {
                await outputMessage.UpdateOutput(FormatProgressBar(segment.segmentPercentage));
                segment.segmentStartActions?.RunActions();
                await UniTask.WaitForSeconds(segment.segmentDuration);
            }
            await outputMessage.UpdateOutput(FormatProgressBar(100) + " ... " + successMessage);
        }

        /// <summary>
        /// Expects 0 to 100. Integer division turns 25 into 2 filled and 8 empty cells:
        /// "[██▒▒▒▒▒▒▒▒] 25%". Outside that range one count goes negative and the string
        /// constructor throws.
        /// </summary>
        private string FormatProgressBar(int percentage)
        {
            int filledSegments = percentage / 10;
            int emptySegments = 10 - filledSegments;

            string filledBar = new string('█', filledSegments);
            string emptyBar = new string('▒', emptySegments);
            return $"[{filledBar}{emptyBar}] {percentage}%";
        }

        private async UniTask PrintDaemonSysMetricSequence()
        {
            // has to go in a line by line manner bc (a) the spacing needs to be perfect and (b) we need the most recent data. 
            var values = (DEDaemonMetric[])Enum.GetValues(typeof(DEDaemonMetric));
            foreach (var val in values)
            {
                await PrintOutput(DaemonSystemDataController.GetStringifyDaemonSysMetric(val, true));
                await UniTask.Delay(300);
            }
        }

        /// <summary>
        /// Called when the prompt needs to get reset--for example, when input is submitted and processed.
        /// </summary>
        public void ResetPrompt()
        {
            // While cutscene mode is on the prompt stays hidden. Otherwise the rows move to the
            // end so the prompt sits below the newest output.
            if (isCutsceneModeEnabled) return;
            
            foreach (GameObject promptInputRow in promptInputRows)
            {
                promptInputRow.transform.SetAsLastSibling();  // move to top of terminal instance 
                promptInputRow.SetActive(true);
            }
            inputFieldText.text = "";
        }
        #endregion Create + Add New Input Rows 

        /// <summary>
        /// This function creates a TerminalCommand based on the input.
        /// It will parse the input to find a matching command, and will assign the arguments to the command. 
        /// </summary>
        /// <param name="input"></param>
        /// <param name="source"></param>
        /// <returns> A new `TerminalCommand` struct </returns>
        private async UniTask<TerminalCommand> ConstructCommand(string input, TerminalCommandSource source)
        {
            // Item1 is used as the command word and Item2 as its arguments. An unrecognised source
            // gets an empty list, so nothing matches.
            var parsedInput = TerminalUtils.GetCommandString(input); // not always valid; not always a command
            List<TerminalCommandSO> validCommandSOs = source switch
            {
                TerminalCommandSource.PromptInput => currentTerminalCommands,
                TerminalCommandSource.Shell => shellCommands,
                TerminalCommandSource.TowerNavigation => currentTerminalCommands,
                _ => new List<TerminalCommandSO>()
            };
            
            var commandSO = await TerminalUtils.FindCommandByLocalizedInput(parsedInput.Item1, validCommandSOs);

            // A hijack overrides the lookup even when the input matched a real command, and its
            // arguments are dropped below.
            if (isTerminalHijacked)
            {
                commandSO = hijackCommand;
            }
            
            return new TerminalCommand
            {
                CommandType = commandSO ? commandSO.commandType : default(TerminalCommandType),
                CommandString = parsedInput.Item1, 
                Arguments = isTerminalHijacked ? "" : (commandSO ? parsedInput.Item2 : parsedInput.Item1),
                CommandSO = commandSO ? commandSO : unknownCommandSO
            };
        }
        
        private void ClearTerminalOutput()
        {
            // The count is read once. Because Destroy is deferred, children and indexes stay valid
            // during the loop. Prompt rows are kept. This clears whichever layout is current,
            // which may be the temporary one.
            var childrenCount = terminalLineLayoutRectTransform.childCount;
            for (int i = 0; i < childrenCount; i++)
            {
                var childObjectTransform = terminalLineLayoutRectTransform.GetChild(i);

                // Check if the child is not the prompt object
                if (!promptInputRows.Contains(childObjectTransform.gameObject)
                    && childObjectTransform.gameObject != terminalPromptText.gameObject)
                {
                    Destroy(childObjectTransform.gameObject);
                }
            }
            
            scroller.OnNewTerminalActivity();
        }
        
        #region Soft Window 
        public override async void ConfigureDefaultState()
        {
            string terminalTitle = await LocalizationUtils.GetLocalizedSoftwareString("Terminal_Title");
            
            WindowController.SetupAndFocusWindow(terminalTitle,
                DESoftwareType.Terminal,
                "soft_Terminal");
            
            // The window is set up on every call, but the defaults below apply only until the
            // startup sequence has run once.
            if (hasSetupFirstTime) return;
            
            // Configure remaining defaults -- send bootup sequence etc. 
            shouldPrintBootcopy = true;
            
            ResetPrompt();
        }
        #endregion Soft Window

        #region Listener Pattern
        /// <summary>
        /// Activates listening mode where the terminal will route input to the provided listener instead of normal command processing
        /// </summary>
        /// <param name="listener">The component ready to listener to the terminal</param>
        public async UniTask ActivateListener(ITerminalCommandListener listener)
        {
            // set the output prompt
            string outputPrompt = await listener.GetOutputPrompt();
            // Printed under the old prompt, before the listener becomes current.
            if (!string.IsNullOrEmpty(outputPrompt))
            {
                await PrintOutput(outputPrompt);
            }
            
            currentListener = listener;
            isInListeningMode = true;
            
            // Store the current input prompt and set the listener's prompt
            storedInputPromptText = inputPromptText;
            
            // Allow the listener to configure its state
            await listener.OnListenerActivated(this);
            // Set the new input prompt and reset
            string newPromptPrefix = listener.GetInputPromptPrefix();
            SetInputPromptText(newPromptPrefix);
            ResetPrompt();
        }
        
        private void DeactivateListener()
        {            
            // The listener is notified before its reference is dropped. The old prompt is restored
            // only if one was stored.
            currentListener?.OnListenerDeactivated();
            isInListeningMode = false;
            currentListener = null;
            
            // Restore the original input prompt
            if (!string.IsNullOrEmpty(storedInputPromptText))
            {
                SetInputPromptText(storedInputPromptText);
            }
            terminalPromptText.CustomizePromptText(inputPromptText);
        }
        
        /// <summary>
        /// Handle input when in listening mode
        /// </summary>
        private async UniTask HandleListeningInput(string input)
        {
            // Listening mode with no listener simply ends listening mode.
            if (currentListener == null)
            {
                DeactivateListener();
                return;
            }
            
            // A false result ends listening mode; true keeps routing later input to the listener.
            if (!await currentListener.HandleInput(input))
            {
                // if the listener tells us to stop, then stop
                DeactivateListener();
            }
            
            ResetPrompt();
        }
        #endregion
        
        #region Tower Terminal Navigation

        /// <summary>
        /// Clearing the list means ResetPrompt and cutscene toggling no longer touch the prompt row
        /// until EnableInputPrompt adds it back.
        /// </summary>
        public void DisableInputPrompt()
        {
            foreach (GameObject promptInputRow in promptInputRows)
            {
                promptInputRow.transform.SetAsLastSibling();  // move to top of terminal instance 
                promptInputRow.SetActive(false);
            }
            
            promptInputRows.Clear();
        }
        
        public void EnableInputPrompt()
        {
            promptInputRows.Add(terminalPromptText.gameObject);
            ResetPrompt();
        }

        /// <summary>
        /// This function is called only in the tower within the TowerController. 
        /// </summary>
        public void EnableCutsceneMode()
        {
            ToggleTerminalInputCutsceneMode(true);
        }

        public bool IsTerminalInCutsceneMode()
        {
            // True only while cutscene mode is on and the field is also non-interactable.
            return isCutsceneModeEnabled && !inputFieldText.interactable;
        }        
        
        public void ReplaceCurrentTerminalCommands(List<TerminalCommandSO> commands, List<TerminalParameterSO> parameters)
        {
            // Add clear to new command set, since clear should always be available via the terminal
            currentTerminalCommands.RemoveAll(x => x.commandType != TerminalCommandType.Clear);
            currentTerminalCommands.AddRange(commands);
            terminalInterpreter.SetCurrentValidParameters(currentTerminalCommands, parameters).Forget();
        }
        public void ReplaceCurrentTerminalParameters(List<TerminalParameterSO> parameters)
        {
            terminalInterpreter.SetCurrentValidParameters(currentTerminalCommands, parameters).Forget();
        }
        
        public void SetTerminalInputState(bool inputEnabled)
        {
            isInputEnabled = inputEnabled;
        }
        
        public string GetInterpreterParameterIdFromParameterString(string parameterString)
        {
            return terminalInterpreter.GetParameterIDFromLocalizedParameterString(parameterString);
        }
        
        public void ReplaceCurrentTowerNavigationCommands(TerminalCommandSO fakeTurnLeft, TerminalCommandSO fakeTurnRight)
        {
            // for the tower navigation state, we want to remove all other references to turn commands
            currentTerminalCommands.RemoveAll(x => x.commandType == TerminalCommandType.Turn);
            currentTerminalCommands.RemoveAll(x => x.commandType == TerminalCommandType.DEPRECATED_Turnright);
            
            // and then add the fake commands in
            currentTerminalCommands.Add(fakeTurnLeft);
            currentTerminalCommands.Add(fakeTurnRight);
        }

        /// <summary>
        /// From now on every submission resolves to hijackCmd with empty arguments, until
        /// ClearCurrentTerminalCommandsExceptConfrontFears resets it.
        /// </summary>
        public void HijackTowerTerminalWithCommand(TerminalCommandSO hijackCmd)
        {
            isTerminalHijacked = true;
            hijackCommand = hijackCmd;
        }

        /// <summary>
        /// Replaces both lists with a single command and a single parameter, and ends any hijack
        /// first.
        /// </summary>
        public void ClearCurrentTerminalCommandsExceptConfrontFears(TerminalCommandSO confrontCmd, TerminalParameterSO fearsParam)
        {
            isTerminalHijacked = false;
            hijackCommand = null;
            
            currentTerminalCommands.Clear();
            currentTerminalParameters.Clear();
            
            currentTerminalCommands.Add(confrontCmd);
            currentTerminalParameters.Add(fearsParam);
            terminalInterpreter.SetCurrentValidParameters(currentTerminalCommands, currentTerminalParameters).Forget();
        }
        #endregion 
        
        // All the below functions are just debug tools
        #region Debug (Attached to Buttons in Runtime)
        private void PrintOutputButton()
        {
            // Debug buttons send through the same event path as other senders, so they go through
            // ReceiveMessage like any other event.
            DETerminalEvent.Sender.PrintOutputEvent(printOutput, printOutputWithNewLine, printOutputRegainUserControl);
        }
        
        private void PrintLoadingOutputButton()
        {
            DETerminalEvent.Sender.PrintLoadingOutputEvent(printLoadingOutput, loadingOutputWithNewLine, loadingOutputDuration, loadingOutputInterval, loadingOutputSuccessMessage, loadingOutputRegainUserControl);
        }
        
        private void PrintCountdownOutputButton()
        {
            DETerminalEvent.Sender.PrintCountdownOutputEvent(printCountdownOutput, countdownOutputWithNewLine, countdownOutputDuration, countdownOutputSuccessMessage, countdownOutputRegainUserControl);
        }
        #endregion Debug (Attached to Buttons in Runtime)
    }
}
