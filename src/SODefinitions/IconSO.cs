/*
 * Groups the Addressable sprite references for an icon entry: its explorer and dialog icons plus
 * its glitched and corrupted variants. Only references are stored here. The sprites have to be
 * loaded through Addressables before they can be shown.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace SODefinitions
{
    [CreateAssetMenu(fileName = "IconSO", menuName = "DEFile/IconSO", order = 1)]
    public class IconSO : ScriptableObject
    {
        [SerializeField] private AssetReferenceT<Sprite> explorerIconSpriteRef;
        [SerializeField] private AssetReferenceT<Sprite> dialogIconSpriteRef;
        /// <summary>
        /// The glitched and corrupted variants are separate references, so each state can use its
        /// own sprite.
        /// </summary>
        [SerializeField] private AssetReferenceT<Sprite> glitchedSpriteRef;
        [SerializeField] private AssetReferenceT<Sprite> corruptedSpriteRef;

        public AssetReferenceT<Sprite> ExplorerIconSpriteRef { get => explorerIconSpriteRef; set => explorerIconSpriteRef = value; }
        public AssetReferenceT<Sprite> DialogIconSpriteRef { get => dialogIconSpriteRef; set => dialogIconSpriteRef = value; }
        public AssetReferenceT<Sprite> GlitchedSpriteRef { get => glitchedSpriteRef; set => glitchedSpriteRef = value; }
        public AssetReferenceT<Sprite> CorruptedSpriteRef { get => corruptedSpriteRef; set => corruptedSpriteRef = value; }
    }
}
