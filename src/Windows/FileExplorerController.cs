/*
 * Shows one directory of the simulated file system as icons inside a window, and keeps the
 * window's menus, toolbar, status bar and navigation history in step with it.
 * LoadFileExplorerDirectory is the central path. It cancels any earlier load and waits for the
 * single load slot. It then fetches and renders the directory, syncs the menu toggles and window
 * title, releases the slot, runs the directory's open actions and updates the Up button. Menu and
 * toolbar actions either change settings on CurrentDirectory and persist them through
 * WriteChangeToDirectory, or hand off to DesktopExplorerUtils, the context menu controller or the
 * NavigationController. OS reload events that concern the shown directory trigger a fresh load;
 * the subscription is dropped while minimized and on destroy. CurrentSelectedFiles is rebuilt by
 * the selection callbacks and decides which menu and toolbar actions are enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Desktop;
using Event;
using Files;
using Models;
using OS;
using Program;
using Program.FileExplorer;
using Progress;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Windows
{
    /// <summary>
    /// Acts as the container that FileRenderer fills with icons, as the toolbar and navigation
    /// target for its window, and as a subscriber to OS events.
    /// </summary>
    public class FileExplorerController : SoftwareController, IFileContainer, IToolbarContainer, INavigationWindow, IDESubscriber<DEOSEvent>
    {
        #region Unity methods
        /// <summary>
        /// Needs an active GameObject named FileRenderer in the scene, since GameObject.Find only
        /// returns active objects and its result is used directly.
        /// </summary>
        private void Awake()
        {
            TryGetComponent(out WindowController);
            fileRenderer = GameObject.Find("FileRenderer").GetComponent<FileRenderer>();
        }

        /// <summary>
        /// Cancels an in-flight directory load before disposing its token source, and unsubscribes
        /// so the observer stops delivering events to a destroyed component.
        /// </summary>
        private void OnDestroy()
        {
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
        
            DEOSObserver.Instance.DeleteSubscriber(this);
        }

        /// <summary>
        /// The selection list is created before awaiting the menus because ResetFileSelection
        /// clears it, and the menu entries it disables only exist once AreMenusReady completes.
        /// </summary>
        private async void Start()
        {
            DEOSObserver.Instance.AddSubscriber(this);
            _contextMenuController = DEInput.InputController.Instance.GetContextMenuController();
            
            CurrentSelectedFiles = new List<DEFile>();
            await WindowController.AreMenusReady;
            ResetFileSelection();
            
            // In safe mode the Documents shortcut and the new-window entry are switched off after
            // the selection reset.
            if (SaveDataManager.Instance.GetCurrentUser() == DEUser.SafeMode)
            {
                SetGoToDocumentButtonState(false);
                SetNewWindowButtonState(false);
            }
        }
        #endregion
        
        #region Software interface methods
        /// <summary>
        /// While minimized no OS events arrive; DidMaximize reloads the directory to pick up
        /// changes missed in the meantime.
        /// </summary>
        public override void DidMinimize()
        {
            base.DidMinimize();
            
            DEOSObserver.Instance.DeleteSubscriber(this);
        }

        public override void DidMaximize()
        {
            // The reload is not awaited, so resubscribing and the base maximize run while the
            // directory is still loading.
            LoadFileExplorerDirectory(CurrentDirectory.id);
            DEOSObserver.Instance.AddSubscriber(this);
            
            base.DidMaximize();
        }
        #endregion
        
        #region IDESubscriber implementation
        /// <summary>
        /// Only ProgramInstalled and FileSystemReload are handled; every other event type falls
        /// through the switch and is ignored.
        /// </summary>
        public void ReceiveMessage(DEOSEvent osEvent)
        {
            switch (osEvent.OSEventType)
            {
                case DEOSEventType.ProgramInstalled: 
                case DEOSEventType.FileSystemReload:
                    // Events are dropped when no directory has loaded yet, or when a load holds
                    // the semaphore (CurrentCount 0), so a reload arriving mid-load is skipped
                    // rather than queued.
                    if (CurrentDirectory == null || _semaphoreSlim.CurrentCount == 0)
                    {
                        return;
                    }
                    
                    var data = osEvent.FileData;
                    // With file data attached, the event matters only if that file is the shown
                    // directory itself (filename equals the directory id) or sits directly in it;
                    // events without file data always reload. For example, while showing X, a file
                    // whose parentDirectoryID is X passes, but a file in a subfolder of X returns
                    // early.
                    if (data is { file: var file } && file.data != null)
                    {
                        if (CurrentDirectory.id != osEvent.FileData.file.filename && 
                            CurrentDirectory.id != osEvent.FileData.file.parentDirectoryID)
                        {
                            return;
                        }

                        if (osEvent.FileOperationType == DEOSFileOperationType.FileRegenerated)
                        {
                            // The regenerated file's path is kept so the next render can put its
                            // icon into the Regenerating state.
                            _regeneratingFileName = osEvent.FileData.file.GetFilepath();
                        }
                    }
                    // The operation type is stored alongside the path because the post-render
                    // check requires both.
                    _lastOSFileOperation = osEvent.FileOperationType;
                    // The reload is fired without awaiting; ReceiveMessage returns immediately.
                    LoadFileExplorerDirectory(CurrentDirectory.id);
                    break;
            }
        }
        #endregion

        #region Directory update methods

        /// <summary>
        /// Every call supersedes the previous one by cancelling its token, while the one-slot
        /// semaphore keeps two renders from running at once.
        /// </summary>
        public async Task LoadFileExplorerDirectory(string directoryID)
        {
            // Unity null check on the serialized layout; without it there is nowhere to place
            // icons, so the load is skipped before the cursor or token change.
            if (!iconLayout)
            {
                Debug.LogWarning("Updating a FileExplorer instance with a null layout");
                return;
            }

            // The loading cursor is set before any await and reset to Default in the finally
            // block.
            DEInput.InputController.Instance.SetVirtualCursorImage(DECursor.Loading);
            
            // If this call's token is later cancelled while it still waits in WaitAsync, the
            // exception is thrown before the try block. Its finally therefore never releases a
            // slot that was not taken, and the exception goes to the caller.
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = new CancellationTokenSource();
            var ct = _cancellationTokenSource.Token;
            
            await _semaphoreSlim.WaitAsync(ct);
            try
            {
                // Catches a cancellation that arrived just as the slot was granted; the handler
                // below swallows it and the finally still releases the slot.
                ct.ThrowIfCancellationRequested();
                
                // CurrentDirectory is replaced here, before rendering, so everything after this
                // point, including the finally block, works on the new directory.
                CurrentDirectory = await FileIO.PrepareDirectoryForRender(directoryID);
                var directoryFilepath = CurrentDirectory.GetFilepath();

                // If the directory's own DEFile is missing, the null case throws into the catch.
                // Any other failure lands there too, and the software file is then configured from
                // the parent id, id and folder type alone.
                try
                {
                    var directoryDEFile = await CurrentDirectory.GetDirectoryFile();
                    if (directoryDEFile is { } validDEFile)
                    {
                        ConfigureSoftwareFile(validDEFile);
                    }
                    else
                    {
                        throw new Exception($"Error getting directory DEFile for {CurrentDirectory}");
                    }
                }
                catch
                {
                    ConfigureSoftwareFile(CurrentDirectory.parentDirectoryID, CurrentDirectory.id, DEFileType.folder);
                }
                
                // The submenu toggles set below only exist once the window menus are built.
                await WindowController.AreMenusReady;
                
                WindowController.SetSubmenuActionToggle("FE_HiddenFiles", CurrentDirectory.showingHiddenFiles);
                
                //Setup sorting order
                var newFileSortType = CurrentDirectory.fileSortType;
                // All four sort toggles are cleared first, then only the active one is set, so
                // Default leaves every toggle off. An unknown value throws, skipping the render,
                // and the finally still runs.
                ResetAllSortSubmenuActions();
                switch (newFileSortType)
                {
                    case FileSortType.Name:
                        WindowController.SetSubmenuActionToggle("FE_sortName", true);
                        break;
                    case FileSortType.Type:
                        WindowController.SetSubmenuActionToggle("FE_sortType", true);
                        break;
                    case FileSortType.Size:
                        WindowController.SetSubmenuActionToggle("FE_sortSize", true);
                        break;
                    case FileSortType.Date:
                        WindowController.SetSubmenuActionToggle("FE_sortDate", true);
                        break;
                    case FileSortType.Default:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // The list is sorted in place only for the renderer, then replaced with the copy
                // taken before sorting. The stored order of fileList therefore never changes, and
                // sorting stays a view setting saved as fileSortType.
                var sortComparer = DesktopExplorerUtils.GetFileComparer(newFileSortType);
                var currentFileList = CurrentDirectory.fileList.ToList();
                if (sortComparer is not DefaultSortComparer)
                {
                    CurrentDirectory.fileList.Sort(sortComparer);
                }
                SelectableFiles = fileRenderer.PopulateExplorerWithIcons(CurrentDirectory, iconLayout, this);
                CurrentDirectory.fileList = currentFileList;

                //Updating a regenerating file, due to this being open
                foreach (var selectableFile in SelectableFiles.Where(file => file.GetSelectableFileDEFile().GetFilepath() == _regeneratingFileName &&
                                                  _lastOSFileOperation == DEOSFileOperationType.FileRegenerated))
                {
                    // Only icons whose path matches the remembered one, and only after a
                    // FileRegenerated operation, are marked. Where evaluates lazily, so clearing
                    // the name here makes later icons compare against the empty name instead.
                    selectableFile.SetSelectableFileState(DESelectableFileState.Regenerating);
                    _regeneratingFileName = "";
                }

                // Directories without a localization key show their stored title; the others show
                // the localized folder name.
                var directoryTitle = CurrentDirectory.folderLocKey.IsNullOrWhitespace() ? CurrentDirectory.title :
                    await LocalizationUtils.GetLocalizedFileNamesString(CurrentDirectory.folderLocKey);
        
                // The status bar counts the icons the renderer produced, not the entries in
                // fileList.
                await SetWindowInfo(SelectableFiles.Count, directoryTitle, directoryFilepath);

                DEFileExplorerEvent.Sender.SendFileExplorerLoadedEvent(this, directoryFilepath);
                DETrackTriggerEvent.Sender.SendTrackTriggerEvent();
            }
            catch (OperationCanceledException)
            {
                // Cancellation is expected when a newer load supersedes this one, so it is only
                // logged.
                Console.WriteLine("Operation was cancelled");
            }
            finally 
            {
                // The slot is released before the open actions, so a new load may start while they
                // run. After a cancellation CurrentDirectory may still hold the previous
                // directory, and the steps below then apply to that one.
                _semaphoreSlim.Release();
                await ExecuteDirectoryOpenActions();

                // Up is disabled when the directory forbids navigation or when its parent is the
                // root. For example, a directory whose parentDirectoryID equals RootDirectory gets
                // a disabled Up button, so the root is never reached this way.
                var shouldEnableNavButtons = !CurrentDirectory.disableNavigation && 
                                             CurrentDirectory.parentDirectoryID != StringConstants.FileSysConstants.RootDirectory;
                navigationController.SetUpButtonState(shouldEnableNavButtons);
                    
                DEInput.InputController.Instance.SetVirtualCursorImage(DECursor.Default);
                WindowController.FinalizeFirstTimeSpawning();
            }
        }

        /// <summary>
        /// Clears the back and forward history and loads without awaiting; unlike
        /// NavigateToDirectory, no origin is recorded.
        /// </summary>
        public void RedirectToDirectory(string directoryID)
        {
            navigationController.ClearNavigationStack();
            LoadFileExplorerDirectory(directoryID);
        }
        
        /// <summary>
        /// Uses Unity's object check on openActions, and re-reads the save-data conditional at open
        /// time, so actions stop running once their condition no longer holds.
        /// </summary>
        private async UniTask ExecuteDirectoryOpenActions()
        {
            if (!CurrentDirectory.openActions) return;

            //Ensure save conditional is still met
            var conditionalType = CurrentDirectory.openActions.SaveDataConditionalType;
            if (!SaveDataManager.Instance.GetSaveDataConditionalValue(conditionalType)) return;

            // Each action starts as a coroutine and is not awaited, so a one-time deletion below
            // can finish before the actions do.
            foreach (var action in CurrentDirectory.openActions.ActionContainer.actions)
            {
                DECoroutineRunner.Run(action.Execute());
            }

            if (CurrentDirectory.openActions.IsOneTimeExecutable)
            {
                await CurrentDirectory.openActions.DeleteActionIdFromDirectory(CurrentDirectory.id);
            }
        }

        /// <summary>
        /// Loads first and then records directoryFrom in the history, so Back returns there. The
        /// disableNavigation override comes after DidNavigateFrom so it has the final say on the
        /// button state.
        /// </summary>
        private async UniTask NavigateToDirectory(string filePathName, string directoryFrom)
        {
            await LoadFileExplorerDirectory(filePathName);
            
            navigationController.DidNavigateFrom(directoryFrom);
            
            if (CurrentDirectory.disableNavigation)
            {
                navigationController.OverrideNavigationButtonState(false);
            }
        }

        /// <summary>
        /// Persists CurrentDirectory with the given operation type; failures are logged, not
        /// rethrown, and this method does not re-render the view.
        /// </summary>
        private async UniTask WriteChangeToDirectory(DEOSFileOperationType fileOperationType)
        {
            try
            {
                DEInput.InputController.Instance.SetVirtualCursorImage(DECursor.Loading);
                await FileIO.WriteOnDirectoryAsync(CurrentDirectory, operationType: fileOperationType);
            }
            catch (Exception e)
            {
                Debug.LogError("Something went wrong while writing to directory: " + e.Message + " - " + e.StackTrace);
            }
            finally
            {
                DEInput.InputController.Instance.SetVirtualCursorImage(DECursor.Default);
            }
        }
        #endregion

        #region State and window configuration
        /// <summary>
        /// Localized with the item count passed as its single placeholder argument.
        /// </summary>
        private const string ItemCountLocKey = "OS_FileExplorer_ItemCount";
        
        [SerializeField] private NavigationController navigationController;
        [SerializeField] private GameObject iconLayout;
        [SerializeField] private TMP_Text statusBarItemCounter;
        [SerializeField] private ScrollRect scrollRect;
        
        /// <summary>
        /// Flipped by ViewToolbarAction and mirrored into the FE_Toolbar toggle once the toolbar is
        /// set up.
        /// </summary>
        public bool IsToolbarVisible { get; set; } = true;

        /// <summary>
        /// Null until the first load completes; ReceiveMessage checks for that, but most other
        /// members dereference it directly.
        /// </summary>
        private DEDirectory CurrentDirectory { get; set; }
        /// <summary>
        /// A single slot serializes loads, and ReceiveMessage reads CurrentCount to detect a load
        /// in progress.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);
        
        private CancellationTokenSource _cancellationTokenSource;
        private FileRenderer fileRenderer;
        private ContextMenuController _contextMenuController;
        /// <summary>
        /// Set by ReceiveMessage and cleared once the matching icon is marked; an empty value
        /// matches no ordinary path.
        /// </summary>
        private string _regeneratingFileName = "";
        private DEOSFileOperationType _lastOSFileOperation;

        /// <summary>
        /// Opens the default directory, then always localizes its folderLocKey for the window
        /// title, with no fallback to title as in LoadFileExplorerDirectory.
        /// </summary>
        public override async void ConfigureDefaultState()
        {
            await LoadFileExplorerDirectory(StringConstants.FileSysConstants.DefaultDirectory);
            var documentsName = await LocalizationUtils.GetLocalizedFileNamesString(CurrentDirectory.folderLocKey);
            WindowController.SetupAndFocusWindow(documentsName, DESoftwareType.FileExplorer, CurrentDirectory.GetFilepath());
        }

        /// <summary>
        /// Updates both the item counter and the window's name and path after each render.
        /// </summary>
        private async UniTask SetWindowInfo(int itemCount, string windowName, string filepath)
        {
            statusBarItemCounter.text = await LocalizationUtils.GetLocalizedOSString(ItemCountLocKey, new List<object>
                { itemCount });
            WindowController.UpdateWindowData(windowName, filepath);
        }

        /// <summary>
        /// Spawns another explorer window with an empty path, as an OS-driven spawn.
        /// </summary>
        public async void FileNewWindowAction()
        {
            await WindowSpawnerController.SpawnWindow(new WindowRecipe(DESoftwareType.FileExplorer,
                "", WindowSpawningType.OSDriven));
        }

        public void FilePropertiesAction()
        {
            DesktopExplorerUtils.OpenPropertiesForSelectedFile();
        }

        public void EditDeleteFileAction()
        {
            _contextMenuController.DidClickOnDelete();
        }

        public void EditRenameFileAction()
        {
            DesktopExplorerUtils.RenameSelectedFile();
        }

        /// <summary>
        /// Selection goes through the input controller, which owns the selected state of every
        /// icon.
        /// </summary>
        public void EditSelectAllAction()
        {
            DEInput.InputController.Instance.SetSelectedFiles(SelectableFiles);
        }

        public void EditInvertSelectionAction()
        {
            // Passes the complement of the current selection: icons whose selected state is false
            // at this moment.
            var notSelectedFiles = SelectableFiles.Where(x => !x.GetSelectedState()).ToList();
            DEInput.InputController.Instance.SetSelectedFiles(notSelectedFiles);
        }

        public void ViewToolbarAction()
        {
            IsToolbarVisible = !IsToolbarVisible;
            WindowController.SetToolbarVisible(IsToolbarVisible);
            WindowController.SetSubmenuActionToggle("FE_Toolbar", IsToolbarVisible);   
        }

        
        /// <summary>
        /// Each sort action flips the sort setting and saves it; the saved directory does not
        /// re-render here.
        /// </summary>
        public async void ViewSortByNameAction()
        {
            ToggleSort(FileSortType.Name);
            await WriteChangeToDirectory(DEOSFileOperationType.FilesSorted);
        }

        public async void ViewSortByTypeAction()
        {
            ToggleSort(FileSortType.Type);
            await WriteChangeToDirectory(DEOSFileOperationType.FilesSorted);
        }

        public async void ViewSortBySizeAction()
        {
            ToggleSort(FileSortType.Size);
            await WriteChangeToDirectory(DEOSFileOperationType.FilesSorted);
        }

        public async void ViewSortByCreatedDateAction()
        {
            ToggleSort(FileSortType.Date);
            await WriteChangeToDirectory(DEOSFileOperationType.FilesSorted);
        }

        /// <summary>
        /// Flips the hidden-files flag on the loaded directory and saves it with FilesToggleHidden.
        /// </summary>
        public async void ViewHiddenFilesAction()
        {
            CurrentDirectory.showingHiddenFiles = !CurrentDirectory.showingHiddenFiles;
            await WriteChangeToDirectory(DEOSFileOperationType.FilesToggleHidden);
        }

        /// <summary>
        /// Choosing the active sort again returns to Default. For example, Name then Name gives
        /// Default, while Name then Size gives Size.
        /// </summary>
        private void ToggleSort(FileSortType sortType)
        {
            CurrentDirectory.fileSortType = CurrentDirectory.fileSortType == sortType
                ? FileSortType.Default
                : sortType;
        }

        public void GoBackAction()
        {
            navigationController.DidPressBackNavigationButton();
        }

        public void GoForwardAction()
        {
            navigationController.DidPressForwardNavigationButton();
        }

        public void GoUpAction()
        {
            navigationController.DidPressUpNavigationButton();
        }

        /// <summary>
        /// Not awaited; the current directory id is recorded as the Back destination.
        /// </summary>
        public void GoToDocumentsAction()
        {
            NavigateToDirectory(StringConstants.FileSysConstants.DefaultDirectory, CurrentDirectory.id);
        }
        
        public void SetGoToDocumentButtonState(bool isEnabled)
        {
            WindowController.SetSubmenuActionState("FE_ToDocuments", isEnabled);
        }

        public void SetNewWindowButtonState(bool isEnabled)
        {
            WindowController.SetSubmenuActionState("FE_NewWindow", isEnabled);
        }

        public void SetUpButtonState(bool isEnabled)
        {
            navigationController.SetUpButtonState(isEnabled);
        }

        /// <summary>
        /// Called before setting the active sort toggle, so exactly one or none ends up checked.
        /// </summary>
        private void ResetAllSortSubmenuActions()
        {
            WindowController.SetSubmenuActionToggle("FE_sortName", false);
            WindowController.SetSubmenuActionToggle("FE_sortType",false);
            WindowController.SetSubmenuActionToggle("FE_sortSize", false);
            WindowController.SetSubmenuActionToggle("FE_sortDate", false);
        }
        #endregion

        #region IFileContainer interface methods
        public WindowController Window => WindowController;
        public DEFileContainerType ContainerType => DEFileContainerType.Explorer;
        public List<SelectableFile> SelectableFiles { get; set; }
        public List<DEFile> CurrentSelectedFiles { get; set; }
        
        /// <summary>
        /// Runs once per newly selected file, so state is recomputed from the whole list. Rename,
        /// Duplicate and the Properties toolbar button need exactly one file, and the first two
        /// also need it not to be system software. Delete is off if any selected file is system
        /// software. For example, two ordinary files leave Rename off and Delete on.
        /// </summary>
        public void FileSelectCallback(DEFile deFile)
        {
            CurrentSelectedFiles.Add(deFile);
            WindowController.SetSubmenuActionState("FE_Properties", true);
            WindowController.SetSubmenuActionState("FE_DeleteFile", true);
            WindowController.SetSubmenuActionState("FE_RenameFile", CurrentSelectedFiles.Count == 1);
            
            WindowController.SetToolbarActionState(ToolbarActionType.Rename, CurrentSelectedFiles.Count == 1 &&
                                                                             !CurrentSelectedFiles[0].IsSystemSoftware());
            WindowController.SetToolbarActionState(ToolbarActionType.Duplicate, CurrentSelectedFiles.Count == 1 &&
                                                                                 !CurrentSelectedFiles[0].IsSystemSoftware());
            // Enabled to compress a compatible selection that is not already a single flattened
            // file, or to extract one that is; this mirrors the two branches of
            // DidClickFileFlattenerToolbarButtn.
            WindowController.SetToolbarActionState(ToolbarActionType.FileFlattener,
                DesktopExplorerUtils.SelectionIsFlattenerCompatible(DEFileContainerType.Explorer) && !DesktopExplorerUtils.SelectionIsSingleFlattenedFile() ||
                DesktopExplorerUtils.SelectionIsSingleFlattenedFile());
            WindowController.SetToolbarActionState(ToolbarActionType.Properties, CurrentSelectedFiles.Count == 1);
            WindowController.SetToolbarActionState(ToolbarActionType.RestoreOriginal, CurrentSelectedFiles.Count == 1 &&
                                                              DesktopExplorerUtils.SelectionIsRestorable());
            WindowController.SetToolbarActionState(ToolbarActionType.Delete, !CurrentSelectedFiles.Any(file => file.IsSystemSoftware()));
        }

        public void FileDeselectCallback()
        {
            ResetFileSelection();
        }

        /// <summary>
        /// Empties the list and disables every selection-dependent menu entry and toolbar button,
        /// so nothing stays enabled after a deselect.
        /// </summary>
        private void ResetFileSelection()
        {
            CurrentSelectedFiles.Clear();
            WindowController.SetSubmenuActionState("FE_Properties", false);
            WindowController.SetSubmenuActionState("FE_DeleteFile", false);
            WindowController.SetSubmenuActionState("FE_RenameFile", false);
            
            WindowController.SetToolbarActionState(ToolbarActionType.Rename, false);
            WindowController.SetToolbarActionState(ToolbarActionType.Duplicate, false);
            WindowController.SetToolbarActionState(ToolbarActionType.FileFlattener, false);
            WindowController.SetToolbarActionState(ToolbarActionType.Properties, false);
            WindowController.SetToolbarActionState(ToolbarActionType.RestoreOriginal, false);
            WindowController.SetToolbarActionState(ToolbarActionType.Delete, false);
        }
        
        /// <summary>
        /// Scrolls vertically by the smallest amount that brings the icon fully into view, and
        /// returns quietly when the icon, scroll rect, viewport, content or RectTransform is
        /// missing.
        /// </summary>
        public void ScrollToFile(SelectableFile selectableFile)
        {
            if (!selectableFile)
            {
                return;
            }

            if (!scrollRect)
            {
                Debug.LogWarning("ScrollToFile: No ScrollRect found in icon layout hierarchy.");
                return;
            }

            var viewport = scrollRect.viewport;
            var content = scrollRect.content;

            if (!viewport || !content)
            {
                return;
            }

            var fileRect = selectableFile.GetComponent<RectTransform>();
            if (!fileRect)
            {
                return;
            }

            // Force canvas to update layout
            Canvas.ForceUpdateCanvases();

            // Get world corners for accurate positioning
            var fileCorners = new Vector3[4];
            // Layout is forced first so the corners below reflect the current layout rather than
            // the last rendered frame.
            fileRect.GetWorldCorners(fileCorners);

            var viewportCorners = new Vector3[4];
            viewport.GetWorldCorners(viewportCorners);

            // In world corners: [0]=bottom-left, [1]=top-left, [2]=top-right, [3]=bottom-right
            var viewportTop = viewportCorners[1].y;    // top-left corner in world space
            var viewportBottom = viewportCorners[0].y; // bottom-left corner in world space
            var fileTop = fileCorners[1].y;             // top-left corner
            var fileBottom = fileCorners[0].y;          // bottom-left corner

            // Calculate the scrollable range
            var contentHeight = content.rect.height;
            var viewportHeight = viewport.rect.height;
            // Content no taller than the viewport cannot scroll, and this also keeps the division
            // below away from zero.
            var scrollableRange = contentHeight - viewportHeight;

            // If no scrollable range, nothing to do
            if (scrollableRange <= 0)
            {
                return;
            }

            // Check if file is already fully visible
            var isFullyVisible = fileBottom >= viewportBottom && fileTop <= viewportTop;
            if (isFullyVisible)
            {
                return;
            }

            // Calculate how much we need to move
            float pixelOffset = 0f;

            // The offset is positive when the icon sticks out above the viewport and negative
            // below. For example, fileTop 20 above viewportTop with a range of 400 gives +20/400 =
            // 0.05, moving toward the top.
            if (fileTop > viewportTop)
            {
                pixelOffset = fileTop - viewportTop;
            }
            else if (fileBottom < viewportBottom)
            {
                pixelOffset = fileBottom - viewportBottom;
            }

            // verticalNormalizedPosition: 1 = fully scrolled to top, 0 = fully scrolled to bottom
            var normalizedOffset = pixelOffset / scrollableRange;
            // Clamp01 keeps the result within the valid 0 to 1 range even for icons near either
            // end.
            var newNormalizedPosition = Mathf.Clamp01(scrollRect.verticalNormalizedPosition + normalizedOffset);

            scrollRect.verticalNormalizedPosition = newNormalizedPosition;
        }

        /// <summary>
        /// Folders navigate within this window, or prompt for a password when locked, and a
        /// FileOpened event is sent either way. Other files open through their own data in a new
        /// OS-driven window.
        /// </summary>
        public async void FileOpenCallback(DEFile file, SelectableFile selectableFile)
        {
            if (file.data is DEFolder folder)
            {
                if (folder.state == FolderState.Locked)
                {
                    folder.OpenPasswordLockedFolder(selectableFile);
                }
                else
                {
                    await NavigateToDirectory(file.filename, CurrentDirectory.id);
                }
                
                DEOSEvent.Sender.SendFileOpenedEvent(file.data);
            }
            else
            {
                var dependentSoftwareType = DEWindowManager.Instance.IsCurrentWindowDependant(WindowController);
                var window = await file.data.OpenFileAction(new WindowRecipe(file.type.GetSoftwareType(), file.GetFilepath(),
                    WindowSpawningType.OSDriven, dependantSoftware: dependentSoftwareType));
                // When this window is itself a dependant window, the spawned window is registered
                // as its dependant too.
                if (dependentSoftwareType != DESoftwareType.Unknown)
                {
                    WindowController.AddDependantWindow(window);
                }
            }
        }

        public int GetSortingOrder()
        {
            return WindowController.GetWindowOrderInLayer();
        }

        #endregion
        
        #region Navigation
        /// <summary>
        /// Falls back to fetching WindowController here in case this callback runs before Awake has
        /// set it, then initializes navigation once the menus exist.
        /// </summary>
        public async void DidFinishToolbarSetup()
        {
            if (!WindowController)
            {
                TryGetComponent(out WindowController);
            }
            await WindowController.AreMenusReady;
            navigationController.InitializeNavigation(this);
            WindowController.SetSubmenuActionToggle("FE_Toolbar",  IsToolbarVisible);
        }

        /// <summary>
        /// The peeked destination is checked before the history moves; a missing directory leaves
        /// the history unchanged and only raises a warning.
        /// </summary>
        public async UniTask BackButtonClick(string peekDestination)
        {
            if (await ValidateNavigationIntegrity(peekDestination))
            {
                navigationController.PerformBackNavigation();
            }
        }

        public async UniTask ForwardButtonClick(string peekDestination)
        {
            if (await ValidateNavigationIntegrity(peekDestination))
            {
                navigationController.PerformForwardNavigation();
            }
        }

        /// <summary>
        /// Called after the history has moved; the FileOpened event carries null data when the
        /// directory file is missing.
        /// </summary>
        public async UniTask DidNavigate(string destination)
        {
            await LoadFileExplorerDirectory(destination);

            if (CurrentDirectory.disableNavigation)
            {
                navigationController.OverrideNavigationButtonState(false);
            }
            var currentDirFile = await CurrentDirectory.GetDirectoryFile();

            DEOSEvent.Sender.SendFileOpenedEvent(currentDirFile?.data);
        }

        /// <summary>
        /// The parent id and source id are captured before loading, because
        /// LoadFileExplorerDirectory replaces CurrentDirectory.
        /// </summary>
        public async UniTask UpButtonClick()
        {
            var parentDirectory = CurrentDirectory.parentDirectoryID;
            if (!await ValidateNavigationIntegrity(parentDirectory))
            {
                return;
            }
            
            var navigationSource = CurrentDirectory.id;
            
            // Update window location name and navigate
            await LoadFileExplorerDirectory(parentDirectory);
            navigationController.PerformUpNavigation(navigationSource);

            // No FileOpened event is sent when the root itself is shown.
            if (CurrentDirectory.id != StringConstants.FileSysConstants.RootDirectory)
            {
                var currentFile = await CurrentDirectory.GetDirectoryFile();
                DEOSEvent.Sender.SendFileOpenedEvent(currentFile?.data);
            }
        }

        /// <summary>
        /// Unknown navigation types leave every menu entry unchanged.
        /// </summary>
        public void ToggleNavigationMenuState(NavigationType navType, bool isEnabled)
        {
            switch (navType)
            {
                case NavigationType.Forward:
                    WindowController.SetSubmenuActionState("FE_Forward", isEnabled);
                    break;
                case NavigationType.Back:
                    WindowController.SetSubmenuActionState("FE_Back",isEnabled);
                    break;
                case NavigationType.Up:
                    WindowController.SetSubmenuActionState("FE_Up", isEnabled);
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Sends a warning with the missing path as its placeholder argument and returns false, so
        /// callers skip the navigation.
        /// </summary>
        private static async UniTask<bool> ValidateNavigationIntegrity(string expectedNavigationFilename)
        {
            var navigateSuccess = await FileIO.DirectoryExists(expectedNavigationFilename);
            if (!navigateSuccess)
            {
                DENotificationEvent.Sender.SendWarningWithDescriptionPlaceholderArgs("FileSystemExceptionTitle", 
                    "NavigationExceptionAlertBody", new object[]{ expectedNavigationFilename });
            }

            return navigateSuccess;
        }
        #endregion

        #region Toolbar Callback

        public void DidClickRenameToolbarButton()
        {
            DesktopExplorerUtils.RenameSelectedFile();
        }

        /// <summary>
        /// Only the first selected file is duplicated, matching the toolbar rule that enables
        /// Duplicate for a single selection.
        /// </summary>
        public void DidClickOnDuplicateToolbarButton()
        {
            var selectedFiles = DesktopExplorerUtils.GetCurrentlySelectedFiles();
            if (selectedFiles.Count == 0)
            {
                return;
            }
            
            var selectedFile = selectedFiles.First().GetSelectableFileDEFile();
            selectedFile.data.DuplicateAction();
        }

        /// <summary>
        /// Re-evaluates the same conditions as the toolbar state; when neither holds, the click
        /// does nothing.
        /// </summary>
        public void DidClickFileFlattenerToolbarButtn()
        {
            if (DesktopExplorerUtils.SelectionIsFlattenerCompatible(DEFileContainerType.Explorer) && !DesktopExplorerUtils.SelectionIsSingleFlattenedFile())
            {
                DesktopExplorerUtils.CompressSelectedFiles();
            }
            else if (DesktopExplorerUtils.SelectionIsSingleFlattenedFile())
            {
                DesktopExplorerUtils.ExtractSelectedFileFlattener();
            }
        }

        public void DidClickPropertiesToolbarButton()
        {
            DesktopExplorerUtils.OpenPropertiesForSelectedFile();
        }

        public async void DidClickRestoreOriginalToolbarButton()
        {
            await DesktopExplorerUtils.RestoreOriginalVersionOfSelectedFile();
        }

        public async void DidClickDeleteToolbarButton()
        {
            await DesktopExplorerUtils.DeleteSelectedFiles();
        }

        #endregion
        
        #region OS Interactions

        /// <summary>
        /// CurrentDirectory must already be loaded, since its id is read without a null check.
        /// </summary>
        public string GetCurrentLocation()
        {
            return CurrentDirectory.id;
        }
        #endregion
    }
}
