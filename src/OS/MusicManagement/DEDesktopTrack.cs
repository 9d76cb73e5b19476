using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Progress;
using SODefinitions.Puzzle;
using UnityEngine;
using Audio;

namespace OS.MusicManagement {
    // Represents a DE parameter that we can set in a soundtrack
    [System.Serializable]
    public class DETrackParameter {
        public string paramName;
        public int paramValue;
        public ConditionContainer triggerConditions;

        /// <summary>
        /// Resolves true only when every condition completes true. A container with an empty list
        /// counts as met, because All over no results is true.
        /// </summary>
        public async UniTask<bool> EvaluateParamTrigger() {
            // If no triggerConditions exist → not ready; otherwise ready once every condition is met
            if (!triggerConditions || triggerConditions.conditions == null) return false;
            // All conditions are awaited together, so one false result does not stop the others
            // from running.
            bool[] results = await UniTask.WhenAll(triggerConditions.conditions.Select(condition => condition.Completed()));

            return results.All(result => result);
        }
    }

    /// <summary>
    /// A track for the DE Desktop for use with the <see cref="MusicPlayerController"/>
    /// </summary>
    [CreateAssetMenu(fileName = "DETrack", menuName = "Music/DETrack", order = 1)]
    public class DEDesktopTrack : ScriptableObject {
        public DETrackId trackId;
        public string trackNameLocKey;
        public DETrackType trackType;
        public ConditionContainer triggerConditions;

        // Holds the list of parameters to pass in via FMOD
        public List<DETrackParameter> customParameters;

        /// <summary>
        /// Public method that checks all our triggerConditions per track
        /// </summary>
        public async UniTask<bool> EvaluateTriggerConditions() {
            // If no triggerConditions exist → not ready; otherwise ready once every condition is met
            if (!triggerConditions || triggerConditions.conditions == null) return false;
            // Same rule as the parameter check: a null container or list means not ready, and an
            // empty list means ready.
            bool[] results = await UniTask.WhenAll(triggerConditions.conditions.Select(condition => condition.Completed()));

            return results.All(result => result);
        }
    }
}
