using Program.Terminal;

namespace SODefinitions.TerminalSO
{
    /// <summary>
    /// Asset that creates a terminal command listener and names the terminal window it runs in.
    /// </summary>
    public interface ITerminalCmdListenerSO
    {
        /// <summary>
        /// Each call in the shown implementations returns a new listener.
        /// </summary>
        public ITerminalCommandListener CreateListener();
        public string GetListenerInstanceFilepath();
    }
}
