/*
 * Once at start, sets the door light shader's _Lights value to 1 if BrokenCircuitsA is cleared and
 * to 0 otherwise.
 */
using DG.Tweening;
using UnityEngine;

namespace Program.NextRooms.InteractableObjects.General
{
    public class FirstFloorDoorLightController : MonoBehaviour
    {
        private static readonly int Lights = Shader.PropertyToID("_Lights");
        [SerializeField]
        private Renderer doorLightRenderer;
        
        public void Start()
        {
            var puzzleChecker = Progress.SaveDataManager.Instance.IsPuzzleCleared(Progress.Puzzles.DEPuzzleId.BrokenCircuitsA);
            // A property block changes only this renderer. Reading the existing block first keeps
            // any other values already set on it.
            var propBlock = new MaterialPropertyBlock();
            doorLightRenderer.GetPropertyBlock(propBlock);
            propBlock.SetFloat(Lights, puzzleChecker ? 1f : 0f);
            doorLightRenderer.SetPropertyBlock(propBlock);
        }
    }
}
