using Cinemachine;
using Event;
using UnityEngine;
using UnityEngine.UI;

namespace Program.NextRooms.CameraZones
{
    /// <summary>
    /// Manager on NextRooms Colorblindness Room.
    /// Instead of using LensFilterController and overlaying screens, this uses GPU blending to only adjust a small area.
    ///
    /// The trick used is:
    /// 1. First we are rendering the whole magenta image to a render texture.
    /// 2. Then we couple a small, more zoomed in camera (Color Lens Scope).
    /// 3. Anchor it behind the magenta camera and place a light block between the two cameras culling light resulting in no bleed through.
    /// 4. Then we scale/move the scope camera relative to our color blind (4+ hand) so its quite precise
    /// 5. We then use a shader to sample and blend both images to create a full image with the lens filtered area with the correct filter color.
    /// 6. Apply all this to Colorblindness Room's Canvas
    /// </summary>
    public class NextRoomColorLensBlender : MonoBehaviour, IDESubscriber<DEColorLensEvent>
    {
        /// <summary>
        /// Property IDs are resolved once. The names must match the blend shader's properties.
        /// </summary>
        private static readonly int MainTexProperty = Shader.PropertyToID("_MainTex");
        private static readonly int LensTexProperty = Shader.PropertyToID("_LensTex");
        private static readonly int LensCenterProperty = Shader.PropertyToID("_LensCenter");
        private static readonly int LensSizeProperty = Shader.PropertyToID("_LensSize");
        private static readonly int FilterActiveProperty = Shader.PropertyToID("_FilterActive");

        [Header("Output")] 
        [SerializeField] private RawImage displayRawImage;

        [SerializeField] private Material dualCameraBlendMaterial;
        private Camera mainMallCamera;

        private Camera colorLensCamera;

        private RenderTexture mainCameraRT;

        private RenderTexture lensCameraRT;

        private RenderTexture outputRT;

        private ColorLensFilter currentFilter = ColorLensFilter.None;

        private Material blendMaterialInstance;

        private void OnEnable()
        {
            // Subscribed only while enabled, so a disabled blender receives no lens events.
            DEColorLensObserver.Instance.AddSubscriber(this, false);
        }

        private void OnDisable()
        {
            DEColorLensObserver.Instance.DeleteSubscriber(this);
        }


        /// <summary>
        /// Must run before anything is shown; LateUpdate does nothing until the render textures
        /// exist. Both cameras are redirected into textures, so neither draws to the screen
        /// directly.
        /// </summary>
        public void Initialize(Camera mainCamera, Camera colorLensCamera, int width, int height)
        {
            mainMallCamera = mainCamera;
            this.colorLensCamera = colorLensCamera;
            mainCameraRT = new RenderTexture(width, height, 24);
            lensCameraRT = new RenderTexture(width, height, 24);
            // No depth buffer here, because this texture is only a blit target.
            outputRT = new RenderTexture(width, height, 0);
            mainMallCamera.targetTexture = mainCameraRT;
            this.colorLensCamera.targetTexture = lensCameraRT;
            // A per-object copy, so runtime SetFloat/SetVector calls leave the shared material
            // asset unchanged. OnDestroy destroys it.
            blendMaterialInstance = new Material(dualCameraBlendMaterial);
            blendMaterialInstance.name = dualCameraBlendMaterial.name + "_Instance";
            displayRawImage.texture = outputRT;
            blendMaterialInstance.SetTexture(MainTexProperty, mainCameraRT);
            blendMaterialInstance.SetTexture(LensTexProperty, lensCameraRT);
            blendMaterialInstance.SetFloat(FilterActiveProperty, 0);
            // Center (-1, -1) with zero size puts the lens outside the 0–1 UV range until
            // UpdateLensPosition is called.
            blendMaterialInstance.SetVector(LensCenterProperty, new Vector4(-1, -1, 0, 0));
            blendMaterialInstance.SetVector(LensSizeProperty, new Vector4(0, 0, 0, 0));

            Debug.Log(
                $"[NextRoomColorLensBlender] Initialized - Main RT: {mainCameraRT.width}x{mainCameraRT.height}, Output RT: {outputRT.width}x{outputRT.height}");
        }

        public void ReceiveMessage(DEColorLensEvent colorLensEvent)
        {
            // Only UpdatedFilter events change state; all other event types are ignored.
            if (colorLensEvent.ColorLensEventType != ColorLensEventType.UpdatedFilter)
                return;

            currentFilter = colorLensEvent.FilterColor;


            // Any filter other than None switches the blend on. The specific filter color is not
            // passed to the material here.
            float filterActive = currentFilter == ColorLensFilter.None ? 0f : 1f;

            // The filter is recorded even before Initialize, but the material is only updated once
            // it exists.
            if (blendMaterialInstance)
            {
                blendMaterialInstance.SetFloat(FilterActiveProperty, filterActive);
                Debug.Log($"[NextRoomColorLensBlender] Filter changed to {currentFilter}, active: {filterActive}");
            }
        }

        public void UpdateLensPosition(Vector2 lensUVCenter, Vector2 lensUVSize)
        {
            // Calls made before Initialize are dropped, not queued.
            if (!blendMaterialInstance)
                return;

            blendMaterialInstance.SetVector(LensCenterProperty, new Vector4(lensUVCenter.x, lensUVCenter.y, 0, 0));
            blendMaterialInstance.SetVector(LensSizeProperty, new Vector4(lensUVSize.x, lensUVSize.y, 0, 0));
        }

        private void LateUpdate()
        {
            if (!mainCameraRT || !outputRT)
                return;

            // With no filter, the main image is copied unchanged and the blend shader is skipped.
            if (currentFilter == ColorLensFilter.None || !blendMaterialInstance)
            {
                // No filter - direct copy
                Graphics.Blit(mainCameraRT, outputRT);
                return;
            }

            // Apply blend shader
            Graphics.Blit(mainCameraRT, outputRT, blendMaterialInstance);
        }

        /// <summary>
        /// Release frees the GPU memory of each texture. The material copy is destroyed because it
        /// was created in code.
        /// </summary>
        private void OnDestroy()
        {
            if (mainCameraRT)
            {
                mainCameraRT.Release();
                mainCameraRT = null;
            }

            if (lensCameraRT)
            {
                lensCameraRT.Release();
                lensCameraRT = null;
            }

            if (outputRT)
            {
                outputRT.Release();
                outputRT = null;
            }

            if (blendMaterialInstance)
            {
                DestroyImmediate(blendMaterialInstance);
                blendMaterialInstance = null;
            }
        }
    }
}
