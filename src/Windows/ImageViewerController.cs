/*
 * Shows an image file in a window and manages the extras layered over it. SetImageContent loads
 * the main sprite from localization or Resources and sizes the window around it. It also fills the
 * optional red, blue and yellow lens layers and the alternate image, and binds per-file collider
 * interactions. Callers then add colliders, masked lens labels, shake sequences, 3D collision
 * support and subtitles, all relying on imageFile and SoftwareFile being set first. Two observer
 * subscriptions route collider events to the bound interactions and masked-label updates back into
 * SetMaskedLabels, and any lens change asks an open ColorLens window to resync its materials.
 */
using Cysharp.Threading.Tasks;
using Event;
using Models;
using Program;
using Progress;
using Utils;
using Windows.Collision;
using Sirenix.Utilities;
using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Windows
{
    public class ImageViewerController : SoftwareController, IDESubscriber<DEImageColliderEvent>, IDESubscriber<DEImageViewerEvent>
    {
        /// <summary>
        /// Localization table read for both subtitle text and localized masked-label text.
        /// </summary>
        private const string ImageViewerLocalizationTable = "imgviewer-subtitle-contents";

        #region Inspector Values
        [SerializeField] private Image theImage;
        [SerializeField] private GameObject windowBodyGO;
        [SerializeField] private Image alternateImage;

        [SerializeField] private Image redMaskedImage;
        [SerializeField] private Image blueMaskedImage;
        [SerializeField] private Image yellowMaskedImage;

        [Header("Subtitles References"), SerializeField]
        private Image subtitleBackground;

        [SerializeField] private TMP_Text subtitleLabel;
        [SerializeField] private GameObject subtitleContainer;
        #endregion

        /// <summary>
        /// Colliders created by CreateChildrenCollider, keyed by their tag; Dictionary.Add throws
        /// on a repeated tag, so each tag can be created only once per viewer.
        /// </summary>
        private readonly Dictionary<string, BoxCollider2D> imageColliders = new();

        /// <summary>
        /// Multicast chain of interaction handlers bound by reflection in SetImageContent; it stays
        /// null until at least one handler is bound, hence the null-conditional invoke.
        /// </summary>
        private delegate void ImageColliderAction(ImageViewerController imageViewerController, DEImageColliderEvent colliderEvent);
        private ImageColliderAction imageColliderAction;
        private DEImage imageFile;

        /// <summary>
        /// Padding added to the sprite size to get the window's sizeDelta, and subtracted again by
        /// SetColliders; a 200x150 sprite gives a 204x182 window.
        /// </summary>
        private readonly Vector2 sizeOffset = new (4, 32);
        private Vector2 sourceImageSize;

        /// <summary>
        /// True when at least one of the three lens layers ended up enabled after SetImageContent.
        /// </summary>
        private bool hasColorLensImage;

        [SerializeField]
        private GameObject imageViewerMaskedLabelPrefab;

        /// <summary>
        /// Labels per lens filter; the Red, Blue and Yellow keys exist only after SetMaskedLabels
        /// has run and are removed again by ClearMaskedLabels.
        /// </summary>
        Dictionary<ColorLensFilter, List<TMP_Text>> currentMaskedLabels = new();

        private const string FleetingFaceFilePath = "puzzle6/fleeting_face.img";
        /// <summary>
        /// Set only when the fleeting-face file is shown; OnDestroy then reports how long the
        /// window stayed open.
        /// </summary>
        private bool isFleetingFace;
        private DateTime fleetingFaceOpenTimestamp;

        private const string ShieldingHandFilePath = "towerF1_portrait/shieldingHand.img";

        private void Awake()
        {
            // Fills the inherited WindowController from a component on the same object; it stays
            // unset if none exists, and later calls on it assume it was found.
            TryGetComponent(out WindowController);
        }

        private void Start()
        {
            DEImageColliderObserver.Instance.AddSubscriber(this, false);
            DEImageViewerObserver.Instance.AddSubscriber(this, false);
        }

        private void OnDestroy()
        {
            // Unsubscribing here stops both observers from calling back into a destroyed viewer.
            DEImageColliderObserver.Instance.DeleteSubscriber(this);
            DEImageViewerObserver.Instance.DeleteSubscriber(this);

            if (isFleetingFace)
            {
                // Elapsed UTC time since SetImageContent recorded the timestamp, reported in
                // seconds.
                var timeOpened = DateTime.UtcNow - fleetingFaceOpenTimestamp;
                OS.Daemon.DaemonSystemDataController.CaptureData(OS.Daemon.DEDaemonMetric.TimeOnFleetingFace, timeOpened.TotalSeconds);
            }
        }

        #region Image Colliders Data

        private void OnDrawGizmos()
        {
            // Editor-only outline of every BoxCollider2D under the image, drawn in green through
            // DrawRectangleGizmo.
            var colliders = theImage.gameObject.GetComponentsInChildren<BoxCollider2D>();
            foreach (var collider in colliders)
                if (collider)
                    DrawRectangleGizmo(collider.bounds.center, collider.bounds.size, Color.green);
        }

        private void OnDrawGizmosSelected()
        {
            OnDrawGizmos();
        }

        public void ReceiveMessage(DEImageColliderEvent imageColliderEvent)
        {
            // Events are ignored until a file is assigned, and also when neither the event's top
            // nor bottom path equals this viewer's file path.
            if (!SoftwareFile.HasValue)
                return;

            var path = SoftwareFile.Value.GetFilepath();
            if (imageColliderEvent.BottomImageFilePath != path && imageColliderEvent.TopImageFilePath != path)
                return;

            imageColliderAction?.Invoke(this, imageColliderEvent);
        }
        #endregion

        public async UniTask SetImageContent(DEImage imageFile)
        {
            this.imageFile = imageFile;
            
            // The localized key takes priority; the raw image path is the fallback id.
            var localizeId = !string.IsNullOrEmpty(imageFile.localizedKey) ? imageFile.localizedKey : imageFile.imagePath;
            Sprite newSprite = null;

            if (!string.IsNullOrEmpty(imageFile.localizedKey))
            {
                // In multiple-sprite mode spriteModeIndex picks one entry of the loaded set, so an
                // index past its end throws.
                if (imageFile.spriteMode == DESpriteMode.Single)
                    newSprite = await LocalizationUtils.LoadLocalizedSpriteAsync(localizeId);
                else
                {
                    var sprites = await LocalizationUtils.LoadAllLocalizedSpritesAsync(localizeId);
                    newSprite = sprites[imageFile.spriteModeIndex];
                }
            }
            else
            {
                // LoadAll returns every sprite stored under the path, e.g. the slices of a sprite
                // sheet; an empty result leaves newSprite null.
                var sprites = Resources.LoadAll<Sprite>("ImgViewer/" + imageFile.imagePath);
                if (sprites.Length > 0)
                    newSprite = imageFile.spriteMode == DESpriteMode.Single ? sprites[0] : sprites[imageFile.spriteModeIndex];
            }

            // On a missing sprite the method returns before sizing the window, binding
            // interactions or calling FinalizeFirstTimeSpawning.
            if (!newSprite)
            {
                Debug.LogError($"There is no sprite for {imageFile.imagePath}," + 

                    $" spriteMode: {imageFile.spriteMode} spriteModeIndex: {imageFile.spriteModeIndex}");
                return;
            }

            //Set image size
            sourceImageSize = new Vector2(newSprite.bounds.size.x, newSprite.bounds.size.y);
            theImage.sprite = newSprite;
            // Window size is the sprite's bounds plus sizeOffset.
            gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(sourceImageSize.x + sizeOffset.x,
                sourceImageSize.y + sizeOffset.y);
            
            // All three lens layers are reset first so layers from a previously shown image do not
            // remain visible.
            redMaskedImage.sprite = null;
            redMaskedImage.enabled = false;
            blueMaskedImage.sprite = null;
            blueMaskedImage.enabled = false;
            yellowMaskedImage.sprite = null;
            yellowMaskedImage.enabled = false;

            // For each lens layer a localized key wins over a Resources path, and a layer is
            // enabled only when one of them is given.
            if (!string.IsNullOrEmpty(imageFile.redMaskedLocalizedKey))
            {
                var sprite = await LocalizationUtils.LoadLocalizedSpriteAsync(imageFile.redMaskedLocalizedKey);
                redMaskedImage.sprite = sprite;
                redMaskedImage.enabled = true;
            }

            else if (!string.IsNullOrEmpty(imageFile.redMaskedImagePath))
            {
                var sprite = Resources.Load<Sprite>("ImgViewer/" + imageFile.redMaskedImagePath);
                redMaskedImage.sprite = sprite;
                redMaskedImage.enabled = true;
            }

            if (!string.IsNullOrEmpty(imageFile.blueMaskedLocalizedKey))
            {
                var sprite = await LocalizationUtils.LoadLocalizedSpriteAsync(imageFile.blueMaskedLocalizedKey);
                blueMaskedImage.sprite = sprite;
                blueMaskedImage.enabled = true;
            }


            else if (!string.IsNullOrEmpty(imageFile.blueMaskedImagePath))
            {
                var sprite = Resources.Load<Sprite>("ImgViewer/" + imageFile.blueMaskedImagePath);
                blueMaskedImage.sprite = sprite;
                blueMaskedImage.enabled = true;
            }

            if (!string.IsNullOrEmpty(imageFile.yellowMaskedLocalizedKey))
            {
                var sprite = await LocalizationUtils.LoadLocalizedSpriteAsync(imageFile.yellowMaskedLocalizedKey);
                yellowMaskedImage.sprite = sprite;
                yellowMaskedImage.enabled = true;
            }

            else if (!string.IsNullOrEmpty(imageFile.yellowMaskedImagePath))
            {
                var sprite = Resources.Load<Sprite>("ImgViewer/" + imageFile.yellowMaskedImagePath);
                yellowMaskedImage.sprite = sprite;
                yellowMaskedImage.enabled = true;
            }

            // The alternate image follows the same priority: localized key first, Resources path
            // second.
            if (!string.IsNullOrEmpty(imageFile.alternateImageLocalizedKey))
            {
                var sprite =
                    await LocalizationUtils.LoadLocalizedSpriteAsync(imageFile.alternateImageLocalizedKey);
                alternateImage.sprite = sprite;
                alternateImage.enabled = true;
            }

            else if (!string.IsNullOrEmpty(imageFile.alternateImagePath))
            {
                var sprite = Resources.Load<Sprite>("ImgViewer/" + imageFile.alternateImagePath);
                alternateImage.sprite = sprite;
                alternateImage.enabled = true;
            }

            // Interactions are bound only for this user; each id must name a public method of
            // HalibutImageViewerInteractions matching the ImageColliderAction signature, or
            // CreateDelegate throws.
            if (SaveDataManager.Instance.GetCurrentUser() == DEUser.Halibut)
            {
                var interactions = new Interactions.HalibutImageViewerInteractions();
                foreach (var interaction in imageFile.colliderInteractionsIds)
                {
                    var method = typeof(Interactions.HalibutImageViewerInteractions).GetMethod(interaction);
                    // A method name that is not found is logged and skipped, and the remaining ids
                    // are still bound.
                    if (method != null)
                        imageColliderAction += (ImageColliderAction)Delegate.CreateDelegate(
                            typeof(ImageColliderAction), interactions, method);
                    else
                        Debug.LogError($"Cannot find a valid function of name {interaction}");
                }
            }

            
            // Recomputed from the layers just loaded, so it reflects only the current file.
            hasColorLensImage = redMaskedImage.enabled || blueMaskedImage.enabled || yellowMaskedImage.enabled;
            if (hasColorLensImage)
            {
                // The ColorLens window may not be open; syncing is only needed when it is.
                var windowController = DEWindowManager.Instance.GetWindow(DESoftwareType.ColorLens);
                if (windowController)
                {
                    var colorLensController = windowController.GetComponent<ColorLensController>();
                    colorLensController.SyncImageMaterials();
                }
            }

            // Compared against the file's own path, not imagePath, to start the timer read in
            // OnDestroy.
            if (imageFile.file.GetFilepath() == FleetingFaceFilePath)
            {
                //need to keep track of how long the user has this image open
                isFleetingFace = true;
                fleetingFaceOpenTimestamp = DateTime.UtcNow;
            }
            
            // Reached only after the sprite loaded successfully.
            WindowController.FinalizeFirstTimeSpawning();
        }

        
        /// <summary>
        /// Returns the live dictionary, so later Clear or SetMaskedLabels calls change what the
        /// caller holds.
        /// </summary>
        public Dictionary<ColorLensFilter, List<TMP_Text>> GetMaskedLabels()
        {
            return currentMaskedLabels;            
        }
        /// <summary>
        /// Rebuilds every masked label from the given list: old labels are destroyed, and each new
        /// one is instantiated from the prefab under the window body. It is then filled with text,
        /// placed, given a lens layer and filed under its filter.
        /// </summary>
        public async UniTask SetMaskedLabels(List<DEColorLensMaskedLabel> maskedLabels)
        {
            ClearMaskedLabels();
            
            // Only these three keys exist, so a label whose filter maps to None finds no list
            // below and is destroyed.
            currentMaskedLabels[ColorLensFilter.Blue] = new List<TMP_Text>();
            currentMaskedLabels[ColorLensFilter.Yellow] = new List<TMP_Text>();
            currentMaskedLabels[ColorLensFilter.Red] = new List<TMP_Text>();
                
            foreach (var label in maskedLabels)
            {
                var maskedLabelGO = Instantiate(imageViewerMaskedLabelPrefab, windowBodyGO.transform);
                var tmp = maskedLabelGO.GetComponent<TMP_Text>();
                if (tmp)
                {
                    var text = "";
                    // Localized text is looked up in the image viewer table; a missing entry
                    // destroys the new label and skips it entirely.
                    if (!label.localizedText.IsNullOrWhitespace())
                    {
                        var loc = await LocalizationUtils.GetSoftwareLocalizedString(
                            ImageViewerLocalizationTable, label.localizedText);
                        if (string.IsNullOrWhiteSpace(loc))
                        {
                            Debug.LogWarning("ImageViewerController.SetMaskedLabels: masked subtitle locId '" +
                                             label.localizedText + "' not found.");
                            Destroy(maskedLabelGO);
                            continue;
                        }

                        text = loc;
                    }
                    else
                    {
                        text = label.text;
                    }

                    // With the filesize format, label.text is parsed as an integer byte count and
                    // replaces any localized text; on a parse failure the earlier text is kept.
                    if (label.format == "filesize")
                    {
                        if (Int32.TryParse(label.text, out int result))
                            text = DesktopExplorerUtils.GetFileReadableSize(result);
                        else
                            Debug.Log($"Could not parse size for maskedLabel {label.text}");
                    }

                    tmp.text = text;
                }

                // Restrict collider to the intended mask via DE layer.
                maskedLabelGO.layer = label.filter switch
                {
                    "Y" => LayerMask.NameToLayer("YellowMaskImg"),
                    "B" => LayerMask.NameToLayer("BlueMaskImg"),
                    "R" => LayerMask.NameToLayer("RedMaskImg"),
                    _ => maskedLabelGO.layer
                };

                // Size comes straight from w and h; offsetY is negated so it counts downward from
                // the anchor, e.g. offsetX 10, offsetY 20 gives (10, -20).
                var rectTransform = maskedLabelGO.GetComponent<RectTransform>();
                rectTransform.sizeDelta = new Vector2(label.w, label.h);
                rectTransform.anchoredPosition = new Vector2(label.offsetX, -label.offsetY);
                    
                // Single-letter filter codes; any other value maps to None.
                var maskedFilter = label.filter switch
                {
                    "Y" => ColorLensFilter.Yellow,
                    "B" => ColorLensFilter.Blue,
                    "R" => ColorLensFilter.Red,
                    _ => ColorLensFilter.None
                };

                if (currentMaskedLabels.TryGetValue(maskedFilter, out var filterLabels))
                    filterLabels.Add(tmp);
                else
                    Destroy(maskedLabelGO);
            }

            
            // Lets an open ColorLens window pick up the new labels.
            var colorLensWindow = DEWindowManager.Instance.GetWindow(DESoftwareType.ColorLens);
            if (colorLensWindow)
            {
                var colorLensController = colorLensWindow.GetComponent<ColorLensController>();
                colorLensController.SyncImageMaterials();
            }
        }

        public void ClearMaskedLabels()
        {
            // Destroys each label's GameObject and then empties the dictionary, removing the
            // filter keys as well.
            foreach (var pair in currentMaskedLabels)
                foreach (var label in pair.Value)
                    Destroy(label.gameObject);

            currentMaskedLabels.Clear();
        }

        public void SetColliders(List<DEImageCollider> deImageColliders, DEImageColliderType imageColliderType)
        {
            // The list is used only for Box; None does nothing and FullImage ignores it.
            switch (imageColliderType)
            {
                case DEImageColliderType.None:
                    break;
                case DEImageColliderType.FullImage:
                    var sizeDelta = gameObject.GetComponent<RectTransform>().sizeDelta;
                    // Derives the image size back from the window size, so it must run after
                    // SetImageContent; a 204x182 window gives a 200x150 collider offset by (100,
                    // 75), tagged with imagePath.
                    var colliderData = new DEImageCollider(imageFile.imagePath, sizeDelta.x - sizeOffset.x,
                        sizeDelta.y - sizeOffset.y, (sizeDelta.x - sizeOffset.x) / 2,
                        (sizeDelta.y - sizeOffset.y) / 2);
                    CreateChildrenCollider(colliderData);
                    break;
                case DEImageColliderType.Box:
                    foreach (var colliderDataItem in deImageColliders) 
                        CreateChildrenCollider(colliderDataItem);
                    break;
                default:
                    // Any value outside the three known types throws.
                    throw new ArgumentOutOfRangeException(nameof(imageColliderType), imageColliderType, null);
            }
        }
        
        
        /// <summary>
        /// Builds one trigger collider as a child of the image, with the given size and offset. The
        /// kinematic Rigidbody2D lets the trigger report overlaps without physics moving it. The
        /// registrar receives the file path and tag, so SoftwareFile must have a value.
        /// </summary>
        private void CreateChildrenCollider(DEImageCollider collider)
        {
            // The tag names the GameObject and is also the imageColliders key.
            var colliderGo = new GameObject(collider.tag);

            var col = colliderGo.AddComponent<BoxCollider2D>();
            col.isTrigger = true;
            col.offset = new Vector2(collider.offsetX, collider.offsetY);
            col.size = new Vector2(collider.x, collider.y);

            var rb = colliderGo.AddComponent<Rigidbody2D>();
            rb.bodyType = RigidbodyType2D.Kinematic;
            rb.collisionDetectionMode = CollisionDetectionMode2D.Discrete;

            colliderGo.AddComponent<ImageColliderRegistrar>()
                .Setup(SoftwareFile.Value.GetFilepath(), collider.tag, col, theImage.transform, WindowController);

            // After parenting, local position and scale are reset so the collider's offset is
            // measured from the image's own origin.
            colliderGo.transform.parent = theImage.gameObject.transform;
            colliderGo.transform.localPosition = Vector3.zero;
            colliderGo.transform.localScale = Vector3.one;
            imageColliders.Add(collider.tag, col);
        }
     

        /// <summary>
        /// Renames the window, adds a full-image collider for the sapphire file, and passes the new
        /// path to every collider registrar so their events report it.
        /// </summary>
        public void UpdateImageFilepath(string filepath, string localizedFilename)
        {
            var filename = System.IO.Path.GetFileNameWithoutExtension(filepath);
            WindowController.UpdateWindowData(localizedFilename, filepath);
            if (filepath == "puzzleT_lockbox/sapphire.img")
                SetColliders(new List<DEImageCollider>(), DEImageColliderType.FullImage);
            
            var imageSensors = gameObject.GetComponentsInChildren<ImageColliderRegistrar>();
            foreach (var sensor in imageSensors)
                sensor.UpdateFilePath(filepath);
        }

        public Image GetImage()
        {
            return theImage;
        }

        public Image GetAlternateImage()
        {
            return alternateImage;
        }

        /// <summary>
        /// Any filter other than the three colors returns null.
        /// </summary>
        public Image GetColorLensImage(ColorLensFilter colorLensFilterImage)
        {
            return colorLensFilterImage switch
            {
                ColorLensFilter.Red => redMaskedImage,
                ColorLensFilter.Blue => blueMaskedImage,
                ColorLensFilter.Yellow => yellowMaskedImage,
                ColorLensFilter.None => null,
                _ => null
            };
        }
        
        public DEImage GetImageFile()
        {
            return imageFile;
        }

        /// <summary>
        /// Only logs an error: this viewer is expected to open with a file.
        /// </summary>
        public override void ConfigureDefaultState()
        {
            Debug.LogError("ImageViewer should not be opened without a file");
        }

        /// <summary>
        /// Draws an axis-aligned rectangle in the XY plane at the center's z, connecting the four
        /// corners in order.
        /// </summary>
        private void DrawRectangleGizmo(Vector3 center, Vector3 size, Color color)
        {
            Gizmos.color = color;
            var halfSize = size * 0.5f;
            var topLeft = center + new Vector3(-halfSize.x, halfSize.y, 0);
            var topRight = center + new Vector3(halfSize.x, halfSize.y, 0);
            var bottomLeft = center + new Vector3(-halfSize.x, -halfSize.y, 0);
            var bottomRight = center + new Vector3(halfSize.x, -halfSize.y, 0);

            // Draw the rectangle lines
            Gizmos.DrawLine(topLeft, topRight);
            Gizmos.DrawLine(topRight, bottomRight);
            Gizmos.DrawLine(bottomRight, bottomLeft);
            Gizmos.DrawLine(bottomLeft, topLeft);
        }

        /// <summary>
        /// Adds a new shake controller each call. With a hidden-image filter, both lists must be
        /// the same length, or the method logs an error and returns. A list of at most one
        /// alternate image counts as a single sequence.
        /// </summary>
        public void SetShakerAndMakers(List<string> alternateImages, List<string> hiddenImages = null,
            ColorLensFilter hiddenImageColorLensFilter = ColorLensFilter.None)
        {
            if (hiddenImageColorLensFilter != ColorLensFilter.None
                && hiddenImages.Count != alternateImages.Count)
            {
                Debug.LogError($"[Config Error]: {WindowController.Filepath}" +
                                               $" hasshakeAltImages and shakeHiddenAltImages collections of different sizes");
                return;
            }
            var controller = gameObject.AddComponent<ImageViewerShakeControllerV2>();
            var isSingleSequence = alternateImages.Count <= 1;

            // For a color filter, that lens layer is enabled and passed to the controller together
            // with the hidden images.
            switch (hiddenImageColorLensFilter)
            {
                case ColorLensFilter.None:
                    controller.SetupShakerController(theImage, alternateImage, isSingleSequence,
                        alternateImages, null, null);
                    break;
                case ColorLensFilter.Red:
                    redMaskedImage.enabled = true;
                    controller.SetupShakerController(theImage, alternateImage,
                        isSingleSequence, alternateImages, hiddenImages,
                        redMaskedImage); 
                    break;
                case ColorLensFilter.Blue:
                    blueMaskedImage.enabled = true;
                    controller.SetupShakerController(theImage, alternateImage,
                        isSingleSequence, alternateImages, hiddenImages,
                        blueMaskedImage);
                    break;
                case ColorLensFilter.Yellow:
                    yellowMaskedImage.enabled = true;
                    controller.SetupShakerController(theImage, alternateImage,
                        isSingleSequence, alternateImages, hiddenImages,
                        yellowMaskedImage);
                    break;
                default:
                    // Any filter outside None, Red, Blue and Yellow throws.
                    throw new ArgumentOutOfRangeException(nameof(hiddenImageColorLensFilter), hiddenImageColorLensFilter, null);
            }
        }

        /// <summary>
        /// The shielding-hand file gets the tower-specific collider controller, every other file
        /// the generic one; both are set up with the file path and the image's RectTransform.
        /// </summary>
        public void Add3dCollisionSupport()
        {
            // Reads SoftwareFile.Value before any HasValue check below.
            var path = SoftwareFile.Value.GetFilepath();
            if (path == ShieldingHandFilePath)
            {
                var controller = gameObject.AddComponent<TowerImageViewer3DColliderController>();
                if (!SoftwareFile.HasValue)
                {
                    Debug.LogError($"ImageViewerController - could not find component `ImageViewer3DColliderController`");
                    return;
                }
                controller.Setup3DCollisions(path, theImage.GetComponent<RectTransform>());
                return;
            }
            var colliderController = gameObject.AddComponent<ImageViewer3DColliderController>();
            if (!SoftwareFile.HasValue)
            {
                Debug.LogError($"ImageViewerController - could not find component `ImageViewer3DColliderController`");
                return;
            }
            colliderController.Setup3DCollisions(path, theImage.GetComponent<RectTransform>());
        }

        public void HideSubtitleContainer()
        {
            subtitleContainer.SetActive(false);
        }
        
        /// <summary>
        /// Shows localized subtitle text on a colored background, or hides the container and warns
        /// when the key yields no text.
        /// </summary>
        public async UniTask SetImageSubtitle(string subtitleLocKey, Color? containerColor = null)
        {
            // Default background is semi-transparent black, used when no color is passed.
            ColorUtility.TryParseHtmlString("#00000080", out var defaultBgColor);
            var finalColor = containerColor ?? defaultBgColor;
            var subtitleContent = await LocalizationUtils.GetSoftwareLocalizedString(ImageViewerLocalizationTable, subtitleLocKey);
            if (!subtitleContent.IsNullOrWhitespace())
            {
                subtitleLabel.text = subtitleContent;
                subtitleBackground.color = finalColor;
                subtitleContainer.SetActive(true);
            }
            else 
            {
                HideSubtitleContainer();
                Debug.LogWarning($"LocKey: {subtitleLocKey} not found in Table: {ImageViewerLocalizationTable}");
            }
        }
        
        /// <summary>
        /// Empties the label text as well as hiding the container, unlike HideSubtitleContainer.
        /// </summary>
        public void ClearImageSubtitle()
        {
            subtitleLabel.text = "";
            subtitleContainer.SetActive(false);
        }

        /// <summary>
        /// Handles only MaskedLabelChanges: it keeps the updated labels that belong to the current
        /// image's maskedLabels, matched by the label type's equality. When any match, it rebuilds
        /// labels from them. SetMaskedLabels clears every current label first, and its UniTask is
        /// not awaited here.
        /// </summary>
        public void ReceiveMessage(DEImageViewerEvent deEvent)
        {
            if (deEvent.ImageViewerEventType == DEImageViewerEventType.MaskedLabelChanges)
            {
                var toChange = new List<DEColorLensMaskedLabel>();
                if (imageFile != null)
                {
                    foreach (var label in deEvent.UpdatedMaskedLabels)
                    {
                        if (imageFile.maskedLabels.Contains(label))
                        {
                            toChange.Add(label);
                        }
                    }
                    if (toChange.Count > 0)
                    {
                        SetMaskedLabels(toChange);
                    }
                }
            }
        }
    }
}
