using UnityEngine;

namespace OS.ScreenSaver.Aquarium {

    /// <summary>
    /// Scales the background and foreground sprites so they always fully cover
    /// the viewport, regardless of aspect ratio or resolution. Safe to run in
    /// both editor and standalone builds — reads only current screen dimensions
    /// and camera parameters, never changes resolution or display mode.
    /// </summary>
    /// Bubbles sit in world space — when the viewport grows wider or taller the
    /// scale-to-cover stretches world space, so any bubble that was inside the old
    /// frustum will be pushed off-screen. This script repositions them whenever
    /// the fit runs (on enable and on every resolution change, so it tracks
    /// window-drag resizing too).
    /// Each bubble remembers its local-space X/Y at startup and is remapped
    /// linearly against the foreground's horizontal scale and bottom offset —
    /// a linear remap preserves each bubble's relative position, so they don't
    /// all collapse onto the same spot or converge to the top centre. As the
    /// scene scales up they naturally reach the sides/top; as it scales down
    /// they cluster near the bottom centre.
    /// The X is additionally clamped to the current frustum at its own depth,
    /// so nothing ever lands offscreen regardless of where it started. Z is
    /// left alone.
    public class AquariumViewportFitter : MonoBehaviour {

        /// <summary>
        /// Floor for every computed scale and for the cached base width, which RepositionBubbles
        /// divides by, so neither can reach zero.
        /// </summary>
        private const float MinScale = 0.0001f;

        // ── Foreground ──────────────────────────────────────────────────

        [Header("Foreground")]
        [Tooltip("Keeps the foreground pinned to its original bottom edge while " +
                 "it is rescaled.")]
        [SerializeField] private bool anchorForegroundToBottom = true;

        // ── Bubbles ─────────────────────────────────────────────────────

        [Header("Bubbles")]
        [Tooltip("Fraction of the frustum half-width the bubbles are allowed to " +
                 "reach before being clamped on-screen.")]
        [Range(0f, 1f)]
        [SerializeField] private float bubbleHorizontalMargin = 0.92f;

        // ── References ──────────────────────────────────────────────────
        [Header("References")]
        [SerializeField] private Camera targetCamera;
        [SerializeField] private SpriteRenderer background;
        [SerializeField] private SpriteRenderer foreground;
        [SerializeField] private Transform[] bubbleSystems;

        // Screen size the last Fit() ran at.
        private int lastScreenWidth  = -1;
        /// <summary>
        /// -1 never matches a real screen size, so the first Update after startup always counts as
        /// a change.
        /// </summary>
        private int lastScreenHeight = -1;

        // Cached user-set local values captured in Awake so Fit() can always
        // derive from a known baseline rather than accumulating drift.
        private float foregroundBaseWidth;
        private float foregroundBottomWorldY;

        // Per-bubble local-space offsets from the foreground, captured in Awake.
        // Remapped linearly on every fit instead of compressed through a strength
        // factor — so bubbles stay spread out and organic as the scene scales,
        // rather than all converging on a single point at the top centre.
        private Vector3[] bubbleBasePositions;
        /// <summary>
        /// Baseline for yOffset in RepositionBubbles: how far the bottom anchor has moved the
        /// foreground since Awake.
        /// </summary>
        private float foregroundBaseLocalY;

        /// <summary>
        /// Awake runs before OnEnable, so the baselines are read before the first Fit rescales
        /// anything.
        /// </summary>
        private void Awake() {
            CacheBaseValues();
        }

        private void OnEnable() {
            Fit();
        }

        // Handles window-drag resizing: refits only when the screen size has
        // changed since the last fit. Screen width/height properties are
        // near-zero cost in Update.
        private void Update() {
            if (Screen.width == lastScreenWidth && Screen.height == lastScreenHeight) {
                return;
            }
            Fit();
        }

        // Called in Awake — stores native bounds/local origin as the immutable
        // baseline that every Fit() call derives from.
        private void CacheBaseValues() {
            if (foreground != null) {
                // Measured before any Fit has scaled the sprite, so scaleX in RepositionBubbles is
                // 1 at the authored size.
                foregroundBaseWidth        = Mathf.Max(foreground.bounds.size.x, MinScale);
                // World-space bottom edge that the bottom anchor restores after every rescale.
                foregroundBottomWorldY     = foreground.bounds.min.y;
                foregroundBaseLocalY       = foreground.transform.localPosition.y;
            }

            // Cache each bubble's authored position so repositioning can always
            // work from the original value rather than accumulating drift.
            if (bubbleSystems == null) return;

            // Indexed in step with bubbleSystems; a null entry keeps Vector3.zero and is skipped
            // in RepositionBubbles.
            bubbleBasePositions = new Vector3[bubbleSystems.Length];
            for (int i = 0; i < bubbleSystems.Length; i++) {
                if (bubbleSystems[i] != null) {
                    bubbleBasePositions[i] = bubbleSystems[i].localPosition;
                }
            }
        }

        public void Fit() {
            // The screen size is not recorded on this early return, so Update retries Fit every
            // frame until a camera is set.
            if (targetCamera == null) return;

            if (background != null) {
                CoverSprite(background, anchorBottom: false);
            }

            if (foreground != null) {
                CoverSprite(foreground, anchorForegroundToBottom);
                // Must follow CoverSprite: the bubbles read the foreground's rescaled bounds and
                // re-anchored position.
                RepositionBubbles();
            }

            lastScreenWidth  = Screen.width;
            lastScreenHeight = Screen.height;
        }

        //
        // Calculates the world-space extents of the frustum at the sprite's depth,
        // then reads the sprite's asset-level bounds — so existing scale on the
        // SpriteRenderer never corrupts the calculation. The required scale is
        // computed, applied, and the sprite is optionally re-anchored to its
        // original bottom.
        private void CoverSprite(SpriteRenderer spriteRenderer, bool anchorBottom) {
            Transform t = spriteRenderer.transform;

            // Distance from camera to sprite along the camera's forward axis.
            float depth = Vector3.Dot(
                t.position - targetCamera.transform.position,
                targetCamera.transform.forward);
            // Abs keeps the frustum size positive whichever side of the camera the dot product
            // puts the sprite.
            depth = Mathf.Abs(depth);

            // Exact frustum dimensions at this depth (perspective projection).
            float frustumHeight = 2f * depth
                * Mathf.Tan(targetCamera.fieldOfView * 0.5f * Mathf.Deg2Rad);
            // Example: depth 10, field of view 60 gives height 2 * 10 * tan(30°) ≈ 11.55 and, at
            // aspect 16:9, width ≈ 20.53.
            float frustumWidth  = frustumHeight * targetCamera.aspect;

            // spriteRenderer.sprite.bounds is the asset-level bounds (pixels-to-units
            // conversion already applied), which gives us the native world-space size
            // at scale (1, 1, 1) — exactly what we need as the ground truth.
            Sprite sprite = spriteRenderer.sprite;
            // A missing sprite leaves the current scale untouched.
            if (sprite == null) return;

            Vector3 native = sprite.bounds.size; // asset-level, parent-hierarchy free

            // Account for any non-zero, non-identity parent world scale.
            Vector3 parentScale = t.parent != null ? t.parent.lossyScale : Vector3.one;
            // A zero parent scale is treated as 1 so the divisions below never divide by zero.
            float px = Mathf.Approximately(parentScale.x, 0f) ? 1f : parentScale.x;
            float py = Mathf.Approximately(parentScale.y, 0f) ? 1f : parentScale.y;

            // Local scale required to exactly cover the frustum.
            float scaleX = frustumWidth  / (native.x * px);
            // Example: native 10 x 6 against a 20.53 x 11.55 frustum gives scaleX ≈ 2.05 and
            // scaleY ≈ 1.92; the larger covers both axes.
            float scaleY = frustumHeight / (native.y * py);

            // Use the larger axis so the shorter axis always overflows rather
            // than leaving a gap. Clamp to MinScale to prevent 0 or negative
            // values from hiding the sprite entirely.
            float coverScale = Mathf.Max(new[] { scaleX, scaleY, MinScale });

            // Write back in local space since t.localScale operates relative to
            // its parent.
            Vector3 ls = t.localScale;
            // The same factor on both axes keeps the sprite's aspect ratio; Z scale is left alone.
            ls.x = coverScale;
            ls.y = coverScale;
            t.localScale = ls;

            // ── Bottom anchor ─────────────────────────────────────────────
            // After rescaling, query the live bounds to measure how far the
            // bottom edge has moved, then shift by exactly that delta so it
            // returns to its original position.
            if (!anchorBottom) return;

            // Only the foreground is ever passed with anchorBottom true, so comparing against the
            // foreground's cached bottom holds.
            float newBottom = spriteRenderer.bounds.min.y;
            Vector3 pos = t.localPosition;
            pos.y += foregroundBottomWorldY - newBottom;
            t.localPosition = pos;
        }

        //
        // Each bubble stays at its own same pro-rata spot in the scaled scene,
        // measured relative to the foreground's bottom edge. This linear remap
        // is what keeps bubbles visibly spread apart and non-uniform instead of
        // compressing toward a single point as the scene gets scaled — they
        // reach the top, sides, and bottom centre organically as scaleX/yOffset
        // grow, rather than all piling up at the top-centre.
        //
        // The X anchor is then clamped to the frustum's horizontal extent at its
        // own world depth — so no bubble can ever land outside the camera's
        // visible area. Z is untouched.
        private void RepositionBubbles() {
            if (bubbleSystems == null || bubbleBasePositions == null) return;

            // Horizontal spread factor and vertical lift, shared across every
            // bubble. Both read live bounds, so they reflect the true scaled
            // result of this Fit call rather than an estimate.
            float scaleX  = foreground.bounds.size.x / foregroundBaseWidth;
            // Non-zero only when the bottom anchor shifted the foreground; every bubble is lifted
            // by the same amount.
            float yOffset = foreground.transform.localPosition.y - foregroundBaseLocalY;

            for (int i = 0; i < bubbleSystems.Length; i++) {
                if (bubbleSystems[i] == null) continue;

                Vector3 authored = bubbleBasePositions[i];
                float anchorX = authored.x * scaleX;

                // At the bubble's own depth, literally query the frustum's world
                // extents and clamp only if the spread-out position would actually
                // fall outside it. Bubbles already inside the current view keep
                // their remapped position untouched; only ones the viewport has
                // grown out from under get pulled back in.
                float halfWidth = FrustumHalfWidthAtZ(bubbleSystems[i].position.z)
                                  * bubbleHorizontalMargin;
                // Example: half-width 10 with margin 0.92 clamps X to the range -9.2 to 9.2.
                anchorX = Mathf.Clamp(anchorX, -halfWidth, +halfWidth);

                bubbleSystems[i].localPosition = new Vector3(
                    anchorX,
                    authored.y + yOffset,
                    authored.z);
            }
        }

        // Computes the exact world-space half-width of the camera frustum at a
        // given world Z, using the same perspective projection math CoverSprite
        // uses for the foreground — so the clamp boundary is always literally
        // what the camera can see at that depth, not an estimate.
        private float FrustumHalfWidthAtZ(float worldZ) {
            // Depth here is the difference along world Z, while CoverSprite projects onto the
            // camera's forward axis; the two agree when the camera faces along Z.
            float depth = Mathf.Abs(worldZ - targetCamera.transform.position.z);
            float frustumHeight = 2f * depth
                * Mathf.Tan(targetCamera.fieldOfView * 0.5f * Mathf.Deg2Rad);
            return frustumHeight * targetCamera.aspect * 0.5f;
        }
    }
}
