/*
 * Defines an asset describing one full-screen sequence: the scene it belongs to, the actions for
 * after it, a debug flag for hiding UI, and an ordered list of steps. Each step is serializable
 * data: its type, cutscene, completion type, trigger and camera IDs, target tag, player
 * permissions, a debug skip flag and a wait time. The tooltips mark which fields apply to which
 * step type.
 */
using System.Collections.Generic;
using OS.FullScreenSequence.Cutscene;
using SODefinitions.Puzzle;
using UnityEngine;

namespace OS.FullScreenSequence.Main
{
    /// <summary>
    /// Adds a create-menu entry, so new sequences are made as asset files in the editor.
    /// </summary>
    [CreateAssetMenu(fileName = "New Sequence", menuName = "DesktopExplorer/Sequence/SequenceData")]
    public class SequenceData : ScriptableObject
    {
        // Define in which scene this sequence occurs
        [Header("Scene Config")]
        [SerializeField] public DEScene sequenceActiveScene;
        public ActionContainer postSequenceSteps;
        
        [Header("Debug")]
        public bool disableUI;
        
        /// <summary>
        /// List order is step order. The initializer means a new asset starts with an empty list
        /// rather than null.
        /// </summary>
        [Header("Sequence Steps")]
        [Tooltip("Ordered list of steps in this sequence")]
        public List<SequenceStep> steps = new List<SequenceStep>();
    }

    [System.Serializable]
    public class SequenceStep
    {
        [Header("Step Configuration")]
        public string stepName;
        public SequenceStepType stepType;
        
        /// <summary>
        /// Ignored by the tooltip's rule unless stepType is Cutscene; the value is still stored for
        /// every step.
        /// </summary>
        [Header("Cutscene Settings")]
        [Tooltip("Only used if stepType is Cutscene")]
        public DEFSSCutscene cutsceneId;
        
        [Header("Interactive Settings")]
        [Tooltip("Only used if stepType is Interactive")]
        public InteractiveCompletionType completionType;
        /// <summary>
        /// Holds an ID string rather than a reference to the trigger component.
        /// </summary>
        [Tooltip("The SequenceTrigger component that completes this step")]
        public string triggerVolumeId; // For loading triggers by ID
        [Tooltip("Tag of GameObject to interact with")]
        public string interactionTargetTag;
        
        /// <summary>
        /// Stored as an ID string. In a serialized asset an unset string is saved as empty rather
        /// than null, so "leave null" shows up as an empty ID.
        /// </summary>
        [Tooltip("Cinemachine Virtual Camera to activate (leave null to keep current)")]
        public string cameraId; // For loading cameras by ID
        
        /// <summary>
        /// These two flags are independent, so a step can allow movement without allowing
        /// interaction, and the reverse.
        /// </summary>
        [Header("Player Settings")]
        [Tooltip("Should player movement be enabled during this step?")]
        public bool allowPlayerMovement;
        [Tooltip("Should player interaction be enabled during this step?")]
        public bool allowPlayerInteraction;
        
        public bool debugSkip;

        [Tooltip("Wait time in seconds")]
        public float waitTime = 5f;
    }
}
