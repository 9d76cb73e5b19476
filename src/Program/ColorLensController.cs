/*
 * Shows red, yellow or blue lens content in other open windows, but only inside a lens area that
 * follows lensRect. SyncImageMaterials collects each filter's images and labels from image viewer,
 * storyteller and about windows, plus the mall window's raw image, and gives each image and label
 * its own material copy. While a filter is active, Update pushes the lens center and size into
 * those materials as normalized coordinates each frame. SwitchLensFilter sets the lens sprite,
 * watermark, menu toggles and camera culling mask, then broadcasts the filter. CleanupMaterials
 * destroys the copies and resets the filter to None. The materials are rebuilt on focus and after
 * a mall scene finishes loading.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Event;
using Event.NextRooms;
using Program.Mall;
using Program.NextRooms.CameraZones;
using Program.StoryTellerPlus;
using SODefinitions.Themes;
using Sirenix.Serialization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Windows;

namespace Program
{
    public class ColorLensController :
        SoftwareController,
        IThemeable,
        IDESubscriber<DEThemeEvent>, IDESubscriber<DEMallEvent>
    {
        [Header("General Settings")] [SerializeField] private GameObject lensImageObject;
        [SerializeField] private Image lensImage;
        /// <summary>
        /// Each mask picks which layers the window canvas camera renders for one filter;
        /// SwitchLensFilter, DidSetInFocus and ResetLens assign them.
        /// </summary>
        [SerializeField] public LayerMask noneCullingMask;
        [SerializeField] public LayerMask redCullingMask;
        [SerializeField] public LayerMask yellowCullingMask;
        [SerializeField] public LayerMask blueCullingMask;
        
        /// <summary>
        /// Alpha of the colored watermark tint while a filter is active; None restores the color
        /// captured in Awake instead.
        /// </summary>
        [SerializeField] private float watermarkOpacity = 1f;

        /// <summary>
        /// SwitchLensFilter indexes this directly, so every filter it can receive, None included,
        /// needs an entry or the lookup throws KeyNotFoundException.
        /// </summary>
        [OdinSerialize] private Dictionary<ColorLensFilter, Sprite> lensImages;

        /// <summary>
        /// Rebuilt by SyncImageMaterials with only Blue, Yellow and Red keys, which is why Update
        /// must not reach UpdateLensEffect while the filter is None.
        /// </summary>
        private Dictionary<ColorLensFilter, List<Image>> affectedImagesByFilter = new();
        private Dictionary<ColorLensFilter, List<TMP_Text>> affectedLabelsByFilter = new();

        private Canvas windowCanvas;

        // Shader property IDs
        private static readonly int LensCenter = Shader.PropertyToID("_LensCenter");
        private static readonly int LensSize = Shader.PropertyToID("_LensSize");
        private static readonly int MainTex = Shader.PropertyToID("_MainTex");

        [Header("Show/Hide Material Settings")] [SerializeField]
        private Material lensMaterial;

        [SerializeField] private RectTransform lensRect;
        [SerializeField] private Material tmpMaterial;
        [SerializeField] private Image fakeBackgroundImage;
        [SerializeField] private Image bodyBorder;
        [SerializeField] private Image lowerBorder;
        [SerializeField] private Image lowerInlet;

        private ThemeHandler themeHandler;
        
        [Header("Colorlens Filter Watermanrks")]
        [SerializeField] private Image watermarkImage;
        [SerializeField] private Sprite redMarker;
        [SerializeField] private Sprite yellowMarker;
        [SerializeField] private Sprite blueMarker;

        /// <summary>
        /// Taken from the WindowCanvas world camera and looked up again in ResyncAfterSceneLoad; it
        /// converts lens and image positions to screen space and carries the culling mask.
        /// </summary>
        private Camera mainCamera;
        /// <summary>
        /// Update, DidSetInFocus and SwitchLensFilter read this; CleanupMaterials forces it back to
        /// None.
        /// </summary>
        private ColorLensFilter currentFilter;
        /// <summary>
        /// Captured in Awake before any tint is applied, so choosing None can restore the
        /// watermark's authored color.
        /// </summary>
        private Color waterMarkColorWithoutFilter;

        /// <summary>
        /// The mall window's lens image is driven through its blender rather than a material copy;
        /// both are found in SyncImageMaterials and dropped in CleanupMaterials.
        /// </summary>
        private RawImage nextRoomsColorLensRawImage;
        private NextRoomColorLensBlender blender;

        #region LifeCycle

        /// <summary>
        /// Subscribes to mall events and builds materials at once, but the menu toggle and the
        /// initial None broadcast wait until the window's menus exist.
        /// </summary>
        private async void Start()
        {
            windowCanvas = GameObject.Find("WindowCanvas").GetComponent<Canvas>();
            mainCamera = windowCanvas.worldCamera;
            
            DEMallObserver.Instance.AddSubscriber(this);
            
            SyncImageMaterials();
            
            // SetSubmenuActionToggle needs the menus built, so marking None as checked has to
            // follow this await.
            await WindowController.AreMenusReady;
            WindowController.SetSubmenuActionToggle("CL_Filter_None", true);
            DEColorLensEvent.Sender.SendFilterUpdate(ColorLensFilter.None);
            
            WindowController.FinalizeFirstTimeSpawning();
        }

        /// <summary>
        /// Runs before Start, so WindowController and the watermark's base color are set before any
        /// sync or filter switch uses them.
        /// </summary>
        private void Awake()
        {
            TryGetComponent(out WindowController);
        
            themeHandler = new ThemeHandler(this);
            themeHandler.Initialize();
            currentFilter = ColorLensFilter.None;
            waterMarkColorWithoutFilter = watermarkImage.color;
        }

        public void SyncImageMaterials()
        {
            // CleanupMaterials resets currentFilter to None, so the active filter is saved here
            // and reapplied at the end.
            var tmpFilter = currentFilter;
            CleanupMaterials();
            
            // Fresh lists on each call pick up windows opened or closed since the last sync; the
            // three keys are created first so the Add calls below can index them.
            affectedImagesByFilter.Clear();
            affectedImagesByFilter[ColorLensFilter.Blue] = new List<Image>();
            affectedImagesByFilter[ColorLensFilter.Yellow] = new List<Image>();
            affectedImagesByFilter[ColorLensFilter.Red] = new List<Image>();

            affectedLabelsByFilter.Clear();
            affectedLabelsByFilter[ColorLensFilter.Blue] = new List<TMP_Text>();
            affectedLabelsByFilter[ColorLensFilter.Yellow] = new List<TMP_Text>();
            affectedLabelsByFilter[ColorLensFilter.Red] = new List<TMP_Text>();

            var imageViewerControllers = DEWindowManager.Instance.GetAllWindowsOfSoftware(DESoftwareType.ImageViewer);
            foreach (var imageViewerWindow in imageViewerControllers)
            {
                var imageViewerController = imageViewerWindow.GetComponent<ImageViewerController>();

                affectedImagesByFilter[ColorLensFilter.Blue].Add(imageViewerController.GetColorLensImage(ColorLensFilter.Blue));
                affectedImagesByFilter[ColorLensFilter.Yellow].Add(imageViewerController.GetColorLensImage(ColorLensFilter.Yellow));
                affectedImagesByFilter[ColorLensFilter.Red].Add(imageViewerController.GetColorLensImage(ColorLensFilter.Red));
                
                var maskedLabels = imageViewerController.GetMaskedLabels();
                foreach (var (filter, labels) in maskedLabels)
                {
                    foreach (var label in labels)
                    {
                        // GetMaskedLabels may only return Blue, Yellow or Red keys, the only ones
                        // created above.
                        affectedLabelsByFilter[filter].Add(label);
                    }
                }
            }
            
            var storyTellerWindows = DEWindowManager.Instance.GetAllWindowsOfSoftware(DESoftwareType.Storyteller);
            foreach (var storyTellerWindow in storyTellerWindows)
            {
                var storyTellerController = storyTellerWindow.GetComponent<StoryReaderController>();

                affectedImagesByFilter[ColorLensFilter.Blue].Add(storyTellerController.GetColorLensImage(ColorLensFilter.Blue));
                affectedImagesByFilter[ColorLensFilter.Yellow].Add(storyTellerController.GetColorLensImage(ColorLensFilter.Yellow));
                affectedImagesByFilter[ColorLensFilter.Red].Add(storyTellerController.GetColorLensImage(ColorLensFilter.Red));
                
                var maskedLabels = storyTellerController.GetMaskedLabels();
                foreach (var (filter, labels) in maskedLabels)
                {
                    foreach (var label in labels)
                    {
                        affectedLabelsByFilter[filter].Add(label);
                    }
                }
            }
            
            var aboutControllers = DEWindowManager.Instance.GetAllWindowsOfSoftware(DESoftwareType.About);
            foreach (var aboutWindow in aboutControllers)
            {
                var aboutController = aboutWindow.GetComponent<AboutController>();
                affectedImagesByFilter[ColorLensFilter.Blue].Add(aboutController.GetColorLensImage(ColorLensFilter.Blue));
                affectedImagesByFilter[ColorLensFilter.Yellow].Add(aboutController.GetColorLensImage(ColorLensFilter.Yellow));
                affectedImagesByFilter[ColorLensFilter.Red].Add(aboutController.GetColorLensImage(ColorLensFilter.Red));
            }
            
            // Only one mall window is looked up; its lens image is kept apart from the image lists
            // because it is updated through the blender.
            var nextRoomsWindowController = DEWindowManager.Instance.GetWindow(DESoftwareType.Mall);
            if (nextRoomsWindowController)
            {
                var controller = nextRoomsWindowController.GetComponent<NextRoomWindowController>();
                nextRoomsColorLensRawImage = controller.GetColorLensRawImage();
                if (nextRoomsColorLensRawImage)
                {
                    blender = nextRoomsColorLensRawImage.GetComponent<NextRoomColorLensBlender>();
                }
            }
            
            // Each image gets its own copy of lensMaterial so each can hold its own lens position;
            // center (-1,-1) with zero size keeps the lens outside the normalized 0..1 range until
            // UpdateLensEffect writes real values.
            foreach (var imageList in affectedImagesByFilter.Values)
            {
                foreach (var image in imageList)
                {
                    if (image && lensMaterial)
                    {
                        Material instanceMaterial = new Material(lensMaterial);
                        // The image name suffix tells the copies apart; CleanupMaterials later
                        // destroys any image material that is not lensMaterial itself.
                        instanceMaterial.name = lensMaterial.name + "_Instance_" + image.name;
                        instanceMaterial.SetVector(LensCenter, new Vector4(-1f, -1f, 0f, 0f));
                        instanceMaterial.SetVector(LensSize, new Vector4(0f, 0f, 0f, 0f));
                        image.material = instanceMaterial;
                    }
                }
            }
            
            foreach (var labelList in affectedLabelsByFilter.Values)
            {
                foreach (var label in labelList)
                {
                    if (label && tmpMaterial)
                    {
                        // The base may be a fallback built around the label font's atlas, so the
                        // copy renders that font; its name is reset to tmpMaterial's.
                        var labelLensMaterial = GetLensMaterialForLabel(label);
                        var labelMaterial = new Material(labelLensMaterial);
                        labelMaterial.name = tmpMaterial.name;
                        label.fontMaterial = labelMaterial;
                        label.fontMaterial.SetVector(LensCenter, new Vector4(-1f, -1f, 0f, 0f));
                        label.fontMaterial.SetVector(LensSize, new Vector4(0f, 0f, 0f, 0f));
                        // Recomputes the label's mesh padding for the new material's properties.
                        label.UpdateMeshPadding();
                    }
                }
            }

            // The saved filter is reapplied by name; ToString gives e.g. "Red", which
            // SwitchLensFilter parses back and also uses to build the toggle id "CL_Filter_Red".
            if (tmpFilter != ColorLensFilter.None)
            {
                SwitchLensFilter(tmpFilter.ToString());
            }
        }

        /// <summary>
        /// Each focus rebuilds all materials, so windows opened while the lens was in the
        /// background are included, then reapplies the culling mask for the current filter.
        /// </summary>
        public override void DidSetInFocus()
        {
            base.DidSetInFocus();
            
            SyncImageMaterials();

            if (mainCamera)
            {
                // Filters outside the four known values leave the camera's mask unchanged.
                mainCamera.cullingMask = currentFilter switch
                {
                    ColorLensFilter.None => noneCullingMask,
                    ColorLensFilter.Red => redCullingMask,
                    ColorLensFilter.Yellow => yellowCullingMask,
                    ColorLensFilter.Blue => blueCullingMask,
                    _ => mainCamera.cullingMask
                };
            }
        }

        /// <summary>
        /// With None there are no lens lists to drive, and the dictionaries have no None key, so
        /// the frame is skipped.
        /// </summary>
        private void Update()
        {
            if (currentFilter == ColorLensFilter.None)
            {
                return;
            }

            UpdateLensEffect();
        }

        /// <summary>
        /// Lens size is the full lensRect size in canvas units; scaleFactor turns it into pixels
        /// and halving gives a radius. Example: image spans screen x 100..500 and y 200..600, lens
        /// at (300,300) gives center (0.5,0.25); a 100-unit lens at scale 2 is 200 px, so size
        /// 200*0.5/400 = 0.25.
        /// </summary>
        private void UpdateLensEffect()
        {
            Vector3 uiSpacePosition = lensRect.position;
            Vector2 screenPoint = mainCamera.WorldToScreenPoint(uiSpacePosition);
            float scaleFactor = windowCanvas.scaleFactor;
            Vector2 lensRadiusUI = lensRect.rect.size; 

            foreach (var image in affectedImagesByFilter[currentFilter])
            {
                if (image == null) continue;

                // GetWorldCorners fills bottom-left, top-left, top-right and bottom-right, so
                // indices 0 and 2 give the screen rectangle's minimum and maximum.
                Vector3[] corners = new Vector3[4];
                image.rectTransform.GetWorldCorners(corners);

                Vector3 screenMin = mainCamera.WorldToScreenPoint(corners[0]);
                Vector3 screenMax = mainCamera.WorldToScreenPoint(corners[2]);
                float imageScreenWidth = screenMax.x - screenMin.x;
                float imageScreenHeight = screenMax.y - screenMin.y;

                float normalizedX = (screenPoint.x - screenMin.x) / imageScreenWidth;
                float normalizedY = (screenPoint.y - screenMin.y) / imageScreenHeight;

                float lensRadiusScreenX = lensRadiusUI.x * scaleFactor;
                float lensRadiusScreenY = lensRadiusUI.y * scaleFactor;

                float unscaledLensSizeX = lensRadiusScreenX * 0.5f / imageScreenWidth;
                float unscaledLensSizeY = lensRadiusScreenY * 0.5f / imageScreenHeight;

                // Clamped to 0.01..0.5 of the image, so a lens larger than the image never covers
                // more than that span.
                unscaledLensSizeX = Mathf.Clamp(unscaledLensSizeX, 0.01f, 0.5f);
                unscaledLensSizeY = Mathf.Clamp(unscaledLensSizeY, 0.01f, 0.5f);

                image.material.SetVector(LensCenter, new Vector4(normalizedX, normalizedY, 0, 0));
                image.material.SetVector(LensSize, new Vector4(unscaledLensSizeX, unscaledLensSizeY, 0, 0));
            }
            
            // Labels are normalized against the whole screen and not clamped. Example: on
            // 1920x1080 with the lens at (960,540), center is (0.5,0.5); a 200 px lens gives size
            // 200*0.5/1920 ≈ 0.052 and 200*0.5/1080 ≈ 0.093.
            foreach (var label in affectedLabelsByFilter[currentFilter])
            {
                if (label == null) continue;

                float normalizedX = screenPoint.x / Screen.width;
                float normalizedY = screenPoint.y / Screen.height;

                float lensRadiusScreenX = lensRadiusUI.x * scaleFactor;
                float lensRadiusScreenY = lensRadiusUI.y * scaleFactor;

                float unscaledLensSizeX = lensRadiusScreenX * 0.5f / Screen.width;
                float unscaledLensSizeY = lensRadiusScreenY * 0.5f / Screen.height;

                label.fontMaterial.SetVector(LensCenter, new Vector4(normalizedX, normalizedY, 0, 0));
                label.fontMaterial.SetVector(LensSize, new Vector4(unscaledLensSizeX, unscaledLensSizeY, 0, 0));
                
                label.UpdateMeshPadding();
            }

            // Same image-relative math as the lens images above, but the result goes to the
            // blender instead of a material.
            if (nextRoomsColorLensRawImage)
            {
                Vector3[] corners = new Vector3[4];
                nextRoomsColorLensRawImage.rectTransform.GetWorldCorners(corners);

                Vector3 screenMin = mainCamera.WorldToScreenPoint(corners[0]);
                Vector3 screenMax = mainCamera.WorldToScreenPoint(corners[2]);
                float imageScreenWidth = screenMax.x - screenMin.x;
                float imageScreenHeight = screenMax.y - screenMin.y;

                float normalizedX = (screenPoint.x - screenMin.x) / imageScreenWidth;
                float normalizedY = (screenPoint.y - screenMin.y) / imageScreenHeight;

                float lensRadiusScreenX = lensRadiusUI.x * scaleFactor;
                float lensRadiusScreenY = lensRadiusUI.y * scaleFactor;

                float unscaledLensSizeX = lensRadiusScreenX * 0.5f / imageScreenWidth;
                float unscaledLensSizeY = lensRadiusScreenY * 0.5f / imageScreenHeight;

                unscaledLensSizeX = Mathf.Clamp(unscaledLensSizeX, 0.01f, 0.5f);
                unscaledLensSizeY = Mathf.Clamp(unscaledLensSizeY, 0.01f, 0.5f);
                
                blender.UpdateLensPosition(new Vector2(normalizedX, normalizedY), new Vector2(unscaledLensSizeX, unscaledLensSizeY));
            }
        }

        /// <summary>
        /// Returns tmpMaterial when the label's font or font material is missing, or when both
        /// share the same atlas texture; otherwise it asks TextMesh Pro for a fallback material
        /// that pairs tmpMaterial's settings with the font's atlas.
        /// </summary>
        private Material GetLensMaterialForLabel(TMP_Text targetLabel)
        {
            TMP_FontAsset targetFont = targetLabel.font;

            if (!targetFont || !targetFont.material)
            {
                return tmpMaterial;
            }

            Texture tmpTex = tmpMaterial.GetTexture(ShaderUtilities.ID_MainTex);
            Texture labelMatTex = targetFont.material.GetTexture(ShaderUtilities.ID_MainTex);

            if (tmpTex == labelMatTex)
            {
                return tmpMaterial;
            }

            return TMP_MaterialManager.GetFallbackMaterial(tmpMaterial, targetFont.material);
        }

        /// <summary>
        /// The order here is theme cleanup, unsubscribe, restore the camera mask and lens sprite,
        /// then destroy the per-instance materials.
        /// </summary>
        private void OnDestroy()
        {
            themeHandler.Cleanup();
            DEMallObserver.Instance.DeleteSubscriber(this);
            ResetLens();
            CleanupMaterials();
        }
        
        /// <summary>
        /// Broadcasts None and clears currentFilter first, so Update stops driving materials that
        /// are about to be destroyed. Only the copies are destroyed; the shared lensMaterial and
        /// tmpMaterial are skipped.
        /// </summary>
        private void CleanupMaterials()
        {
            DEColorLensEvent.Sender.SendFilterUpdate(ColorLensFilter.None);
            currentFilter = ColorLensFilter.None;
            
            if (affectedImagesByFilter != null)
            {
                foreach (var imageList in affectedImagesByFilter.Values)
                {
                    foreach (var image in imageList)
                    {
                        if (image && image.material && image.material != lensMaterial)
                        {
                            DestroyImmediate(image.material);
                        }
                    }
                }
            }

            if (affectedLabelsByFilter != null)
            {
                foreach (var labelList in affectedLabelsByFilter.Values)
                {
                    foreach (var label in labelList)
                    {
                        if (!label) continue;
                        
                        Material materialToDestroy = label.fontMaterial;
                        if (materialToDestroy && materialToDestroy != tmpMaterial)
                        {
                            // The label is pointed back at its font's material, or at tmpMaterial,
                            // before the copy is destroyed, so it is left holding a live material.
                            label.fontSharedMaterial = label.font && label.font.material ? label.font.material : tmpMaterial;
                            DestroyImmediate(materialToDestroy);
                        }
                    }
                }
            }

            // Drops the references; they are found again on the next SyncImageMaterials.
            if (nextRoomsColorLensRawImage)
            {
                nextRoomsColorLensRawImage = null;
                blender = null;
            }
        }

        /// <summary>
        /// Puts the camera back on the None mask and clears the lens sprite.
        /// </summary>
        private void ResetLens()
        {
            if (mainCamera)
            {
                mainCamera.cullingMask = noneCullingMask;
            }
            
            lensImage.sprite = null;
        }
        
        #endregion

        #region Public Functions
        
        /// <summary>
        /// Parsing ignores case; an unknown name logs a warning and leaves every piece of state
        /// unchanged.
        /// </summary>
        public void SwitchLensFilter(string filter)
        {
            if (!Enum.TryParse<ColorLensFilter>(filter, true, out var lensFilter))
            {
                Debug.LogWarning("ColorLensController - Filter type not found");
                return;
            }
            
            currentFilter = lensFilter;
            // The lens sprite comes straight from lensImages, so a missing entry throws before the
            // toggles, watermark and camera are touched.
            lensImage.sprite = lensImages[currentFilter];
            
            // Clears all four toggles so only the one set next stays checked; its id is built from
            // the string as passed, not from the parsed value.
            ResetFilterToggles();
            
            WindowController.SetSubmenuActionToggle("CL_Filter_" + filter, true);

            // Each color filter tints the watermark with watermarkOpacity as alpha, and None
            // restores the captured color; any other value throws.
            watermarkImage.color = lensFilter switch
            {
                ColorLensFilter.None => waterMarkColorWithoutFilter,
                ColorLensFilter.Red => new Color(1f, 0f, 0f, watermarkOpacity),
                ColorLensFilter.Blue => new Color(0f, 0f, 1f, watermarkOpacity),
                ColorLensFilter.Yellow => new Color(1f, 0.92156863f, 0.015686275f, watermarkOpacity),
                _ => throw new ArgumentOutOfRangeException()
            };
            
            watermarkImage.sprite = lensFilter switch
            {
                ColorLensFilter.None => null,
                ColorLensFilter.Red => redMarker,
                ColorLensFilter.Blue => blueMarker,
                ColorLensFilter.Yellow => yellowMarker,
                _ => throw new ArgumentOutOfRangeException()
            };
            
            // The camera mask is set here too, so layers switch the moment the filter changes, not
            // only on the next focus.
            if (mainCamera)
            {
                mainCamera.cullingMask = lensFilter switch
                {
                    ColorLensFilter.None => noneCullingMask,
                    ColorLensFilter.Red => redCullingMask,
                    ColorLensFilter.Yellow => yellowCullingMask,
                    ColorLensFilter.Blue => blueCullingMask,
                    _ => mainCamera.cullingMask
                };
            }
            
            // Broadcast last, after the lens, watermark and camera already reflect the new filter.
            DEColorLensEvent.Sender.SendFilterUpdate(lensFilter);
        }

        private void ResetFilterToggles()
        {
            WindowController.SetSubmenuActionToggle("CL_Filter_None", false);
            WindowController.SetSubmenuActionToggle("CL_Filter_Red", false);
            WindowController.SetSubmenuActionToggle("CL_Filter_Yellow", false);
            WindowController.SetSubmenuActionToggle("CL_Filter_Blue", false);
        }
        
        /// <summary>
        /// Awaits the localized title before setting up and focusing the window under the ColorLens
        /// software type.
        /// </summary>
        public override async void ConfigureDefaultState()
        {
            var baseWindowTitle = await Utils.LocalizationUtils.GetLocalizedSoftwareString("ColorLens_Title");
            WindowController.SetupAndFocusWindow(baseWindowTitle, DESoftwareType.ColorLens,
                "soft_ColorLens", this);
        }
        
        #endregion
        
        #region Events Functions

        public void ReceiveMessage(DEThemeEvent deEvent)
        {
            ApplyTheme(deEvent.DETheme);
        }

        /// <summary>
        /// Background-like parts take the theme's DefaultBg and the lower inlet its Tertiary color.
        /// </summary>
        public void ApplyTheme(DETheme deTheme)
        {
            fakeBackgroundImage.color = deTheme.DefaultBg;
            bodyBorder.color = deTheme.DefaultBg;
            lowerBorder.color = deTheme.DefaultBg;
            lowerInlet.color = deTheme.Tertiary;
        }

        /// <summary>
        /// Only a finished mall scene load with an active filter triggers a rebuild; with None, the
        /// next focus rebuilds materials.
        /// </summary>
        public void ReceiveMessage(DEMallEvent mallEvent)
        {
            if (mallEvent.Type != MallEventType.FinishLoadingScene)
            {
                return;
            }

            if (currentFilter == ColorLensFilter.None)
            {
                return;
            }
            
            StartCoroutine(ResyncAfterSceneLoad());
        }

        /// <summary>
        /// Waiting one frame lets the new scene's objects exist before the canvas and camera are
        /// looked up again and materials rebuilt.
        /// </summary>
        private IEnumerator ResyncAfterSceneLoad()
        {
            yield return null;
            windowCanvas = GameObject.Find("WindowCanvas").GetComponent<Canvas>();
            mainCamera = windowCanvas.worldCamera;
            SyncImageMaterials();
        }
        
        #endregion
    }
}
