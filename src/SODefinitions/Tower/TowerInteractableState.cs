/*
 * Serializable pair binding a stateID string to the TerminalParameterSO asset stored with that
 * state.
 */
using System;
using SODefinitions.TerminalSO;

namespace SODefinitions.Tower
{
    [Serializable]
    public struct TowerInteractableState
    {
        public string stateID;
        public TerminalParameterSO stateParameter;
    }
}
