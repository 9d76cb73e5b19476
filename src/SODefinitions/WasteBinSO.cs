/*
 * Holds the two Addressable sprite references for the waste bin icon, one for empty and one for
 * full; they must be loaded before use.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace SODefinitions
{
    [CreateAssetMenu(fileName = "WasteBinSO", menuName = "DEFile/WasteBinSO", order = 1)]
    public class WasteBinSO : ScriptableObject
    {
        /// <summary>
        /// Only references are stored here; code that shows the bin picks one of the two and loads
        /// it.
        /// </summary>
        [SerializeField] private AssetReferenceT<Sprite> emptyIconSpriteRef;
        [SerializeField] private AssetReferenceT<Sprite> fullIconSpriteRef;

        public AssetReferenceT<Sprite> EmptyIconSpriteRef { get => emptyIconSpriteRef; set => emptyIconSpriteRef = value; }
        public AssetReferenceT<Sprite> FullIconSpriteRef { get => fullIconSpriteRef; set => fullIconSpriteRef = value; }
    }
}
