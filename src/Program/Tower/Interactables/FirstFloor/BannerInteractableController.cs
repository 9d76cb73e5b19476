/*
 * Drives a first-floor banner's glow and its one-time dissolve. The glow is set on a per-object
 * material copy made in Start: ripple events switch it between a dim 0.3 emissive and off,
 * selection raises it to 1, and a failed solution flickers it back to 0.3. Dissolving banners also
 * keep a property block on a second renderer. DissolveBanner animates that block to fully
 * dissolved, deactivates the object and saves a "_disappear" state, which Initialize reads on
 * later loads.
 */
using System.Collections;
using Audio;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Progress.SaveData.Tower;
using UnityEngine;
using Event.Tower;

namespace Program.Tower.Interactables.FirstFloor
{
    public class BannerInteractableController : TowerInteractableController
    {
        /// <summary>
        /// The shader ids are looked up once and shared by all banners: _Lights is switched,
        /// _EmissiveStrength is tweened, and _Dissolve is driven through the property block.
        /// </summary>
        private static readonly int Lights = Shader.PropertyToID("_Lights");
        private static readonly int EmissiveStrength = Shader.PropertyToID("_EmissiveStrength");
        private static readonly int Dissolve = Shader.PropertyToID("_Dissolve");

        [SerializeField] private Renderer bannerRenderer;
        [SerializeField] private Material bannerMaterial;
        [SerializeField] private GameObject defaultBanner;
        [SerializeField] private GameObject dissolvingBanner;
        [SerializeField] private Renderer dissolvingBannerRenderer;
        /// <summary>
        /// Only banners with this flag set create the property block and check the saved state. On
        /// any other banner, DissolvingSequence logs an error and stops.
        /// </summary>
        [SerializeField] private bool isDissolving;

        private bool isSelected;
        private Material bannerMaterialInstance;
        private MaterialPropertyBlock propertyBlock;

        public override void Initialize()
        {
            base.Initialize();

            if (!isDissolving)
            {
                return;
            }

            propertyBlock = new MaterialPropertyBlock();
            dissolvingBannerRenderer.GetPropertyBlock(propertyBlock);

            var interactableState =
                TowerPersistenceRepository.Instance.GetInteractableState(towerInteractableSO.interactableID);
            var isDisappearedState = interactableState == towerInteractableSO.interactableID + "_disappear";
            // A banner dissolved in an earlier session is hidden at once with dissolve set to 1;
            // otherwise dissolve starts at 0.
            if (isDisappearedState)
            {
                defaultBanner.SetActive(false);
                dissolvingBanner.SetActive(false);
                gameObject.SetActive(false);
            }

            propertyBlock.SetFloat(Dissolve, isDisappearedState ? 1 : 0);
            dissolvingBannerRenderer.SetPropertyBlock(propertyBlock);
        }

        public void Start()
        {
            // A per-object copy keeps glow changes off other renderers that share the asset.
            // DontSave keeps the runtime copy out of saved scene data.
            bannerMaterialInstance = Instantiate(bannerMaterial);
            bannerMaterialInstance.hideFlags = HideFlags.DontSave;

            bannerRenderer.material = bannerMaterialInstance;
        }

        public override void ReceiveMessage(DETowerEvent deEvent)
        {
            // Ripple on enables interaction and sets emissive to 0.3 through a zero-length tween.
            // Ripple off disables interaction and fades emissive to 0 over 0.1 s.
            if (deEvent.Type == TowerEventType.ActivateTowerRipple)
            {
                if (deEvent.RippleEnabled)
                {
                    SetIsInteractableEnabled(true);
                    bannerMaterialInstance.DOFloat(0.3f, EmissiveStrength, 0);
                    bannerMaterialInstance.SetFloat(Lights, 1f);
                }
                else
                {
                    SetIsInteractableEnabled(false);
                    bannerMaterialInstance.DOFloat(0, EmissiveStrength, 0.1f);
                    bannerMaterialInstance.SetFloat(Lights, 0);
                }
            }
        }

        public void SetIsBannerSelected()
        {
            // A repeated selection is ignored so the 0.3 s rise to full emissive is not restarted.
            if (isSelected == true)
            {
                return;
            }

            bannerMaterialInstance.SetFloat(Lights, 1f);

            bannerMaterialInstance.DOFloat(1, EmissiveStrength, 0.3f);
            isSelected = true;
        }

        public void PlayFailedSolutionAnimation()
        {
            // Clears the selection so the banner can be picked again, then flickers: a 0.1 s wait,
            // three full on/off pulses, a 0.05 s wait and a 0.6 s settle to 0.3, about 1.26 s in
            // all.
            isSelected = false;
            AudioController.PlayOneShot(FMODEvents.Instance.tower_evt_f1orbRoom_failedSequence, 0.1f);

            var sequence = DOTween.Sequence();
            sequence
                .AppendInterval(0.1f)
                .Append(bannerMaterialInstance.DOFloat(1, EmissiveStrength, 0.1f))
                .Append(bannerMaterialInstance.DOFloat(0, EmissiveStrength, 0.05f))
                .Append(bannerMaterialInstance.DOFloat(1, EmissiveStrength, 0.08f))
                .Append(bannerMaterialInstance.DOFloat(0, EmissiveStrength, 0.1f))
                .Append(bannerMaterialInstance.DOFloat(1, EmissiveStrength, 0.08f))
                .Append(bannerMaterialInstance.DOFloat(0, EmissiveStrength, 0.1f))
                .AppendInterval(0.05f)
                .Append(bannerMaterialInstance.DOFloat(0.3f, EmissiveStrength, 0.6f));
            sequence.Play();
        }

        public async void DissolveBanner()
        {
            if (defaultBanner == null || dissolvingBanner == null)
            {
                Debug.LogWarning(
                    "BannerInteractableController - Attempting to dissolve a banner without proper configuration");
                return;
            }

            dissolvingBanner.SetActive(true);
            defaultBanner.SetActive(false);
            // UniTask lets the coroutine be awaited, so deactivation and saving wait until the 1.5
            // s dissolve has finished.
            await DissolvingSequence(1, 1.5f);
            gameObject.SetActive(false);
            TowerPersistenceRepository.Instance.SetInteractableState(towerInteractableSO.interactableID,
                towerInteractableSO.interactableID + "_disappear");
        }

        private IEnumerator DissolvingSequence(float targetValue, float duration)
        {
            AudioController.PlayOneShot(FMODEvents.Instance.tower_evt_f1orbRoom_bannerDissolve, 0.1f);

            if (propertyBlock == null)
            {
                Debug.LogError("Property block has not been initialized");
                yield break;
            }

            // Example: with start 0, target 1 and duration 1.5 s, after 0.75 s t is 0.5 and
            // _Dissolve is 0.5. Mathf.Lerp clamps t above 1 on the last frame.
            var startValue = propertyBlock.GetFloat(Dissolve);
            var elapsed = 0f;

            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                var t = elapsed / duration;
                var currentValue = Mathf.Lerp(startValue, targetValue, t);
                propertyBlock.SetFloat(Dissolve, currentValue);
                dissolvingBannerRenderer.SetPropertyBlock(propertyBlock);
                yield return null;
            }

            // Writes the target value even when the loop never runs, as with a zero duration.
            propertyBlock.SetFloat(Dissolve, targetValue);
            dissolvingBannerRenderer.SetPropertyBlock(propertyBlock);
        }
    }
}
