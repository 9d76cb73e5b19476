/*
 * Sets up a user's desktop. On start it subscribes to OS events, loads the desktop directory and
 * renders its icons through FileRenderer, then prepares the global audio snapshots and, for some
 * users, a glitching wallpaper. Every load goes through TriggerLoadDesktop, which cancels any load
 * still running before it starts another, so a FileSystemReload event that arrives mid-load
 * replaces the earlier load rather than racing it. LoadDesktop picks desktopID from save data and
 * may run the admin unlock actions before it renders icons. The wallpaper setup works on a
 * per-instance copy of a material, and OnDestroy destroys that copy.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Audio;
using Cysharp.Threading.Tasks;
using Event;
using Files;
using Models;
using OS.Daemon;
using Progress;
using Progress.Puzzles;
using SODefinitions.Puzzle;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using static Event.DEOSEventType;

namespace Program.FileExplorer
{
    // Handles Desktop Setup and Desktop Icon Calls
    public class DesktopBootstrapper : MonoBehaviour, IFileContainer, IDESubscriber<DEOSEvent>
    {
        // user desktops
        [Header("Desktop Glitch")]
        [SerializeField] private Image backgroundImage;
        [SerializeField] private DesktopGlitchProfileSO glitchProfile;
        [SerializeField] private Material gHalibutWallpaperMaterial;
        [SerializeField] private Material gMaximusWallpaperMaterial;
        [SerializeField] private Material gAdminWallpaperMaterial;
        /// <summary>
        /// Cached shader property IDs for the SetTexture calls in SetupDesktopGlitch, so no string
        /// lookup happens per call.
        /// </summary>
        private static readonly int MainTex = Shader.PropertyToID("_MainTex");
        private static readonly int Wallpaper3 = Shader.PropertyToID("_Wallpaper_3");
        private static readonly int Wallpaper2 = Shader.PropertyToID("_Wallpaper_2");
        [SerializeField] private Material safeModeWallpaperMaterial;
        
        [Header("Localization")]
        private const string MaterialMainTexPropertyName = "_MainTex";
        private const string WallpaperTwoMainTextPropertyName = "_Wallpaper_2";
        private const string WallpaperThreeMainTextPropertyName = "_Wallpaper_3";
        /// <summary>
        /// Added to this GameObject at runtime by either glitch setup method, not assigned in the
        /// inspector.
        /// </summary>
        private DesktopGlitchController glitchController;
        /// <summary>
        /// Owned copy of the chosen wallpaper material; this component destroys it in OnDestroy.
        /// </summary>
        private Material runtimeWallpaperMaterial;
        
        /// <summary>
        /// CheckForDesktopOverride reassigns this at the start of every load, so the serialized
        /// value is replaced before FileIO reads it.
        /// </summary>
        [SerializeField] private string desktopID;
        [SerializeField] private GameObject iconLayout;
        private DEDirectory desktopDirectory;
        private FileRenderer fileRenderer;
        
        [SerializeField]
        private ActionContainer ForceUnlockAdminActions;

        /// <summary>
        /// Cleared only when a load reaches the end of LoadDesktop; a cancelled load leaves it set,
        /// so a later load still sends the LogIn event.
        /// </summary>
        private bool isFirstTimeLoad;

        /// <summary>
        /// Source for the load in progress, or null when none is running. It is linked to the
        /// destroy token, so destroying the component also cancels it.
        /// </summary>
        private CancellationTokenSource loadCts;
        
        /// <summary>
        /// The desktop is not hosted in a window, so there is no controller to return.
        /// </summary>
        public Windows.WindowController Window => null;
        public DEFileContainerType ContainerType => DEFileContainerType.Desktop;
        public List<SelectableFile> SelectableFiles { get; set; }
        public List<DEFile> CurrentSelectedFiles { get; set; }
        
        private void Awake()
        {
            // Finds the object by name; if no object named FileRenderer exists, GetComponent is
            // called on null and Awake throws.
            fileRenderer = GameObject.Find("FileRenderer").GetComponent<FileRenderer>();
            isFirstTimeLoad = true;
        }

        /// <summary>
        /// Order matters: icons are loaded first, then audio is prepared, then the glitch setup
        /// waits for the post-processing controller before it touches the wallpaper.
        /// </summary>
        private async void Start()
        {
            DEOSObserver.Instance.AddSubscriber(this, true);
            await TriggerLoadDesktop();
            AudioController.Instance.PrepareGlobalSnapshots(true);
            AudioController.Instance.ToggleGlitchParameter(0);
            await SetupDesktopGlitch();
        }
        
        private void OnDestroy()
        {
            DEOSObserver.Instance.DeleteSubscriber(this);
            // Cancels and disposes a load that is still running before the component goes away.
            CancelOngoingLoad();
            if (runtimeWallpaperMaterial)
            {
                Destroy(runtimeWallpaperMaterial);
            }
        }
            
        public async void ReceiveMessage(DEOSEvent osEvent)
        {
            // Only a full file system reload re-renders the desktop; every other event type is
            // ignored.
            if (osEvent.OSEventType != FileSystemReload) return;
            await TriggerLoadDesktop();
        }
        private async UniTask TriggerLoadDesktop()
        {
            // Cancelling first means only the newest load goes on to populate the icon layout.
            CancelOngoingLoad();
            loadCts = CancellationTokenSource.CreateLinkedTokenSource(this.GetCancellationTokenOnDestroy());
            try
            {
                await LoadDesktop(loadCts.Token);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                // Cancellation means a newer load or destruction has replaced this one, so it is
                // ignored; any other exception is logged and not rethrown.
                Debug.LogException(e);
            }
        }
             
        private async UniTask SetupDesktopGlitch()
        {
            // Only GHalibut, GMaximus and GAdmin get a glitching wallpaper.
            if (!IsDesktopGlitchUser())
            {
                return;
            }
            // Polls until the VFX controller singleton exists; the wait is cancelled if this
            // object is destroyed first.
            await UniTask.WaitUntil(() => PostProcessingVFXController.Instance, cancellationToken: this.GetCancellationTokenOnDestroy());
            var wallpaperMaterial = GetWallpaperMaterialForCurrentUser();
            if (!wallpaperMaterial || !backgroundImage)
            {
                return;
            }
            // Copying keeps texture and glitch changes off the shared material asset.
            runtimeWallpaperMaterial = new Material(wallpaperMaterial);
            backgroundImage.material = runtimeWallpaperMaterial;
            // The same localized sprite fills different slots per user: for GHalibut and GAdmin it
            // goes into both _Wallpaper_2 and _Wallpaper_3, and for GMaximus it replaces _MainTex.
            var localizedSprite = await LocalizationUtils.LoadLocalizedSpriteAsync("wallpaper_sweaters");
            var currentUser = SaveDataManager.Instance.GetCurrentUser();
            switch (currentUser)
            {
                case DEUser.GHalibut:
                case DEUser.GAdmin:
                    backgroundImage.material.SetTexture(Wallpaper2, localizedSprite.texture);
                    backgroundImage.material.SetTexture(Wallpaper3, localizedSprite.texture);
                    break;
                case DEUser.GMaximus:
                    backgroundImage.material.SetTexture(MainTex, localizedSprite.texture);
                    break;
            }
            glitchController = gameObject.AddComponent<DesktopGlitchController>();
            glitchController.Configure(runtimeWallpaperMaterial, glitchProfile);
            // The saved glitch level is applied once, at setup.
            glitchController.ApplyGlitchLevel(Progress.SaveData.Tower.GuppyPersistenceRepository.Instance.GetDesktopGlitchLevel());
        }
        
        /// <summary>
        /// Safe-mode variant: it uses its own material, sets no localized texture, and applies a
        /// fixed level of 4 rather than the saved level.
        /// </summary>
        public async UniTask SetUpSafeModeGlitch()
        {
            if (SaveDataManager.Instance.GetCurrentUser() != DEUser.SafeMode)
            {
                return;
            }
            await UniTask.WaitUntil(() => PostProcessingVFXController.Instance, cancellationToken: this.GetCancellationTokenOnDestroy());
            var wallpaperMaterial = safeModeWallpaperMaterial;
            if (!wallpaperMaterial || !backgroundImage)
            {
                return;
            }
            runtimeWallpaperMaterial = new Material(wallpaperMaterial);
            backgroundImage.material = runtimeWallpaperMaterial;
            glitchController = gameObject.AddComponent<DesktopGlitchController>();
            glitchController.Configure(runtimeWallpaperMaterial, glitchProfile);
            glitchController.ApplyGlitchLevel(4);
        }

        private static bool IsDesktopGlitchUser()
        {
            var currentUser = SaveDataManager.Instance.GetCurrentUser();
            return currentUser == DEUser.GHalibut || currentUser == DEUser.GMaximus || currentUser == DEUser.GAdmin;
        }

        private Material GetWallpaperMaterialForCurrentUser()
        {
            var saveDataManager = SaveDataManager.Instance;
            var currentUser = saveDataManager.GetCurrentUser();
            return currentUser switch
            {
                DEUser.GHalibut => gHalibutWallpaperMaterial,
                DEUser.GMaximus => gMaximusWallpaperMaterial,
                DEUser.GAdmin => gAdminWallpaperMaterial,
                _ => null
            };
        }

        /// <summary>
        /// Sets the field back to null after disposing, so repeated calls do nothing.
        /// </summary>
        private void CancelOngoingLoad()
        {
            if (loadCts == null) return;
            loadCts.Cancel();
            loadCts.Dispose();
            loadCts = null;
        }
        private async UniTask LoadDesktop(CancellationToken ct)
        {
            // Determine which desktop to load
            CheckForDesktopOverride();
            CheckForceUnlockAdmin();
            // AttachExternalCancellation ends the await on cancel without stopping the preparation
            // itself, and the next check catches a cancel that lands just as it finishes, before
            // any icons are replaced.
            desktopDirectory = await FileIO.PrepareDirectoryForRender(desktopID).AttachExternalCancellation(ct);
            ct.ThrowIfCancellationRequested();
            SelectableFiles = fileRenderer.PopulateExplorerWithIcons(desktopDirectory, iconLayout, this);
            // The icons are already placed at this point; the loop only rechecks the token, so a
            // cancel here skips the LogIn event.
            foreach (var _ in SelectableFiles)
                ct.ThrowIfCancellationRequested();
            if (isFirstTimeLoad)
            {
                DEOSObserver.Instance.SendMessage(new DEOSEvent(LogIn, DEOSFileOperationType.Unknown));
                isFirstTimeLoad = false;
            }
        }

        private void CheckForDesktopOverride()
        {
            var currentUser = SaveDataManager.Instance.GetCurrentUser();
            var guppyPuzzleStarted = SaveDataManager.Instance.IsPuzzleStarted(DEPuzzleId.G_Prologue);
            var saveData = Progress.SaveData.Tower.GuppyPersistenceRepository.Instance;
            var seenFirstTimeCorruptedDesktop = saveData.GetHasSeenFirstTimeCorruptedDesktop();
            // The corrupted desktop is shown only to GMaximus once G_Prologue has started and
            // until the first-time flag is set; this method never sets that flag itself.
            if (currentUser == DEUser.GMaximus && guppyPuzzleStarted && !seenFirstTimeCorruptedDesktop)
            {
                desktopID = "corruptedGuppyDesktop";
                return;
            }
            desktopID = StringConstants.FileSysConstants.DesktopDirectory;
        }

        private void CheckForceUnlockAdmin()
        {
            var currentUser = SaveDataManager.Instance.GetCurrentUser();
            var haveReadGFinal = Progress.SaveData.NextRoomsPersistenceRepository.Instance.HasReadGuppyFinalEntry();
            var hasForceUnlockAdmin = Progress.SaveData.Tower.TowerPersistenceRepository.Instance.GetHasUnlockedAdminsProfilePassword();
            // Runs the serialized unlock actions for Maximus after the final entry has been read,
            // and repeats them on every load until the admin password flag is stored.
            if (currentUser == DEUser.Maximus && haveReadGFinal && !hasForceUnlockAdmin)
            {
                ForceUnlockAdminActions.RunActions();
            }
        }

        /// <summary>
        /// Selection changes need no handling on the desktop, so both callbacks return at once.
        /// </summary>
        public void FileSelectCallback(DEFile file)
        {
            return;
        }
        public void FileDeselectCallback()
        {
            return;
        }

        public async void FileOpenCallback(DEFile file, SelectableFile selectableFile)
        {
            // A locked folder opens its password prompt instead; any other file opens a window
            // built from its type's software type and its path.
            if (file.data is DEFolder { state: FolderState.Locked } deFolder)
            {
                deFolder.OpenPasswordLockedFolder(selectableFile);
                return;
            }
         
            await file.data.OpenFileAction(new Windows.WindowRecipe(file.type.GetSoftwareType(), file.GetFilepath()));
        }
     
        public int GetSortingOrder()
        {
            return 0;
        }
    }
}
