/*
 * Handles the outside tablet that dissolves when the player looks at the moon. Initialize restores
 * it from saved state: "<id>_disappear" means fully dissolved, inactive and non-interactable, and
 * any other state means visible. A Look command on the moon interactable, not on the tablet
 * itself, waits 0.7 s and plays the dissolve sound. It then animates _Dissolve to 1 over 3 s,
 * hides the tablet and saves the lever's state as "active".
 */
using System.Collections;
using Audio;
using Cysharp.Threading.Tasks;
using Event.Tower;
using Progress.SaveData.Tower;
using SODefinitions;
using TerminalSO = SODefinitions.TerminalSO;
using UnityEngine;

namespace Program.Tower.Interactables.Outside
{
    public class OutsideMoonTabletInteractableController : TowerInteractableController
    {
        private static readonly int Dissolve = Shader.PropertyToID("_Dissolve");

        /// <summary>
        /// Read from the saved state in Initialize, where it sets both the dissolve value and the
        /// tablet's visibility.
        /// </summary>
        private bool isDisappearedState;

        private const string MoonInt = "int_Outside_moon";
        private const string LeverInt = "int_Outside_lever";

        private MaterialPropertyBlock propertyBlock;
        [SerializeField] private Renderer tabletRenderer;

        public override void Initialize()
        {
            base.Initialize();
            propertyBlock = new MaterialPropertyBlock();
            tabletRenderer.GetPropertyBlock(propertyBlock);

            var interactableState =
                TowerPersistenceRepository.Instance.GetInteractableState(towerInteractableSO.interactableID);
            isDisappearedState = interactableState == towerInteractableSO.interactableID + "_disappear";
            propertyBlock.SetFloat(Dissolve, isDisappearedState ? 1 : 0);
            tabletRenderer.SetPropertyBlock(propertyBlock);

            gameObject.SetActive(!isDisappearedState);
            SetIsInteractableEnabled(!isDisappearedState);
        }

        /// <summary>
        /// The handler is async void so it can await the coroutine through UniTask. The tablet is
        /// deactivated and the lever unlocked only after the dissolve finishes, roughly 3.7 s in
        /// total.
        /// </summary>
        public override async void ReceiveMessage(DETowerEvent deEvent)
        {
            if (deEvent.Type == TowerEventType.CommandReceived)
            {
                if (deEvent.InteractableID == MoonInt && deEvent.Command == TerminalSO.TerminalCommandType.Look)
                {
                    await DissolveMoonTablet(1, 3);
                    gameObject.SetActive(false);
                    SetIsInteractableEnabled(false);
                    TowerPersistenceRepository.Instance.SetInteractableState(LeverInt, "active");
                }
            }
        }

        private IEnumerator DissolveMoonTablet(float targetValue, float duration)
        {
            if (propertyBlock == null)
            {
                Debug.LogError("Property block has not been initialized");
                yield break;
            }

            yield return new WaitForSeconds(0.7f);
            
            AudioController.PlayOneShot(FMODEvents.Instance.tower_evt_outside_tabletDissolve, 0.1f);

            // Example: with start 0, target 1 and duration 3 s, after 1.5 s t is 0.5 and _Dissolve
            // is 0.5. The value written after the loop sets the exact target.
            var startValue = propertyBlock.GetFloat(Dissolve);
            var elapsed = 0f;

            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                var t = elapsed / duration;
                var currentValue = Mathf.Lerp(startValue, targetValue, t);
                propertyBlock.SetFloat(Dissolve, currentValue);
                tabletRenderer.SetPropertyBlock(propertyBlock);
                yield return null;
            }

            propertyBlock.SetFloat(Dissolve, targetValue);
            tabletRenderer.SetPropertyBlock(propertyBlock);
        }
    }
}
