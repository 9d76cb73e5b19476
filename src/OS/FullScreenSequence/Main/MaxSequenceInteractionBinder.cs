/*
 * Drives a scripted full-screen cutscene by registering named async steps that an external
 * sequencer calls, each of which toggles scene objects, moves the player and the companion
 * character, fades overlays and fires audio. Awake registers the steps first and then picks the
 * input actions, either shared ones or a private set it enables. Most steps assume the state left
 * by earlier ones: the white overlay made opaque by one step is faded out by the next scene
 * change, the falling-head sound started in the statue setup is stopped by the second crash, and
 * the glitch flag set on the player material is cleared when void mode starts.
 */
using Audio;
using Cinemachine;
using Cysharp.Threading.Tasks;
using FMOD.Studio;
using OS.FullScreenSequence.Interactable;
using OS.FullScreenSequence.MaxPostMall;
using Program.NextRooms.Player;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace OS.FullScreenSequence.Main
{
    /// <summary>
    /// Each key added in AddBindings names one step. Most steps await only their own animations,
    /// fades or fixed delays. Some start dissolves, cracks or fades with Forget, so the step can
    /// finish before those visuals do.
    /// </summary>
    public class MaxSequenceInteractionBinder : FullScreenSequenceBinder
    {
        [SerializeField] private GameObject bloodyCameraGOParent;
        [SerializeField] private GameObject aquariumGOParent;
        [SerializeField] private GameObject lockerGOParent;

        [SerializeField] private Transform bloodyCameraPlayerTransform;
        [SerializeField] private FullScreenSequenceManager fullScreenSequenceManager;
        [SerializeField] private GameObject mimiRef;
        [SerializeField] private Image floatingTextBackgroundImage;
        [SerializeField] private CameraShake cameraShake;

        [SerializeField] private GameObject fountainGOParent;
        [SerializeField] private ObjectDissolver fountainDissolver;
        [SerializeField] private FountainRipplesDissolver fountainRipplesDissolver;

        [SerializeField] private ObjectDissolver drawingDissolver;

        [SerializeField] private GameObject paintingInMural;
        [SerializeField] private GetSecondFloorTextureController secondFloorTextureController;

        [Tooltip("Seconds over which the mural painting fades in.")]
        [SerializeField] private float paintingFadeDuration = 1.5f;

        [Tooltip("Number of discrete alpha steps used when fading in the mural painting.")]
        [SerializeField] private int paintingFadeSteps = 5;

        /// <summary>
        /// Created on first use by FadeInPaintingSteps and then reused, so the Cutoff and BaseColor
        /// overrides for the mural painting share one block.
        /// </summary>
        private MaterialPropertyBlock paintingMaterialPropertyBlock;

        [SerializeField] private GameObject chatLogsGrp;
        [SerializeField] private GameObject chronologGrp;
        [SerializeField] private GameObject webSurferGrp;

        [SerializeField] private FSSWindowAnimator webSurferWindowAnimator;
        [SerializeField] private FSSWindowAnimator chronologWindowAnimator;
        [SerializeField] private FSSWindowAnimator chatlogWindowAnimator;

        [SerializeField] private ObjectDissolver conversationDissolver;

        [SerializeField] private NextRoomsCharacterAnimationController playerAnimationController;
        [SerializeField] private PlayerMovementController playerMovementController;

        [SerializeField] private GameObject playerWaterRipples;
        [SerializeField] private Renderer playerRenderer;

        [SerializeField] private WiwiAnimationEvents playerAnimationEvents;

        /// <summary>
        /// Filled from the player renderer in Awake, so toggling _Glitch later keeps any other
        /// per-renderer overrides already on it.
        /// </summary>
        private MaterialPropertyBlock playerMaterialPropertyBlock;
        /// <summary>
        /// Shader property IDs are looked up once per class load, so the per-frame and per-step
        /// SetFloat and SetColor calls avoid string lookups.
        /// </summary>
        private static readonly int Glitch = Shader.PropertyToID("_Glitch");
        private static readonly int BaseColor = Shader.PropertyToID("_BaseColor");
        private static readonly int Cutoff = Shader.PropertyToID("_Cutoff");

        [SerializeField] private GameObject wiwiShadowRef;
        [SerializeField] private NextRoomsCharacterAnimationController shadowCharacterController;

        [SerializeField] private WiwiShadowAnimationController wiwiShadowAnimationController;

        [SerializeField] private MimiAnimationController mimiAnimationController;

        [Header("Player Spawn Points")] 

        [SerializeField] private Transform initialPlayerSpawnPoint;
        /// <summary>
        /// Player poses are copied onto the movement controller's transform, or passed to the
        /// sequence manager, by the step that needs them. Several steps reuse the same point; for
        /// example, the third spawn point is also where StatueCutsceneSetup places the player.
        /// </summary>
        [SerializeField] private Transform thirdPlayerSpawnPoint;
        [SerializeField] private Transform nearStatuePlayerSpawnPoint;
        [SerializeField] private Transform aquariumPlayerTransform;
        [SerializeField] private Transform lockerPlayerTransform;
        [SerializeField] private Transform elevatorPlayerTransform;

        [Header("DE Spawn Points")] 
        [SerializeField] private Transform initialDESpawnPoint;
        [SerializeField] private Transform secondDESpawnPoint;
        [SerializeField] private Transform topOfTowerDESpawnPoint;
        [SerializeField] private Transform fountainBaseDESpawnPoint;
        [SerializeField] private Transform nearStatueDESpawnPoint;
        [SerializeField] private Transform secondStatueDESpawnPoint;
        [SerializeField] private Transform aboveStatueDESpawnPoint;
        [SerializeField] private Transform elevatorDESpawnPoint;

        [SerializeField] private GameObject profileGrp;

        [SerializeField] private ObjectDissolver maxStatueDissolver;
        [SerializeField] private GameObject maxDebrisRef;
        [SerializeField] private GameObject maxBrokenFaceARef;
        [SerializeField] private GameObject maxBrokenFaceBRef;
        
        [SerializeField] private GameObject leylaPhotoRef;
        [SerializeField] private FSSWindowAnimator leylaWindowAnimator;
        
        [SerializeField] private GameObject emmetPhotoRef;
        [SerializeField] private FSSWindowAnimator emmetWindowAnimator;

        [SerializeField] private GameObject elevatorGroup;
        [SerializeField] private GameObject baseGroup;
        [SerializeField] private GameObject voidGroup;

        [SerializeField] private FSSElevatorController elevatorController;
        [SerializeField] private Transform elevatorFinalPosition;

        [SerializeField] private Image blackBackgroundImage;
        [SerializeField] private Image whiteBackgroundImage;
        
        /// <summary>
        /// Either the shared PlayerControls from the input controller or a private instance created
        /// and enabled in Awake. The stand-up handlers are attached to whichever one is chosen.
        /// </summary>
        private PlayerControls mallControls;
        /// <summary>
        /// Holds the handle of the 3D falling-head event started in StatueCutsceneSetup. It stays
        /// the default struct value until that step runs, and SecondFaceCrashingAgainstFloor stops
        /// whatever it holds.
        /// </summary>
        private EventInstance statueHeadFalling;

        private void Awake()
        {
            // Registration runs before anything else, so the step table is filled even if the
            // input setup below throws.
            AddBindings();

            // When no input controller instance is available, a private PlayerControls is created
            // and enabled, so the stand-up prompt still receives input.
            if (!DEInput.InputController.Instance)
            {
                mallControls = new PlayerControls();
                mallControls.Enable();
            }
            else
            {
                mallControls = DEInput.InputController.Instance.PlayerControls;
            }

            playerMaterialPropertyBlock = new MaterialPropertyBlock();
            // Copies whatever overrides the renderer already has into the block, so MakeMaxGlitch
            // and StartVoidMode change only _Glitch when they write it back.
            playerRenderer.GetPropertyBlock(playerMaterialPropertyBlock);
        }

        /// <summary>
        /// Maps each binding key to its step. Several keys differ from their method names, for
        /// example "Aquarium" runs GettingToAquarium, "Locker" runs GettingToLocker and "Elevator"
        /// runs LastCutsceneElevatorStep, so a sequence must use the key string, not the method
        /// name. The base entries are added after this class's own.
        /// </summary>
        public override void AddBindings()
        {
            bindings.Add("SetupPostMall", SetupPostMall);
            bindings.Add("GettingToFountain", GettingToFountain);
            bindings.Add("MakeReflectionWalkToTheFountain", MakeReflectionWalkToTheFountain);
            bindings.Add("StartMimiSequence", StartMimiSequence);
            bindings.Add("StartGlitchingMimi", StartGlitchingMimi);
            bindings.Add("UpdateMimiPosition", UpdateMimiPosition);
            bindings.Add("MoveMimiToTopOfFountain", MoveMimiToTopOfFountain);
            bindings.Add("UpdateMimiPositionTopFountain", UpdateMimiPositionTopFountain);
            bindings.Add("UpdatePlayerPositionThirdStep", UpdatePlayerPositionThirdStep);
            bindings.Add("DissolveFountain", DissolveFountain);
            bindings.Add("UpdateMimiFloor", UpdateMimiFloor);
            bindings.Add("MoveMimiToFountainFloor", MoveMimiToFountainFloor);
            bindings.Add("DissolveIntoMannequin", DissolveIntoMannequin);
            bindings.Add("DissolveIntoCJ", DissolveIntoCJ);
            bindings.Add("DissolveIntoMax", DissolveIntoMax);
            bindings.Add("DissolveIntoMimis", DissolveIntoMimis);
            bindings.Add("TurnOn_ConversationGrp", TurnOnConversationGrp);
            bindings.Add("TurnOn_DrawingGrp", TurnOnDrawingGrp);
            bindings.Add("TurnOn_WebsurferGrp", TurnOnWebsurferGrp);
            bindings.Add("TurnOn_ChronologGrp", TurnOnChronologGrp);
            bindings.Add("TurnOn_ChatlogGrp", TurnOnChatlogGrp);
            bindings.Add("TurnOff_DrawingGrp", TurnOffDrawingGrp);
            bindings.Add("TurnOff_WebsurferGrp", TurnOffWebsurferGrp);
            bindings.Add("TurnOff_ChronologGrp", TurnOffChronologGrp);
            bindings.Add("TurnOff_ChatlogGrp", TurnOffChatlogGrp);
            bindings.Add("TurnOff_ConversationGrp", TurnOffConversationGrp);
            bindings.Add("TurnOn_ProfileGrp", TurnOnProfileGrp);
            bindings.Add("TurnOff_ProfileGrp", TurnOffProfileGrp);
            bindings.Add("SyncMaxAndMimiPositionNearStatue", SyncMaxAndMimiPositionNearStatue);
            bindings.Add("MakeStatueAppear", MakeStatueAppear);
            bindings.Add("StartCrackingStatue", StartCrackingStatue);
            bindings.Add("IncreaseShakeInStatue", IncreaseShakeInStatue);
            bindings.Add("FinishShakeStatue", FinishShakeStatue);
            bindings.Add("DissolveIntoMimisImmediate", DissolveIntoMimisImmediate);
            bindings.Add("GettingBloodyCamera", GettingBloodyCamera);
            bindings.Add("Aquarium", GettingToAquarium);
            bindings.Add("Locker", GettingToLocker);
            bindings.Add("StatueCutsceneSetup", StatueCutsceneSetup);
            bindings.Add("FaceCrashingAgainstFloor", FaceCrashingAgainstFloor);
            bindings.Add("TurnOnLeyla", TurnOnLeyla);
            bindings.Add("TurnOnEmmet", TurnOnEmmet);
            bindings.Add("TurnOffFaces", TurnOffFaces);
            bindings.Add("SecondFaceCrashingAgainstFloor", SecondFaceCrashingAgainstFloor);
            bindings.Add("QuicklyTransformsIntoFemur", QuicklyTransformsIntoFemur);
            bindings.Add("QuicklyTransformsIntoHazel", QuicklyTransformsIntoHazel);
            bindings.Add("QuicklyTransformsIntoMimi", QuicklyTransformsIntoMimi);
            bindings.Add("MakeMaxGlitch", MakeMaxGlitch);
            bindings.Add("StartVoidMode",StartVoidMode);
            bindings.Add("ShowElevator", ShowElevator);
            bindings.Add("AnimateElevatorLight", AnimateElevatorLight);
            bindings.Add("Elevator", LastCutsceneElevatorStep);
            base.AddBindings();
        }

        private async UniTask SetupPostMall()
        {
            // Manual movement stays off from here until MakePlayerStandup turns it back on after
            // the stand-up animation.
            playerMovementController.DisablePlayerManualMovement();

            playerMovementController.gameObject.transform.position = initialPlayerSpawnPoint.position;
            playerMovementController.gameObject.transform.rotation = initialPlayerSpawnPoint.rotation;

            mimiAnimationController.gameObject.transform.position = initialDESpawnPoint.position;
            mimiAnimationController.gameObject.transform.rotation = initialDESpawnPoint.rotation;

            // The shadow is shown and the companion hidden, so only the player and the shadow play
            // the fall-down pose at the start.
            wiwiShadowRef.SetActive(true);
            mimiRef.SetActive(false);

            playerAnimationController.PlayAnimation(DENextRoomsPlayerAnimation.FallDown);
            shadowCharacterController.PlayAnimation(DENextRoomsPlayerAnimation.FallDown);


            await UniTask.Yield();
        }

        /// <summary>
        /// Returns at once after arming the prompt. The stand-up happens later, when the player
        /// first presses a movement or interact input.
        /// </summary>
        private async UniTask GettingToFountain()
        {
            playerMovementController.DisablePlayerManualMovement();


            // The same handler is attached to both actions, so either kind of input can trigger
            // the stand-up.
            mallControls.MallPlayer.PlayerMovement.performed += AttemptToStandup;
            mallControls.MallPlayer.Interact.performed += AttemptToStandup;
            mallControls.Enable();

        }

        private async void AttemptToStandup(InputAction.CallbackContext obj)
        {

            // Both subscriptions are removed before anything else, so further inputs during the
            // stand-up animation don't start it again.
            mallControls.MallPlayer.PlayerMovement.performed -= AttemptToStandup;
            mallControls.MallPlayer.Interact.performed -= AttemptToStandup;

            await MakePlayerStandup();
        
        }

        /// <summary>
        /// Plays StandUp on the player and its shadow together, then keeps manual movement disabled
        /// for 1800 ms so the player can't walk out of the animation.
        /// </summary>
        private async UniTask MakePlayerStandup()
        {
            playerAnimationController.PlayAnimation(DENextRoomsPlayerAnimation.StandUp);
            shadowCharacterController.PlayAnimation(DENextRoomsPlayerAnimation.StandUp);

            await UniTask.Delay(1800);

            playerMovementController.EnablePlayerManualMovement();
        }

        private async UniTask MakeReflectionWalkToTheFountain()
        {
            mimiRef.SetActive(false);
            // Walking sounds are on only while the shadow walks to the second spawn point and are
            // turned off as soon as the move is awaited.
            wiwiShadowAnimationController.SetWalkingAnimationSfxEnabled(true);
            await wiwiShadowAnimationController.MoveToLocation(secondDESpawnPoint.position, false);
            wiwiShadowAnimationController.SetWalkingAnimationSfxEnabled(false);

        }

        /// <summary>
        /// Swaps the shadow for the companion and shows the Max model, without moving the
        /// companion.
        /// </summary>
        private async UniTask StartMimiSequence()
        {

            wiwiShadowRef.SetActive(false);
            mimiRef.SetActive(true);

            mimiAnimationController.UpdateModel(MimiModel.Max);   
            
            await UniTask.Yield();
        }


        /// <summary>
        /// Also places the companion at the second spawn point, shows the Mimi model and turns on
        /// its glitch effect.
        /// </summary>
        private async UniTask StartGlitchingMimi()
        {
            wiwiShadowRef.SetActive(false);
            mimiAnimationController.gameObject.transform.position = secondDESpawnPoint.position;
            mimiAnimationController.gameObject.transform.rotation = secondDESpawnPoint.rotation;

            mimiRef.SetActive(true);
            mimiAnimationController.UpdateModel(MimiModel.Mimi);
            mimiAnimationController.SetGlitchOnCurrentModel(true);
            
            await UniTask.Yield();
        }

        /// <summary>
        /// Instant version of the companion's pose at the second spawn point: the root is set
        /// directly and ResetModelPositions is called, with no movement animation.
        /// </summary>
        private async UniTask UpdateMimiPosition()
        {
            mimiAnimationController.gameObject.transform.position = secondDESpawnPoint.position;
            mimiAnimationController.gameObject.transform.rotation = secondDESpawnPoint.rotation;
            mimiAnimationController.ResetModelPositions();
            await UniTask.Yield();
        }

        private async UniTask MoveMimiToTopOfFountain()
        {
            // After the move is awaited, SnapToPose puts the companion exactly on the target
            // position and rotation. This is the same pose that UpdateMimiPositionTopFountain sets
            // without animating.
            await mimiAnimationController.MoveToLocation(topOfTowerDESpawnPoint.position, MimiModel.Mimi, 2f, true);
            mimiAnimationController.SnapToPose(topOfTowerDESpawnPoint.position, topOfTowerDESpawnPoint.rotation);

        }

        /// <summary>
        /// Jumps straight to the pose that MoveMimiToTopOfFountain ends on: the root is set to the
        /// tower-top point and the models are reset.
        /// </summary>
        private async UniTask UpdateMimiPositionTopFountain()
        {
            mimiAnimationController.gameObject.transform.position = topOfTowerDESpawnPoint.position;
            mimiAnimationController.gameObject.transform.rotation = topOfTowerDESpawnPoint.rotation;
            mimiAnimationController.ResetModelPositions();
            await UniTask.Yield();

        }

        private async UniTask UpdatePlayerPositionThirdStep()
        {
            playerMovementController.gameObject.transform.position = thirdPlayerSpawnPoint.position;
            playerMovementController.gameObject.transform.rotation = thirdPlayerSpawnPoint.rotation;

            await UniTask.Yield();
            
        }

        private async UniTask DissolveFountain()
        {
            // The dissolve is started with Forget. The parent is then deactivated after a fixed
            // 1000 ms, whether or not the dissolve has finished by then.
            AudioController.PlayOneShot(FMODEvents.Instance.dissolveOut, 0.1f);
            fountainDissolver.DissolveObject().Forget();
            fountainRipplesDissolver.DissolveRipples();
            await UniTask.Delay(1000);
            fountainGOParent.SetActive(false);
        }

        /// <summary>
        /// Same pattern as MoveMimiToTopOfFountain, ending snapped to the fountain-base pose that
        /// UpdateMimiFloor sets directly.
        /// </summary>
        private async UniTask MoveMimiToFountainFloor()
        {
            await mimiAnimationController.MoveToLocation(fountainBaseDESpawnPoint.position, MimiModel.Mimi, 2f, true);
            mimiAnimationController.SnapToPose(fountainBaseDESpawnPoint.position, fountainBaseDESpawnPoint.rotation);
        }

        private async UniTask UpdateMimiFloor()
        {
            mimiAnimationController.gameObject.transform.position = fountainBaseDESpawnPoint.position;
            mimiAnimationController.gameObject.transform.rotation = fountainBaseDESpawnPoint.rotation;
            mimiAnimationController.ResetModelPositions();
            await UniTask.Yield();
        }



        /// <summary>
        /// The four Dissolve* steps each await a blend of the companion into another model with the
        /// default blend call. DissolveIntoMannequin blends into the Emmet model.
        /// </summary>
        private async UniTask DissolveIntoCJ()
        {
            await mimiAnimationController.BlendBetweenModels(MimiModel.CJ);
        }

        private async UniTask DissolveIntoMannequin()
        {
            await mimiAnimationController.BlendBetweenModels(MimiModel.Emmet);
        }

        private async UniTask DissolveIntoMax()
        {
            await mimiAnimationController.BlendBetweenModels(MimiModel.Max);
        }

        private async UniTask DissolveIntoMimis()
        {
            await mimiAnimationController.BlendBetweenModels(MimiModel.Mimi);
        }


        /// <summary>
        /// The minimize animation is started and the group is deactivated in the same frame.
        /// TurnOffFaces, by contrast, waits 200 ms before hiding its windows.
        /// </summary>
        private async UniTask TurnOffChatlogGrp()
        {
            chatlogWindowAnimator.RunMinimizeAnimation();
            chatLogsGrp.SetActive(false);
            await UniTask.Yield();
        }

        private async UniTask TurnOffChronologGrp()
        {
            chronologWindowAnimator.RunMinimizeAnimation();
            chronologGrp.SetActive(false);
            await UniTask.Yield();
        }

        private async UniTask TurnOffWebsurferGrp()
        {
            webSurferWindowAnimator.RunMinimizeAnimation();
            webSurferGrp.SetActive(false);
            await UniTask.Yield();
        }

        private async UniTask TurnOffDrawingGrp()
        {
            // The dissolve is awaited first, so the dissolve-out sound and the deactivation come
            // only after the drawing has fully dissolved.
            await drawingDissolver.DissolveObject();
            AudioController.PlayOneShot(FMODEvents.Instance.dissolveOut, 0.1f);
            drawingDissolver.gameObject.SetActive(false);
        }

        /// <summary>
        /// The TurnOn*Grp window steps share one order: activate the group, start the maximize
        /// animation, then play the window-spawn sound.
        /// </summary>
        private async UniTask TurnOnChatlogGrp()
        {
            chatLogsGrp.SetActive(true);
            chatlogWindowAnimator.RunMaximizeAnimation();
            AudioController.PlayOneShot(FMODEvents.Instance.spawnFSSWindow, 0.1f);
            await UniTask.Yield();
        }

        private async UniTask TurnOnChronologGrp()
        {
            chronologGrp.SetActive(true);
            chronologWindowAnimator.RunMaximizeAnimation();
            AudioController.PlayOneShot(FMODEvents.Instance.spawnFSSWindow, 0.1f);
            await UniTask.Yield();
        }

        private async UniTask TurnOnWebsurferGrp()
        {
            webSurferGrp.SetActive(true);
            webSurferWindowAnimator.RunMaximizeAnimation();
            AudioController.PlayOneShot(FMODEvents.Instance.spawnFSSWindow, 0.1f);
            await UniTask.Yield();
        }

        private async UniTask TurnOnDrawingGrp()
        {
            // The mural painting is hidden first and is shown again only by FadeInPaintingSteps
            // once the drawing is visible and the second-floor image is synced.
            paintingInMural.SetActive(false);
            drawingDissolver.gameObject.SetActive(true);
            AudioController.PlayOneShot(FMODEvents.Instance.dissolveIn, 0.1f);
            await drawingDissolver.ShowDissolvedObject();
            await secondFloorTextureController.SyncInteractableImage(false);
            await FadeInPaintingSteps();

        }

        /// <summary>
        /// Fades the painting in by discrete alpha steps through a property block. Example with 1.5
        /// s and 5 steps: each wait is 1.5/6 = 0.25 s; alpha is 0 for the first wait, then 0.2,
        /// 0.4, 0.6, 0.8 and 1.0, for six waits and 1.5 s in total.
        /// </summary>
        private async UniTask FadeInPaintingSteps()
        {
            // Without a Renderer on the painting, there is nothing to fade, so it is just shown at
            // once.
            if (!paintingInMural.TryGetComponent(out Renderer paintingRenderer))
            {
                paintingInMural.SetActive(true);
                return;
            }

            if (paintingMaterialPropertyBlock == null)
            {
                paintingMaterialPropertyBlock = new MaterialPropertyBlock();
            }

            paintingRenderer.GetPropertyBlock(paintingMaterialPropertyBlock);
            // Cutoff 0 goes into the block now and reaches the renderer with the first
            // SetPaintingAlpha call.
            paintingMaterialPropertyBlock.SetFloat(Cutoff, 0f);

            // The colour is read from the shared material, not the block, so each fade starts from
            // the material's own colour. Only its alpha is replaced.
            Color baseColor = paintingRenderer.sharedMaterial.GetColor(BaseColor);
            // A steps value of 0 or less is treated as 1, which prevents dividing by zero in
            // alphaStep.
            int stepCount = Mathf.Max(1, paintingFadeSteps);
            // The duration is split into stepCount + 1 waits: one at alpha 0 after the painting
            // becomes visible, plus one after each step.
            float stepDuration = paintingFadeDuration / (stepCount + 1);
            float alphaStep = 1f / stepCount;

            // Alpha is set to 0 before the object is activated, so it never shows for a frame at
            // full opacity.
            SetPaintingAlpha(paintingRenderer, baseColor, 0f);
            paintingInMural.SetActive(true);

            await UniTask.Delay(System.TimeSpan.FromSeconds(stepDuration));

            for (int i = 1; i <= stepCount; i++)
            {
                SetPaintingAlpha(paintingRenderer, baseColor, Mathf.Clamp01(i * alphaStep));
                await UniTask.Delay(System.TimeSpan.FromSeconds(stepDuration));
            }

            // Forces exactly 1 at the end, because i * alphaStep in floats may land slightly below
            // 1.
            SetPaintingAlpha(paintingRenderer, baseColor, 1f);
        }

        /// <summary>
        /// baseColor is a struct passed by value, so setting its alpha here doesn't change the
        /// caller's copy. The whole block, including Cutoff, is written back to the renderer on
        /// each call.
        /// </summary>
        private void SetPaintingAlpha(Renderer paintingRenderer, Color baseColor, float alpha)
        {
            baseColor.a = alpha;
            paintingMaterialPropertyBlock.SetColor(BaseColor, baseColor);
            paintingRenderer.SetPropertyBlock(paintingMaterialPropertyBlock);
        }

        /// <summary>
        /// Same order as TurnOffDrawingGrp: the dissolve is awaited before the sound and the
        /// deactivation.
        /// </summary>
        private async UniTask TurnOffConversationGrp()
        {
            await conversationDissolver.DissolveObject();
            AudioController.PlayOneShot(FMODEvents.Instance.dissolveOut, 0.1f);
            conversationDissolver.gameObject.SetActive(false);
        }

        /// <summary>
        /// Activated before ShowDissolvedObject is awaited, so the dissolve-in plays on a visible
        /// object.
        /// </summary>
        private async UniTask TurnOnConversationGrp()
        {
            conversationDissolver.gameObject.SetActive(true);
            AudioController.PlayOneShot(FMODEvents.Instance.dissolveIn, 0.1f);
            await conversationDissolver.ShowDissolvedObject();
        }

        private async UniTask TurnOffProfileGrp()
        {
            profileGrp.SetActive(false);
            await UniTask.Yield();
        }

        private async UniTask TurnOnProfileGrp()
        {
            profileGrp.SetActive(true);
            await UniTask.Yield();
        }



        /// <summary>
        /// Snaps both characters next to the statue and resets the companion's models, with no
        /// animation.
        /// </summary>
        private async UniTask SyncMaxAndMimiPositionNearStatue()
        {
            playerMovementController.gameObject.transform.position = nearStatuePlayerSpawnPoint.position;
            playerMovementController.gameObject.transform.rotation = nearStatuePlayerSpawnPoint.rotation;
            mimiAnimationController.gameObject.transform.position = nearStatueDESpawnPoint.position;
            mimiAnimationController.gameObject.transform.rotation = nearStatueDESpawnPoint.rotation;
            mimiAnimationController.ResetModelPositions();
            await UniTask.Yield();
        }

        private async UniTask MakeStatueAppear()
        {
            // StatueCutsceneSetup leaves the statue inactive with its dissolve value at 0, and
            // this step shows it dissolving in.
            maxStatueDissolver.gameObject.SetActive(true);
            AudioController.PlayOneShot(FMODEvents.Instance.dissolveIn, 0.1f);
            await maxStatueDissolver.ShowDissolvedObject();
        }

        private async UniTask StartCrackingStatue()
        {
            AudioController.PlayOneShot(FMODEvents.Instance.statueCrack1, 0.1f);
            // The crack runs alongside the companion's blend into Emmet. Only the blend is awaited
            // before both characters are moved to the second statue poses.
            maxStatueDissolver.CrackObject(0.78f, 0.5f).Forget();
            await mimiAnimationController.BlendBetweenModels(MimiModel.Emmet);

            playerMovementController.gameObject.transform.position = nearStatuePlayerSpawnPoint.position;
            playerMovementController.gameObject.transform.rotation = nearStatuePlayerSpawnPoint.rotation;
            mimiAnimationController.gameObject.transform.position = secondStatueDESpawnPoint.position;
            mimiAnimationController.gameObject.transform.rotation = secondStatueDESpawnPoint.rotation;
            mimiAnimationController.ResetModelPositions();
        }

        private async UniTask IncreaseShakeInStatue()
        {
            AudioController.PlayOneShot(FMODEvents.Instance.statueCrack2, 0.1f);
            // Crack levels rise across three steps, 0.78, then 0.88 and then 1, and this middle
            // step is the only one that awaits its crack.
            await maxStatueDissolver.CrackObject(0.88f, 0.5f);
            
        }

        private async UniTask FinishShakeStatue()
        {
            AudioController.PlayOneShot(FMODEvents.Instance.statueCrack3, 0.1f);
            // The final crack and the 0.5 s white fade-in both run with Forget. The step returns
            // about 250 ms after it starts, before the screen is fully white.
            maxStatueDissolver.CrackObject(1, 0.5f).Forget();
            await UniTask.Delay(250);
            FadeImageBackgroundIn(whiteBackgroundImage, 0.5f).Forget();
        }

        private async UniTask DissolveIntoMimisImmediate()
        {
            await mimiAnimationController.BlendBetweenModels(MimiModel.Mimi, 0.5f);
        }

        /// <summary>
        /// Linear alpha ramp driven by Time.deltaTime. For example, 1 s at 60 fps adds about 0.017
        /// alpha per frame. With a duration of 0 the loop is skipped and alpha jumps straight to 1,
        /// which StartVoidMode uses for an instant black screen.
        /// </summary>
        private async UniTask FadeImageBackgroundIn(Image backgroundImage, float fadeDuration = 1)
        {
            backgroundImage.gameObject.SetActive(true);
            Color color = backgroundImage.color;
            color.a = 0;
            backgroundImage.color = color;

            float elapsed = 0f;

            while (elapsed < fadeDuration)
            {
                elapsed += Time.deltaTime;
                color.a = Mathf.Clamp01(elapsed / fadeDuration);
                backgroundImage.color = color;
                await UniTask.Yield();
            }

            color.a = 1;
            backgroundImage.color = color;
        }

        private async UniTask FadeImageBackgroundOut(Image backgroundImage, float fadeDuration = 1)
        {
            // Alpha is forced to 1 first, so the fade always starts fully opaque, even if the
            // image was only partly faded in. The image is deactivated once it reaches 0.
            var color = backgroundImage.color;
            color.a = 1;
            backgroundImage.color = color;

            float elapsed = 0f;

            while (elapsed < fadeDuration)
            {
                elapsed += Time.deltaTime;
                color.a = Mathf.Clamp01(1f - (elapsed / fadeDuration));
                backgroundImage.color = color;
                await UniTask.Yield();
            }

            color.a = 0;
            backgroundImage.color = color;
            backgroundImage.gameObject.SetActive(false);
        }

        /// <summary>
        /// Like FadeImageBackgroundIn but curved by raising progress to easingPower. A power of 1
        /// is linear, and a power above 1 keeps alpha low at first and rises late.
        /// </summary>
        private async UniTask ImpactFadeIn(Image backgroundImage, float fadeDuration, float easingPower = 1f)
        {
            backgroundImage.gameObject.SetActive(true);
            var color = backgroundImage.color;
            color.a = 0f;
            backgroundImage.color = color;

            float elapsed = 0f;

            while (elapsed < fadeDuration)
            {
                elapsed += Time.deltaTime;
                float t = Mathf.Clamp01(elapsed / fadeDuration);
                color.a = Mathf.Pow(t, easingPower);
                backgroundImage.color = color;
                await UniTask.Yield();
            }

            color.a = 1f;
            backgroundImage.color = color;
        }

        /// <summary>
        /// alpha = 1 - t^power. The crash steps use 0.7 s with power 3: at 0.35 s, t = 0.5 and
        /// alpha is still 0.875, so the flash holds and then drops quickly near the end.
        /// </summary>
        private async UniTask ImpactFadeOut(Image backgroundImage, float fadeDuration, float easingPower = 1f)
        {
            var color = backgroundImage.color;
            color.a = 1f;
            backgroundImage.color = color;

            float elapsed = 0f;

            while (elapsed < fadeDuration)
            {
                elapsed += Time.deltaTime;
                float t = Mathf.Clamp01(elapsed / fadeDuration);
                color.a = 1f - Mathf.Pow(t, easingPower);
                backgroundImage.color = color;
                await UniTask.Yield();
            }

            color.a = 0f;
            backgroundImage.color = color;
            backgroundImage.gameObject.SetActive(false);
        }

        /// <summary>
        /// Switches to the bloody-camera scene behind the white overlay: footsteps off, background
        /// track paused, player moved, ripples and fountain off, and then the white overlay is
        /// faded out over 1 s.
        /// </summary>
        private async UniTask GettingBloodyCamera()
        {
            playerAnimationEvents.EnableFootstepSFX(false);
            DETrackId trackId = FMODEvents.Instance.GetTrackIdByMusicFilename(StringConstants.BGMTrackConstants
                .nr_postNextRoomsFSSBMG);
            OS.MusicManagement.MusicManager.Instance.PauseSoftwareTrack(trackId);
            floatingTextBackgroundImage.gameObject.SetActive(false);
            fullScreenSequenceManager.SetPlayerPosition(bloodyCameraPlayerTransform);
            playerWaterRipples.SetActive(false);
            bloodyCameraGOParent.SetActive(true);
            fountainGOParent.SetActive(false);
            await FadeImageBackgroundOut(whiteBackgroundImage);
        }

        /// <summary>
        /// Each scene switch deactivates the scene before it: the bloody camera is turned off here,
        /// and the aquarium is turned off in GettingToLocker.
        /// </summary>
        private async UniTask GettingToAquarium()
        {
            floatingTextBackgroundImage.gameObject.SetActive(false);

            fullScreenSequenceManager.SetPlayerPosition(aquariumPlayerTransform);
            aquariumGOParent.SetActive(true);
            bloodyCameraGOParent.SetActive(false);

            await FadeImageBackgroundOut(whiteBackgroundImage);
        }

        private async UniTask GettingToLocker()
        {
            floatingTextBackgroundImage.gameObject.SetActive(false);

            fullScreenSequenceManager.SetPlayerPosition(lockerPlayerTransform);
            aquariumGOParent.SetActive(false);
            lockerGOParent.SetActive(true);

            await FadeImageBackgroundOut(whiteBackgroundImage);

        }

        /// <summary>
        /// Resets the statue scene before the fade-out: the companion is at the second statue pose
        /// as Mimi, and the statue is hidden with its dissolve value at 0 so MakeStatueAppear can
        /// dissolve it in. Footsteps, turned off in GettingBloodyCamera, are re-enabled here.
        /// </summary>
        private async UniTask StatueCutsceneSetup()
        {
            floatingTextBackgroundImage.gameObject.SetActive(false);
            fountainGOParent.SetActive(false);
            fullScreenSequenceManager.SetPlayerPosition(thirdPlayerSpawnPoint);
            mimiAnimationController.gameObject.transform.position = secondStatueDESpawnPoint.position;
            mimiAnimationController.gameObject.transform.rotation = secondStatueDESpawnPoint.rotation;
            mimiAnimationController.ResetModelPositions();

            maxStatueDissolver.SetDissolveValue(0);
            maxStatueDissolver.gameObject.SetActive(false);
            mimiAnimationController.UpdateModel(MimiModel.Mimi);
            playerWaterRipples.SetActive(true);
            maxDebrisRef.SetActive(true);
            fountainGOParent.SetActive(false);
            playerAnimationEvents.EnableFootstepSFX(true);
            // The returned handle is kept, so SecondFaceCrashingAgainstFloor can stop this 3D
            // event later.
            statueHeadFalling = AudioController.Instance.PlayFSS3DOneShotEvent(FMODEvents.Instance.statueHeadFalling, this.transform);
            MusicManagement.MusicManager.Instance.ResumeSoftwareTrack(Program.DESoftwareType.AquariumScreenSaver);
            await FadeImageBackgroundOut(whiteBackgroundImage);
        }


        /// <summary>
        /// Shakes the camera and flashes white over 0.05 s. The broken face is activated while the
        /// screen is white, so it appears during the flash before the eased fade-out.
        /// </summary>
        private async UniTask FaceCrashingAgainstFloor()
        {
            cameraShake.Shake();
            await ImpactFadeIn(whiteBackgroundImage, 0.05f);
            maxBrokenFaceARef.SetActive(true);
            AudioController.PlayOneShot(FMODEvents.Instance.statueHeadCrash, 0.1f);
            await ImpactFadeOut(whiteBackgroundImage, 0.7f, 3f);
        }

        private async UniTask TurnOnLeyla()
        {
            leylaPhotoRef.SetActive(true);
            leylaWindowAnimator.RunMaximizeAnimation();
            AudioController.PlayOneShot(FMODEvents.Instance.spawnFSSWindow, 0.1f);
            await UniTask.Yield();
        }
        
        private async UniTask TurnOnEmmet()
        {
            emmetPhotoRef.SetActive(true);
            emmetWindowAnimator.RunMaximizeAnimation();
            AudioController.PlayOneShot(FMODEvents.Instance.spawnFSSWindow, 0.1f);
            await UniTask.Yield();
        }


        /// <summary>
        /// The minimize animations get 200 ms before both photos are deactivated.
        /// </summary>
        private async UniTask TurnOffFaces()
        {
            emmetWindowAnimator.RunMinimizeAnimation();
            leylaWindowAnimator.RunMinimizeAnimation();
            await UniTask.Delay(200);
            emmetPhotoRef.SetActive(false);
            leylaPhotoRef.SetActive(false);
            await UniTask.Yield();
        }

        /// <summary>
        /// Same flash as FaceCrashingAgainstFloor with the second broken face, and it also stops
        /// the falling-head event stored by StatueCutsceneSetup.
        /// </summary>
        private async UniTask SecondFaceCrashingAgainstFloor()
        {
            cameraShake.Shake();
            await ImpactFadeIn(whiteBackgroundImage, 0.05f);
            maxBrokenFaceBRef.SetActive(true);
            AudioController.PlayOneShot(FMODEvents.Instance.statueHeadCrash, 0.1f);
            AudioController.Instance.StopOneShotEvent(statueHeadFalling);
            await ImpactFadeOut(whiteBackgroundImage, 0.7f, 3f);
        }

        /// <summary>
        /// The Quickly* steps pass 0.5 to BlendBetweenModels, as DissolveIntoMimisImmediate does,
        /// instead of the default used by the Dissolve* steps.
        /// </summary>
        private async UniTask QuicklyTransformsIntoHazel()
        {
            await mimiAnimationController.BlendBetweenModels(MimiModel.Hazel, 0.5f);
        }

        private async UniTask QuicklyTransformsIntoFemur()
        {
            // The companion is moved above the statue and its models reset, and the blend into
            // Femur starts only a frame later.
            mimiAnimationController.gameObject.transform.position = aboveStatueDESpawnPoint.position;
            mimiAnimationController.gameObject.transform.rotation = aboveStatueDESpawnPoint.rotation;

            mimiAnimationController.ResetModelPositions();

            await UniTask.Yield();
            await mimiAnimationController.BlendBetweenModels(MimiModel.Femur, 0.5f);

        }
        private async UniTask QuicklyTransformsIntoMimi()
        {
            await mimiAnimationController.BlendBetweenModels(MimiModel.Mimi, 0.5f);
        }

        /// <summary>
        /// Plays the corrupted cutscene sound and sets _Glitch to 1 on the player's block. The
        /// glitch stays on until StartVoidMode writes 0 back.
        /// </summary>
        private async UniTask MakeMaxGlitch()
        {
            AudioController.PlayFSS3DOneshot(FMODEvents.Instance.corruptedCutsceneSFX, this.transform);
            playerMaterialPropertyBlock.SetFloat(Glitch, 1);
            playerRenderer.SetPropertyBlock(playerMaterialPropertyBlock);
            await UniTask.Yield();
        }

        /// <summary>
        /// Sets up the void scene while the screen is black: both characters are teleported, the
        /// glitch is cleared, statue debris, faces and ripples are hidden, and the base group is
        /// swapped for the void group.
        /// </summary>
        private async UniTask StartVoidMode()
        {
            fullScreenSequenceManager.SetPlayerPosition(elevatorPlayerTransform);

            mimiAnimationController.gameObject.transform.position = elevatorDESpawnPoint.position;
            mimiAnimationController.gameObject.transform.rotation = elevatorDESpawnPoint.rotation;
            mimiAnimationController.ResetModelPositions();

            playerMaterialPropertyBlock.SetFloat(Glitch, 0);
            playerRenderer.SetPropertyBlock(playerMaterialPropertyBlock);

            maxDebrisRef.SetActive(false);
            maxBrokenFaceBRef.SetActive(false);
            maxBrokenFaceARef.SetActive(false);
            
            playerWaterRipples.SetActive(false);

            baseGroup.SetActive(false);
            voidGroup.SetActive(true);

            playerAnimationEvents.EnableFootstepSFX(false);

            // A duration of 0 makes the black screen opaque at once. It is held for 500 ms and
            // then faded out over the default 1 s.
            await FadeImageBackgroundIn(blackBackgroundImage, 0f);
            await UniTask.Delay(500);
            await FadeImageBackgroundOut(blackBackgroundImage);
        }

        private async UniTask ShowElevator()
        {
            elevatorGroup.SetActive(true);
            // The companion turns to follow the player's movement transform from this point on.
            mimiAnimationController.EnableLookingAtCharacter(true, playerMovementController.transform);
            await UniTask.Yield();
        }

        private async UniTask AnimateElevatorLight()
        {
            await elevatorController.AnimateElevatorLight(1);
        }

        /// <summary>
        /// Puts the elevator straight into its final state: moved to the final pose with its light
        /// and going-down flag set directly, without the light animation.
        /// </summary>
        private async UniTask LastCutsceneElevatorStep()
        {
            floatingTextBackgroundImage.gameObject.SetActive(false);
            elevatorGroup.SetActive(true);
            // Disables the elevator's Animator, if it has one, so the animation can't override the
            // position and rotation set next.
            if (elevatorGroup.TryGetComponent(out Animator elevatorAnimator))
            {
                elevatorAnimator.enabled = false;
            }
            elevatorGroup.transform.position = elevatorFinalPosition.position;
            elevatorGroup.transform.rotation = elevatorFinalPosition.rotation;

            elevatorController.SetElevatorLight(1);
            elevatorController.SetElevatorGoingDown(true);
            await UniTask.Yield();
        }

    }
}
