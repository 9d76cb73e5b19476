/*
 * Serializable state of one tower interactable: a state string plus the set of terminal command
 * types tied to it. The parameterless constructor gives the state "default" and an empty set.
 */
using System.Collections.Generic;
using SODefinitions;
using TerminalSO = SODefinitions.TerminalSO;

namespace Progress.SaveData.Tower
{
    [System.Serializable]
    public class TowerInteractablePersistence
    {
        public string state;
        public HashSet<TerminalSO.TerminalCommandType> commands;
        private readonly string defaultState = "default";
        /// <summary>
        /// Keeps the given set object rather than copying it.
        /// </summary>
        public TowerInteractablePersistence(string state, HashSet<TerminalSO.TerminalCommandType> commands)
        {
            this.state = state;
            this.commands = commands;
        }
        public TowerInteractablePersistence()
        {
            this.state = defaultState;
            this.commands = new HashSet<TerminalSO.TerminalCommandType>();
        }
    }
}
