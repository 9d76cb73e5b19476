using System.Collections;
using Progress.Actions;

namespace Progress
{
    /// <summary>
    /// The interface the DEActionManager uses to execute narrative checkpoints.
    /// * IsDebugIgnorable flags if the action NEEDS to be executed when going to a debug checkpoint. ONLY IMPLEMENT 
    /// WHERE YOU HAVE TO (for example: Create certain files when starting program - do not add in actions that just 
    /// open a window as it can and most likely will break if you are debugging another part of the game!)
    /// * Execute is where logic has to be in order to execute the checkpoint action.
    /// </summary>
    public interface DEAction
    {
        public DEActionId ActionId { get; }
        public bool IsDebugIgnorable { get; }
        /// <summary>
        /// Execute returns IEnumerator, so the caller must step through it, for example by starting
        /// it as a Unity coroutine.
        /// </summary>
        public IEnumerator Execute();
    }
}
