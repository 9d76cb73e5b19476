/*
 * Controls a first-floor portrait's glow through its own material copy, which is created dark in
 * Start. SetPortraitLightEnabled fades emissive up or down and saves matching states for both the
 * portrait and the room's corpse, so the two are persisted together.
 */
using DG.Tweening;
using Progress.SaveData.Tower;
using UnityEngine;

namespace Program.Tower.Interactables.FirstFloor
{
    public class PortraitInteractableController : TowerInteractableController
    {
        private static readonly int Lights = Shader.PropertyToID("_Lights");
        private static readonly int EmissiveStrength = Shader.PropertyToID("_EmissiveStrength");

        [SerializeField] private Renderer portraitRenderer;
        [SerializeField] private Material portraitMaterial;

        private const string CorpseId = "int_F1PortraitRoom_corpse";

        private Material portraitMaterialInstance;
        private MaterialPropertyBlock propertyBlock;
        /// <summary>
        /// This flag is set at the end of Start. Until then SetPortraitLightEnabled does nothing,
        /// because the material copy does not exist yet.
        /// </summary>
        private bool isInitialized;

        public override void Initialize()
        {
            base.Initialize();

            propertyBlock = new MaterialPropertyBlock();
            portraitRenderer.GetPropertyBlock(propertyBlock);
        }

        public void Start()
        {
            portraitMaterialInstance = Instantiate(portraitMaterial);
            portraitMaterialInstance.hideFlags = HideFlags.DontSave;

            portraitRenderer.material = portraitMaterialInstance;
            portraitMaterialInstance.SetFloat(Lights, 0);
            portraitMaterialInstance.DOFloat(0, EmissiveStrength, 0);
            isInitialized = true;
        }

        public void SetPortraitLightEnabled(bool isEnabled)
        {
            if (!isInitialized)
            {
                return;
            }

            // Passing false saves "<id>_eyesShut" along with the corpse's eyes-shut state and
            // fades emissive to 0 over 0.25 s. Passing true saves "default" for both and fades
            // emissive to 1. _Lights is set to 1 either way.
            TowerPersistenceRepository.Instance.SetInteractableState(towerInteractableSO.interactableID,
                !isEnabled ? towerInteractableSO.interactableID + "_eyesShut" : "default");
            TowerPersistenceRepository.Instance.SetInteractableState(CorpseId,
                !isEnabled ? "int_F1PortraitRoom_corpse_eyesShut" : "default");
            portraitMaterialInstance.SetFloat(Lights, 1f);
            portraitMaterialInstance.DOFloat(!isEnabled ? 0f : 1, EmissiveStrength, 0.25f);
        }
    }
}
