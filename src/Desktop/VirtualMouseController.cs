/*
 * Draws a software cursor as a UI image: it picks the sprite, size, pivot and optional animation
 * from a list of cursor assets matched by DECursor, shrinks the image slightly while pressed, and
 * can leave a trail of fading copies behind it. Awake loads the saved cursor and trail settings.
 * The trail runs as a coroutine that takes images from a queue pool, fades each one through its
 * own material copy and returns it to the pool. currentCursor, isPressed and sizeBeforePress are
 * shared state, and changing the cursor clears the pressed flag because the new size replaces the
 * one Release would restore.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DEInput;
using Program;
using Progress;
using Settings;
using SODefinitions.Cursor;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Utilities;
using UnityEngine.Serialization;
using Utils;
using Cursor = UnityEngine.Cursor;

namespace Desktop
{
    public class VirtualMouseController : MonoBehaviour
    {
        [Header("References")] [SerializeField] private Animator animator;
        [SerializeField] private UnityEngine.UI.Image virtualMouseCursorImage;
        [SerializeField] private RectTransform virtualMouseImageRectTransform;
        [SerializeField] private RectTransform cursorRectTransform;
        [FormerlySerializedAs("cursorSOs")] [SerializeField] private List<CursorSO> cursorScriptableObjects;
        [SerializeField] private Vector2 defaultCursorSize;
        [SerializeField] private Vector2 towerCursorSize;
        [SerializeField] private Vector2 biosCursorSize;
        /// <summary>
        /// Used only when the inspector leaves these fields unset; the other cursor sizes have no
        /// code default.
        /// </summary>
        [SerializeField] private Vector2 sketchyShapeSmallSize = new Vector2(24f, 24f);
        [SerializeField] private Vector2 sketchyShapeMediumSize = new Vector2(48f, 48f);
        [SerializeField] private Vector2 sketchyShapeLargeSize = new Vector2(64f, 64f);
        [SerializeField] private Vector2 stepsCursorSize = new Vector2(40f, 48f);

        [Header("Virtual Mouse Trail Settings")]
        [SerializeField] private Transform virtualCursorTrailsParent;
        [SerializeField] private GameObject trailPrefab;
        [SerializeField] private int trailPoolSize = 20;
        /// <summary>
        /// Seconds between trail copies while the mouse moves.
        /// </summary>
        [SerializeField] private float spawnRate = 0.05f;
        /// <summary>
        /// Seconds each copy takes to fade; with 0 the fade loop never runs and the copy returns to
        /// the pool at once.
        /// </summary>
        [SerializeField] private float trailLifetime = 0.5f;
        /// <summary>
        /// Clamped to 0..1 where it is used, e.g. 1.5 becomes 1.
        /// </summary>
        [SerializeField] private float trailAlpha = 0.8f;
        
        /// <summary>
        /// Holds inactive trail objects for reuse; it starts empty and grows only when fades
        /// finish.
        /// </summary>
        private readonly Queue<GameObject> trailPool = new Queue<GameObject>();
        /// <summary>
        /// Always true, so SpawnTrail ends only when its coroutine is stopped.
        /// </summary>
        private readonly bool isRunning = true;
        private BoolDESetting isTrailEnabled;
        private EnumDESetting<DECursor> currentSelectedCursor;
        private Coroutine trailRoutine;
        private CursorSO currentCursor;
        private bool isAnimating;
        private int currentCursorAnimationId;
        private Sprite cursorSprite;

        /// <summary>
        /// Top-left pivot in Unity UI coordinates, where (0,0) is bottom-left.
        /// </summary>
        private const float XPivot = 0f;
        private const float YPivot = 1f;

        /// <summary>
        /// Cached once so each fade step sets the opacity without a string lookup.
        /// </summary>
        private static readonly int Opacity = Shader.PropertyToID("_Opacity");

        private void Awake()
        {
            // Skips loading when a cursor was already set before Awake ran.
            if (!currentCursor)
            {
                LoadCurrentDesktopCursor();
            }
        }

        private void Start()
        {
        }

        private void OnDestroy()
        {
            // Lets the input controller drop its reference to this cursor controller.
            InputController.Instance.CleanupVirtualCursorControllerInstance();
        }
        
        public void LoadCurrentDesktopCursor()
        {
            // The cast yields null when the setting is not an enum setting, and the cursor is then
            // left as it was.
            currentSelectedCursor = DESettingsProvider.GetSettingFromKey<DECursor>(DESettingKey.SelectedCursor, DEUser.NotSet) as EnumDESetting<DECursor>;
            if (currentSelectedCursor != null)
            {
                SetVirtualCursorImage(currentSelectedCursor.GetValue());
            }
            
            isTrailEnabled =
                DESettingsProvider.GetSettingFromKey<bool>(DESettingKey.VirtualMouseTrail, DEUser.NotSet) as
                    BoolDESetting;
            // The trail is enabled only when the setting exists and is true.
            SetVirtualCursorTrail(isTrailEnabled != null && isTrailEnabled.GetValue());
        }

        private IEnumerator SpawnTrail()
        {
            while (isRunning)
            {
                // When the mouse has not moved this frame, it waits one frame without spawning a
                // copy.
                if (Mouse.current.delta.ReadValue() == Vector2.zero)
                {
                    yield return null;
                    continue;
                }

                GameObject trail = GetTrailObject();
                // Each copy is placed where the cursor is now, so the copies mark its recent path.
                trail.transform.position = transform.position;
                trail.SetActive(true);
                var img = trail.GetComponent<UnityEngine.UI.Image>();

                // Uses the sprite current at spawn time; a later cursor change does not alter
                // copies already fading.
                img.sprite = cursorSprite;
                var c = img.color;
                c.a = Mathf.Clamp01(trailAlpha);
                img.color = c;
                // Each copy fades in its own coroutine, so stopping trailRoutine leaves copies
                // already spawned to finish fading.
                StartCoroutine(FadeAndDestroy(img));
                // With spawnRate 0.05 and trailLifetime 0.5, at most 20 copies a second are made
                // and about 10 are alive at once, after which the pool supplies most of them.
                yield return new WaitForSeconds(spawnRate);
            }
        }

        private IEnumerator FadeAndDestroy(UnityEngine.UI.Image img)
        {
            float time = 0f;
            var originalMaterial = img.material;
            // Copying the material keeps one image's fade from changing every image that shares
            // the material; at time 0.25 of 0.5 the opacity is 0.5.
            var mat = new Material(originalMaterial);
            img.material = mat;
            while (time < trailLifetime)
            {
                float t = time / trailLifetime;
                mat.SetFloat(Opacity, Mathf.Lerp(1f, 0f, t));
                time += Time.deltaTime;
                yield return null;
            }

            // Restores the shared material and destroys the copy so that each fade leaves no
            // material behind before the object goes back to the pool.
            img.material = originalMaterial;
            Destroy(mat);
            ReturnToPool(img.gameObject);
        }

        private GameObject GetTrailObject()
        {
            if (trailPool.Count > 0)
                return trailPool.Dequeue();

            // A new copy is created under this object's parent only when the pool is empty.
            return Instantiate(trailPrefab, transform.parent);
        }

        private void ReturnToPool(GameObject trail)
        {
            trail.SetActive(false);
            trailPool.Enqueue(trail);
        }

        /// <summary>
        /// Saves the new value first and then reads it back; enabling stops any running trail
        /// before starting a new one, so only one spawn loop runs.
        /// </summary>
        public async void SetVirtualCursorTrail(bool trailEnabled)
        {
            await isTrailEnabled.SetNewValue(trailEnabled);
            if (isTrailEnabled.GetValue())
            {
                if (trailRoutine != null)
                {
                    StopCoroutine(trailRoutine);
                    trailRoutine = null;
                }

                trailRoutine = StartCoroutine(SpawnTrail());
            }
            else
            {
                if (trailRoutine != null)
                {
                    StopCoroutine(trailRoutine);
                }

                trailRoutine = null;
            }
        }

        public CursorSO GetCursorFromLibrary(DECursor cursor)
        {
            // First match wins, and a cursor with no entry makes First throw
            // InvalidOperationException.
            return cursorScriptableObjects.First(cursorSO => cursorSO.Cursor == cursor);
        }

        private void UpdateCursorSize(DECursorSize cursorSize)
        {
            // Clearing the flag keeps a later Release from restoring the previous cursor's size
            // over the new one.
            isPressed = false;

            // A size value not listed keeps the current cursorRectTransform size.
            Vector2 chosenSize = cursorSize switch
            {
                DECursorSize.DefaultSize => defaultCursorSize,
                DECursorSize.Tower => towerCursorSize,
                DECursorSize.BIOS => biosCursorSize,
                DECursorSize.SketchyShapeLarge => sketchyShapeLargeSize,
                DECursorSize.SketchyShapeSmall => sketchyShapeSmallSize,
                DECursorSize.SketchyShapeMedium => sketchyShapeMediumSize,
                DECursorSize.StepsSize => stepsCursorSize,
                _ => cursorRectTransform.sizeDelta
            };

            virtualMouseImageRectTransform.sizeDelta = chosenSize;
            // Keeps the outer rect and the image rect the same size.
            cursorRectTransform.sizeDelta = virtualMouseImageRectTransform.sizeDelta;
        }

        public void SetVirtualColorTint(Color newColor)
        {
            virtualMouseCursorImage.color = newColor;
        }

        public void ResetVirtualColorTint()
        {
            virtualMouseCursorImage.color = Color.white;
        }

        public void SetVirtualCursorImage(DECursor cursor)
        {
            // Reselecting the current cursor returns early, so its animation is not restarted;
            // with no cursor loaded the comparison is false and setup proceeds.
            if (this.currentCursor?.Cursor == cursor)
            {
                return;
            }
            // Rebind and Update(0) reset the animator state, then ResetAnimations clears the old
            // cursor's bool; this must happen before currentCursor is replaced below, because
            // ResetAnimations reads it.
            animator.Rebind();
            animator.Update(0f);
            ResetAnimations();

            // The local shadows the field, which is why the field is written through this.
            var currentCursor = GetCursorFromLibrary(cursor);
            this.currentCursor = currentCursor;
            UpdateCursorSize(currentCursor.CursorSize);
            ResetVirtualColorTint();
            if (currentCursor.AnimateCursor)
            {
                animator.enabled = true;
                // Hash of the cursor's bool parameter name; Update(0) applies the new state in the
                // same frame.
                currentCursorAnimationId = Animator.StringToHash(currentCursor.AnimateCursorName);
                animator.SetBool(currentCursorAnimationId, true);
                animator.Update(0f);
            }
            else
            {
                animator.enabled = false;
            }
            
            cursorSprite = currentCursor.CursorSprite;
            virtualMouseCursorImage.sprite = cursorSprite;
            SetVirtualCursorAnchors(cursor);
        }

        private void ResetAnimations()
        {
            animator.enabled = false;

            // Without a current cursor or animation name there is no parameter to clear.
            if (!currentCursor || currentCursor.AnimateCursorName.IsNullOrWhitespace())
            {
                return;
            }
            
            animator.SetBool(currentCursor.AnimateCursorName, false);
        }

        public DECursor GetVirtualCursorImage()
        {
            if (!currentCursor)
            {
                // Reports Default when no cursor has been loaded yet.
                return DECursor.Default;
            }
            return currentCursor.Cursor;
        }

        public Sprite GetVirtualCursorSprite()
        {
            if (!currentCursor)
            {
                return null;
            }
            return currentCursor.CursorSprite;
        }

        private void SetVirtualCursorAnchors(DECursor cursor)
        {
            // Pen, eraser and fill pivot at the bottom-left, the loading cursor and shapes at the
            // centre, and every other cursor at the top-left.
            cursorRectTransform.pivot = cursor switch
            {
                DECursor.Pen or DECursor.Eraser or DECursor.Fill => new Vector2(XPivot, 0f),
                DECursor.Loading or DECursor.SquareShape or DECursor.TriangleShape or DECursor.TrapezoidShape or DECursor.StarShape => new Vector2(0.5f, 0.5f),
                _ => new Vector2(XPivot, YPivot)
            };
        }

        /// <summary>
        /// Press shrinks each axis by this amount, e.g. 32x32 becomes 31x31.
        /// </summary>
        private const float ClickBounceAmount = 1f;

        private bool isPressed;
        private Vector2 sizeBeforePress;

        public void Press()
        {
            // A second Press is ignored so sizeBeforePress is not overwritten with the shrunk
            // size.
            if (isPressed)
            {
                return;
            }

            isPressed = true;
            this.sizeBeforePress = virtualMouseImageRectTransform.sizeDelta;
            this.virtualMouseImageRectTransform.sizeDelta = this.sizeBeforePress - (Vector2.one * ClickBounceAmount);
        }

        public void Release()
        {
            // Release without a matching Press does nothing.
            if (!isPressed)
            {
                return;
            }

            isPressed = false;
            virtualMouseImageRectTransform.sizeDelta = sizeBeforePress;
        }

        public void HideVirtualCursor()
        {
            // Only the image is disabled; a running trail keeps spawning copies.
            virtualMouseCursorImage.enabled = false;
        }

        public void ShowVirtualCursor()
        {
            virtualMouseCursorImage.enabled = true;
        }
    }
}
