/*
 * Keeps a UI Image's sprite and its sibling Button's SpriteState in step with up to five localized
 * textures. Awake fetches both components, then OnEnable subscribes one handler to each assigned
 * texture's AssetChanged event and OnDisable removes them. Each change builds a new Sprite
 * covering the whole texture, with a centred pivot at 100 pixels per unit. The normal texture goes
 * straight onto the Image; the other four are cached in fields and merged into the Button's
 * SpriteState by ApplySpriteState.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

namespace Localization
{
    /// <summary>
    /// Swaps the Image component's sprite based on localized sprite assets and button state.
    /// Handles the normal image state and optional button highlight/press/select/disabled states.
    /// Place this on the same GameObject as both the Image and Button components.
    /// </summary>
    [RequireComponent(typeof(Image))]
    public class LocalizedButtonSpriteSwapper : MonoBehaviour
    {
        /// <summary>
        /// Only this texture drives the Image's own sprite; if it is left empty, SubscribeAsset
        /// skips it and the Image keeps whatever sprite it already had.
        /// </summary>
        [Header("Normal State (Required)")]
        [Tooltip("Localized sprite for the default/normal image state")]
        [SerializeField] private LocalizedTexture normalSprite;

        /// <summary>
        /// Each of these only feeds the Button's SpriteState when assigned; an unassigned one
        /// leaves the matching SpriteState slot as it was.
        /// </summary>
        [Header("Button States (Optional)")]
        [Tooltip("Localized sprite shown on hover/highlight")]
        [SerializeField] private LocalizedTexture highlightedSprite;

        [Tooltip("Localized sprite shown when pressed")]
        [SerializeField] private LocalizedTexture pressedSprite;

        [Tooltip("Localized sprite shown when selected")]
        [SerializeField] private LocalizedTexture selectedSprite;

        [Tooltip("Localized sprite shown when disabled")]
        [SerializeField] private LocalizedTexture disabledSprite;

        private Image image;
        /// <summary>
        /// Only Image is required, so this may be null when no Button sits on the GameObject, and
        /// ApplySpriteState then does nothing.
        /// </summary>
        private Button button;

        // Cached sprites for button states to update SpriteState
        private Sprite cachedHighlighted;
        private Sprite cachedPressed;
        private Sprite cachedSelected;
        private Sprite cachedDisabled;

        private void Awake()
        {
            image = GetComponent<Image>();
            button = GetComponent<Button>();
        }

        private void OnEnable()
        {
            // Subscribing to AssetChanged starts the load; the handler runs once the texture for
            // the current locale is ready and again after each locale change.
            SubscribeAsset(normalSprite, OnNormalSpriteChanged);
            SubscribeAsset(highlightedSprite, OnHighlightedSpriteChanged);
            SubscribeAsset(pressedSprite, OnPressedSpriteChanged);
            SubscribeAsset(selectedSprite, OnSelectedSpriteChanged);
            SubscribeAsset(disabledSprite, OnDisabledSpriteChanged);
        }

        private void OnDisable()
        {
            // Uses the same empty check as OnEnable, so each handler added there is removed here
            // and re-enabling does not stack handlers.
            UnsubscribeAsset(normalSprite, OnNormalSpriteChanged);
            UnsubscribeAsset(highlightedSprite, OnHighlightedSpriteChanged);
            UnsubscribeAsset(pressedSprite, OnPressedSpriteChanged);
            UnsubscribeAsset(selectedSprite, OnSelectedSpriteChanged);
            UnsubscribeAsset(disabledSprite, OnDisabledSpriteChanged);
        }

        private void OnNormalSpriteChanged(Texture texture)
        {
            // A texture that has not loaded is skipped; the cast requires the localized asset to
            // be a Texture2D. A 256x64 texture gives the rect (0,0,256,64) and a sprite 2.56 by
            // 0.64 units in size.
            if (image != null && texture != null)
            {
                image.sprite = Sprite.Create(
                    (Texture2D)texture,
                    new Rect(0, 0, texture.width, texture.height),
                    new Vector2(0.5f, 0.5f),
                    100f);
            }
        }

        private void OnHighlightedSpriteChanged(Texture texture)
        {
            // A null texture is ignored, so a previously cached highlight sprite stays in place.
            if (texture == null) return;
            cachedHighlighted = Sprite.Create(
                (Texture2D)texture,
                new Rect(0, 0, texture.width, texture.height),
                new Vector2(0.5f, 0.5f),
                100f);
            // Re-applies every cached state, not just this one, so the SpriteState reflects all
            // textures loaded so far.
            ApplySpriteState();
        }

        private void OnPressedSpriteChanged(Texture texture)
        {
            if (texture == null) return;
            cachedPressed = Sprite.Create(
                (Texture2D)texture,
                new Rect(0, 0, texture.width, texture.height),
                new Vector2(0.5f, 0.5f),
                100f);
            ApplySpriteState();
        }

        private void OnSelectedSpriteChanged(Texture texture)
        {
            if (texture == null) return;
            cachedSelected = Sprite.Create(
                (Texture2D)texture,
                new Rect(0, 0, texture.width, texture.height),
                new Vector2(0.5f, 0.5f),
                100f);
            ApplySpriteState();
        }

        private void OnDisabledSpriteChanged(Texture texture)
        {
            // Follows the same build, cache and apply steps; the Button shows these sprites only
            // when its transition uses sprite swapping.
            if (texture == null) return;
            cachedDisabled = Sprite.Create(
                (Texture2D)texture,
                new Rect(0, 0, texture.width, texture.height),
                new Vector2(0.5f, 0.5f),
                100f);
            ApplySpriteState();
        }

        private void ApplySpriteState()
        {
            if (button == null) return;

            // SpriteState is a struct, so it is copied out, edited and assigned back; the
            // assignment is what hands the new sprites to the Button.
            SpriteState state = button.spriteState;
            // Slots with no cached sprite keep whatever the Button already had, such as sprites
            // set in the Inspector.
            if (cachedHighlighted != null) state.highlightedSprite = cachedHighlighted;
            if (cachedPressed != null) state.pressedSprite = cachedPressed;
            if (cachedSelected != null) state.selectedSprite = cachedSelected;
            if (cachedDisabled != null) state.disabledSprite = cachedDisabled;
            button.spriteState = state;
        }

        /// <summary>
        /// Empty references are skipped, so unassigned optional states never subscribe and never
        /// load.
        /// </summary>
        private static void SubscribeAsset(LocalizedTexture asset, LocalizedAsset<Texture>.ChangeHandler handler)
        {
            if (asset != null && !asset.IsEmpty)
                asset.AssetChanged += handler;
        }

        private static void UnsubscribeAsset(LocalizedTexture asset, LocalizedAsset<Texture>.ChangeHandler handler)
        {
            if (asset != null && !asset.IsEmpty)
                asset.AssetChanged -= handler;
        }
    }
}
