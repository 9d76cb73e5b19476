/*
 * Swaps a TextMeshPro label onto its own copy of the font material, so that a glitch preset can be
 * applied and reset without changing the material shared by other labels. ApplyGlitchPreset
 * creates the copy on its first call. The copy is assigned again whenever the sibling font applier
 * raises FontApplied, and it is destroyed along with the component. RemoveGlitchPreset does
 * nothing until a copy exists.
 */
using Localization;
using SODefinitions;
using TMPro;
using UnityEngine;

namespace Windows
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class TMPTextGlitchController : MonoBehaviour
    {
        private TextMeshProUGUI textComponent;
        private LocalizedFontApplier fontApplier;
        private Material instanceMaterial;

        [SerializeField] private TextGlitchPreset stdPreset;
        [SerializeField] private TextGlitchPreset offPreset;

        public bool IsGlitchActive { get; private set; }

        private void Awake()
        {
            textComponent = GetComponent<TextMeshProUGUI>();
            // The font applier is optional, so OnEnable and OnDisable check for it before
            // subscribing or unsubscribing.
            fontApplier = GetComponent<LocalizedFontApplier>();
        }

        private void OnEnable()
        {
            if (fontApplier)
                fontApplier.FontApplied += OnFontApplied;
        }

        private void OnDisable()
        {
            if (fontApplier)
                fontApplier.FontApplied -= OnFontApplied;
        }

        public void ApplyGlitchPreset()
        {
            // If stdPreset is missing, nothing changes and IsGlitchActive keeps its previous
            // value.
            if (!textComponent || !stdPreset) return;
            EnsureInstanceMaterial();
            stdPreset.ApplyToMaterial(instanceMaterial);
            IsGlitchActive = true;
        }

        public void RemoveGlitchPreset()
        {
            // Before any glitch has been applied there is no instance material, so removal does
            // nothing.
            if (!textComponent || !instanceMaterial) return;
            // The reset runs before offPreset, so offPreset's values are the last ones written.
            TextGlitchPreset.ResetMaterial(instanceMaterial);
            if (offPreset)
                offPreset.ApplyToMaterial(instanceMaterial);
            IsGlitchActive = false;
        }

        private void EnsureInstanceMaterial()
        {
            if (instanceMaterial) return;
            // The copy is made from the font asset's material, not from whatever material the
            // label currently uses.
            var original = textComponent.font.material;
            instanceMaterial = new Material(original)
            {
                name = original.name
            };
            textComponent.fontSharedMaterial = instanceMaterial;
            textComponent.UpdateMeshPadding();
        }

        private void OnFontApplied()
        {
            // Until a glitch has been applied, the material the font applier set is left in place.
            if (!instanceMaterial) return;
            // Puts the instance material back after the font applier has run, then recomputes the
            // padding.
            textComponent.fontSharedMaterial = instanceMaterial;
            textComponent.UpdateMeshPadding();
        }

        private void OnDestroy()
        {
            // The copy was created with new Material, so this component must destroy it itself.
            if (instanceMaterial)
                Destroy(instanceMaterial);
        }
    }
}
