using Cysharp.Threading.Tasks;

namespace Program.Terminal
{
    /// <summary>
    /// A TerminalController has n amount of registered handlers when its initialized.
    /// Only one of them can be active at a time.
    /// Every time the user submits an input, we ask the ACTIVE command handler to handle it.
    /// Handlers need to : Update the interfact(via terminals TextProcessor), Handle the submitted input.
    ///
    /// So a handler has to give : 
    ///  * A terminal dependency to allow interactions
    ///  * A method to handle input
    /// </summary>
    public interface ITerminalCommandListener
    {
        public TerminalController TerminalController { get; set; }
        /// <summary>
        /// HandleInput and GetOutputPrompt are async, and callers must await them.
        /// </summary>
        public UniTask<bool> HandleInput(string input);
        public string GetInputPromptPrefix();
        public UniTask<string> GetOutputPrompt();
        /// <summary>
        /// Activation is async and receives the terminal directly. Deactivation is synchronous, so
        /// its cleanup cannot await.
        /// </summary>
        public UniTask OnListenerActivated(TerminalController terminal);
        public void OnListenerDeactivated();
    }
}
