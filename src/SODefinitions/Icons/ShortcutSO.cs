/*
 * Stores Addressables sprite references for shortcut icons, split into explorer entries and
 * desktop entries, in one asset created from the editor menu. Each reference is a serialized
 * private field exposed through a read-write property, so code can both read the configured icons
 * and replace them at runtime. The asset holds references only; loading the sprites is left to
 * whoever reads them.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace SODefinitions.Icons
{
	[CreateAssetMenu(fileName = "ShortcutSO", menuName = "DEFile/ShortcutSO", order = 1)]
	public class ShortcutSO : ScriptableObject
	{
		/// <summary>
		/// Explorer icons; as AssetReferenceT fields, the inspector slots accept only Sprite assets
		/// and store an Addressables reference rather than a loaded sprite.
		/// </summary>
		[SerializeField] private AssetReferenceT<Sprite> explorerTerminalSpriteRef;
		[SerializeField] private AssetReferenceT<Sprite> explorerMineSnifferSpriteRef;
		[SerializeField] private AssetReferenceT<Sprite> explorerSlowSpaceSpriteRef;
		[SerializeField] private AssetReferenceT<Sprite> explorerPlaytestFeedbackSpriteRef;

		// Desktop Icons
		[SerializeField] private AssetReferenceT<Sprite> maxDesktopSpriteRef;
		[SerializeField] private AssetReferenceT<Sprite> halibutDesktopSpriteRef;
		[SerializeField] private AssetReferenceT<Sprite> adminDesktopSpriteRef;
		[SerializeField] private AssetReferenceT<Sprite> wastebinSpriteRef;
		[SerializeField] private AssetReferenceT<Sprite> nextRoomsSpriteRef;

		/// <summary>
		/// Properties pass straight through to the fields with no validation, so assigning null or
		/// an empty reference is accepted.
		/// </summary>
		public AssetReferenceT<Sprite> ExplorerMineSnifferSpriteRef { get => explorerMineSnifferSpriteRef; set => explorerMineSnifferSpriteRef = value; }
		public AssetReferenceT<Sprite> ExplorerTerminalSpriteRef { get => explorerTerminalSpriteRef; set => explorerTerminalSpriteRef = value; }
		public AssetReferenceT<Sprite> ExplorerSlowSpaceSpriteRef { get => explorerSlowSpaceSpriteRef; set => explorerSlowSpaceSpriteRef = value; }
		public AssetReferenceT<Sprite> ExplorerPlaytestFeedbackSpriteRef { get => explorerPlaytestFeedbackSpriteRef; set => explorerPlaytestFeedbackSpriteRef = value; }

		public AssetReferenceT<Sprite> MaxDesktopSpriteRef { get => maxDesktopSpriteRef; set => maxDesktopSpriteRef = value; }
		public AssetReferenceT<Sprite> HalibutDesktopSpriteRef { get => halibutDesktopSpriteRef; set => halibutDesktopSpriteRef = value; }
		public AssetReferenceT<Sprite> AdminDesktopSpriteRef { get => adminDesktopSpriteRef; set => adminDesktopSpriteRef = value; }
		public AssetReferenceT<Sprite> WastebinSpriteRef { get => wastebinSpriteRef; set => wastebinSpriteRef = value; }
		public AssetReferenceT<Sprite> NextRoomsSpriteRef { get => nextRoomsSpriteRef; set => nextRoomsSpriteRef = value; }
	}
}
