/*
 * Serializable pair linking a nodeId string to a TerminalParameterSO asset, set in the inspector.
 */
using System;
using SODefinitions.TerminalSO;

namespace SODefinitions.Tower
{
    [Serializable]
    public struct NodeParameterEntry
    {
        public string nodeId;
        public TerminalParameterSO parameter;
    }
}
