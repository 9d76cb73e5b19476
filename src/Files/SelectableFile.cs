/*
 * Displays one file icon inside a file container: the icon sprite, a title cut to fit two lines
 * (three while selected), and a hover or selection highlight drawn from the current theme. Select,
 * deselect and open are forwarded to the container. IsInteractable stays false until
 * InitializeIcon runs, so pointer, select and open calls return early before then. Glitch and
 * regenerate effects run as coroutines on DECoroutineRunner with a per-icon material copy.
 * selectableFileState, the coroutine handle and isRegenerating are shared by those coroutines and
 * the cleanup methods, which destroy the copy and restore interactivity.
 */
using System;
using System.Collections;
using System.IO;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Event;
using Models;
using OS;
using OS.Themes;
using Program.FileExplorer;
using Progress;
using SODefinitions;
using SODefinitions.FileActions;
using SODefinitions.Themes;
using Steam;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;

namespace Files
{
    public class SelectableFile : Selectable, IThemeable, IDESubscriber<DEThemeEvent>, IDESubscriber<DEOSEvent>
    {
        /// <summary>
        /// SetImage uses this alpha for hidden files; visible files get 1.
        /// </summary>
        private const float TransparencyValue = 0.444f;
        /// <summary>
        /// Shader property that the regenerate material fades from 1 to 0.
        /// </summary>
        private static readonly int Percentage = Shader.PropertyToID("_Percentage");

        [SerializeField] private Image iconImage;
        [SerializeField] private TMP_Text iconTitle;
        [SerializeField] private Image selectionImage;
        [SerializeField] private Image recentlyAddedIcon;
        [SerializeField] private bool enableTooltip;
        [SerializeField] private float toolTipHoverThreshold = 1.0f;

        private DEFile file;
        private DETheme currentTheme;
        private ThemeHandler themeHandler;

        [Header("SelectableFile State Shader Ref")]
        [SerializeField]
        private float waitTimeForSelectableFileAnimation = 0.5f;
        [SerializeField] private float selectableFileAnimationDuration = 1.0f;
        /// <summary>
        /// Template only; each run works on a new Material copied from it, and the copy is
        /// destroyed afterwards.
        /// </summary>
        [SerializeField] private Material regenerateMaterial;
        [SerializeField] private Material glitchMaterial;
        [SerializeField] private float openAnimationScaleFactor = 1.2f;
        
        private IFileContainer fileContainer;
        private string localizedFileName;
        public FileRenderType renderType { get; private set; }
        private bool isHovering;
        private bool isSelected;
        private bool isTooltipShowing;
        private FileActionsSO openActions;

        private float timeHoveringFile;
        private DESelectableFileState selectableFileState;
        private Coroutine selectableFileStateCoroutineRef;
        /// <summary>
        /// While true, SetTruncatedFilename does nothing, so the cleared title is not refilled
        /// mid-animation.
        /// </summary>
        private bool isRegenerating;

        /// <summary>
        /// True only for desktop containers whose wallpaper metadata asks for white icons. It flips
        /// the title to black while the icon is selected and back to white afterwards.
        /// </summary>
        private bool whiteIconMode;

        /// <summary>
        /// GlitchFile switches this property on and off, holding each phase for a random time
        /// between the min and max seconds below.
        /// </summary>
        private static readonly int OnProperty = Shader.PropertyToID("_On");
        private const float GlitchMinOnDuration = 0.05f;
        private const float GlitchMaxOnDuration = 0.25f;
        private const float GlitchMinOffDuration = 0.08f;
        private const float GlitchMaxOffDuration = 0.6f;

        /// <summary>
        /// Defaults to false; InitializeIcon sets it, and RegenerateFile clears it for the length
        /// of the animation.
        /// </summary>
        public bool IsInteractable { get; private set; }

        public void DisableInteraction()
        {
            IsInteractable = false;
        }

        protected override void Awake()
        {
            base.Awake();

            // The handler built here is cleaned up in OnDestroy.
            themeHandler = new ThemeHandler(this);
            themeHandler.Initialize();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Event Observer Registration
            DEOSObserver.Instance.AddSubscriber(this);
            // This clears only the flag, not the title colour. SetFileContainer or a
            // WallpaperChanged event recomputes it.
            whiteIconMode = false;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            //Event Observer Deregistration
            DEOSObserver.Instance.DeleteSubscriber(this);
            // Stops any glitch or regenerate coroutine, drops its material copy and restores
            // interactivity, so the icon is Normal when it is enabled again. A regeneration
            // stopped here never sends its finish event.
            CleanupStateCoroutine();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Unity calls OnDisable before OnDestroy on an enabled object, so material cleanup has
            // already happened; this only clears the coroutine handle.
            StopStateCoroutine();
            themeHandler.Cleanup();
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            if (!IsInteractable)
            {
                return;
            }
            
            // Each enter or exit restarts the hover timer and clears the tooltip flag.
            timeHoveringFile = 0f;
            isTooltipShowing = false;
            ToggleHoverFile(true);
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            if (!IsInteractable)
            {
                return;
            }
            
            timeHoveringFile = 0f;
            isTooltipShowing = false;
            ToggleHoverFile(false);
            DEWindowObserver.Instance.SendMessage(new DEWindowEvent(DEWindowEventType.HideTooltip));
        }

        public void InitializeIcon(DEFile deFile, FileRenderType fileRenderType)
        {
            renderType = fileRenderType;
            file = deFile;

            // The recently-added badge is updated only for the Default render type; other types
            // leave it untouched.
            if (fileRenderType == FileRenderType.Default)
            {
                if (recentlyAddedIcon)
                {
                    recentlyAddedIcon.gameObject.SetActive(deFile.wasRecentlyAdded);
                }
                else
                {
                    Debug.LogError("SelectableFile null recentlyAddedIcon");
                }
            }
            
            IsInteractable = true;
            SetOpenActions(deFile.data.GetOpenActions());
            // Hidden files are drawn at TransparencyValue alpha.
            SetImage(deFile.data.GetIconSprite(fileRenderType), deFile.isHidden);
        }

        private void SetAsRecentlyAdded()
        {
            recentlyAddedIcon.gameObject.SetActive(true);
        }

        public async void SetIconTitle(DEFile iconFile)
        {
            localizedFileName = await DesktopExplorerUtils.ConstructLocalizedFileName(iconFile);
            // Forcing a canvas update first gives the title rect a real width before its lines are
            // measured.
            Canvas.ForceUpdateCanvases();
            SetTruncatedFilename(this.localizedFileName, 2);
        }

        public void SetFileContainer(IFileContainer container)
        {
            fileContainer = container;
            // The desktop takes its title colour from the wallpaper; all other containers use
            // black.
            if (fileContainer.ContainerType == DEFileContainerType.Desktop)
            {
                var metadata = ControlPanelController.Instance.GetCurrentDesktopWallpaperMetadata();
                whiteIconMode = metadata.hasWhiteDesktopIcons;
                iconTitle.color = (whiteIconMode) ? Color.white : Color.black;
            }
            else
            {
                whiteIconMode = false;
                iconTitle.color = Color.black;   
            }
        }

        public IFileContainer GetFileContainer()
        {
            return fileContainer;
        }

        public DEFileContainerType GetFileContainerType()
        {
            return fileContainer.ContainerType;
        }

        public void SelectFile()
        {
            if (!IsInteractable)
            {
                return;
            }
            
            isSelected = true;

            // The theme is fetched lazily when no theme event has arrived yet; the next line reads
            // its sprite.
            if (!currentTheme) currentTheme = DEThemeManager.Instance?.GetTheme();
            
            if (whiteIconMode)
            {
                // The selection sprite sits behind the title, so white text is switched to black
                // while selected.
                iconTitle.color = Color.black;
            }
            
            selectionImage.sprite = currentTheme.SelectedSprite;
            selectionImage.type = Image.Type.Tiled;
            selectionImage.enabled = true;
            fileContainer.FileSelectCallback(file);
            if (fileContainer.Window)
            {
                fileContainer.Window.FocusWindow();
            }

            // Override sorting at one above the container's order draws the selected icon, and its
            // three-line title, over neighbouring icons.
            if (TryGetComponent(out Canvas canvas))
            {
                canvas.overrideSorting = true;
                canvas.sortingOrder = fileContainer.GetSortingOrder()+1;
            }
            SetTruncatedFilename(localizedFileName, 3);
        }

        public void DeselectFile()
        {
            if (!IsInteractable)
            {
                return;
            }
            
            // isSelected is cleared before the image check, so the state is reset even when the
            // image is missing.
            isSelected = false;
            if (!selectionImage) return;
            
            if (whiteIconMode)
            {
                iconTitle.color = Color.white;
            }
            
            selectionImage.sprite = (isHovering) ? currentTheme.DragSprite : null;
            selectionImage.enabled = false;
            fileContainer.FileDeselectCallback();

            if (TryGetComponent(out Canvas canvas))
            {
                // Drops the raised sorting order set in SelectFile; the title returns to two
                // lines.
                canvas.overrideSorting = false;
            }

            SetTruncatedFilename(localizedFileName, 2);
        }

        public bool GetSelectedState()
        {
            return isSelected;
        }

        /// <summary>
        /// Dialog containers ignore state changes. Any running animation is cleaned up first, so at
        /// most one state coroutine and one material copy exist at a time. An undefined enum value
        /// throws.
        /// </summary>
        public void SetSelectableFileState(DESelectableFileState selectableFileState)
        {
            if (fileContainer.ContainerType == DEFileContainerType.Dialog)
            {
                return;
            }
            CleanupStateCoroutine();
            this.selectableFileState = selectableFileState;
            switch (this.selectableFileState)
            {
                case DESelectableFileState.Glitching:
                    selectableFileStateCoroutineRef = DECoroutineRunner.Run(GlitchFile());
                    break;
                case DESelectableFileState.Regenerating:
                    selectableFileStateCoroutineRef = DECoroutineRunner.Run(RegenerateFile());
                    break;
                case DESelectableFileState.Normal:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// The recently-added flag is cleared, and the file data written, before anything else. The
        /// container callback runs even for locked folders, but open actions do not. Actions run
        /// only when a FileActionsSO is set and its save-data condition holds.
        /// </summary>
        public async void OpenFile()
        {
            if (!IsInteractable)
            {
                return;
            }

            if (file.wasRecentlyAdded)
            {
                file.wasRecentlyAdded = false;
                if (recentlyAddedIcon)
                {
                    recentlyAddedIcon.gameObject.SetActive(false);
                }
                await FileIO.UpdateFileData(file);
            }
            
            // The bump animation plays for anything that is not a folder, and for locked folders;
            // an unlocked folder opens without it.
            if (file.data is not DEFolder || 
                ((DEFolder)file.data)?.state == FolderState.Locked)
            {
                PlayOpenAnimation();
            }
            
            fileContainer.FileOpenCallback(file, this);

            //if Locked dont perform actions
            if (file.data is DEFolder { state: FolderState.Locked })
            {
                return;
            }

            // The achievement fires only for this exact path, and only if it is not already
            // unlocked.
            if (file.GetFilepath() == "example/nextPuzzle.folder" &&
                !SteamAchievementService.Instance.IsAchievementUnlocked(SteamAchievementsConstants.ExampleFileOnDE))
            {
                SteamAchievementService.Instance.UnlockAchievement(SteamAchievementsConstants.ExampleFileOnDE);
            }

            if (!openActions)
            {
                return;
            }

            if (!SaveDataManager.Instance.GetSaveDataConditionalValue(openActions.SaveDataConditionalType))
            {
                return;
            }
            
            // Each action is started as its own coroutine and not awaited, so they run
            // concurrently and may finish after this method returns.
            foreach (var action in openActions.ActionContainer.actions)
            {
                DECoroutineRunner.Run(action.Execute());
            }

            if (openActions.IsOneTimeExecutable)
            {
                // For one-time actions the id is removed for this file path just after the actions
                // start, so the next open finds no actions to run.
                openActions.DeleteActionIdFromFile(file.GetFilepath());
            }
        }

        public DEFile GetSelectableFileDEFile()
        {
            return file;
        }

        public void ApplyTheme(DETheme deTheme)
        {
            currentTheme = deTheme;
        }

        public void ReceiveMessage(DEThemeEvent deEvent)
        {
            ApplyTheme(deEvent.DETheme);
        }

        private void SetOpenActions(FileActionsSO actions)
        {
            openActions = actions;
        }
        
        #region File name truncation methods
        /// <summary>
        /// Worked example with maxLines 2: "abcdefghij.txt" has stem "abcdefghij" and ending
        /// "hij.txt". The loop tries "abcdef...hij.txt", then "abcde...hij.txt", down to
        /// "abc...hij.txt", and stops at the first one that fits. If none fit, the shortest form is
        /// kept anyway. A stem of six characters or fewer is left whole even when it overflows.
        /// </summary>
        private void SetTruncatedFilename(string filename, int maxLines)
        {
            if (!iconTitle || string.IsNullOrEmpty(filename) || isRegenerating)
                return;

            // Force a layout update to make sure we have accurate dimensions
            if (iconTitle.rectTransform.rect.width <= 0)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(iconTitle.rectTransform);
            }

            // Set the full text first
            iconTitle.text = filename;

            // Force immediate mesh update to get accurate line count
            iconTitle.ForceMeshUpdate();

            // If within maxLines, no truncation needed
            if (iconTitle.textInfo.lineCount <= maxLines)
                return;

            // GetExtension keeps the leading dot and gives an empty string when there is none, so
            // dot-less names end with only their last three characters.
            string extension = Path.GetExtension(filename);
            string filenameWithoutExtension = Path.GetFileNameWithoutExtension(filename);
            
            if (filenameWithoutExtension.Length <= 6)
            {
                return;
            }
            
            string actualEnding = filenameWithoutExtension[^3..];
            string fileEnding = actualEnding + extension;

            // The loop starts at Length minus 4 so that every candidate removes at least one
            // character; it stops at 3 so three leading characters always remain.
            for (int i = filenameWithoutExtension.Length - 3 - 1; i >= 3; i -= 1)
            {
                iconTitle.text = filenameWithoutExtension[..i] + "..." + fileEnding;
                iconTitle.ForceMeshUpdate();
            
                if (iconTitle.textInfo.lineCount <= maxLines)
                    return;
            }
            
            //If more than maxLines
            iconTitle.text = filenameWithoutExtension[..3] + "..." + fileEnding;
        }
        #endregion

        private void ToggleHoverFile(bool isHover)
        {
            if (!IsInteractable)
            {
                return;
            }
            
            isHovering = isHover;
            // The selected sprite takes priority over the hover sprite; with neither state, the
            // image is cleared and disabled.
            selectionImage.sprite = (isSelected)
                ? currentTheme.SelectedSprite : (isHovering) 
                ? currentTheme.DragSprite : null;
            selectionImage.enabled = (isHovering || isSelected);

            // The Sliced type is used only for hover; a selected icon keeps the Tiled type set by
            // SelectFile.
            if (!isSelected) selectionImage.type = Image.Type.Sliced;
        }

        #region File State Animations
        
        /// <summary>
        /// Marks the icon non-interactable and blanks its title, then fades a material copy over
        /// the animation duration. After that it loads the localized name, destroys the copy and
        /// restores the title and interactivity. Glitched or corrupted files are handed straight on
        /// to GlitchFile, and the finish event is sent last.
        /// </summary>
        private IEnumerator RegenerateFile()
        {
            isRegenerating = true;
            IsInteractable = false;
            var originalSprite = iconImage.sprite;
            iconImage.sprite = null;
            iconTitle.text = "";

            float elapsed = 0f;

            iconImage.sprite = originalSprite;
            iconImage.material = new Material(regenerateMaterial);

            while (elapsed < selectableFileAnimationDuration)
            {
                // With a duration of 1, at elapsed 0.25 the value is 0.75. The loop exits once
                // elapsed reaches the duration, so the last value set can stay slightly above 0.
                float percentage = Mathf.Lerp(1f, 0f, elapsed / selectableFileAnimationDuration);
                iconImage.material.SetFloat(Percentage, percentage);
                elapsed += Time.deltaTime;
                yield return null;
            }

            string localizedName = null;
            // The async name lookup is wrapped as a coroutine, so the title is set only after the
            // name arrives.
            yield return DesktopExplorerUtils.ConstructLocalizedFileName(file)
                .ContinueWith(result => localizedName = result)
                .ToCoroutine();

            var regenerateMaterialInstance = iconImage.material;
            iconImage.material = null;
            Destroy(regenerateMaterialInstance);
            
            iconTitle.text = localizedName;
            IsInteractable = true;
            isRegenerating = false;
            selectableFileState = DESelectableFileState.Normal;

            if (file.iconState is DEIconState.Glitched or DEIconState.Corrupted)
            {
                selectableFileState = DESelectableFileState.Glitching;
                // The handle now points at the new glitch coroutine, so a later cleanup stops the
                // glitch rather than the regeneration that is ending.
                selectableFileStateCoroutineRef = DECoroutineRunner.Run(GlitchFile());
            }

            DEOSEvent.Sender.SendFinishRegeneratingFile(file.data);
        }

        /// <summary>
        /// With the default infinite duration, duration minus elapsed stays infinite and each wait
        /// is the full random time, so the loop runs until CleanupStateCoroutine stops it. With a
        /// duration of 1, the phases on 0.2, off 0.5 and on 0.25 give 0.95; the next wait is
        /// clamped to 0.05, but the full random time is added, so the loop ends.
        /// </summary>
        private IEnumerator GlitchFile(float duration = Mathf.Infinity)
        {
            iconImage.material = new Material(glitchMaterial);
            var instancedMaterial = iconImage.material;

            float elapsed = 0f;

            while (elapsed < duration)
            {
                instancedMaterial.SetFloat(OnProperty, 1f);
                float onTime = UnityEngine.Random.Range(GlitchMinOnDuration, GlitchMaxOnDuration);

                yield return new WaitForSeconds(Mathf.Min(onTime, duration - elapsed));
                elapsed += onTime;
                if (elapsed >= duration) break;

                instancedMaterial.SetFloat(OnProperty, 0f);
                float offTime = UnityEngine.Random.Range(GlitchMinOffDuration, GlitchMaxOffDuration);
                yield return new WaitForSeconds(Mathf.Min(offTime, duration - elapsed));
                elapsed += offTime;
            }

            // Reached only with a finite duration; an infinite run is cleaned up by
            // CleanupStateCoroutine instead.
            iconImage.material = null;
            Destroy(instancedMaterial);
            selectableFileState = DESelectableFileState.Normal;
        }
        
        public void ResetIconMaterial()
        {
            // Only a glitch is cancelled here; a regeneration is left to finish and restore
            // interactivity itself.
            if (selectableFileState is DESelectableFileState.Normal or DESelectableFileState.Regenerating)
                return;
            CleanupStateCoroutine();
        }
        private void StopStateCoroutine()
        {
            if (selectableFileStateCoroutineRef != null)
            {
                DECoroutineRunner.Stop(selectableFileStateCoroutineRef);
                selectableFileStateCoroutineRef = null;
            }
        }
        
        private void CleanupStateCoroutine()
        {
            StopStateCoroutine();

            // The material is destroyed only outside Normal. After an animation finishes by itself
            // the state is already Normal, so its copy is not destroyed twice.
            if (selectableFileState != DESelectableFileState.Normal)
            {
                var itemMaterialInstance = iconImage.material;
                iconImage.material = null;
                if (itemMaterialInstance)
                    Destroy(itemMaterialInstance);
            }
            // Restores interactivity when a regeneration is interrupted, which otherwise would
            // leave the icon unclickable.
            if (isRegenerating)
                IsInteractable = true;
            isRegenerating = false;
            selectableFileState = DESelectableFileState.Normal;
        }
        #endregion

        private void PlayOpenAnimation()
        {
            // Icon and title scale up together to the factor over 0.1 s, then back to 1 over
            // another 0.1 s, for 0.2 s in all.
            Sequence openSequence = DOTween.Sequence();

            openSequence.Append(iconImage.transform.DOScale(openAnimationScaleFactor, 0.1f));
            openSequence.Join(iconTitle.transform.DOScale(openAnimationScaleFactor, 0.1f));
            
            openSequence.Append(iconImage.transform.DOScale(1f, 0.1f));
            openSequence.Join(iconTitle.transform.DOScale(1f, 0.1f));
        }

        private void SetImage(Sprite image, bool isHidden)
        {
            iconImage.sprite = image;

            if (isHidden)
            {
                var color = iconImage.color;
                color.a = TransparencyValue;
                iconImage.color = color;
                return;
            }

            var newColor = iconImage.color;
            newColor.a = 1f;
            iconImage.color = newColor;
        }

        public void ReceiveMessage(DEOSEvent osEvent)
        {
            switch (osEvent.OSEventType)
            {
                case DEOSEventType.WallpaperChanged:
                    // Only desktop icons follow the wallpaper's title colour.
                    if (fileContainer.ContainerType != DEFileContainerType.Desktop)
                    {
                        break;
                    }
                    var metadata = ControlPanelController.Instance.GetCurrentDesktopWallpaperMetadata();
                    whiteIconMode = metadata.hasWhiteDesktopIcons;
                    iconTitle.color = (whiteIconMode) ? Color.white : Color.black;
                    break;
                case DEOSEventType.RecentlyAddedFile:
                    // Matches on exact file path string equality.
                    if (osEvent.Filepath == file.GetFilepath())
                    {
                        SetAsRecentlyAdded();
                    }
                    break;
                // Every other event type is ignored.
                case DEOSEventType.DoesNotRequireAction:
                case DEOSEventType.InvalidFilepath:
                case DEOSEventType.ItemAdded:
                case DEOSEventType.ItemRemoved:
                case DEOSEventType.StoryItemListUpdated:
                case DEOSEventType.DSSingleDataLoaded:
                case DEOSEventType.DSLoadFolder:
                case DEOSEventType.DSLoadAssignedFiles:
                case DEOSEventType.DSLoadMultipleFiles:
                case DEOSEventType.CorruptDataFilesFound:
                case DEOSEventType.NoViableActionForCorruptFileFound:
                case DEOSEventType.StartRegenerateFile:
                case DEOSEventType.FinishRegeneratingFile:
                case DEOSEventType.OpenSystemFile:
                case DEOSEventType.FileIconChanged:
                default:
                    break;
            }
        }
    }
}
