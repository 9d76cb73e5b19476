/*
 * Drives the scripted steps of an admin interlude scene. Each step is registered under a string
 * key in the inherited bindings table and run by name through RunBinding. SetUpAdminInterlude
 * places the player and three mimis at their first spawn points behind an opaque black image and
 * starts a fall-down animation. InitializeAdminInterlude then hides the image and waits for the
 * first movement or interact input to stand the player up and give back control. Later steps turn
 * and fly the mimis, open and close windowed groups, cross-dissolve the max model into the guppy
 * model through shared material property blocks, and fade back to black.
 */
using OS.FullScreenSequence.MaxPostMall;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Program.NextRooms.Player;
using DG.Tweening;
using Cysharp.Threading.Tasks;
using UnityEngine.InputSystem;
using System;
using UnityEngine.Rendering;
using UnityEngine.Timeline;
using Button = UnityEngine.UI.Button;
using Image = UnityEngine.UI.Image;

namespace OS.FullScreenSequence.Main {
    /// <summary>
    /// Every step takes no arguments and returns a UniTask, matching the Func&lt;UniTask&gt; shape
    /// the base class stores. A caller awaiting a step waits only as long as that method itself
    /// awaits.
    /// </summary>
    public class AdminInterludeInteractionBinder : FullScreenSequenceBinder {
        [SerializeField] private FullScreenSequenceManager fullScreenSequenceManager;

        [SerializeField] private GameObject baseStateGroup;
        [SerializeField] private GameObject initialStateGroup;
        [SerializeField] private NextRoomsCharacterAnimationController playerAnimationController;
        [SerializeField] private PlayerMovementController playerMovementController;
        [SerializeField] private Transform initialPlayerSpawnPoint;
        [SerializeField] private Transform secondPlayerSpawnPoint;
        [SerializeField] private Transform zarrohPlayerSpawnPoint;


        [SerializeField] private Renderer guppyRenderer;
        [SerializeField] private Renderer guppyHeadRenderer;
        [SerializeField] private Renderer maxRenderer;
        [SerializeField] private Renderer maxHeadRenderer;
        [SerializeField] private Transform mimi1InitialSpawnPoint;
        [SerializeField] private Transform mimi2InitialSpawnPoint;
        [SerializeField] private Transform mimi3InitialSpawnPoint;
        [SerializeField] private Transform mimi1SecondSpawnPoint;
        [SerializeField] private Transform mimi2SecondSpawnPoint;
        [SerializeField] private Transform mimi3SecondSpawnPoint;
        [SerializeField] private Transform mimi1ThirdSpawnPoint;
        [SerializeField] private Transform mimi2ThirdSpawnPoint;
        [SerializeField] private Transform mimi3ThirdSpawnPoint;
        [SerializeField] private GameObject mimiGroup;

        [SerializeField] private MimiAnimationController mimi1;
        [SerializeField] private MimiAnimationController mimi2;
        [SerializeField] private MimiAnimationController mimi3;

        [SerializeField] private GameObject imageViewerAGroup;
        [SerializeField] private FSSWindowAnimator imageViewerAWindowAnimator;
        [SerializeField] private GameObject imageViewerBGroup;
        [SerializeField] private FSSWindowAnimator imageViewerBWindowAnimator;

        [SerializeField] private GameObject chronologGroup;
        [SerializeField] private FSSWindowAnimator chronologWindowAnimator;

        [SerializeField] private Image blackBackgroundImage;

        /// <summary>
        /// Input actions that the stand-up trigger listens to. When the global input controller
        /// exists they are shared with it; otherwise Awake creates and enables a private instance.
        /// </summary>
        private PlayerControls mallControls;

        /// <summary>
        /// Shader property ID looked up once and reused for every dissolve write on both
        /// characters.
        /// </summary>
        private static readonly int Dissolve = Shader.PropertyToID("_Dissolve");

        /// <summary>
        /// Both blocks are created in AddBindings and kept for the object's life, so the dissolve
        /// value one step writes is what the next step starts from.
        /// </summary>
        private MaterialPropertyBlock guppyPropertyBlock;
        private MaterialPropertyBlock maxPropertyBlock;

        /// <summary>
        /// Registers the steps here so they are in the table before anything calls RunBinding.
        /// </summary>
        private void Awake() {
            AddBindings();
            
            // Without a global input controller, a fresh PlayerControls has to be enabled here, or
            // its performed events would never fire.
            if (!DEInput.InputController.Instance) {
                mallControls = new PlayerControls();
                mallControls.Enable();
            }
            else {
                mallControls = DEInput.InputController.Instance.PlayerControls;   
            }
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so calling this a second time on the same
        /// object throws at the first key.
        /// </summary>
        public override void AddBindings() {
            base.AddBindings();
            bindings.Add("SetUpAdminInterlude", SetUpAdminInterlude);
            bindings.Add("InitializeAdminInterlude", InitializeAdminInterlude);
            bindings.Add("RotateMimisAgainstPlayer", RotateMimisAgainstPlayer);
            bindings.Add("MakeMimisFly", MakeMimisFly);
            bindings.Add("DisableMimis", DisableMimis);
            bindings.Add("EnableImageViewerGrpA", EnableImageViewerGrpA);
            bindings.Add("EnableImageViewerGrpB", EnableImageViewerGrpB);
            bindings.Add("DisableImageViewerGrpA", DisableImageViewerGrpA);
            bindings.Add("DisableImageViewerGrpB", DisableImageViewerGrpB);
            bindings.Add("EnableChronologGrp", EnableChronologGrp);
            bindings.Add("DisableChronologGrp", DisableChronologGrp);
            bindings.Add("ConvertMimiInGuppy", ConvertMimiInGuppy);
            bindings.Add("FadeToBlack",  FadeToBlack);
            
            // Blocks are seeded from each renderer's current per-renderer overrides. Later
            // SetPropertyBlock calls replace the whole block, so seeding keeps values that were
            // already set there.
            guppyPropertyBlock = new MaterialPropertyBlock();
            guppyRenderer.GetPropertyBlock(guppyPropertyBlock);
            maxPropertyBlock = new MaterialPropertyBlock();
            maxRenderer.GetPropertyBlock(maxPropertyBlock);
        }

        /// <summary>
        /// Arranges the opening frame while the screen is fully covered. The image is forced to
        /// alpha 1, the player is locked at the first spawn point, and max's dissolve is reset to
        /// 0. Nothing is awaited, so the task completes at once.
        /// </summary>
        private async UniTask SetUpAdminInterlude() {
            blackBackgroundImage.gameObject.SetActive(true);
            var blackBackgroundImageColor = blackBackgroundImage.color;
            blackBackgroundImageColor.a = 1f;
            blackBackgroundImage.color = blackBackgroundImageColor;
            
            playerMovementController.DisablePlayerManualMovement();
            maxPropertyBlock.SetFloat(Dissolve, 0f);
            maxRenderer.SetPropertyBlock(maxPropertyBlock);
            playerMovementController.gameObject.transform.position = initialPlayerSpawnPoint.position;
            playerMovementController.gameObject.transform.rotation = initialPlayerSpawnPoint.rotation;
            mimi1.transform.localPosition = mimi1InitialSpawnPoint.position;
            mimi1.transform.localRotation = mimi1InitialSpawnPoint.rotation;
            mimi2.transform.localPosition = mimi2InitialSpawnPoint.position;
            mimi2.transform.localRotation = mimi2InitialSpawnPoint.rotation;
            mimi3.transform.localPosition = mimi3InitialSpawnPoint.position;
            mimi3.transform.localRotation = mimi3InitialSpawnPoint.rotation;
            
            playerAnimationController.PlayAnimation(DENextRoomsPlayerAnimation.FallDown);

        }

        /// <summary>
        /// Uncovers the scene and arms the stand-up trigger. Manual movement stays disabled, so the
        /// first input only triggers standing up and does not move the player.
        /// </summary>
        private async UniTask InitializeAdminInterlude() {
            var blackBackgroundImageColor = blackBackgroundImage.color;
            blackBackgroundImageColor.a = 0f;
            blackBackgroundImage.color = blackBackgroundImageColor;
            blackBackgroundImage.gameObject.SetActive(false);
            playerMovementController.DisablePlayerManualMovement();
            // Both actions subscribe the same handler, so whichever fires first triggers standing
            // up.
            mallControls.MallPlayer.PlayerMovement.performed += AttemptToStandup;
            mallControls.MallPlayer.Interact.performed += AttemptToStandup;
        }

        /// <summary>
        /// This is async void because it must match the input callback signature. Nothing awaits
        /// it, so no sequence step waits for the player to stand.
        /// </summary>
        private async void AttemptToStandup(InputAction.CallbackContext obj) {
            
            // Unsubscribing from both actions before the await makes the handler run once, even if
            // the other action fires during the stand-up delay.
            mallControls.MallPlayer.PlayerMovement.performed -= AttemptToStandup;
            mallControls.MallPlayer.Interact.performed -= AttemptToStandup;
            await MakePlayerStandup();
        }

        private async UniTask MakePlayerStandup() {
            playerAnimationController.PlayAnimation(DENextRoomsPlayerAnimation.StandUp);
            // Manual movement comes back after a fixed 1.8 s wait, not when the animation reports
            // that it has finished.
            await UniTask.Delay(TimeSpan.FromSeconds(1.8f));
            playerMovementController.EnablePlayerManualMovement();
        }

        /// <summary>
        /// All three turns start in the same frame and are not awaited. The step returns after a
        /// single frame yield while the turns continue.
        /// </summary>
        private async UniTask RotateMimisAgainstPlayer() {
            mimi1.RotateTowardsQuaternionSmooth(mimi1SecondSpawnPoint.rotation, 5f, 0.1f).Forget();
            mimi2.RotateTowardsQuaternionSmooth(mimi2SecondSpawnPoint.rotation, 5f, 0.1f).Forget();
            mimi3.RotateTowardsQuaternionSmooth(mimi3SecondSpawnPoint.rotation, 5f, 0.1f).Forget();
            await UniTask.Yield();
        }

        /// <summary>
        /// Launches the three mimis toward their third spawn points 0.2 s apart. The moves are not
        /// awaited, so the step ends about 0.4 s after it starts, when the last mimi has only just
        /// begun moving.
        /// </summary>
        private async UniTask MakeMimisFly() {

            mimi1.MoveToLocationWithOptionalSpeeds(mimi1ThirdSpawnPoint.position, 4f, 10f).ToUniTask(PlayerLoopTiming.Update).Forget();

            await UniTask.Delay(TimeSpan.FromSeconds(0.2f));
            
            mimi2.MoveToLocationWithOptionalSpeeds(mimi2ThirdSpawnPoint.position, 4f, 10f).ToUniTask(PlayerLoopTiming.Update).Forget();
            
            await UniTask.Delay(TimeSpan.FromSeconds(0.2f));
            
            mimi3.MoveToLocationWithOptionalSpeeds(mimi3ThirdSpawnPoint.position, 4f, 10f).ToUniTask(PlayerLoopTiming.Update).Forget();

        }
        
        /// <summary>
        /// Deactivating the shared parent hides all three mimis with one call.
        /// </summary>
        private async UniTask DisableMimis() {
            mimiGroup.SetActive(false);
            
            await UniTask.Yield();
        }

        /// <summary>
        /// The group is activated before the maximize animation so the window is active while it
        /// animates. The animation itself is not awaited.
        /// </summary>
        private async UniTask EnableImageViewerGrpA() {
            imageViewerAGroup.SetActive(true);
            imageViewerAWindowAnimator.RunMaximizeAnimation();
            await UniTask.Yield();
        }

        private async UniTask EnableImageViewerGrpB() {
            imageViewerBGroup.SetActive(true);
            imageViewerBWindowAnimator.RunMaximizeAnimation();
            await UniTask.Yield();
        }

        /// <summary>
        /// Closing runs in reverse order. The window minimizes first, then the step waits 0.2 s
        /// before deactivating the group so the minimize can play on an active object.
        /// </summary>
        private async UniTask DisableImageViewerGrpA() {
            imageViewerAWindowAnimator.RunMinimizeAnimation();
            await UniTask.Delay(TimeSpan.FromSeconds(0.2f));
            imageViewerAGroup.SetActive(false);
            await UniTask.Yield();
        }

        /// <summary>
        /// Same close pattern as group A, applied to group B.
        /// </summary>
        private async UniTask DisableImageViewerGrpB() {
            imageViewerBWindowAnimator.RunMinimizeAnimation();
            await UniTask.Delay(TimeSpan.FromSeconds(0.2f));
            imageViewerBGroup.SetActive(false);
            await UniTask.Yield();
        }

        private async UniTask EnableChronologGrp() {
            chronologGroup.SetActive(true);
            chronologWindowAnimator.RunMaximizeAnimation();
            await UniTask.Yield();
        }

        /// <summary>
        /// Same minimize, wait, then deactivate pattern as the image viewer groups.
        /// </summary>
        private async UniTask DisableChronologGrp() {
            chronologWindowAnimator.RunMinimizeAnimation();
            await UniTask.Delay(TimeSpan.FromSeconds(0.2f));
            chronologGroup.SetActive(false);
            await UniTask.Yield();
        }

        /// <summary>
        /// SetUpAdminInterlude snaps the image to opaque, but this step ramps alpha from 0 to 1
        /// over 1.5 s and completes only when the fade is done.
        /// </summary>
        private async UniTask FadeToBlack() {
            await FadeImageBackgroundIn(blackBackgroundImage, 1.5f);
        }

        /// <summary>
        /// Cross-fades max out and guppy in. Guppy starts at dissolve 1 and max at 0, and both
        /// objects are shown. BlendToGuppy then drives max toward 1 and guppy toward 0 over 1 s,
        /// and afterwards max's object is hidden.
        /// </summary>
        private async UniTask ConvertMimiInGuppy() {
            // The values are written before the parent objects are activated, so neither model
            // shows a frame with a stale dissolve value.
            guppyPropertyBlock.SetFloat(Dissolve, 1f);
            guppyRenderer.SetPropertyBlock(guppyPropertyBlock);
            // Body and head receive the same block, so both parts carry the same dissolve value.
            guppyHeadRenderer.SetPropertyBlock(guppyPropertyBlock);
            guppyRenderer.transform.parent.gameObject.SetActive(true);
            
            maxPropertyBlock.SetFloat(Dissolve, 0f);
            maxRenderer.SetPropertyBlock(maxPropertyBlock);
            maxHeadRenderer.SetPropertyBlock(maxPropertyBlock);
            maxRenderer.transform.parent.gameObject.SetActive(true);

            await BlendToGuppy(1f).ToUniTask(PlayerLoopTiming.Update);
            maxRenderer.transform.parent.gameObject.SetActive(false);
        }

        /// <summary>
        /// Works on any Image. The fade always restarts from alpha 0, whatever the current alpha
        /// is, and keeps the existing RGB.
        /// </summary>
        private async UniTask FadeImageBackgroundIn(Image backgroundImage, float fadeDuration = 1f) {

            backgroundImage.gameObject.SetActive(true);
            
            var color = backgroundImage.color;
            
            color.a = 0f;

            backgroundImage.color = color;

            var elapsed = 0f;

            // When fadeDuration is 0 or less, the loop body never runs and the image jumps
            // straight to opaque.
            while (elapsed < fadeDuration) {
                elapsed += Time.deltaTime;

                // Example: with fadeDuration 1.5 at about 0.0167 s per frame, elapsed reaches
                // about 0.75 after 45 frames and alpha is 0.5. The clamp keeps alpha at 1 on the
                // last frame, where elapsed overshoots 1.5.
                color.a = Mathf.Clamp01(elapsed / fadeDuration);
                backgroundImage.color = color;

                await UniTask.Yield();
            }

            // Handles the zero-duration case, where the loop never writes a value.
            color.a = 1f;
            backgroundImage.color = color;

        }

        /// <summary>
        /// Drives the two dissolve values in opposite directions, so on every frame max's value
        /// plus guppy's value equals 1. It is an IEnumerator so ConvertMimiInGuppy can await it
        /// through ToUniTask.
        /// </summary>
        private IEnumerator BlendToGuppy(float duration) {
            var startValue = 0f;
            var elapsed = 0f;

            while (elapsed < duration) {
                elapsed += Time.deltaTime;

                // t is not clamped here, but Mathf.Lerp clamps t to 0..1, so an overshooting last
                // frame still writes exactly 1 and 0. Example: with duration 1 and elapsed 0.25,
                // max gets 0.25 and guppy gets 0.75.
                var t = elapsed / duration;
                
                var value = Mathf.Lerp(startValue, 1f, t);

                maxPropertyBlock.SetFloat(Dissolve, value);
                maxRenderer.SetPropertyBlock(maxPropertyBlock);
                maxHeadRenderer.SetPropertyBlock(maxPropertyBlock);
                
                guppyPropertyBlock.SetFloat(Dissolve, 1f - value);
                guppyRenderer.SetPropertyBlock(guppyPropertyBlock);
                guppyHeadRenderer.SetPropertyBlock(guppyPropertyBlock);
                
                yield return null;
            }

            guppyPropertyBlock.SetFloat(Dissolve, 0f);
            guppyRenderer.SetPropertyBlock(guppyPropertyBlock);

            maxPropertyBlock.SetFloat(Dissolve, 1f);
            maxRenderer.SetPropertyBlock(maxPropertyBlock);
        }
    }
}
