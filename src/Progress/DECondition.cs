using System.Collections;
using Cysharp.Threading.Tasks;

namespace Progress
{
    /// <summary>
    /// Interface that DECheckpoint uses to evaluate if all conditions are met before letting the Checkpoint advance to
    /// the next state.
    /// * ConditionType is a non-abstracted enum that tells what type of condition it is (mainly so DECheckpoint can use
    /// methods that are generalized for all conditions that happen to share the same ConditionType)
    /// * Completed() checks if the condition got the required requirements.
    /// </summary>
    public interface DECondition
    {
        public DEConditionId ConditionId { get; }
        public UniTask<bool> Completed();
        /// <summary>
        /// ForceComplete is an IEnumerator, stepped like a coroutine, while Completed is awaited as
        /// a UniTask. Every implementer must support both mechanisms.
        /// </summary>
        IEnumerator ForceComplete();
    }
}
