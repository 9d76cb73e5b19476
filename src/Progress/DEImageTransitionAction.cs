/*
 * Swaps the picture in an image-viewer window for a new sprite behind a shader noise and posterize
 * effect, then rewrites the image file's data to match. Execute prepares the file and reuses or
 * opens its window. It closes the other windows for the same path and stops the kept window from
 * closing during the effect. It loads the target sprite, copies its texture, ramps the effect up
 * over half the duration, swaps the sprite and ramps back down. Afterwards it updates the DEImage
 * fields and masked labels, saves them through UpdateFileData, and refreshes the viewer's title,
 * labels and subtitle.
 */
using System.Collections;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using FMODUnity;
using Models;
using Program;
using Program.Mall;
using Sirenix.Utilities;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Utils;
using Windows;

namespace Progress
{
    [System.Serializable]
    public class DEImageTransitionAction : DEAction
    {
        /// <summary>
        /// Template for the effect; Execute makes a new copy on every run, so the animated property
        /// values never touch this asset.
        /// </summary>
        [SerializeField]
        private Material transitionMaterial;

        /// <summary>
        /// Path of the image file; used to prepare it for rendering and to find every window
        /// already showing it.
        /// </summary>
        [SerializeField]
        private string filepath;
        /// <summary>
        /// Sprite name under the Resources folder "ImgViewer"; Execute also stores it as the image
        /// file's imagePath once the effect ends.
        /// </summary>
        [SerializeField]
        private string finalSpriteImagePath;
        public bool hasMaskedSprites;
        /// <summary>
        /// The three mask paths are not loaded here; Execute copies them unchanged into the image
        /// file's masked image path fields.
        /// </summary>
        [SerializeField]
        private string redMaskSpritePath;
        [SerializeField]
        private string blueMaskSpritePath;
        [SerializeField]
        private string yellowMaskSpritePath;

        [SerializeField]
        public bool shouldChangeFileName;
        [SerializeField]
        private string newFilename;
        [SerializeField]
        public bool shouldAddSubtitle;
        [SerializeField]
        private string newSubtitleLocKey;
        [SerializeField]
        public bool withFilepathChange;
        [SerializeField]
        private string newFilepath;
        [SerializeField]
        public bool shouldChangeTitle;
        [SerializeField]
        private string newTitleLocKey;
        /// <summary>
        /// When false, existing labels that have a non-blank identifier are dropped before new ones
        /// are added, and the viewer's labels are cleared if no masked subtitle is set.
        /// </summary>
        [SerializeField]
        private bool ignoreExistingMaskedLabels = false;
        [SerializeField]
        public bool hasMaskedSubtitle;
        /// <summary>
        /// Passed both as the label identifier and as its localizedText by Execute.
        /// </summary>
        [SerializeField]
        private string redMaskSubLocId;
        [SerializeField]
        private string redMaskSubText;
        [SerializeField]
        private string blueMaskSubLocId;
        [SerializeField]
        private string blueMaskSubText;
        [SerializeField]
        private string yellowMaskSubLocId;
        [SerializeField]
        private string yellowMaskSubText;
        /// <summary>
        /// Size and offset copied into each masked label this action adds.
        /// </summary>
        [SerializeField]
        private float maskedSubtitleOffsetX = 0f;
        [SerializeField]
        private float maskedSubtitleWidth = 600f;
        [SerializeField]
        private float maskedSubtitleHeight = 60f;
        [SerializeField]
        private float maskedSubtitleOffsetY = 40f;
        /// <summary>
        /// Total effect length; each of the two ramps takes half, so 0.5 gives two 0.25 s phases.
        /// </summary>
        [SerializeField] private float durationInSeconds = 0.5f;

        private readonly float chromaticAberrationMaxValue = 0.4f;
        private readonly float noiseMaxValue = 500f;
        /// <summary>
        /// Never assigned, so it stays 0 and the ramps run between 0 and the max values.
        /// </summary>
        private readonly float noiseMinValue;
        private readonly float posterizeMaxValue = 64f;
        private readonly float posterizeMinValue;
        /// <summary>
        /// Shader property IDs are looked up once and reused on every frame of the ramps.
        /// </summary>
        private static readonly int Noise = Shader.PropertyToID("_Noise");
        private static readonly int Posterize = Shader.PropertyToID("_Posterize");
        private static readonly int MainTex = Shader.PropertyToID("_MainTex");
        public Actions.DEActionId ActionId => Actions.DEActionId.ImageTransition;
        public bool IsDebugIgnorable { get; } = true;

        private const string ImageViewerLocalizationTable = "imgviewer-subtitle-contents";

        /// <summary>
        /// Omitted mask arguments become empty strings, and Execute later writes those into the
        /// image file as they are.
        /// </summary>
        public void UpdateFinalSpriteName(string finalSpriteName, string redSpritePath = "", string blueSpritePath = "", string yellowSpritePath = "")
        {
            finalSpriteImagePath = finalSpriteName;
            redMaskSpritePath = redSpritePath;
            blueMaskSpritePath = blueSpritePath;
            yellowMaskSpritePath = yellowSpritePath;
        }
        
        /// <summary>
        /// Blits the source into a temporary render texture and reads the pixels back, so the copy
        /// comes from the GPU image rather than the source's CPU data. The previous active render
        /// texture is restored and the temporary is released before returning. The copy has point
        /// filtering and no mipmaps.
        /// </summary>
        private static Texture2D CloneTexture(Texture2D source)
        {
            var rt = RenderTexture.GetTemporary(source.width, source.height, 0, RenderTextureFormat.ARGB32);
            Graphics.Blit(source, rt);
            var previous = RenderTexture.active;
            RenderTexture.active = rt;

            Texture2D copy = new Texture2D(source.width, source.height, TextureFormat.RGBA32, false);
            copy.filterMode = FilterMode.Point;
            copy.ReadPixels(new Rect(0, 0, source.width, source.height), 0, 0);
            copy.Apply();

            RenderTexture.active = previous;
            RenderTexture.ReleaseTemporary(rt);

            return copy;
        }

        public IEnumerator Execute()
        {
            Models.DEFile? wrappedFile = null;
            // The result is captured through the closure; a null result means the file could not
            // be prepared.
            yield return Files.FileIO.PrepareFileForRender(filepath).ContinueWith(result => wrappedFile = result).ToCoroutine();

            if (!wrappedFile.HasValue)
            {
                Debug.LogError($"DEImageTransitionAction - unable to prepare filepath {filepath} for rendering");
                yield break;
            }

            var model = wrappedFile.Value;
            
            // An open window for the path is reused; otherwise the file's own open action creates
            // one and the coroutine polls the task until it finishes.
            var imageWindow = DEWindowManager.Instance.GetWindow(filepath);
            if (imageWindow == null)
            {
                var windowTask = model.data.OpenFileAction(new WindowRecipe(model.type.GetSoftwareType(), model.GetFilepath()));
                yield return new WaitUntil(() => windowTask.IsCompleted);
                imageWindow = windowTask.Result;
            }

            if (imageWindow == null)
            {
                Debug.LogError("DEImageTransitionAction: cannot find WindowController for ImageViewer file");
                yield break;
            }

            // The windows are closed one per frame, leaving only the chosen window to show the
            // effect.
            var imageWindows = DEWindowManager.Instance.GetAllWindowInstancesForFilepath(filepath);
            foreach (var window in imageWindows)
            {
                if (window == imageWindow)
                {
                    continue;
                }
                
                window.CloseWindow();
                yield return new WaitForEndOfFrame();
            }
            
            // Closing is blocked from here on; both the failed sprite load below and the end of
            // the effect turn it back on.
            imageWindow.SetCanCloseWindow(false);
            imageWindow.FocusWindow();
            
            var imageViewerController = imageWindow.gameObject.GetComponent<ImageViewerController>();
            var image = imageViewerController.GetImage();

            var loadAsyncRequest = Resources.LoadAsync<Sprite>($"ImgViewer/{finalSpriteImagePath}");
            yield return loadAsyncRequest;
            
            if (loadAsyncRequest.asset is not Sprite finalSprite)
            {
                Debug.LogError($"DEImageTransitionAction: failed to load sprite at ImgViewer/{finalSpriteImagePath}");
                imageWindow.SetCanCloseWindow(true);
                yield break;
            }

            // The sprite is built on a copy of the loaded texture, which is later stored as the
            // material's main texture for the second ramp.
            var tempTexture = CloneTexture(finalSprite.texture);
            tempTexture.Apply(false, false);
            
            bool gpuReady = false;
            // The coroutine stays paused until the readback callback fires for the copied texture.
            AsyncGPUReadback.Request(tempTexture, 0, a => gpuReady = true);
            yield return new WaitUntil(() => gpuReady);  
            
            // Keeps the loaded sprite's rect, pivot and pixels per unit so the new sprite lines up
            // with the source, with no extrusion and a full-rect mesh.
            var texture = Sprite.Create(tempTexture, finalSprite.rect, finalSprite.pivot,
                finalSprite.pixelsPerUnit, 0, SpriteMeshType.FullRect);

            // Material.

            var originalMaterial = new Material(transitionMaterial) {hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild };
            // The first ramp distorts the old image, so the material starts with the sprite
            // texture currently shown.
            image.material = originalMaterial;
            originalMaterial.SetTexture(MainTex, image.sprite.texture);

            float timeElapsed = 0;
            var timeToAnimate = durationInSeconds / 2;
            // Fraction runs from 0 towards 1. With a 0.5 s duration, after 0.125 s the fraction is
            // 0.5, giving noise 250 and posterize 32. The loop ends once elapsed time reaches the
            // half duration, so the last frame drawn is close to but not exactly the max.
            while (timeElapsed < timeToAnimate)
            {
                var noise = Mathf.Lerp(noiseMinValue, noiseMaxValue, timeElapsed / timeToAnimate);
                var posterize = Mathf.Lerp(posterizeMinValue, posterizeMaxValue, timeElapsed / timeToAnimate);
                
                originalMaterial.SetFloat(Noise, noise);
                originalMaterial.SetVector(Posterize, new Vector4(posterize, posterize, posterize, posterize));
                
                timeElapsed += Time.deltaTime;
                yield return null;
            }

            // The swap happens at peak distortion, where the change is hidden by the effect.
            image.sprite = texture;
            originalMaterial.SetTexture(MainTex, tempTexture);
            
            timeElapsed = 0;
            
            // Mirror of the first ramp, going from the max values back to 0 while showing the new
            // texture.
            while (timeElapsed < timeToAnimate)
            {
                var noise = Mathf.Lerp(noiseMaxValue, noiseMinValue, timeElapsed / timeToAnimate);
                var posterize = Mathf.Lerp(posterizeMaxValue, posterizeMinValue, timeElapsed / timeToAnimate);
                
                originalMaterial.SetFloat(Noise, noise);
                originalMaterial.SetVector(Posterize, new Vector4(posterize, posterize, posterize, posterize));
                
                timeElapsed += Time.deltaTime;
                yield return null;
            }

            imageWindow.SetCanCloseWindow(true);
            
            // The material is detached from the image before the copy is destroyed.
            image.material = null;
            Object.Destroy(originalMaterial);
            
            // The cast throws if the file's data is not a DEImage.
            var imageFile = (DEImage)model.data;

            imageFile.imagePath = finalSpriteImagePath;
            imageFile.redMaskedImagePath = redMaskSpritePath;
            imageFile.yellowMaskedImagePath = yellowMaskSpritePath;
            imageFile.blueMaskedImagePath = blueMaskSpritePath;

            if (shouldChangeFileName)
            {
                model.data.file.filename = newFilename;
            }
            
            // A subtitle is only kept when one is requested; otherwise it is blanked.
            if (shouldAddSubtitle)
            {
                imageFile.subtitleLocKey = newSubtitleLocKey;
            }
            else
            {
                imageFile.subtitleLocKey = "";
            }
            
            var imageData = (DEImage) model.data;
            
            if (!ignoreExistingMaskedLabels)
            {
                imageData.maskedLabels ??= new List<DEColorLensMaskedLabel>();
                // Labels with a null or whitespace identifier survive the removal.
                imageData.maskedLabels.RemoveAll(x =>
                    !x.identifier.IsNullOrWhitespace());
            }

            // Three labels are appended in the order R, B, Y, each tagged with that filter letter.
            if (hasMaskedSubtitle)
            {
                yield return TryAddMaskedSubtitle(imageData, redMaskSubText, redMaskSubLocId, "R", redMaskSubLocId).ToCoroutine();
                yield return TryAddMaskedSubtitle(imageData, blueMaskSubText, blueMaskSubLocId, "B", blueMaskSubLocId).ToCoroutine();
                yield return TryAddMaskedSubtitle(imageData, yellowMaskSubText, yellowMaskSubLocId, "Y", yellowMaskSubLocId).ToCoroutine();
            }

            // The filepath is passed only when the filename changed; otherwise null is passed.
            yield return model.data.UpdateFileData(shouldChangeFileName ? model.GetFilepath() : null).ToCoroutine();
            
            if (withFilepathChange)
            {
                yield return model.GetLocalizedFileName().ContinueWith(result => imageViewerController.UpdateImageFilepath(newFilepath, result));
            }

            // The title changes only when a non-blank key is given; the localized string is
            // fetched first.
            if (shouldChangeTitle && !newTitleLocKey.IsNullOrWhitespace())
            {
                string localizedTitle = null;
                yield return LocalizationUtils.GetLocalizedFileNamesString(newTitleLocKey)
                    .ContinueWith(result => localizedTitle = result).ToCoroutine();
                imageWindow.UpdateWindowTitle(localizedTitle);
            }
            
            // Content refresh is not awaited, while the masked labels below are.
            imageViewerController.SetImageContent(imageData).Forget();
            
            // Labels built above are sent to the viewer; without masked subtitles, the labels are
            // cleared unless existing ones are meant to stay.
            if (hasMaskedSubtitle)
            {
                yield return imageViewerController.SetMaskedLabels(imageData.maskedLabels);
            }
            else if (!ignoreExistingMaskedLabels)
            {
                imageViewerController.ClearMaskedLabels();
            }
            
            if (shouldAddSubtitle)
            {
                imageViewerController.SetImageSubtitle(newSubtitleLocKey).Forget();
            }
            else
            {
                imageViewerController.ClearImageSubtitle();
            }

            yield return null;
        }

        /// <summary>
        /// Appends one label built from the fields and arguments; nothing is awaited, so it
        /// finishes without yielding. Format is left empty.
        /// </summary>
        private async UniTask TryAddMaskedSubtitle(DEImage deImage, string text, string identifier, string filter,
            string locId)
        {
            deImage.maskedLabels.Add(new DEColorLensMaskedLabel {identifier = identifier, text = text, localizedText = locId, format = "", filter = filter,
                w = maskedSubtitleWidth, h = maskedSubtitleHeight, offsetX = maskedSubtitleOffsetX, offsetY = maskedSubtitleOffsetY});
        }
    }
}
