/*
 * Groups the Addressable sprite references a folder entry needs: its icons in the explorer and in
 * dialogs, its locked and unlocked states, and its security-question state. It stores references,
 * not loaded sprites. Code that displays a folder must load each reference through Addressables
 * before it can use the sprite.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace SODefinitions
{
    [CreateAssetMenu(fileName = "FolderSO", menuName = "DEFile/FolderSO", order = 1)]
    public class FolderSO : ScriptableObject
    {
        /// <summary>
        /// AssetReferenceT&lt;Sprite&gt; restricts the inspector slot to sprite assets and keeps
        /// the sprite out of memory until it is loaded.
        /// </summary>
        [SerializeField] private AssetReferenceT<Sprite> explorerIconSpriteRef;
        [SerializeField] private AssetReferenceT<Sprite> dialogIconSpriteRef;
        /// <summary>
        /// Locked and unlocked states use two separate references, so each can point at a different
        /// sprite asset.
        /// </summary>
        [SerializeField] private AssetReferenceT<Sprite> lockedSpriteRef;
        [SerializeField] private AssetReferenceT<Sprite> unlockedSpriteRef;
        [SerializeField] private AssetReferenceT<Sprite> securityQuestionSpriteRef;

        public AssetReferenceT<Sprite> ExplorerIconSpriteRef { get => explorerIconSpriteRef; set => explorerIconSpriteRef = value; }
        public AssetReferenceT<Sprite> DialogIconSpriteRef { get => dialogIconSpriteRef; set => dialogIconSpriteRef = value; }
        public AssetReferenceT<Sprite> LockedSpriteRef { get => lockedSpriteRef; set => lockedSpriteRef = value; }
        public AssetReferenceT<Sprite> UnlockedSpriteRef { get => unlockedSpriteRef; set => unlockedSpriteRef = value; }
        public AssetReferenceT<Sprite> SecurityQuestionSpriteRef { get => securityQuestionSpriteRef; set => securityQuestionSpriteRef = value; }
    }
}
