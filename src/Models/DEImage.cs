/*
 * Holds everything needed to show one image file: the main picture, optional color-masked and
 * alternate variants, subtitle, colliders, masked labels and shake behaviour. Opening the file
 * fills in the window recipe, records a first-open metric for one specific puzzle image, spawns
 * the image viewer window and then pushes this data into its ImageViewerController.
 * ConfigureImageViewer applies content first, then shake images, collision support, colliders,
 * masked labels and subtitle, and only then sets the title and focuses the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Event;
using Files;
using JetBrains.Annotations;
using Program;
using OS.Daemon;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using UnityEngine;
using Utils;
using Windows;
using Progress;
using Cysharp.Threading.Tasks;
using DEInput;
using Desktop;
using OS;

namespace Models {
    public class DEImage : DEFileData {
        /// <summary>
        /// HTML color string in #RRGGBBAA form: black with alpha 0x80, about half transparent;
        /// CreateDEImageFromImagePath parses it for the default subtitle background.
        /// </summary>
        public static readonly string DefaultSubtitleContainerColor = "#00000080";

        [CanBeNull] public string blueMaskedImagePath;
        public string imagePath;
        [CanBeNull] public string localizedKey;
        [CanBeNull] public string redMaskedImagePath;
        [CanBeNull] public string yellowMaskedImagePath;
        [CanBeNull] public string alternateImagePath;
        public string subtitleLocKey;
        public Color subtitleContainerColor;
        public int spriteModeIndex;
        public DESpriteMode spriteMode;
        [CanBeNull] public string redMaskedLocalizedKey;
        [CanBeNull] public string yellowMaskedLocalizedKey;
        [CanBeNull] public string blueMaskedLocalizedKey;
        [CanBeNull] public string alternateImageLocalizedKey;
        public DEImageColliderType colliderType;
        public List<DEImageCollider> colliders;
        public List<string> colliderInteractionsIds;
        public bool enable3dCollisionMode;
        public List<DEColorLensMaskedLabel> maskedLabels;
        public DEImageShakeConfig shakeConfig;

        /// <summary>
        /// Copies each argument into the matching field without cloning the lists, so a caller that
        /// later changes a passed list changes this image too.
        /// </summary>
        public DEImage([NotNull] string imagePath,
            [CanBeNull] string redMaskPath,
            [CanBeNull] string blueMaskPath,
            [CanBeNull] string yellowMaskPath,
            [CanBeNull] string alternateImagePath,
            DESpriteMode spriteMode,
            int spriteModeIndex,
            [NotNull] string subtitleLocKey,
            Color subtitleContainerColor,
            bool shakeToAltImage,
            [CanBeNull] List<string> shakeAlternativeImages,
            DEImageColliderType colliderType,
            [CanBeNull] List<DEImageCollider> colliders,
            [CanBeNull] List<string> colliderInteractionsIds,
            [CanBeNull] List<DEColorLensMaskedLabel> maskedLabels,
            [CanBeNull] DEImageShakeConfig shakeConfig = null,
            bool enable3dCollisionMode = false,
            [CanBeNull] string localizedKey = null,
            [CanBeNull] string alternateImageLocalizedKey = null,
            [CanBeNull] string blueMaskedLocalizedKey = null,
            [CanBeNull] string yellowMaskedLocalizedKey = null,
            [CanBeNull] string redMaskedLocalizedKey = null) {
            this.imagePath = imagePath;
            this.redMaskedImagePath = redMaskPath;
            this.blueMaskedImagePath = blueMaskPath;
            this.yellowMaskedImagePath = yellowMaskPath;
            this.spriteMode = spriteMode;
            this.spriteModeIndex = spriteModeIndex;
            this.subtitleLocKey = subtitleLocKey;
            this.subtitleContainerColor = subtitleContainerColor;
            this.shakeConfig = shakeConfig;
            this.alternateImagePath = alternateImagePath;
            this.colliderType = colliderType;
            this.colliders = colliders;
            this.colliderInteractionsIds = colliderInteractionsIds;
            this.maskedLabels = maskedLabels;
            this.enable3dCollisionMode = enable3dCollisionMode;
            this.localizedKey = localizedKey;
            this.alternateImageLocalizedKey = alternateImageLocalizedKey;
            this.redMaskedLocalizedKey = redMaskedLocalizedKey;
            this.blueMaskedLocalizedKey = blueMaskedLocalizedKey;
            this.yellowMaskedLocalizedKey = yellowMaskedLocalizedKey;
        }

        /// <summary>
        /// Builds a plain single-sprite image with no masks, alternate image, subtitle, colliders
        /// or shake settings. Empty strings, rather than null, are passed for the mask and
        /// alternate paths, and empty lists for the collections, so these fields come out non-null.
        /// </summary>
        public static DEImage CreateDEImageFromImagePath(string imagePath) {
            ColorUtility.TryParseHtmlString(DefaultSubtitleContainerColor, out var parsedColor);
            return new DEImage(
                imagePath,
                redMaskPath: "",
                blueMaskPath: "",
                yellowMaskPath: "",
                alternateImagePath: "",
                DESpriteMode.Single,
                spriteModeIndex: 0,
                subtitleLocKey: "",
                parsedColor,
                shakeToAltImage: false,
                new List<string>(),
                DEImageColliderType.None,
                new List<DEImageCollider>(),
                new List<string>(),
                new List<DEColorLensMaskedLabel>(),
                shakeConfig: null,
                enable3dCollisionMode: false,
                null,
                null,
                null,
                null,
                null);
        }

        protected override async Task<WindowController> OnOpenFile(WindowRecipe windowRecipe) {
            windowRecipe.SoftwareType = DESoftwareType.ImageViewer;
            windowRecipe.Filepath = file.GetFilepath();

            // Only this one file path triggers tracking. The hasOpened check treats a missing
            // (null) or false value alike, so the flag and UTC timestamp are written on the first
            // open only; the timestamp uses the invariant culture so its text does not depend on
            // the player's locale.
            if (file.GetFilepath() == "puzzle6/fleeting_face.img") {
                var hasOpened = DaemonSystemDataController.GetData(DEDaemonMetric.OpenedFleetingFace);
                if (hasOpened is not true) {
                    DaemonSystemDataController.CaptureData(DEDaemonMetric.OpenedFleetingFace, true);
                    var data = DateTime.UtcNow.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    DaemonSystemDataController.CaptureData(DEDaemonMetric.FleetingFaceTimestamp, data);
                }
            }

            // Spawning happens after the metric is captured, so the metric is written even if
            // spawning fails.
            var windowController = await WindowSpawnerController.SpawnWindow(windowRecipe);
            return await ConfigureImageViewer(windowController);
        }

        private async UniTask<WindowController> ConfigureImageViewer(WindowController windowController) {
            // A failed spawn yields a warning and a null result instead of an exception, which the
            // caller must handle.
            if (!windowController) {
                Debug.LogWarning("Could not spawn ImageViewer instance when opening " +
                                 file.filename);
                return null;
            }

            // closeActions is forwarded only when it is present.
            if (closeActions) {
                windowController.SetCloseActions(closeActions);
            }

            var imageViewerController = windowController.GetComponent<ImageViewerController>();
            imageViewerController.ConfigureSoftwareFile(file);
            // Awaited so the base image content is in place before the shake, collider and label
            // setup below runs.
            await imageViewerController.SetImageContent(this);

            // Shake lists are copied with ToList so inserting the alternate image does not modify
            // the shared config. When alternateImagePath is set it becomes the first entry, e.g.
            // alternate a with [b, c] gives [a, b, c]. ShakeAlternativeImages must be non-null
            // here, and ShakeHiddenAltImages too when a hidden channel is set.
            if (shakeConfig is { ShakeToAltImage: true }) {
                var shakeImages = shakeConfig.ShakeAlternativeImages.ToList();

                if (!alternateImagePath.IsNullOrWhitespace()) {
                    shakeImages.Insert(0, alternateImagePath);
                }

                // With a hidden channel the same alternate-first rule applies to the hidden list;
                // without one, null and ColorLensFilter.None are passed instead.
                if (shakeConfig.ShakeHiddenChannel != ColorLensFilter.None) {
                    var shakeHiddenImages = shakeConfig.ShakeHiddenAltImages.ToList();

                    if (!alternateImagePath.IsNullOrWhitespace()) {
                        shakeHiddenImages.Insert(0, alternateImagePath);
                    }

                    imageViewerController.SetShakerAndMakers(shakeImages, shakeHiddenImages,
                        shakeConfig.ShakeHiddenChannel);
                } else {
                    imageViewerController.SetShakerAndMakers(shakeImages, null,
                        ColorLensFilter.None);
                }
            }

            if (enable3dCollisionMode) {
                imageViewerController.Add3dCollisionSupport();
            }

            // Called unconditionally, so null or empty collider and label lists reach the viewer
            // as they are.
            imageViewerController.SetColliders(colliders, colliderType);
            await imageViewerController.SetMaskedLabels(maskedLabels);

            // A blank subtitle key hides the container instead of showing an empty subtitle.
            if (!subtitleLocKey.IsNullOrWhitespace()) {
                await imageViewerController
                    .SetImageSubtitle(subtitleLocKey, subtitleContainerColor);
            }
            else {
                imageViewerController.HideSubtitleContainer();
            }

            // Files the player created always show their raw filename; other files use the
            // localized name when fileNameLocKey is set and fall back to the filename otherwise.
            var title = file.playerCreated switch {
                false when !file.fileNameLocKey.IsNullOrWhitespace() => await LocalizationUtils
                    .GetLocalizedFileNamesString(file.fileNameLocKey),
                _ => file.filename,
            };

            windowController.SetupAndFocusWindow(title, DESoftwareType.ImageViewer, file.GetFilepath());
            return windowController;
        }
    }
}
