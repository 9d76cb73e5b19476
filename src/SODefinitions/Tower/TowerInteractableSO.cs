/*
 * Describes an interactable object in the tower: its id, a localization key, its states, and how
 * it picks a terminal parameter and an interaction sound. Both choices read the interactable's
 * current state from TowerPersistenceRepository, and the parameter choice can also depend on the
 * room node reported by TowerRoomNavigationController. Lookups in the entry lists return the first
 * matching entry.
 */
using System.Collections.Generic;
using System.Linq;
using Audio;
using Progress.SaveData.Tower;
using Sirenix.OdinInspector;
using SODefinitions.Puzzle;
using SODefinitions.TerminalSO;
using UnityEngine;
using UnityEngine.Serialization;
namespace SODefinitions.Tower
{
    [CreateAssetMenu(fileName = "TowerInteractableSO", menuName = "Tower/Interactable", order = 1)]
    public class TowerInteractableSO : SerializedScriptableObject
    {
        [SerializeField] public string interactableID;
        [SerializeField] public string parameterLocId;
        [SerializeField] public List<TowerInteractableState> interactableStates;

        [FormerlySerializedAs("terminalParameterSO")] [SerializeField]
        private TerminalParameterSO defaultTerminalParameterSO; // Fallback when no room-specific parameter is found

        [SerializeField] private List<NodeParameterEntry> towerNodeIdParameters = new();
        [SerializeField] private bool isTerminalParameterRoomNodeDependant;
        [SerializeField] public bool isNavigationInteractable;
        [SerializeField] public ActionContainer customNavigationAction;
        [SerializeField] private bool disableSFX;
        [SerializeField] private DEActionSFX interactionSFX;
        [SerializeField] private bool sfxStateDependant;
        
        [SerializeField] private List<StateSfxEntry> stateSfxEntries = new List<StateSfxEntry>();

        public void PlayInteractionSFX()
        {
            // Order: disabled plays nothing; a state-dependent asset with an entry for the current
            // state plays that entry's sound; every other case plays interactionSFX.
            if (disableSFX) return;
            var currentInteractableState = TowerPersistenceRepository.Instance.GetInteractableState(interactableID);
            DEActionSFX sfxToPlay;
            if (sfxStateDependant && TryGetStateSfx(currentInteractableState, out sfxToPlay))
            {
                AudioController.PlayOneShot(DEActionSFXHelper.GetEventByActionSFX(sfxToPlay));
            }
            else
            {
                AudioController.PlayOneShot(DEActionSFXHelper.GetEventByActionSFX(interactionSFX));
            }
        }

        public TerminalParameterSO GetTerminalParameterSO() // Try to evaluate if current room node has a specific parameter, otherwise use default one
        {
            const string DefaultStateId = "default";
            
            // Parameter of the state with id "default", used to tell whether a room-node parameter
            // actually differs from it.
            TerminalParameterSO fallBackStateParameter = interactableStates.FirstOrDefault(x => x.stateID == DefaultStateId).stateParameter;
            
            if (isTerminalParameterRoomNodeDependant)
            {
                var currentNodeId = Program.Tower.Navigation.TowerRoomNavigationController.Instance.GetCurrentNavigationState().currentNodeId;
                var nodeParameterToUse = GetNodeParameter(currentNodeId);
                // Unity's bool conversion rejects null; a node parameter equal to the default
                // state's parameter is skipped, and resolution goes on with the current state.
                if (nodeParameterToUse && nodeParameterToUse != fallBackStateParameter) return nodeParameterToUse;
            }
    
            var currentInteractableState = TowerPersistenceRepository.Instance.GetInteractableState(interactableID);
            // Example: with no node override and current state "open", the "open" entry's
            // parameter is returned, or defaultTerminalParameterSO if that parameter is null.
            return interactableStates.FirstOrDefault(x => x.stateID == currentInteractableState).stateParameter ?? defaultTerminalParameterSO;
        }

        private TerminalParameterSO GetNodeParameter(string nodeId)
        {
            foreach (var entry in towerNodeIdParameters)
                if (entry.nodeId == nodeId)
                    return entry.parameter;
            return null;
        }
        
        private bool TryGetStateSfx(string stateID, out DEActionSFX sfx)
        {
            foreach (var entry in stateSfxEntries)
            {
                if (entry.stateID == stateID)
                {
                    sfx = entry.sfx;
                    return true;
                }
            }

            // PlayInteractionSFX discards this out value and plays interactionSFX when false is
            // returned.
            sfx = DEActionSFX.MouseDownClick;
            return false;
        }
    }
}
