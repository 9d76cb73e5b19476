/*
 * Holds an ordered list of polymorphic actions and runs them one after another on the shared
 * DECoroutineRunner. It offers fire-and-forget, UniTask and coroutine entry points over the same
 * sequence.
 */
using System.Collections;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Progress;
using Sirenix.OdinInspector;
using UnityEngine;

namespace SODefinitions.Puzzle
{
    [CreateAssetMenu(fileName = "ActionContainer", menuName = "Actions/ActionContainer", order = 1)]
    public class ActionContainer : ScriptableObject
    {
        /// <summary>
        /// SerializeReference lets the list keep different DEAction subclasses, each with its own
        /// fields.
        /// </summary>
        [SerializeReference] public List<DEAction> actions = new();
        
        [Button("NamedButton")]
        private void NamedButton()
        {
            RunActions();
        }

        public void RunActions()
        {
            // Starts the sequence and returns at once; the caller gets no completion signal.
            DECoroutineRunner.Run(ExecuteActions(actions));
        }

        public async UniTask RunActionsAsUniTask()
        {
            // Turns the sequence coroutine into an awaitable tied to the runner instance, so the
            // await ends when that coroutine ends.
            await ExecuteActions(actions).ToUniTask(DECoroutineRunner.Instance);
        }
        
        public IEnumerator RunActionsAsCoroutine()
        {
            yield return DECoroutineRunner.Run(ExecuteActions(actions));
        }

        private IEnumerator ExecuteActions(List<DEAction> actionsToExecute)
        {
            foreach (var action in actionsToExecute)
            {
                yield return DECoroutineRunner.Run(action.Execute());
            }
        }
    }
}
