/*
 * Keeps a serialized list of polymorphic conditions, built up through inspector context-menu
 * entries, and reduces them to one pass-or-fail answer. EvaluateAsync starts every condition's
 * Completed check at once, waits for all of them, and passes only if each returned true.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using OS;
using Progress;
using Sirenix.OdinInspector;
using UnityEngine;

namespace SODefinitions.Puzzle
{
    [CreateAssetMenu(fileName = "DEConditions", menuName = "DEPuzzle/ConditionContainer", order = 1)]
    public class ConditionContainer : ScriptableObject
    {
        [SerializeReference] public List<DECondition> conditions = new();

        /// <summary>
        /// Each context-menu method appends a new condition with its constructor defaults;
        /// duplicates are allowed.
        /// </summary>
        [ContextMenu("DESoftwareInstalledCondition")]
        private void AddProgramInstalledCondition()
        {
            conditions.Add(new DESoftwareInstalledCondition());
        }
        
        [ContextMenu("DEPuzzleCompletedCondition")]
        private void AddPuzzleCompletedCondition()
        {
            conditions.Add(new DEPuzzleCompletedCondition());
        }
        
        [ContextMenu("DEFileOpenedCondition")]
        private void AddFileOpenedCondition()
        {
            conditions.Add(new DEFileOpenedCondition());
        }
        
        [ContextMenu("DEDirectoryUnlockedCondition")]
        private void AddDEDirectoryUnlockedConditionCondition()
        {
            conditions.Add(new DEDirectoryUnlockedCondition());
        } 
        
        [ContextMenu("DELogOffCondition")]
        private void AddDELogOffCondition()
        {
            conditions.Add(new DELogOffCondition());
        }
        
        [ContextMenu("DELogInCondition")]
        private void AddDELogInCondition()
        {
            conditions.Add(new DELogInCondition());
        }
        
        public async UniTask<bool> EvaluateAsync()
        {
            // An empty list counts as satisfied, so a container with no conditions never blocks.
            if (conditions.Count == 0) return true;
            var results = await UniTask.WhenAll(
                conditions.Select(c => c.Completed())
            );
            // There is no short-circuit: a false result is only seen after every check has
            // finished, e.g. results {true, false, true} give false.
            return results.All(result => result);
        }
        
    }
}
