// Stand-in for TextMeshPro's assets (font assets) and its material helpers.
using UnityEngine;

namespace TMPro
{
    public class TMP_Asset : ScriptableObject
    {
        public Material material;
    }

    public class TMP_FontAsset : TMP_Asset { }

    public static class ShaderUtilities
    {
        public static readonly int ID_MainTex = Shader.PropertyToID("_MainTex");
    }

    public static class TMP_MaterialManager
    {
        /// <summary>A copy of <paramref name="sourceMaterial"/> that samples the atlas texture of <paramref name="targetMaterial"/>.</summary>
        public static Material GetFallbackMaterial(Material sourceMaterial, Material targetMaterial)
        {
            var fallback = new Material(sourceMaterial);
            fallback.SetTexture(ShaderUtilities.ID_MainTex, targetMaterial.GetTexture(ShaderUtilities.ID_MainTex));
            return fallback;
        }
    }
}
