/*
 * Stores one set of CRT and glitch settings for a text shader and writes them onto a material.
 * ApplyToMaterial turns each shader keyword on or off from the preset's own values, then writes
 * every float property. The static ResetMaterial turns both effects off and writes fixed neutral
 * values. Both methods share the cached property IDs and keyword strings, so the two always
 * address the same shader properties.
 */
using UnityEngine;

namespace SODefinitions
{
    [CreateAssetMenu(fileName = "TextStdGlitchPreset", menuName = "TextGlitchVFX/TextStdGlitchPreset", order = 1)]
    public class TextGlitchPreset : ScriptableObject
    {
        /// <summary>
        /// Toggling these keywords switches which shader variant the material uses. Each keyword is
        /// paired with a matching float property, and the two are always written together.
        /// </summary>
        private const string CrtKeyword = "CRT_ON";
        private const string GlitchKeyword = "GLITCH_ON";

        /// <summary>
        /// Property IDs are computed once per class load, so each SetFloat call avoids hashing a
        /// name string.
        /// </summary>
        private static readonly int FlickeringOnOff = Shader.PropertyToID("_FlickeringOnOff");
        private static readonly int FlickeringStrength = Shader.PropertyToID("_FlickeringStrength");
        private static readonly int FlickeringCycle = Shader.PropertyToID("_FlickeringCycle");
        private static readonly int SlippageOnOff = Shader.PropertyToID("_SlippageOnOff");
        private static readonly int SlippageNoiseOnOff = Shader.PropertyToID("_SlippageNoiseOnOff");
        private static readonly int SlippageStrength = Shader.PropertyToID("_SlippageStrength");
        private static readonly int SlippageInterval = Shader.PropertyToID("_SlippageInterval");
        private static readonly int SlippageScrollSpeed = Shader.PropertyToID("_SlippageScrollSpeed");
        private static readonly int SlippageSize = Shader.PropertyToID("_SlippageSize");
        private static readonly int GlitchIntensity = Shader.PropertyToID("_GlitchIntensity");
        private static readonly int GlitchFrequency = Shader.PropertyToID("_GlitchFrequency");
        private static readonly int LagAmount = Shader.PropertyToID("_LagAmount");
        private static readonly int GlitchExtent = Shader.PropertyToID("_GlitchExtent");
        private static readonly int GlitchSpeed = Shader.PropertyToID("_GlitchSpeed");
        private static readonly int VerticalGlitchOnOff = Shader.PropertyToID("_VerticalGlitchOnOff");
        private static readonly int CrtEnabled = Shader.PropertyToID("_CRTEnabled");
        private static readonly int GlitchEnabled = Shader.PropertyToID("_GLITCHEnabled");

        [Header("CRT - Flickering")]
        [SerializeField] private bool flickeringOn;
        [SerializeField, Range(0f, 0.01f)] private float flickeringStrength = 0.0005f;
        [SerializeField, Range(0f, 10f)] private float flickeringCycle = 0.9f;

        [Header("CRT - Slippage")]
        [SerializeField] private bool slippageOn;
        [SerializeField] private bool slippageNoiseOn;
        [SerializeField, Range(0f, 0.1f)] private float slippageStrength = 0.1f;
        [SerializeField, Range(0f, 10f)] private float slippageInterval = 1f;
        [SerializeField, Range(0f, 10f)] private float slippageScrollSpeed = 1f;
        [SerializeField, Range(0f, 1f)] private float slippageSize = 0.1f;

        [Header("Glitch")]
        [SerializeField] private bool verticalGlitchOn;
        [SerializeField] private float glitchIntensity = 5.71f;
        [SerializeField] private float glitchFrequency = 2.67f;
        [SerializeField, Range(0f, 1f)] private float lagAmount = 0.1f;
        [SerializeField] private float glitchExtent = 1f;
        [SerializeField] private float glitchSpeed = 1f;

        public void ApplyToMaterial(Material material)
        {
            if (!material)
            {
                return;
            }

            // CRT is on when either sub-effect is on; for example, flickering off with slippage on
            // still enables CRT_ON.
            bool crtActive = flickeringOn || slippageOn;
            // The glitch effect is turned on only by a positive intensity, so verticalGlitchOn by
            // itself does not enable it.
            bool glitchActive = glitchIntensity > 0f;

            // Unity treats a destroyed Material as false, so the earlier check also skips
            // materials that have already been destroyed.
            if (crtActive)
            {
                material.EnableKeyword(CrtKeyword);
                material.SetFloat(CrtEnabled, 1f);
            }
            else
            {
                material.DisableKeyword(CrtKeyword);
                material.SetFloat(CrtEnabled, 0f);
            }

            // The CRT floats are written even when the effect is off, so the material always holds
            // this preset's values.
            material.SetFloat(FlickeringOnOff, flickeringOn ? 1f : 0f);
            material.SetFloat(FlickeringStrength, flickeringStrength);
            material.SetFloat(FlickeringCycle, flickeringCycle);
            material.SetFloat(SlippageOnOff, slippageOn ? 1f : 0f);
            material.SetFloat(SlippageNoiseOnOff, slippageNoiseOn ? 1f : 0f);
            material.SetFloat(SlippageStrength, slippageStrength);
            material.SetFloat(SlippageInterval, slippageInterval);
            material.SetFloat(SlippageScrollSpeed, slippageScrollSpeed);
            material.SetFloat(SlippageSize, slippageSize);

            // With the default intensity of 5.71 this branch is taken; setting intensity to 0
            // takes the disable branch but still writes the other glitch floats below.
            if (glitchActive)
            {
                material.EnableKeyword(GlitchKeyword);
                material.SetFloat(GlitchEnabled, 1f);
            }
            else
            {
                material.DisableKeyword(GlitchKeyword);
                material.SetFloat(GlitchEnabled, 0f);
            }

            material.SetFloat(VerticalGlitchOnOff, verticalGlitchOn ? 1f : 0f);
            material.SetFloat(GlitchIntensity, glitchIntensity);
            material.SetFloat(GlitchFrequency, glitchFrequency);
            material.SetFloat(LagAmount, lagAmount);
            material.SetFloat(GlitchExtent, glitchExtent);
            material.SetFloat(GlitchSpeed, glitchSpeed);
        }

        /// <summary>
        /// Being static, this method needs no preset instance and works on any material that uses
        /// these properties.
        /// </summary>
        public static void ResetMaterial(Material material)
        {
            if (!material)
            {
                return;
            }

            // The neutral values are not the serialized defaults: flickering cycle becomes 1
            // rather than 0.9, and strengths become 0.
            material.DisableKeyword(CrtKeyword);
            material.SetFloat(CrtEnabled, 0f);
            material.SetFloat(FlickeringOnOff, 0f);
            material.SetFloat(FlickeringStrength, 0f);
            material.SetFloat(FlickeringCycle, 1f);
            material.SetFloat(SlippageOnOff, 0f);
            material.SetFloat(SlippageNoiseOnOff, 0f);
            material.SetFloat(SlippageStrength, 0f);
            material.SetFloat(SlippageInterval, 1f);
            material.SetFloat(SlippageScrollSpeed, 1f);
            material.SetFloat(SlippageSize, 0.1f);

            material.DisableKeyword(GlitchKeyword);
            material.SetFloat(GlitchEnabled, 0f);
            material.SetFloat(VerticalGlitchOnOff, 0f);
            material.SetFloat(GlitchIntensity, 0f);
            material.SetFloat(GlitchFrequency, 0f);
            material.SetFloat(LagAmount, 0f);
            material.SetFloat(GlitchExtent, 0f);
            // Glitch speed is reset to 1 rather than 0, even though intensity, frequency, lag and
            // extent are all zeroed.
            material.SetFloat(GlitchSpeed, 1f);
        }
    }
}
