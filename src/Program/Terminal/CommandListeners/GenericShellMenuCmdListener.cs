/*
 * Runs a terminal shell as a tree of menu nodes, keyed by id, that the player walks by typing
 * keywords. The constructor builds the id lookup and pushes the root onto a navigation stack.
 * OnListenerActivated must finish before input arrives, because it loads every localized prompt
 * and keyword that the handlers compare against, then prints the start text and shows the root.
 * HandleInput trims and upper-cases each line, tries the back aliases first, then dispatches on
 * the current node's type; moves go through NavigateToNode, which pushes the id, runs select
 * actions and redraws through DisplayCurrentNode. Output-style nodes pop themselves and redisplay
 * the parent, and some node types hand control to press-any-key callbacks that
 * OnListenerDeactivated detaches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.InputSystem;
using Audio;
using OS;
using Progress;
using SODefinitions;
using SODefinitions.Puzzle;
using Utils;
using Windows;
using UnityEngine.Serialization;

namespace Program.Terminal.CommandListeners
{
    /// <summary>
    /// Subclasses must override GetInputPromptPrefix, since the base version throws.
    /// </summary>
    public abstract class GenericShellMenuCmdListener : ITerminalCommandListener
    {
	    /// <summary>
	    /// Assigned on activation; every print, clear and close in this class goes through it.
	    /// </summary>
	    public TerminalController TerminalController { get; set; }
	    /// <summary>
	    /// Cached on activation; the two press-any-key handlers are attached to and removed from
	    /// its PressAnyKey action.
	    /// </summary>
	    protected PlayerControls playerControls;
	    
	    /// <summary>
	    /// Built once in the constructor and never changed, so the set of reachable nodes is fixed
	    /// per listener.
	    /// </summary>
	    private readonly Dictionary<string, MenuNode> menuNodes;
	    /// <summary>
	    /// Ids on the path from root to the current node, with the current node's id on top after
	    /// each move. Back pops one entry, output nodes pop themselves, and navigating to "ROOT"
	    /// clears it.
	    /// </summary>
	    private readonly Stack<string> navigationStack;
	    
	    /// <summary>
	    /// Stays null only when the root id was not found in the constructor; HandleInput then
	    /// returns false for every line.
	    /// </summary>
	    protected MenuNode currentNode;
	    
		/// <summary>
		/// Localized lines loaded in OnListenerActivated; they are null until then.
		/// </summary>
		protected string menuOptionsOutput;
		protected string menuBackOutput;
		protected string menuExitOutput;
	    private string menuYesNoInstructionOutput;
	    
	    /// <summary>
	    /// Id that was on top of the stack when a yes/no chain was entered from a non-yes/no node;
	    /// ExitYesNoTree unwinds the stack to it and then clears it.
	    /// </summary>
	    private string ynTreeRootNodeId;
	    
	    private string menuInvalidOptionOutput;
	    
	    private readonly string startOutputLocId;
	    
	    /// <summary>
	    /// Localization keys for the built-in keywords; the Back string may hold several
	    /// comma-separated aliases.
	    /// </summary>
	    private const string GenericShellMenuBackLocId = "CMD_GenericShellMenu_Back";
	    private const string GenericShellMenuExitLocId = "CMD_GenericShellMenu_Exit";
	    private const string GenericShellMenuYesLocId = "CMD_GenericShellMenu_Yes";
	    private const string GenericShellMenuYLocId = "CMD_GenericShellMenu_Y";
	    private const string GenericShellMenuNoLocId = "CMD_GenericShellMenu_No";
	    private const string GenericShellMenuNLocId = "CMD_GenericShellMenu_N";
	    
	    /// <summary>
	    /// Trimmed, non-empty Back aliases, e.g. a localized "BACK, B ," gives ["BACK", "B"].
	    /// </summary>
	    private List<string> genericShellMenuBackOptions;
	    private string genericShellMenuExit;
	    private string genericShellMenuYes;
	    private string genericShellMenuY;
	    private string genericShellMenuNo;
	    private string genericShellMenuN;
	    
	    private const char AliasSeparator = ',';
	    
        /// <summary>
        /// If the root id is missing, currentNode stays null and the stack stays empty, so the
        /// listener refuses all input.
        /// </summary>
        protected GenericShellMenuCmdListener(List<MenuNode> nodes, string rootNodeId, string startLocId)
        {
	        // Initialize menu system
	        menuNodes = nodes.ToDictionary(n => n.nodeId, n => n);
	        navigationStack = new Stack<string>();
	        startOutputLocId = startLocId;
            if (menuNodes.TryGetValue(rootNodeId, out var root))
            {
	            currentNode = root;
	            navigationStack.Push(rootNodeId);
            }
            else
            {
	            Debug.LogError($"UserAnalysisMenuCmdListener: Root node '{rootNodeId}' not found!");
            }
        }

        /// <summary>
        /// The terminal and controls are set first, and every string is loaded before anything is
        /// drawn, because DisplayCurrentNode and the input handlers read these fields.
        /// </summary>
        public virtual async UniTask OnListenerActivated(TerminalController terminal)
        {
	        TerminalController = terminal;
	        playerControls = DEInput.InputController.Instance.PlayerControls;
	        // Load localized strings
	        menuOptionsOutput = await LocalizationUtils.GetLocalizedTerminalString("CMD_Shell_MenuOptions");
	        menuBackOutput = await LocalizationUtils.GetLocalizedTerminalString("CMD_Shell_MenuBack");
	        menuExitOutput = await LocalizationUtils.GetLocalizedTerminalString("CMD_Shell_MenuExit");
	        menuInvalidOptionOutput = await LocalizationUtils.GetLocalizedTerminalString("CMD_Shell_MenuInvalidOption");
	        menuYesNoInstructionOutput = await LocalizationUtils.GetLocalizedTerminalString("CMD_Shell_MenuYesNoInstruction");
			
	        // gets a list of aliases for the back command
	        var aliases = new List<string>();
	        // StringSplitOptions.None keeps empty pieces; the trim and the filter that follow drop
	        // them.
	        var splitAliases = (await LocalizationUtils.GetLocalizedTerminalString(GenericShellMenuBackLocId))
		        .Split(AliasSeparator, StringSplitOptions.None);
	        aliases.AddRange(
		        splitAliases.Select(alias => alias.Trim())
			        .Where(trimmed => !string.IsNullOrEmpty(trimmed))
	        );
	        genericShellMenuBackOptions = aliases;
			
	        genericShellMenuExit = await LocalizationUtils.GetLocalizedTerminalString(GenericShellMenuExitLocId);
	        genericShellMenuYes = await LocalizationUtils.GetLocalizedTerminalString(GenericShellMenuYesLocId);
	        genericShellMenuY = await LocalizationUtils.GetLocalizedTerminalString(GenericShellMenuYLocId);
	        genericShellMenuNo = await LocalizationUtils.GetLocalizedTerminalString(GenericShellMenuNoLocId);
	        genericShellMenuN = await LocalizationUtils.GetLocalizedTerminalString(GenericShellMenuNLocId);
	        genericShellMenuN = await LocalizationUtils.GetLocalizedTerminalString(GenericShellMenuNLocId);
			
	        // The start text is printed before the root node, so it appears above the first menu.
	        var startOutput = await LocalizationUtils.GetLocalizedTerminalString(startOutputLocId);
	        await TerminalController.PrintOutput(startOutput);
	        AudioController.PlayInterruptableEvent(FMODEvents.Instance.randomTerminalBeep);
	        // A 0.05 second pause with a beep between printed lines, the same stagger used
	        // throughout DisplayCurrentNode.
	        await UniTask.WaitForSeconds(0.05f);
	        await DisplayCurrentNode();
        }

        /// <summary>
        /// Removes both press-any-key handlers whether or not they were attached; removing a
        /// delegate that is not subscribed leaves a C# event unchanged.
        /// </summary>
        public void OnListenerDeactivated()
        {
	        playerControls.Terminal.PressAnyKey.performed -= PressAnyKeyQuittableOutputInput;
	        playerControls.Terminal.PressAnyKey.performed -= PressAnyKeyExitShellInput;
        }
        
        /// <summary>
        /// Base version always throws, so every concrete listener must supply its own prompt.
        /// </summary>
        public virtual string GetInputPromptPrefix()
        {
	        throw new NotImplementedException("Override me");
        }
        
        /// <summary>
        /// This shell shows no output prompt.
        /// </summary>
        public UniTask<string> GetOutputPrompt()
        {
	        return UniTask.FromResult("");
        }

        /// <summary>
        /// Returns false after an exit command or a broken menu state (null node, bad node id,
        /// missing password), and true while the shell stays in use.
        /// </summary>
        public virtual async UniTask<bool> HandleInput(string input)
        {
	        if (currentNode == null)
	        {
		        Debug.LogError("UserAnalysisMenuCmdListener: Menu system corrupted. Exiting.");
		        return false;
	        }
	        
	        // Check for back option
	        string normalizedInput = input.Trim().ToUpperInvariant();
	        
	        // Back aliases are checked before the node type, so Back works on every node type,
	        // including password and output nodes.
	        bool isBackCMD = genericShellMenuBackOptions.Any(x => string.Equals(x, normalizedInput, StringComparison.OrdinalIgnoreCase));
	        if (isBackCMD)
	        {
		        return await HandleBackCommand();
	        }
	        
	        switch (currentNode.nodeType)
	        {
		        case MenuNodeType.Menu:
			        return await HandleMenuInput(normalizedInput);
		        case MenuNodeType.YesNo:
			        return await HandleYesNoInput(normalizedInput);
		        case MenuNodeType.Password:
			        return await HandlePasswordInput(normalizedInput);
		        case MenuNodeType.QuittableOutput:
			        // Type-to-exit nodes compare typed text; the other quittable nodes are closed
			        // by the press-any-key handler, so typed lines are ignored here.
			        if (currentNode.isTypeToExit)
			        {
				        return await HandleQuittableOutputInput(normalizedInput);
			        }
			        return true;
		        case MenuNodeType.Output:
		        // Any typed line on these nodes acts as Back.
		        case MenuNodeType.ConditionalOutput:
			        return await HandleOutputInput();
		        case MenuNodeType.ConditionalRoute:
			        Debug.LogWarning("Received input on a ConditionalRoute node — this shouldn't happen.");
			        return true;
		        default:
			        Debug.LogError("ShellMenuCmdListener: Unknown menu state. Exiting.");
			        return false;
	        }
        }

		/// <summary>
		/// Prints the node body, then the part specific to its type. For Output, ConditionalOutput,
		/// ConditionalRoute and non-quittable CustomOutput nodes it also moves on, so a call may
		/// change currentNode and the stack before it returns.
		/// </summary>
		protected virtual async UniTask DisplayCurrentNode()
        {
	        // Display node output (not YES/NO and QUITTABLE_OUTPUT)
	        if (currentNode.nodeType != MenuNodeType.QuittableOutput &&
	            !string.IsNullOrEmpty(currentNode.outputLocalizationId))
	        {
		        var output = await LocalizationUtils.GetLocalizedTerminalString(currentNode.outputLocalizationId);
		        await TerminalController.PrintOutput(output);
		        
		        // Stagger the output
		        AudioController.PlayInterruptableEvent(FMODEvents.Instance.randomTerminalBeep);
		        await UniTask.WaitForSeconds(0.05f);
	        }

	        switch (currentNode.nodeType)
	        {
		        case MenuNodeType.Menu:
			        // A menu with no options shows only its body and no exit or back hint.
			        if (currentNode.options.Count > 0)
			        {
				        await TerminalController.PrintOutput(menuOptionsOutput);
				        AudioController.PlayInterruptableEvent(FMODEvents.Instance.randomTerminalBeep);
						// Stagger the output
						await UniTask.WaitForSeconds(0.05f);
				        foreach (var option in currentNode.options)
				        {
					        // Only the first alias of each option is listed; an option localized
					        // as "OPEN, O" is shown as "  - OPEN".
					        var keyword = await option.GetInputKeyword();
					        await TerminalController.PrintOutput("  - " + keyword.First());
					        AudioController.PlayInterruptableEvent(FMODEvents.Instance.randomTerminalBeep);
					        // Stagger the output
					        await UniTask.WaitForSeconds(0.05f);
				        }
				        
				        // The node whose id is literally "ROOT" gets the exit hint; every other
				        // menu gets the back hint.
				        if (currentNode.nodeId == "ROOT")
				        {
					        await TerminalController.PrintOutput(menuExitOutput ?? "");
					        AudioController.PlayInterruptableEvent(FMODEvents.Instance.randomTerminalBeep);
				        }
				        else
				        {
					        await TerminalController.PrintOutput(menuBackOutput ?? "");
					        AudioController.PlayInterruptableEvent(FMODEvents.Instance.randomTerminalBeep);
				        }
			        }
			        break;
		        case MenuNodeType.YesNo:
			        // Yes/no nodes run their select actions here, because NavigateToNode skips
			        // them for this type.
			        if (currentNode.onSelectActions)
			        {
				        var onSelectTask = currentNode.onSelectActions.RunActionsAsUniTask();
				        await UniTask.WhenAll(onSelectTask);
			        }
			        await TerminalController.PrintOutput(menuYesNoInstructionOutput);
			        AudioController.PlayInterruptableEvent(FMODEvents.Instance.randomTerminalBeep);
			        break;
		        case MenuNodeType.QuittableOutput:
			        var quittableOutput = await LocalizationUtils.GetLocalizedTerminalString(currentNode.outputLocalizationId);
			        if (currentNode.onSelectActions)
			        {
				        var onSelectTask = currentNode.onSelectActions.RunActionsAsUniTask();
				        await UniTask.WhenAll(onSelectTask);
			        }
			        // Without type-to-exit, the text is printed as quittable output and any key
			        // returns to the parent through PressAnyKeyQuittableOutputInput; with it, the
			        // text is printed normally and HandleQuittableOutputInput waits for the
			        // expected word.
			        if (!currentNode.isTypeToExit)
			        {
				        await TerminalController.PrintQuittableOutput(quittableOutput);
				        AudioController.PlayInterruptableEvent(FMODEvents.Instance.randomTerminalBeep);
				        playerControls.Terminal.PressAnyKey.performed += PressAnyKeyQuittableOutputInput;
			        }
			        else
			        {
			            await TerminalController.PrintOutput(quittableOutput ?? "");
				        AudioController.PlayInterruptableEvent(FMODEvents.Instance.randomTerminalBeep);
			        }
			        break;
		        case MenuNodeType.ConditionalOutput:
			        // Conditions are evaluated once, on display. On success the success actions
			        // finish before the success text prints.
			        bool conditionsMet = await currentNode.nodeConditions.EvaluateAsync();

			        if (conditionsMet)
			        {
				        var successOutput = await LocalizationUtils.GetLocalizedTerminalString(currentNode.successOutputLocID);
				        if (currentNode.onSuccessActions)
				        {
					        var onSuccessTask = currentNode.onSuccessActions.RunActionsAsUniTask();
					        await UniTask.WhenAll(onSuccessTask);
				        }
				        await TerminalController.PrintOutput(successOutput);
				        AudioController.PlayOneShot(FMODEvents.Instance.terminalSuccess);
			        }
			        else
			        {
				        var failureOutput = await LocalizationUtils.GetLocalizedTerminalString(currentNode.failureOutputLocID);
				        await TerminalController.PrintOutput(failureOutput);
				        AudioController.PlayOneShot(FMODEvents.Instance.terminalFailure);
			        }
			        // Either way the node is then popped and its parent redrawn, so the player
			        // never types on this node.
			        await ExitOutputNode();
			        break;
		        case MenuNodeType.CustomOutput:
			        // Cutscene mode stays on while the outputs execute one after another in list
			        // order; only the non-quittable path switches it back off.
			        TerminalController.ToggleTerminalInputCutsceneMode(true);
			        foreach (TerminalOutputType t in currentNode.outputs)
			        {
				        await t.Execute(TerminalController);
			        }
			        
			        // A quittable node either loads a scene and closes the terminal, or prints its
			        // text and waits for any key to close the terminal.
			        if (!currentNode.isQuittableNode)
			        {
				        await ExitOutputNode();
				        TerminalController.ToggleTerminalInputCutsceneMode(false);
			        }
			        else
			        {
				        if (currentNode.isSceneTransitionNode)
				        {
						  DESceneUtils.LoadScene(currentNode.sceneTransition, UnityEngine.SceneManagement.LoadSceneMode.Single);
						  TerminalController.CloseTerminalInstance();
				        }
				        else
				        {
						  var quittableNodeOutput = await LocalizationUtils.GetLocalizedTerminalString(currentNode.quittableOutputLocID);
						  await TerminalController.PrintOutput(quittableNodeOutput);
						  AudioController.PlayInterruptableEvent(FMODEvents.Instance.randomTerminalBeep);
						  playerControls.Terminal.PressAnyKey.performed += PressAnyKeyExitShellInput;
				        }
			        }
			        break;
		        case MenuNodeType.Output:
			        await ExitOutputNode();
			        break;
		        case MenuNodeType.ConditionalRoute:
			        // Pop the current conditional node off the stack before navigating
			        // so "Back" from the route target doesn't loop back here
			        navigationStack.Pop();

			        // Evaluate route conditions in order, first match wins
			        string resolvedNodeId = currentNode.defaultRouteNodeId;
			        foreach (var routeEntry in currentNode.routeConditions)
			        {
				        if (await routeEntry.condition.EvaluateAsync())
				        {
					        resolvedNodeId = routeEntry.targetNodeId;
					        break;
				        }
			        }

			        // The route node is already popped, so the target is pushed directly above the
			        // route node's parent.
			        await NavigateToNode(resolvedNodeId);
			        break;
		        // A password node shows only its body; HandlePasswordInput checks what is typed.
		        case MenuNodeType.Password:
			        break;
	        }
        }

		/// <summary>
		/// Pops the current node, makes the new top current and redraws it. Needs at least two
		/// entries on the stack, because Stack.Peek on an empty stack throws
		/// InvalidOperationException.
		/// </summary>
		private async UniTask ExitOutputNode()
		{
			navigationStack.Pop();
			
			// Get the previous node and set it as current
			var previousNodeId = navigationStack.Peek();
			currentNode = menuNodes[previousNodeId];
			
			// Display the parent menu
			await DisplayCurrentNode();
		}
        
		/// <summary>
		/// Runs once per attachment because it unsubscribes itself; it moves back to the parent
		/// without redrawing it.
		/// </summary>
		protected void PressAnyKeyQuittableOutputInput(InputAction.CallbackContext context)
		{
			TerminalController.ExitQuittableOutput();
			AudioController.PlayInterruptableEvent(FMODEvents.Instance.randomTerminalBeep);
			playerControls.Terminal.PressAnyKey.performed -= PressAnyKeyQuittableOutputInput;
			PopCurrentNode();
		}
		
		/// <summary>
		/// Unsubscribes first, then closes the terminal, so one key press closes it once.
		/// </summary>
		private void PressAnyKeyExitShellInput(InputAction.CallbackContext context)
		{
			playerControls.Terminal.PressAnyKey.performed -= PressAnyKeyExitShellInput;
			TerminalController.CloseTerminalInstance();
		}

		/// <summary>
		/// Does the same stack step as ExitOutputNode without redrawing; callers display afterwards
		/// when needed.
		/// </summary>
		private void PopCurrentNode()
		{
			navigationStack.Pop();
			
			// Get the previous node and set it as current
			var previousNodeId = navigationStack.Peek();
			currentNode = menuNodes[previousNodeId];
		}

        /// <summary>
        /// The exit word is recognised only on menu nodes; it closes the terminal and returns
        /// false.
        /// </summary>
        private async UniTask<bool> HandleMenuInput(string input)
        {
	        if (input.Equals(genericShellMenuExit, StringComparison.OrdinalIgnoreCase))
	        {
		        TerminalController.CloseTerminalInstance();
		        return false;
	        }
				
	        // Navigate to next node, if invalid default node warning
	        var matchingOption = (await currentNode.GetLocalizedMenuOptions())
			        .FirstOrDefault(o =>
				        !o.hasOverwriteKeyword
					        ? o.inputKeywords.Any(x => string.Equals(x, input, StringComparison.OrdinalIgnoreCase))
					        : o.overwriteKeyword.Equals(input, StringComparison.OrdinalIgnoreCase));
	        
	        if (matchingOption != null)
	        {
		        return await NavigateToNode(matchingOption.nextNodeId);
	        }

	        // Invalid Input
	        await TerminalController.PrintOutput(menuInvalidOptionOutput);
	        await DisplayCurrentNode();
	        return true;
        }

        /// <summary>
        /// Both the short and the long yes word are accepted, but the target is the option whose
        /// aliases include the short localized Y. With no such option the input falls through to
        /// the invalid message. Either no word unwinds the chain through ExitYesNoTree.
        /// </summary>
        private async UniTask<bool> HandleYesNoInput(string input)
        {
	        // Check localized input
	        if (input.Equals(genericShellMenuY, StringComparison.OrdinalIgnoreCase) ||
	            input.Equals(genericShellMenuYes, StringComparison.OrdinalIgnoreCase))
	        {
		        var yOption = (await currentNode.GetLocalizedMenuOptions())
			        .FirstOrDefault(o =>
				        o.inputKeywords.Any(x => string.Equals(x, genericShellMenuY, StringComparison.OrdinalIgnoreCase)));
		        
		        if (yOption != null) return await NavigateToNode(yOption.nextNodeId);
	        }
	        else if (input.Equals(genericShellMenuN, StringComparison.OrdinalIgnoreCase) ||
	            input.Equals(genericShellMenuNo, StringComparison.OrdinalIgnoreCase))
	        {
		        return await ExitYesNoTree();
	        }

	        // Invalid input
	        await TerminalController.PrintOutput(menuInvalidOptionOutput);
	        await TerminalController.PrintOutput(menuYesNoInstructionOutput);
	        return true;
        }

        /// <summary>
        /// An empty correct password logs an error and returns false. The alternate password is
        /// checked first: it prints its own text with the failure sound and stays on the node. The
        /// correct one prints success, runs the success actions and goes to ROOT; anything else
        /// prints failure and stays.
        /// </summary>
        private async UniTask<bool> HandlePasswordInput(string input)
        {
	        var correctPwd = await LocalizationUtils.GetLocalizedTerminalString(currentNode.correctPasswordLocId);
	        
	        if (string.IsNullOrWhiteSpace(correctPwd))
	        {
		        Debug.LogError($"Password node '{currentNode.nodeId}' has no correct password set!");
		        return false;
	        }

	        if (currentNode.hasAlternatePassword)
	        {
		        var altPwd = await LocalizationUtils.GetLocalizedTerminalString(currentNode.alternatePasswordLocId);
		        
		        if (string.IsNullOrWhiteSpace(altPwd))
		        {
			        Debug.LogError($"Password node '{currentNode.nodeId}' has no alt password set but hasAltPwd is true!");
			        return false;
		        }

		        if (input.Equals(altPwd, StringComparison.OrdinalIgnoreCase))
		        {
			        var alternatePwdOutput = await LocalizationUtils.GetLocalizedTerminalString(currentNode.alternatePwdOutputLocID);
			        await TerminalController.PrintOutput(alternatePwdOutput);
			        AudioController.PlayOneShot(FMODEvents.Instance.terminalFailure);
			        return true;
		        }
	        }
			
	        // Take in case insensitivity
	        if (input.Equals(correctPwd, StringComparison.OrdinalIgnoreCase))
	        {
		        var successOutput = await LocalizationUtils.GetLocalizedTerminalString(currentNode.successOutputLocID);
		        await TerminalController.PrintOutput(successOutput);
		        AudioController.PlayOneShot(FMODEvents.Instance.terminalSuccess);
		        
		        // Success OnSuccess Events
		        if (currentNode.onSuccessActions)
		        {
			        var onSuccessTask = currentNode.onSuccessActions.RunActionsAsUniTask();
			        await UniTask.WhenAll(onSuccessTask);
		        }
		        
		        // Navigating to "ROOT" clears the stack, so Back history from before the password
		        // is discarded.
		        return await NavigateToNode("ROOT");
	        }
	                    
	        // Wrong password
	        var failureOutput = await LocalizationUtils.GetLocalizedTerminalString(currentNode.failureOutputLocID);
	        await TerminalController.PrintOutput(failureOutput);
	        AudioController.PlayOneShot(FMODEvents.Instance.terminalFailure);
	        return true;
        }

        /// <summary>
        /// expectedInput is a localization key, resolved before comparing. A match closes the
        /// window through its WindowController component; otherwise the terminal is cleared and the
        /// node text printed again. Always returns true.
        /// </summary>
        private async UniTask<bool> HandleQuittableOutputInput(string input)
        {
	        var localizedExpectedInput = await LocalizationUtils.GetLocalizedTerminalString(currentNode.expectedInput);

	        if (string.Equals(input, localizedExpectedInput, StringComparison.OrdinalIgnoreCase))
	        {
		        TerminalController.GetComponent<WindowController>()
			        .CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation);
	        }
	        else
	        {
		        TerminalController.ClearTerminal();
		        var output = await LocalizationUtils.GetLocalizedTerminalString(currentNode.outputLocalizationId);
		        await TerminalController.PrintOutput(output);
	        }
	        return true;
        }
        
        private async UniTask<bool> HandleOutputInput()
        {
	        return await HandleBackCommand();
        }

        /// <summary>
        /// Returns false for an empty or unknown id without changing state. For example, with stack
        /// [ROOT, MENU_A] and an option leading to yes/no node Q1, ynTreeRootNodeId becomes MENU_A
        /// and the stack becomes [ROOT, MENU_A, Q1].
        /// </summary>
        private async UniTask<bool> NavigateToNode(string nodeId)
        {
	        if (string.IsNullOrEmpty(nodeId))
	        {
		        Debug.LogError("UserAnalysisMenuCmdListener: Null or empty node found. Invalid menu state. Exiting.");
		        return false;
	        }
	        
	        if (!menuNodes.TryGetValue(nodeId, out var nextNode))
	        {
		        Debug.LogError($"UserAnalysisMenuCmdListener: Node '{nodeId}' not found. Invalid menu state. Exiting.");
		        return false;
	        }
	        // check if this node is a ynTree Node on the first entry
	        if (nextNode.nodeType == MenuNodeType.YesNo && currentNode.nodeType != MenuNodeType.YesNo)
	        {
		        // Peek runs before the push below, so it records the node the chain was entered
		        // from.
		        ynTreeRootNodeId = navigationStack.Peek();
	        }
	        
	        // Reset stack to root for navigating to some nodes
	        if (nodeId == "ROOT")
	        {
		        // Cleared before the push, so ROOT ends up as the only entry.
		        navigationStack.Clear();
	        }
			
	        navigationStack.Push(nodeId);
	        currentNode = nextNode;
			
	        // Yes/no and quittable output nodes run their select actions inside
	        // DisplayCurrentNode; for the others all actions start here at once and the node is
	        // drawn only after every one finishes.
	        if (currentNode.onSelectActions && currentNode.nodeType != MenuNodeType.YesNo &&
	            currentNode.nodeType != MenuNodeType.QuittableOutput)
	        {
		        // Each action's Execute coroutine is run on DECoroutineRunner.Instance and wrapped
		        // as a UniTask.
		        var onSelectTasks = currentNode.onSelectActions.actions
			        .Select(action => action.Execute().ToUniTask(DECoroutineRunner.Instance))
			        .ToList();

		        // Wait for all of them at once
		        await UniTask.WhenAll(onSelectTasks);
	        }
			
	        await DisplayCurrentNode();
	        return true;
        }
        
        /// <summary>
        /// If no chain root is recorded, it behaves like Back. Otherwise it pops until the recorded
        /// id is on top, e.g. [ROOT, MENU_A, Q1, Q2] becomes [ROOT, MENU_A] and MENU_A is shown. If
        /// the id is never found the stack empties and the id is pushed alone.
        /// </summary>
        private async UniTask<bool> ExitYesNoTree()
        {
	        // Check if YN tree exists, could potentially be null (shouldn't happen unless bug)
	        if (string.IsNullOrEmpty(ynTreeRootNodeId)) return await HandleBackCommand();
        
	        // Keep on popping the stack until its hit the current yN tree root
	        while (navigationStack.Count > 0)
	        {
		        if (navigationStack.Peek() == ynTreeRootNodeId) break;
		        navigationStack.Pop();
	        }
	        if (navigationStack.Count == 0) navigationStack.Push(ynTreeRootNodeId);
		        
	        // Get the previous node and set it as current
	        var previousNodeId = navigationStack.Peek();
	        currentNode = menuNodes[previousNodeId];
        
	        // Display the parent menu
	        ynTreeRootNodeId = null;
	        await DisplayCurrentNode();
	        return true;
        }
        
        private async UniTask<bool> HandleBackCommand()
        {
	        // special case
	        var cNodeType = currentNode.nodeType;
	        // The `is` pattern binds before &&, so this tests (YesNo or Password) and a recorded
	        // chain root; a password node reached from a yes/no chain therefore backs out of the
	        // whole chain.
	        if (cNodeType is MenuNodeType.YesNo or MenuNodeType.Password && !string.IsNullOrEmpty(ynTreeRootNodeId))
	        {
		        return await ExitYesNoTree();
	        }
	        
	        // At the root, with one entry or none left, Back only redraws the current node.
	        if (navigationStack.Count <= 1)
	        {
		        await DisplayCurrentNode();
		        return true;
	        }
	        
	        PopCurrentNode();
	        await DisplayCurrentNode();
	        return true;
        }
    }
		
    // Menu Node and Options

	[Serializable]
    public class MenuNode
    {
        /// <summary>
        /// Key in the listener's lookup; must be unique across the node list.
        /// </summary>
        public string nodeId;
        /// <summary>
        /// Chooses both how the node is displayed and which handler reads input on it.
        /// </summary>
        public MenuNodeType nodeType;
        public string outputLocalizationId;
        /// <summary>
        /// Read by Menu and YesNo nodes; the order of the list sets display order and match
        /// priority.
        /// </summary>
        public List<MenuOption> options = new List<MenuOption>();
        public bool hasNodeSelectActions;
        /// <summary>
        /// Run when the node is entered, either in NavigateToNode or in DisplayCurrentNode
        /// depending on the type.
        /// </summary>
        public ActionContainer onSelectActions;
        
        public string correctPasswordLocId;
        public bool hasAlternatePassword;
        public string alternatePasswordLocId;
        
        /// <summary>
        /// For QuittableOutput nodes: when true the node waits for the typed expectedInput instead
        /// of any key.
        /// </summary>
        public bool isTypeToExit;
        public string expectedInput;
        
        [FormerlySerializedAs("onCorrectPasswordActions")]
        public ActionContainer onSuccessActions;
        public string successOutputLocID; // success output
        public string alternatePwdOutputLocID;
        public string failureOutputLocID; // failure output
        
        /// <summary>
        /// Evaluated by ConditionalOutput nodes to choose the success or failure text.
        /// </summary>
        public ConditionContainer nodeConditions;
        
        [Tooltip("Ordered list of conditions. First matching condition determines the target node.")]
        public List<ConditionalRouteEntry> routeConditions = new List<ConditionalRouteEntry>();
        
        [Tooltip("Fallback node if no conditions match.")]
        public string defaultRouteNodeId;
		
        // Strings must be converted to their loc strings prior to being called.
		#region Localization Code
		
        [Serializable]
		public class MenuOption
		{
			/// <summary>
			/// Localizes to a comma-separated alias list; the first alias is the one shown in the
			/// menu.
			/// </summary>
			public string inputKeywordLocId;
			public string nextNodeId;
			/// <summary>
			/// When true, overwriteKeywordLocId replaces the aliases for matching, while the first
			/// alias is still the one listed.
			/// </summary>
			public bool hasOverwriteKeyword;
			public string overwriteKeywordLocId;

			private const char AliasSeparator = ',';
			
			/// <summary>
			/// Same split, trim and filter as the Back aliases, e.g. "OPEN, O" gives ["OPEN", "O"].
			/// </summary>
			public async UniTask<List<string>> GetInputKeyword()
			{
				var aliases = new List<string>();
				var splitAliases = (await LocalizationUtils.GetLocalizedTerminalString(inputKeywordLocId))
					.Split(AliasSeparator, StringSplitOptions.None);
				aliases.AddRange(
					splitAliases.Select(alias => alias.Trim())
						.Where(trimmed => !string.IsNullOrEmpty(trimmed))
					);
				return aliases;
			}

			/// <summary>
			/// Returns the whole localized string with the replacements applied, without splitting
			/// it into aliases.
			/// </summary>
			public async UniTask<string> GetInputKeywordWithReplacement(IList<object> replacements)
			{
				return await LocalizationUtils
					.GetLocalizedTerminalString(inputKeywordLocId, replacements);
			}

			public async UniTask<string> GetOverwriteKeyword()
			{
				return await LocalizationUtils.GetLocalizedTerminalString(overwriteKeywordLocId);
			}
		}
		
		/// <summary>
		/// Resolved copy of a MenuOption, built fresh for each input so matching compares localized
		/// text.
		/// </summary>
		public class LocalizedMenuOption
		{
			public List<string> inputKeywords;
			public string nextNodeId;
			public bool hasOverwriteKeyword;
			public string overwriteKeyword = "";
		}
        
        /// <summary>
        /// Resolves options in list order, two lookups each; the overwrite string is fetched even
        /// when hasOverwriteKeyword is false.
        /// </summary>
        public async UniTask<List<LocalizedMenuOption>> GetLocalizedMenuOptions()
        {
	        var localizedOptions = new List<LocalizedMenuOption>();
	        foreach (var menuOption in options)
	        {
		        var keyword = await menuOption.GetInputKeyword();
		        var overwriteKeyword =  await menuOption.GetOverwriteKeyword();
		        localizedOptions.Add(new LocalizedMenuOption
		        {
			        inputKeywords = keyword,
			        nextNodeId = menuOption.nextNodeId,
			        hasOverwriteKeyword = menuOption.hasOverwriteKeyword,
			        overwriteKeyword = overwriteKeyword
		        });
	        }
	        return localizedOptions;
        }
		
        #endregion
        
        // ALL YUMMY OUTPUT TYPES IN
        
        private IEnumerable<Type> GetOutputTypes()
        {
	        // Scans every loaded assembly for concrete types assignable to TerminalOutputType.
	        return AppDomain.CurrentDomain.GetAssemblies()
		        .SelectMany(s => s.GetTypes())
		        .Where(p => typeof(TerminalOutputType).IsAssignableFrom(p) && !p.IsAbstract);
        }
        
        /// <summary>
        /// Used only on quittable CustomOutput nodes: when true, sceneTransition is loaded in
        /// Single mode and the terminal closes.
        /// </summary>
        [SerializeField]
        public bool isSceneTransitionNode;
        
        [SerializeField]
        public DEScene sceneTransition;
        
        /// <summary>
        /// SerializeReference lets the list hold different TerminalOutputType subclasses;
        /// CustomOutput nodes execute them in order.
        /// </summary>
        [SerializeReference] 
        public List<TerminalOutputType> outputs = new List<TerminalOutputType>();
        
        // QUIT OUTPUT SHENANIGANS
        public bool isQuittableNode;
        /// <summary>
        /// Printed by a quittable CustomOutput node before any key closes the terminal.
        /// </summary>
        public string quittableOutputLocID;
    }
    
    /// <summary>
    /// One ordered rule of a ConditionalRoute node: the first entry whose condition holds supplies
    /// the target id, otherwise defaultRouteNodeId is used.
    /// </summary>
    [Serializable]
    public class ConditionalRouteEntry
    {
        [Tooltip("Condition to evaluate. Entries are checked in order; first match wins.")]
        public ConditionContainer condition;

        [Tooltip("Node to navigate to if this condition is true.")]
        public string targetNodeId;
    }
}
