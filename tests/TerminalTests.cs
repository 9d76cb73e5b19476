/*
 * Tests the terminal program: command output and actions, help paging, parameters, unknown
 * commands, aliases, and two listeners that take over input (a menu with "back" and a password
 * prompt). Commands and parameters are built as in-memory ScriptableObjects, and their texts are
 * registered as en-US strings in the TerminalCommandOutput table. Open boots Halibut's desktop,
 * puts the commands on the Terminal prefab and spawns the window. Type then submits a line and
 * steps frames, and the asserts read printed lines, the prompt, observer events and tower flags.
 * Each test starts with Front.Fresh, so the tower repository is built anew from an empty folder
 * and every flag begins false.
 */
using Audio;
using DEInput;
using Event;
using OS;
using OS.Themes;
using Program;
using Program.Terminal;
using Program.Terminal.CommandListeners;
using Program.Terminal.InputPrompt;
using Progress;
using Progress.SaveData.Tower;
using SODefinitions.Puzzle;
using SODefinitions.Themes;
using SODefinitions.TerminalSO;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using Windows;
using Xunit;
using static Host.BootScene;
using Host;

namespace Tests;

public class TerminalTests
{
    /// <summary>
    /// The same path is given to the spawned window and to each listener's
    /// terminalInstanceFilepath.
    /// </summary>
    private const string TerminalPath = "C:/users/Halibut/Desktop/terminal.nsh";
    private const string CommandTable = "TerminalCommandOutput";

    private sealed class TerminalEvents : IDESubscriber<DETerminalEvent>
    {
        /// <summary>
        /// Only InterpretedValidCommand events are kept, as pairs of command type and argument.
        /// </summary>
        public readonly List<(TerminalCommandType, string)> Interpreted = new();

        public void ReceiveMessage(DETerminalEvent message)
        {
            if (message.EventType == DETerminalEventType.InterpretedValidCommand) Interpreted.Add((message.CommandType, message.CommandArgument));
        }
    }

    private sealed class Terminal
    {
        public TerminalController Controller;
        public TMP_InputField Input;
        /// <summary>
        /// Lines also holds PromptRow, which is why Output reads only children that have a
        /// TerminalOutputController.
        /// </summary>
        public Transform Lines;
        public TMP_Text Prompt;

        /// <summary>The text of each printed line (submitted inputs and outputs), in order.</summary>
        public List<string> Output() => Enumerable.Range(0, Lines.childCount).Select(Lines.GetChild)
            .Where(line => line.GetComponent<TerminalOutputController>())
            .Select(line => line.Find("Output").GetComponent<TMP_Text>().text).ToList();
    }

    private static ActionContainer Actions(params DEAction[] actions)
    {
        var container = ScriptableObject.CreateInstance<ActionContainer>();
        container.actions = actions.ToList();
        return container;
    }

    /// <summary>
    /// Builds an action that sets the given bool key to true in the Tower repository; the tests
    /// read it back through TowerPersistenceRepository getters.
    /// </summary>
    private static DEAction SetTowerFlag(DETowerPersistenceKeys key)
    {
        var action = new DESetBoolPersistenceValueAction();
        Set(action, "repository", DEPersistenceRepository.Tower);
        Set(action, "towerPersistenceKey", key);
        Set(action, "value", true);
        return action;
    }

    private static TerminalCommandSO Command(TerminalCommandType type, string name, ActionContainer actions = null)
    {
        var command = WindowPrefabs.Command(type, name);
        command.commandActionContainer = actions;
        // The command's name is registered as the text of its string id, so typing the name
        // matches the command.
        LocalizationSettings.RegisterString("en-US", CommandTable, command.cmdStringLocId, name);
        return command;
    }

    private static void Say(string key, string text) => LocalizationSettings.RegisterString("en-US", CommandTable, key, text);

    // The host's Terminal window, given the commands and parameters of the test.
    private static void TerminalCommands(List<TerminalCommandSO> commands, List<TerminalParameterSO> parameters)
    {
        // These are set on the Terminal prefab before Open spawns the window from it.
        var terminal = WindowPrefabs.Of<TerminalController>(DESoftwareType.Terminal);
        Set(terminal, "unknownCommandSO", Command(TerminalCommandType.Unknown, "unknown"));
        Set(terminal, "helpCommandSO", Command(TerminalCommandType.Help, "help"));
        Set(terminal, "morehelpCommandSO", Command(TerminalCommandType.Morehelp, "morehelp"));
        Set(terminal, "currentTerminalCommands", commands);
        Set(terminal, "currentTerminalParameters", parameters);
    }

    // Halibut's desktop as the host builds it, then the Terminal window spawned and set up as a .nsh file opens it.
    private static Terminal Open(List<TerminalCommandSO> commands, List<TerminalParameterSO> parameters = null)
    {
        Assert.True(Host.BootScene.Boot(DEScene.HalibutDesktop));
        TerminalCommands(commands, parameters ?? new List<TerminalParameterSO>());

        WindowController window = null;
        Front.InFrame(async () =>
        {
            // The spawn has to finish within this one frame, because window is checked for null
            // right after the single step.
            window = await WindowSpawnerController.SpawnWindow(new WindowRecipe(DESoftwareType.Terminal, TerminalPath, WindowSpawningType.Centered));
            window.SetUniqueInstance(true);
            window.SetupAndFocusWindow("terminal.nsh", DESoftwareType.Terminal, TerminalPath);
        });
        Assert.NotNull(window);
        var controller = window.GetComponent<TerminalController>();
        // The controller gets up to ten frames to finish its awake work, then two more frames
        // before the line objects are read.
        Assert.True(EngineLoop.RunUntil(() => controller.AwakeCompleted.IsCompleted, 10));
        EngineLoop.RunFrames(2);
        return new Terminal
        {
            Controller = controller,
            Input = window.GetComponentInChildren<TMP_InputField>(),
            Lines = window.transform.Find("MainPanel/Lines"),
            Prompt = window.transform.Find("MainPanel/Lines/PromptRow/Prompt").GetComponent<TMP_Text>(),
        };
    }

    // Types a line and presses Enter, as the input field submits it.
    private static void Type(Terminal terminal, string line)
    {
        Front.InFrame(() =>
        {
            // The text is set first and onSubmit is invoked with it, as pressing Enter does; six
            // frames then let the output print.
            terminal.Input.text = line;
            terminal.Input.onSubmit.Invoke(terminal.Input.text);
        });
        EngineLoop.RunFrames(6);
    }

    private static TerminalCommandSO Chant(out TerminalParameterSO loud)
    {
        var chant = Command(TerminalCommandType.Chant, "chant", Actions(SetTowerFlag(DETowerPersistenceKeys.HasSeenDEAnalysisCipher)));
        // Outputs follow CMD_<name>_<case>. For example, "chant" prints "You chant.", and "chant
        // softly" fills {0} to print "Nothing answers softly."
        Say("CMD_chant_Empty", "You chant.");
        Say("CMD_chant_Wrong", "Nothing answers {0}.");
        Say("CMD_chant_Loud", "The walls shake.");
        // The parameter "loud" brings its own output and its own action, which sets
        // HasUnlockedAdminsJournal; the command's action sets HasSeenDEAnalysisCipher.
        loud = ScriptableObject.CreateInstance<TerminalParameterSO>();
        loud.parameterID = "loud";
        loud.CommandOutputs = new Dictionary<TerminalCommandType, string> { [TerminalCommandType.Chant] = "CMD_chant_Loud" };
        loud.CommandActions = new Dictionary<TerminalCommandType, ActionContainer>
        {
            [TerminalCommandType.Chant] = Actions(SetTowerFlag(DETowerPersistenceKeys.HasUnlockedAdminsJournal)),
        };
        return chant;
    }

    [Fact]
    public void SubmittedCommandPrintsItsOutputAndRunsItsActions()
    {
        Front.Fresh();
        var terminal = Open(new List<TerminalCommandSO> { Chant(out _) });
        var events = new TerminalEvents();
        DETerminalObserver.Instance.AddSubscriber(events);
        try
        {
            Type(terminal, "chant");

            // The submitted input is printed first and then the output. The event carries an empty
            // argument, and the input field is cleared.
            Assert.Equal(new[] { "chant", "You chant." }, terminal.Output());
            Assert.True(TowerPersistenceRepository.Instance.GetHasSeenDEAnalysisCipher());
            Assert.Equal((TerminalCommandType.Chant, ""), Assert.Single(events.Interpreted));
            Assert.Equal("", terminal.Input.text);
        }
        finally
        {
            DETerminalObserver.Instance.DeleteSubscriber(events);
        }
    }

    [Fact]
    public void HelpListsThreeCommandsThenMorehelpWhichListsTheRest()
    {
        Front.Fresh();
        var terminal = Open(new[] { "chant", "sing", "hum", "whistle" }.Select(name =>
        {
            var command = Command(TerminalCommandType.Chant, name);
            command.shouldAppearInHelpCommand = true;
            command.helpOutputID = name + " (help)";
            return command;
        }).ToList());

        Type(terminal, "help");
        // Of the four help commands, help shows the first three joined by newlines and then
        // CMD_morehelp_Help as it stands, since no text is registered for that key. Skip(2) drops
        // help's own two lines.
        Assert.Equal(new[] { "help", "chant (help)\nsing (help)\nhum (help)\nCMD_morehelp_Help" }, terminal.Output());
        Type(terminal, "morehelp");
        Assert.Equal(new[] { "morehelp", "whistle (help)" }, terminal.Output().Skip(2));
    }

    [Fact]
    public void ParameterOutputsAndActionsRunOnlyForAKnownParameter()
    {
        Front.Fresh();
        var terminal = Open(new List<TerminalCommandSO> { Chant(out var loud) }, new List<TerminalParameterSO> { loud });

        // "softly" is not a known parameter, so only the wrong-argument text prints and no actions
        // run, not even the command's own.
        Type(terminal, "chant softly");
        Assert.Equal(new[] { "chant softly", "Nothing answers softly." }, terminal.Output());
        Assert.False(TowerPersistenceRepository.Instance.GetHasSeenDEAnalysisCipher());
        Assert.False(TowerPersistenceRepository.Instance.GetHasUnlockedAdminsJournal());

        // Command and parameter match regardless of case. "loud" prints its own output and runs
        // both its action and the command's.
        Type(terminal, "CHANT Loud");
        Assert.Equal("The walls shake.", terminal.Output().Last());
        Assert.True(TowerPersistenceRepository.Instance.GetHasSeenDEAnalysisCipher());
        Assert.True(TowerPersistenceRepository.Instance.GetHasUnlockedAdminsJournal());
    }

    [Fact]
    public void UnknownCommandsAnswerWithTheUnknownOutputAndAliasesAreCommands()
    {
        Front.Fresh();
        var chant = Chant(out _);
        // The aliases are read from a comma-separated string, so "ch" and "intone" both stand for
        // chant.
        Say("CMD_chant_Aliases", "ch, intone");
        Say("CMD_unknown_Wrong", "'{0}' is not a command.");
        var terminal = Open(new List<TerminalCommandSO> { chant });

        Type(terminal, "sing");
        // The unknown command's text fills {0} with the typed word.
        Assert.Equal("'sing' is not a command.", terminal.Output().Last());
        Assert.False(TowerPersistenceRepository.Instance.GetHasSeenDEAnalysisCipher());

        // "Intone" matches the alias "intone" regardless of case and runs chant's action.
        Type(terminal, "Intone");
        Assert.Equal("You chant.", terminal.Output().Last());
        Assert.True(TowerPersistenceRepository.Instance.GetHasSeenDEAnalysisCipher());
    }

    // The DE analysis command activates the password listener through its action, as the game's asset does.
    private static Terminal AnalysisTerminal()
    {
        var listener = ScriptableObject.CreateInstance<DEAnalysisPwdCmdListenerSO>();
        listener.name = "DEAnalysisCmdListenerSO";
        Set(listener, "promptOutputId", "DEA_Prompt");
        Set(listener, "invalidInputOutputID", "DEA_Wrong");
        Set(listener, "onSuccessActions", Actions(SetTowerFlag(DETowerPersistenceKeys.HasInputtedUnlockDEPassword)));
        Set(listener, "terminalInstanceFilepath", TerminalPath);
        var activate = new DETerminalActivateListenerAction();
        Set(activate, "listenerConfig", listener);
        Say("DEA_Prompt", "Password:");
        Say("DEA_Wrong", "Access denied.");
        var analysis = Command(TerminalCommandType.DEAnalysis, "deanalysis", Actions(activate));
        // The empty argument output id is cleared; the tests then expect the listener's
        // "Password:" as the last line after "deanalysis".
        analysis.emptyArgumentOutputID = "";
        return Open(new List<TerminalCommandSO> { analysis });
    }

    [Fact]
    public void BackAtAPasswordReachedFromAMenuReturnsToTheMenu()
    {
        Front.Fresh();
        var pwd = new MenuNode { nodeId = "PWD", nodeType = MenuNodeType.Password, outputLocalizationId = "UN_Pwd" };
        var root = new MenuNode { nodeId = "ROOT", nodeType = MenuNodeType.Menu, outputLocalizationId = "UN_Root" };
        // The root menu's only option, "unlock", leads to the password node.
        root.options.Add(new MenuNode.MenuOption { inputKeywordLocId = "UN_Unlock", nextNodeId = "PWD" });
        var listener = ScriptableObject.CreateInstance<DEUninstallerCmdListenerSO>();
        Set(listener, "menuNodes", new List<MenuNode> { root, pwd });
        Set(listener, "terminalInstanceFilepath", TerminalPath);
        var activate = new DETerminalActivateListenerAction();
        Set(activate, "listenerConfig", listener);
        Say("UN_Root", "Uninstaller");
        Say("UN_Pwd", "Password:");
        Say("UN_Unlock", "unlock");
        Say("CMD_GenericShellMenu_Back", "back");
        var terminal = Open(new List<TerminalCommandSO> { Command(TerminalCommandType.Uninstall, "uninstall", Actions(activate)) });
        Type(terminal, "uninstall");
        Type(terminal, "unlock");
        Assert.Equal("Password:", terminal.Output().Last());

        Type(terminal, "back");
        // SkipWhile finds the echoed "back", and the line after it must be the root menu's text.
        Assert.Equal(new[] { "back", "Uninstaller" }, terminal.Output().SkipWhile(line => line != "back").Take(2));
        // Typing "unlock" again reaches the password, so the menu listener is still active after
        // "back".
        Type(terminal, "unlock");
        Assert.Equal("Password:", terminal.Output().Last());
    }

    [Fact]
    public void AnalysisPasswordListenerRunsItsActionsOnGoldenRatio()
    {
        Front.Fresh();
        var terminal = AnalysisTerminal();

        Type(terminal, "deanalysis");
        Assert.Equal("Password:", terminal.Output().Last());
        // While the listener is active, the prompt reads "DEANALYSIS> ".
        Assert.Contains("DEANALYSIS> ", terminal.Prompt.text);

        Type(terminal, "goldenratio");

        Assert.True(TowerPersistenceRepository.Instance.GetHasInputtedUnlockDEPassword());
        // Success runs the listener's action and puts the prompt back to the user prompt.
        Assert.Contains("X:/users/Halibut>", terminal.Prompt.text);
    }

    [Fact]
    public void WrongAnalysisPasswordIsDeniedAndKeepsListening()
    {
        Front.Fresh();
        var terminal = AnalysisTerminal();
        Type(terminal, "deanalysis");

        Type(terminal, "fibonacci");
        Assert.Equal("Access denied.", terminal.Output().Last());
        Assert.False(TowerPersistenceRepository.Instance.GetHasInputtedUnlockDEPassword());
        Assert.Contains("DEANALYSIS> ", terminal.Prompt.text);

        Type(terminal, "deanalysis"); // still the listener's input, not a command
        Assert.Equal("Access denied.", terminal.Output().Last());
        // The password matches regardless of case, so "GoldenRatio" is accepted after the wrong
        // tries.
        Type(terminal, "GoldenRatio");
        Assert.True(TowerPersistenceRepository.Instance.GetHasInputtedUnlockDEPassword());
    }
}
