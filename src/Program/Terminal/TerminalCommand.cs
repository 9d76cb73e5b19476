/*
 * Parsed terminal command: its type, command text, argument string and TerminalCommandSO
 * definition, copied by value.
 */
using SODefinitions.TerminalSO;

namespace Program.Terminal
{
    public struct TerminalCommand
    {
        public TerminalCommandType CommandType;
        public string CommandString;
        public string Arguments;

        public TerminalCommandSO CommandSO;
    }
}
