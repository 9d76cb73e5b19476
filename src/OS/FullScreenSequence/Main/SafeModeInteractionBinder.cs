/*
 * Registers named async actions that stage a cutscene. These actions place the player and Mimi at
 * spawn points, switch a glitch value on the player's material, blend Mimi between models,
 * dissolve scenery, swap which scene groups are active, and fade a black image in. Each action
 * returns a UniTask. The instant actions yield one frame before they complete, while the others
 * await their animation or fade. Awake registers the names and also prepares the property block
 * that the two glitch actions write through.
 */
using Cysharp.Threading.Tasks;
using OS.FullScreenSequence.MaxPostMall;
using OS.FullScreenSequence.UI;
using Program.NextRooms.Player;
using UnityEngine;
using UnityEngine.UI;

namespace OS.FullScreenSequence.Main
{
    public class SafeModeInteractionBinder : FullScreenSequenceBinder
    {
        [SerializeField] private FullScreenSequenceManager fullScreenSequenceManager;
        [SerializeField] private GameObject initialStateGrp;
        [SerializeField] private GameObject baseStateGrp;
        [SerializeField] private GameObject elevatorGrp;
        [SerializeField] private GameObject blackVoidStateGrp;
        [SerializeField] private ObjectDissolver maxFaceADissolver;
        [SerializeField] private ObjectDissolver maxFaceBDissolver;
        [SerializeField] private ObjectDissolver maxDebrisDissolver;
        [SerializeField] private ObjectDissolver ffsSky;
        [SerializeField] private ObjectDissolver ffsGround;
        [SerializeField] private Interactable.FSSElevatorController elevatorController;
        [SerializeField] private NextRoomsCharacterAnimationController playerAnimationController;
        [SerializeField] private GameObject playerWaterRipples;
        [SerializeField] private PlayerMovementController playerMovementController;
        [SerializeField] private Renderer playerRenderer;
        /// <summary>
        /// Holds per-renderer overrides, so writing _Glitch through it affects only playerRenderer
        /// and does not create a material copy.
        /// </summary>
        private MaterialPropertyBlock playerMaterialPropertyBlock;
        /// <summary>
        /// The shader property ID is looked up once from its name and reused for every write.
        /// </summary>
        private static readonly int Glitch = Shader.PropertyToID("_Glitch");
        [SerializeField] private MimiAnimationController mimiAnimationController;
        [SerializeField] private Transform initialPlayerSpawnPoint;
        [SerializeField] private Transform secondPlayerSpawnPoint;
        [SerializeField] private Transform thirdPlayerSpawnPoint;
        [SerializeField] private Transform forthPlayerSpawnPoint;

        [Header("DE Spawn Points")]
        [SerializeField] private Transform initialDESpawnPoint;
        [SerializeField] private Transform secondDESpawnPoint;
        [SerializeField] private Transform thirdDESpawnPoint;
        [SerializeField] private Image blackBackgroundImage;

        private void Awake()
        {
            AddBindings();

            playerMaterialPropertyBlock = new MaterialPropertyBlock();
            // Reading the current block first keeps any overrides already on the renderer when the
            // block is written back by the glitch actions.
            playerRenderer.GetPropertyBlock(playerMaterialPropertyBlock);
        }

        public override void AddBindings()
        {
            base.AddBindings();

            // Each key matches the name of the method it maps to; every method takes no arguments
            // and returns a UniTask.
            bindings.Add("SetupRedactedCutscene", SetupRedactedCutscene);
            bindings.Add("MakeMaxGlitch", MakeMaxGlitch);
            bindings.Add("MoveMimiToFirstSpawnPoint", MoveMimiToFirstSpawnPoint);
            bindings.Add("DissolveIntoMannequin", DissolveIntoMannequin);
            bindings.Add("StartFuckedUpMode", StartFuckedUpMode);
            bindings.Add("StartVoidMode", StartVoidMode);
            bindings.Add("AnimateElevatorLight", AnimateElevatorLight);
            bindings.Add("FadeToBlack", FadeToBlack);
            bindings.Add("RotateMimiToElevator", RotateMimiToElevator);
        }

        /// <summary>
        /// Stops manual movement, puts the player at the first spawn point and Mimi at the second
        /// DE spawn point using the Mimi model, then completes one frame later.
        /// </summary>
        private async UniTask SetupRedactedCutscene()
        {
            playerMovementController.DisablePlayerManualMovement();
            playerMovementController.gameObject.transform.position = initialPlayerSpawnPoint.position;
            playerMovementController.gameObject.transform.rotation = initialPlayerSpawnPoint.rotation;
            mimiAnimationController.gameObject.transform.position = secondDESpawnPoint.position;
            mimiAnimationController.gameObject.transform.rotation = secondDESpawnPoint.rotation;
            mimiAnimationController.UpdateModel(MimiModel.Mimi);
            await UniTask.Yield();
        }

        private async UniTask MakeMaxGlitch()
        {
            // A value of 1 turns the glitch on; MoveMimiToFirstSpawnPoint writes 0 to turn it back
            // off.
            playerMaterialPropertyBlock.SetFloat(Glitch, 1);
            playerRenderer.SetPropertyBlock(playerMaterialPropertyBlock);
            await UniTask.Yield();
        }

        /// <summary>
        /// Clears the glitch set by MakeMaxGlitch before moving Mimi to the first DE spawn point
        /// and resetting the model positions.
        /// </summary>
        private async UniTask MoveMimiToFirstSpawnPoint()
        {
            playerMaterialPropertyBlock.SetFloat(Glitch, 0);
            playerRenderer.SetPropertyBlock(playerMaterialPropertyBlock);
            mimiAnimationController.gameObject.transform.position = initialDESpawnPoint.position;
            mimiAnimationController.gameObject.transform.rotation = initialDESpawnPoint.rotation;
            mimiAnimationController.ResetModelPositions();
            await UniTask.Yield();
        }

        private async UniTask DissolveIntoMannequin()
        {
            // Awaits the blend to the Emmet model, so this step lasts as long as the blend does.
            await mimiAnimationController.BlendBetweenModels(MimiModel.Emmet);
        }

        private async UniTask StartFuckedUpMode()
        {
            // Hides the water ripples. The blend back to Mimi, the three dissolves and the ground
            // and sky blackness are all started with Forget, so they run together and this step
            // completes after one frame without waiting for any of them.
            playerWaterRipples.SetActive(false);
            
            mimiAnimationController.BlendBetweenModels(MimiModel.Mimi).Forget();
            maxDebrisDissolver.DissolveObject().Forget();
            maxFaceADissolver.DissolveObject().Forget();
            maxFaceBDissolver.DissolveObject().Forget();
            
            ffsGround.GoToBlackness().Forget();
            ffsSky.GoToBlackness().Forget();
            
            await UniTask.Yield();
        }
        
        private async UniTask StartVoidMode()
        {
            // Swaps the visible groups: the initial and base groups are hidden, and the black void
            // and elevator groups are shown.
            initialStateGrp.SetActive(false);
            blackVoidStateGrp.SetActive(true);
            baseStateGrp.SetActive(false);
            elevatorGrp.SetActive(true);
            await UniTask.Yield();
        }

        private async UniTask AnimateElevatorLight()
        {
            // Awaited with a value of 1, so the step ends when the elevator light animation
            // finishes.
            await elevatorController.AnimateElevatorLight(1f);
        }

        private async UniTask FadeToBlack()
        {
            // Fades the black image in over 1.5 s and finishes only when it is fully opaque.
            await FadeImageBackgroundIn(blackBackgroundImage, 1.5f);
        }

        private async UniTask RotateMimiToElevator()
        {
            // Turns Mimi towards the rotation of the fourth player spawn point, not a DE spawn
            // point, and awaits the rotation.
            await mimiAnimationController.RotateTowardsQuaternionSmooth(forthPlayerSpawnPoint.rotation, 1f, 0.1f);
        }

        /// <summary>
        /// Fades an image from transparent to opaque through its alpha only, keeping its RGB; the
        /// object is activated first so the fade can be seen.
        /// </summary>
        private async UniTask FadeImageBackgroundIn(Image backgroundImage, float fadeDuration = 1f)
        {
            backgroundImage.gameObject.SetActive(true);
            
            Color color = backgroundImage.color;
            color.a = 0f;
            backgroundImage.color = color;

            float elapsed = 0f;

            // For example, with 1.5 s and frames of 0.5 s, alpha goes 0.33, 0.67, then 1.0, and
            // the loop stops. With a zero or negative duration the loop never runs.
            while (elapsed < fadeDuration)
            {
                elapsed += Time.deltaTime;
                color.a = Mathf.Clamp01(elapsed / fadeDuration);
                backgroundImage.color = color;
                await UniTask.Yield();
            }

            // Setting alpha to 1 here covers a zero or negative duration, where the loop body
            // never ran.
            color.a = 1f;
            backgroundImage.color = color;
        }
    }
}
