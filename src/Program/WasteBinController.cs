using Audio;
using Cysharp.Threading.Tasks;
using Event;
using Files;
using FMODUnity;
using Models;
using OS;
using Progress;
using Progress.SaveData;
using Progress.SaveData.Tower;
using Sirenix.Serialization;
using Sirenix.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using Windows;
using static Program.FileExplorer.FileRenderer;
using StringConstants;
using static Utils.DesktopExplorerUtils;
using static Utils.LocalizationUtils;
using WindowController = Windows.WindowController;
using File = System.IO.File;
using UnityEngine.UI;
using TMPro;
using Program.FileExplorer;

namespace Program
{
    /// <summary>
    /// A controller class for managing and manipulating the display of Waste Bin within the OS.
    /// </summary>
    public class WasteBinController : SoftwareController, FileExplorer.IFileContainer, IToolbarContainer, IDESubscriber<DEOSEvent>, IDESubscriber<DEFileExplorerEvent>
    {
        [SerializeField] private GameObject iconLayout;
        
        [SerializeField] private TMP_Text statusBarItemCounter;
        
        // Runtime
        private DEDirectory currentDirectory;
        private FileRenderer fileRenderer;
        private DEInput.InputController inputController;
        private ContextMenuController contextMenuController;

        // File to reveal after restoring — set before restore, consumed in ReceiveMessage.
        private string pendingRestoreFilename;
        private string pendingRestoreParentDirectoryID;
        
        const string TopazMessageFilePath = "puzzleA_lockbox/topaz.img";
        const string TopazMessageKey = "HAL_A2Topaz_EndMessage";
        const string ItemCountLocKey = "OS_FileExplorer_ItemCount";

        private Models.DEFile currentlySelectedFile;

        
        // -------------------------------------------------------------------
        // Service Methods
        // -------------------------------------------------------------------

        private void Awake()
        {
            TryGetComponent(out WindowController);
            fileRenderer = GameObject.Find("FileRenderer").GetComponent<FileRenderer>();
            inputController = DEInput.InputController.Instance;
        }
        
        /// <summary>
        /// The subscriptions come before the first load. contextMenuController and
        /// CurrentSelectedFiles are assigned only after that load completes.
        /// </summary>
        private async void Start()
        {
            DEOSObserver.Instance.AddSubscriber(this);
            DEFileExplorerObserver.Instance.AddSubscriber(this);
            await LoadWasteBinDirectory();
            contextMenuController = DEInput.InputController.Instance.GetContextMenuController();
            CurrentSelectedFiles = new List<Models.DEFile>();
            ResetFileSelection();
        }

        private void OnDestroy()
        {
            DEOSObserver.Instance.DeleteSubscriber(this);
            DEFileExplorerObserver.Instance.DeleteSubscriber(this);
        }
        
        /// <summary>
        /// Both event types reload the whole bin listing. Other OS events are ignored.
        /// </summary>
        public async void ReceiveMessage(DEOSEvent osEvent)
        {
            switch(osEvent.OSEventType)
            {
                case DEOSEventType.ProgramInstalled:
                case DEOSEventType.FileSystemReload:
                    await LoadWasteBinDirectory();
                    break;
            }
        }
        
        public void ReceiveMessage(DEFileExplorerEvent explorerEvent)
        {
            // Acts only while a restore is pending. Explorer events at other locations leave the
            // pending state untouched. The first matching event clears it, even when the file is
            // not found there.
            if (string.IsNullOrEmpty(pendingRestoreFilename)) return;
            var incoming = explorerEvent.FileExplorerInstance;
            if (!incoming || incoming.GetCurrentLocation() != pendingRestoreParentDirectoryID) return;

            var target = incoming.SelectableFiles.FirstOrDefault(sf => sf.GetSelectableFileDEFile().filename == pendingRestoreFilename);
            pendingRestoreFilename = null;
            pendingRestoreParentDirectoryID = null;
            if (target) incoming.ScrollToFile(target);
        }
        
        // -------------------------------------------------------------------
        // File I/O and Rendering
        // -------------------------------------------------------------------
        
        /// <summary>
        /// Load the wastebin directory from file system to current Directory and create file and folder icons
        /// </summary>
        /// <param name="sortType"> Enum used to sort rendered list of icons</param>
        private async UniTask LoadWasteBinDirectory(FileSortType sortType = FileSortType.Default)
        {
            // Preps Directories for Render by updating their file list and ParentDirID
            currentDirectory = await FileIO.PrepareDirectoryForRender(StringConstants.FileSysConstants.WasteBinDirectory);

            // Ensure the window menus are initialized
            await WindowController.AreMenusReady;

            // If the directory's own DEFile is empty or cannot be read, the window is configured
            // from the directory's parent and ID as a folder. The throw below sends the empty case
            // into that same fallback.
            try
            {
                var file = await currentDirectory.GetDirectoryFile(DEUser.NotSet);
                if (file.HasValue)
                {
                    ConfigureSoftwareFile(file.Value);
                }
                else
                {
                    throw new Exception($"Error getting directory DEFile for {currentDirectory}");
                }
                
            }
            catch
            {
                ConfigureSoftwareFile(
                    currentDirectory.parentDirectoryID,
                    currentDirectory.id,
                    DEFileType.folder);
            }
            
            // Only the default sort clears the sort toggles. The explicit sort actions set their
            // own toggle before calling this, and that toggle must survive the reload.
            if(sortType == FileSortType.Default)
                ResetAllSortSubmenuActions();
            
            // Sorts List based on Enum value of Desired Sort Type
            var comparer = Utils.DesktopExplorerUtils.GetFileComparer(sortType);
            // Sorts fileList inside currentDirectory
            currentDirectory.fileList.Sort(comparer);

            // Render Icons of files and Folders within Directory
            SelectableFiles = fileRenderer.PopulateExplorerWithIcons(currentDirectory, iconLayout, this);

            var windowName = await GetLocalizedSoftwareString("WasteBin_Title");
            SetWindowInfo(SelectableFiles.Count, windowName, "soft_WasteBin");
            
            // When the trash can is full, Empty and Restore are disabled again after every load.
            // This overrides whatever the previous selection enabled.
            if (GuppyPersistenceRepository.Instance.IsGuppyTrashCanFull())
            {
                WindowController.SetSubmenuActionState("WB_Empty", false);
                WindowController.SetSubmenuActionState("WB_RestoreFile", false);
                WindowController.SetToolbarActionState(ToolbarActionType.Restore, false);
                WindowController.SetToolbarActionState(ToolbarActionType.Empty, false);
            }
            
            // Runs at the end of every load, not only the first one.
            WindowController.FinalizeFirstTimeSpawning();
        }
        
        /// <summary>
        /// Displays the item count for the current directory in the status bar
        /// </summary>
        /// <param name="itemCount"> number of items to display </param>
        /// <param name="windowName"> the topbar title of the window</param>
        /// <param name="filepath"> the filepath of the current directory as a string </param>
        private async void SetWindowInfo(int itemCount, string windowName, string filepath)
        {
            var itemCounterString = await GetLocalizedOSString(ItemCountLocKey, new List<object> {itemCount});
            statusBarItemCounter.text = itemCounterString;
            
            WindowController.UpdateWindowData(windowName, filepath);
        }
        
        /// <summary>
        /// Opens an alert window to confirm that the user wants to empty the waste bin
        /// </summary>
        public void DidPressEmpty()
        {
            // A blank filename counts as no selection, and no alert is shown.
            if(currentlySelectedFile.filename.IsNullOrWhitespace())
                return;
            
            bool shouldSendDecryptWarning = false;
            // A flattened archive gets the warning instead of the confirmation if any file inside
            // it is not player-created.
            if (currentlySelectedFile.data is DEFileFlattener fileFlattener)
            {
                var encryptedDir = FileIO.ReadFlattenedDirectory(fileFlattener.filesLocation, DEUser.NotSet);

                foreach (var c in encryptedDir.fileList.Where(extractedFile => !extractedFile.playerCreated))
                {
                    shouldSendDecryptWarning = true;
                }
            }
            
            // Only a player-created file with no non-player contents can reach EmptyWasteBin.
            // Every other file gets a warning naming it and stays in the bin.
            if(currentlySelectedFile.playerCreated && !shouldSendDecryptWarning)
            {
                NotificationAction alertAction = EmptyWasteBin;
                DENotificationEvent.Sender.SendConfirmAction(
                    "GenericAlertTitle",
                    "WasteBinEmptyAlertBody",
                    Desktop.AlertSprite.Warning,
                    alertAction);
            }
            else
            {
                DENotificationEvent.Sender.SendWarningWithDescriptionPlaceholderArgs(
                    "GenericAlertTitle",
                    "WasteBinDeleteNonPlayerCreatedBody",
                    descriptionArgs: new object[] {currentlySelectedFile.filename});
            }
        }
        
        /// <summary>
        /// Restores the currently selected file using the action button on the toolbar
        /// </summary>
        public async void DidPressRestore()
        {
            // While the trash can is full, a warning replaces the restore.
            if(GuppyPersistenceRepository.Instance.IsGuppyTrashCanFull())
                DENotificationEvent.Sender.SendWarning("GHalibutCannotRestoreTitle", "GHalibutCannotRestoreBody");
            else if (!currentlySelectedFile.filename.IsNullOrWhitespace())
                await RestoreSelectableFile(currentlySelectedFile);
        }
        
        /// <summary>
        /// The pending fields are set before the restore and the folder open. That way the explorer
        /// event raised by opening the parent can be matched to this file in ReceiveMessage.
        /// </summary>
        private async UniTask RestoreSelectableFile(Models.DEFile file)
        {
            pendingRestoreFilename = file.filename;
            pendingRestoreParentDirectoryID = file.parentDirectoryID;

            await FileIO.RestoreFile(file);
            AudioController.PlayOneShot(FMODEvents.Instance.wastebinRecover);

            // Nothing to open when the file belongs to the wastebin root.
            if (file.parentDirectoryID == StringConstants.FileSysConstants.WasteBinDirectory)
                return;

            // checkForDuplicate lets the open reuse a window already showing this folder instead
            // of adding another.
            var targetDir = await FileIO.ReadDirectoryFromIDAsync(file.parentDirectoryID, DEUser.NotSet);
            await new Progress.DEOpenFileAction
            {
                filepathToOpen = targetDir.GetFilepath(),
                checkForDuplicate = true
            }.Execute().ToUniTask(DECoroutineRunner.Instance);

            // The flag is saved before the message is sent, so the message plays only on the first
            // restore of this file. This is reached only when the parent is not the bin root.
            if (file.GetFilepath() == TopazMessageFilePath &&
                !CavePersistenceRepository.Instance.GetHasSeenTopazMessage())
            {
                CavePersistenceRepository.Instance.SetHasSeenTopazMessage(true);
                DEPizarroEvent.Sender.SendSimpleMessageEvent(TopazMessageKey, DEPizarroAnimation.PuzzleBeat);
            }
        }
        
        /// <summary>
        /// Opens a file from the waste bin in its designated software
        /// </summary>
        private async void ConfirmOpenAlertCallback()
        {
            // Restores the file the input controller last selected at confirm time, not the file
            // passed to FileOpenCallback.
            var selectableFile = inputController.GetLastSelectedFile();
            var file = selectableFile.GetSelectableFileDEFile();
            await RestoreSelectableFile(file);
        }
        
        /// <summary>
        /// Empties the waste bin
        /// </summary>
        private async void EmptyWasteBin()
        {
            // The sketchy texture is deleted before the file record. A failure is logged and
            // swallowed, and the empty sound plays only on success.
            try
            {
                //DELETE SKETCHY PHOTO FILE, SKETCHY W/ NO PHOTO HAS NO PATH
                if (currentlySelectedFile.data is DESketchy sketchyData)
                {
                    sketchyData.DeleteSketchyTexture(sketchyData.texturePath);
                }

                await FileIO.DeleteFileOnWastebinByFilepath(currentlySelectedFile.GetFilepath(), DEUser.NotSet, DEOSFileOperationType.FileDeleted);

                AudioController.PlayOneShot(FMODEvents.Instance.wastebinEmpty);
            }
            catch (Exception e)
            {
                Debug.LogError("Cannot Empty Waste Bin: " + e.Message);
                return;
            }
        }
        
        /// <summary>
        /// Resets this particular software to its default state
        /// </summary>
        public override async void ConfigureDefaultState()
        {
            // Reloads before the window is set up, so the listing and menu states are current when
            // it gets focus.
            await LoadWasteBinDirectory();
            var windowName = await GetLocalizedSoftwareString("WasteBin_Title");
            WindowController.SetupAndFocusWindow(windowName, DESoftwareType.WasteBin, "soft_WasteBin");
        }
        
        // -------------------------------------------------------------------
        // Menu Actions and Callbacks
        // -------------------------------------------------------------------
        
        /// <summary>
        /// File menu action that forwards the call to ContextMenuController's Does click method
        /// </summary>
        public void FilePropertiesAction() => contextMenuController.DidClickOnProperties();
        
        /// <summary>
        /// Edit menu action that asks to empty the selected file
        /// </summary>
        public void EditEmptyAction() => DidPressEmpty();

        /// <summary>
        /// File menu action that forwards the call to ContextMenuController's Does click method
        /// </summary>
        public void EditRestoreFileAction() => contextMenuController.DidClickOnRestore();
        
        /// <summary>
        /// File menu action that forwards the call to InputController's selected file list
        /// </summary>
        public void EditSelectAllAction() =>
            DEInput.InputController.Instance.SetSelectedFiles(SelectableFiles);
        
        /// <summary>
        /// File menu action that forwards the call to InputController's selected file list
        /// </summary>
        public void EditInvertSelectionAction()
        {
            // Builds the selection from the files that are currently unselected.
            List<SelectableFile> invertedList = SelectableFiles.Where(x =>
                x.GetSelectedState() == false).ToList();
            DEInput.InputController.Instance.SetSelectedFiles(invertedList);
        }
        
        /// <summary>
        /// Toggles the visibility of the toolbar
        /// </summary>
        public void ViewToolbarAction()
        {
            IsToolbarVisible = !IsToolbarVisible;
            WindowController.SetToolbarVisible(IsToolbarVisible);
            WindowController.SetSubmenuActionToggle("WB_Toolbar", IsToolbarVisible);
        }
        
        /// <summary>
        /// Resets the menu state and  re-renders the directory files sorted by Name
        /// </summary>
        public void ViewSortByNameAction()
        {
            ResetAllSortSubmenuActions();
            WindowController.SetSubmenuActionToggle("WB_SortName", true);
            // Not awaited. The toggle set just above survives because a non-default sort skips
            // ResetAllSortSubmenuActions.
            LoadWasteBinDirectory(FileSortType.Name);
        }

        /// <summary>
        /// Resets the menu state and re-renders the directory files sorted by Type
        /// </summary>
        public void ViewSortByTypeAction()
        {
            ResetAllSortSubmenuActions();
            WindowController.SetSubmenuActionToggle("WB_SortType", true);
            LoadWasteBinDirectory(FileSortType.Type);
        }

        /// <summary>
        /// Resets the menu state and re-renders the directory files sorted by Size
        /// </summary>
        public void ViewSortBySizeAction()
        {
            ResetAllSortSubmenuActions();
            WindowController.SetSubmenuActionToggle("WB_SortSize", true);
            LoadWasteBinDirectory(FileSortType.Size);
        }
        
        public void ViewSortByCreatedDateAction()
        {
            ResetAllSortSubmenuActions();
            WindowController.SetSubmenuActionToggle("WB_SortDate", true);
            LoadWasteBinDirectory(FileSortType.Date);
        }
        
        /// <summary>
        /// Resets the state of the Sort buttons in the view menu submenu                        
        /// Must be called any time one of the menu actions is clicked to reset the state        
        /// and enable that Sort button to be disabled after the directory has been re-sorted.   
        /// </summary>
        private void ResetAllSortSubmenuActions()
        {
            WindowController.SetSubmenuActionToggle("WB_SortName", false);
            WindowController.SetSubmenuActionToggle("WB_SortType", false);
            WindowController.SetSubmenuActionToggle("WB_SortSize", false);
            WindowController.SetSubmenuActionToggle("WB_SortDate", false);
        }
        
        // -------------------------------------------------------------------
        // Utility and Convenience Methods
        // -------------------------------------------------------------------

        public Windows.WindowController Window => WindowController;
        public DEFileContainerType ContainerType => DEFileContainerType.WasteBin;
        public List<SelectableFile> SelectableFiles { get; set; }
        public List<Models.DEFile> CurrentSelectedFiles { get; set; }

        public void FileSelectCallback(Models.DEFile file)
        {
            currentlySelectedFile = file;

            // The file is stored first. With more than one file selected, ResetFileSelection then
            // replaces it with an empty DEFile and disables every action.
            int amountSelected = SelectableFiles.Count(x => x.GetSelectedState());
            // If multiple files are selected, they are not able to be interacted with outside of deletion.
            if (amountSelected > 1)
            {
                ResetFileSelection();
            }
            else
            {
                // Single file selected, enable actions
                WindowController.SetSubmenuActionState("WB_Properties", true);
                WindowController.SetSubmenuActionState("WB_RestoreFile", true);
                WindowController.SetToolbarActionState(ToolbarActionType.Restore, true);
                // Empty stays disabled while the trash can is full, even with one file selected.
                WindowController.SetToolbarActionState(ToolbarActionType.Empty, !GuppyPersistenceRepository.Instance.IsGuppyTrashCanFull());
            }
        }
        public void FileDeselectCallback() => ResetFileSelection();
        
        /// <summary>
        /// ResetFileSelection Method resets the file states to their default.
        /// </summary>
        private void ResetFileSelection()
        {
            // Replaces the selection with an empty DEFile instead of null, so DidPressEmpty and
            // DidPressRestore can read filename without a null check.
            currentlySelectedFile = new Models.DEFile();
            WindowController.SetSubmenuActionState("WB_Properties", false);
            WindowController.SetSubmenuActionState("WB_RestoreFile", false);
            WindowController.SetToolbarActionState(ToolbarActionType.Restore, false);
            WindowController.SetToolbarActionState(ToolbarActionType.Empty, false);
        }
        
        public void FileOpenCallback(Models.DEFile file, SelectableFile selectableFile)
        {
            // Both parameters are unused. The confirm callback reads the selection from the input
            // controller instead.
            if (GuppyPersistenceRepository.Instance.IsGuppyTrashCanFull())
            {
                DENotificationEvent.Sender.SendWarning("GHalibutCannotRestoreTitle", "GHalibutCannotRestoreBody");
                return;
            }
            NotificationAction alertAction = ConfirmOpenAlertCallback;
            DENotificationEvent.Sender.SendConfirmAction(
                "GenericAlertTitle",
                "WasteBinOpenFileAlertBody",
                Desktop.AlertSprite.Warning,
                alertAction);
        }
        public int GetSortingOrder() => WindowController.GetWindowOrderInLayer();
        
        public bool IsToolbarVisible { get; set; } = true;
        public async void DidFinishToolbarSetup()
        {
            // WindowController may not be assigned yet when the toolbar reports setup, so it is
            // fetched here.
            if (!WindowController)
                TryGetComponent(out WindowController);

            await WindowController.AreMenusReady;
            WindowController.SetSubmenuActionToggle("WB_Toolbar", IsToolbarVisible);
        }
        
    }
}
