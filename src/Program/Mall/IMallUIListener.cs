/*
 * Callbacks a mall UI receives to enable, disable or dismiss interaction prompts and show debug
 * movement.
 */
using Cysharp.Threading.Tasks;

namespace Program.Mall
{
    public interface IMallUIListener
    {
        public void EnableInteractionUI();
        public void DisableInteractionUI();
        public void DismissInteractionUI();
        public void UpdateDebugMovementX(float x);
        public void UpdateDebugMovementZ(float x);
    }
}
